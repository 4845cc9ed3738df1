/*
 * Checks the helper rules the jobs depend on, one rule per test: cleaning MSI identifiers and
 * config names, splitting tool output at the echo of each command, cutting warning blocks, turning
 * file URIs back into files, and recognising aip documents by their root element. Each test stands
 * alone; only IsValidAip touches the disk, through a temporary file it removes.
 */
using System;
using System.IO;
using Selbedex.AdvInstExtUtils;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The rules of the utilities layer that the jobs rest on.
    /// </summary>
    public class ExtUtilsRulesTests
    {
        [Fact]
        public void MsiIdentifiersAndConfigNamesKeepOnlyValidCharacters()
        {
            // The leading "1" and "-" are dropped until a character that can start the identifier
            // is reached; "123" has no such character, so the result falls back to "_".
            Assert.Equal("x64.Debug", AiUtils.ExtractValidMsiIdentifier("1-x64.Debug"));
            Assert.Equal("_", AiUtils.ExtractValidMsiIdentifier("123"));
            // Platform and configuration are joined with an underscore; with an empty platform
            // only the configuration is left, and its space is removed.
            Assert.Equal("x64_Release", AiUtils.ExtractAdvinstConfigName("x64", "Release"));
            Assert.Equal("MyCfg", AiUtils.ExtractAdvinstConfigName("", "My Cfg"));
        }

        [Fact]
        public void ParseAipDataSplitsValuesBetweenCommandEchoes()
        {
            string[] lCommands = { "GetProperty -name A", "ListBuilds", "GetProperty -name B" };
            // The "noise" line before the first echo is ignored; each value is the text between
            // one command's echo and the next, trimmed, so " 1 " gives "1".
            string lOutput = "noise\r\nGetProperty -name A\r\n 1 \r\nListBuilds\r\nX|y|z\r\nW|v|u\r\nGetProperty -name B\r\n";

            var lValues = AiUtils.ParseAipData(lCommands, lOutput);

            Assert.Equal("1", lValues["GetProperty -name A"]);
            // A value spanning several lines keeps its inner CRLF, and the last command, with
            // nothing after its echo, gets "".
            Assert.Equal("X|y|z\r\nW|v|u", lValues["ListBuilds"]);
            Assert.Equal("", lValues["GetProperty -name B"]);
            // When the echo of a command is missing from the output, the whole result is empty,
            // not a partial map.
            Assert.Empty(AiUtils.ParseAipData(lCommands, "ListBuilds\r\nX"));
        }

        [Fact]
        public void TrimWarningsRemovesEveryWarningAndAnUnclosedTail()
        {
            // Each closed WARNING block goes with its text, and a WARNING that is never closed
            // cuts everything to the end.
            Assert.Equal("ab", AiOutputTools.TrimWarnings("a<WARNING>x</WARNING>b<WARNING>not saved"));
            // An empty block is cut too, while the line break between blocks stays.
            Assert.Equal("a\r\nb", AiOutputTools.TrimWarnings("<WARNING>w</WARNING>a\r\n<WARNING></WARNING>b"));
        }

        [Fact]
        public void AFileUriGivesItsFileWithEveryEscapeDecoded()
        {
            // The space, the accented letter and '#' are escaped by Uri, so the round trip matches
            // only if each escape is decoded back.
            string lPath = Path.Combine(Path.GetTempPath(), "Caf\u00e9 Setup", "a#1.txt");
            Assert.Equal(lPath, new Uri(lPath).ToFileInfo().FullName);
            Assert.Null(new Uri("http://host/a.txt").ToFileInfo());
        }

        [Fact]
        public void IsValidAipRefusesMalformedAndForeignFiles()
        {
            string lFile = Path.GetTempFileName();
            try
            {
                // The unclosed COMPONENT makes the XML malformed, the next file has a different
                // Type, and the last one passes with a lower-case Type, so the Type match ignores
                // case.
                File.WriteAllText(lFile, "<DOCUMENT Type=\"Advanced Installer\"><COMPONENT>");
                Assert.False(AiUtils.IsValidAip(lFile));
                File.WriteAllText(lFile, "<DOCUMENT Type=\"Other\"/>");
                Assert.False(AiUtils.IsValidAip(lFile));
                File.WriteAllText(lFile, "<DOCUMENT Type=\"advanced installer\"/>");
                Assert.True(AiUtils.IsValidAip(lFile));
            }
            finally
            {
                // Runs even when an assertion throws, so the temporary file never outlives the
                // test.
                File.Delete(lFile);
            }
        }
    }
}
