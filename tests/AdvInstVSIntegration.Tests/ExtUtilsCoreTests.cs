using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.AICommands;
using Selbedex.AdvInstExtUtils.Core;
using Xunit;
using AppContext = Selbedex.AdvInstExtUtils.AppContext;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The utilities layer through the product's own core (AppContext.AdvInstCore) against the tool stand-in.
    /// </summary>
    [Collection("AdvinstTool")]
    public class ExtUtilsCoreTests
    {
        private readonly ExtUtilsToolFixture mTool;

        public ExtUtilsCoreTests(ExtUtilsToolFixture aTool)
        {
            mTool = aTool;
        }

        private static string Property(string aAipPath, string aName)
        {
            string[] lCommands = { "GetProperty -name " + aName };
            // ParseAipData pairs the tool's output with the commands, so the value is found under
            // the exact command string that was sent.
            return AiUtils.ParseAipData(lCommands, AppContext.AdvInstCore.ExecuteBatchCommands(aAipPath, lCommands))[lCommands[0]];
        }

        [Fact]
        public void LanguagesComeFromTheToolAndLongNamesMapToShortCodes()
        {
            Assert.Contains("German", AdvInstLangs.Instance.GetSupportedAdvinstLangs());
            Assert.Equal("de", AdvInstLangs.Instance.GetLangShortDesc("German"));
            // Both an unknown language name and null fall back to "en".
            Assert.Equal("en", AdvInstLangs.Instance.GetLangShortDesc("Klingon"));
            Assert.Equal("en", AdvInstLangs.Instance.GetLangShortDesc(null));
        }

        [Fact]
        public void NewProjectMakesAValidAipInTheLanguageAndRefusesToOverwrite()
        {
            string lAip = mTool.PathOf("New Setup.aip");
            AppContext.AdvInstCore.NewProject(lAip, "", "de", true);

            Assert.True(AiUtils.IsValidAip(lAip));
            Assert.Equal("de", (string)XDocument.Load(lAip).Root.Attribute("Language"));
            // The product name is taken from the aip's file name without its extension.
            Assert.Equal("New Setup", Property(lAip, "ProductName"));

            // the tool exits non-zero: the core throws with the tool's message
            var lError = Assert.Throws<InvalidOperationException>(() => AppContext.AdvInstCore.NewProject(lAip, "", "de", false));
            Assert.Contains("already exists", lError.Message);
            // An unsupported language code also makes the tool fail, and the core throws.
            Assert.Throws<InvalidOperationException>(() => AppContext.AdvInstCore.NewProject(mTool.PathOf("x.aip"), "", "xx", true));
        }

        [Fact]
        public void NewProjectImportTakesProductAndFilesFromAVdproj()
        {
            string lSource = mTool.PathOf("Old.vdproj");
            // A minimal vdproj holding one File section and a Product section. Its values carry
            // the vdproj "8:" prefix, and the backslash is doubled inside the C# string.
            File.WriteAllLines(lSource, new[] {
                "\"DeployProject\"", "{", "\"File\"", "{",
                "    \"SourcePath\" = \"8:bin\\\\Tool.dll\"", "    \"TargetName\" = \"8:Tool.dll\"", "}",
                "\"Product\"", "{", "    \"ProductName\" = \"8:Old Setup\"", "    \"Manufacturer\" = \"8:Acme\"", "}", "}" });
            string lAip = mTool.PathOf("Imported.aip");

            AppContext.AdvInstCore.NewProjectImport(lSource, lAip, "", "en", true);

            Assert.Equal("Old Setup", Property(lAip, "ProductName"));
            Assert.Equal("Acme", Property(lAip, "Manufacturer"));
            // ListFiles output shows each file name between pipes.
            Assert.Contains("|Tool.dll|", AppContext.AdvInstCore.ExecuteBatchCommands(lAip, new[] { "ListFiles" }));
            // A source file that does not exist makes the import throw.
            Assert.Throws<InvalidOperationException>(() => AppContext.AdvInstCore.NewProjectImport(mTool.PathOf("none.vdproj"), lAip, "", "en", true));
        }

        [Fact]
        public void ContentTypeTellsMsiFromNonMsi()
        {
            string lMsi = mTool.PathOf("Msi.aip");
            string lMsm = mTool.PathOf("Module.aip");
            AppContext.AdvInstCore.NewProject(lMsi, "", "", true);
            // The module is created with "msm" as the second argument, unlike the MSI project.
            AppContext.AdvInstCore.NewProject(lMsm, "msm", "", true);

            Assert.Equal(AipContentType.Msi, AppContext.AdvInstCore.GetAipContentType(lMsi));
            Assert.Equal(AipContentType.NonMsi, AppContext.AdvInstCore.GetAipContentType(lMsm));
            // a failing tool (no such aip) counts as non-MSI
            Assert.Equal(AipContentType.NonMsi, AppContext.AdvInstCore.GetAipContentType(mTool.PathOf("missing.aip")));
            Assert.Null(AppContext.AdvInstCore.GetLicenseInfo(lMsi));
        }

        [Fact]
        public void ToolPathComesFromTheRegistryWhenNoOptionsPathIsSet()
        {
            // The fixture root ends with a separator, so the relative tail is appended directly.
            string lExpected = mTool.Root + @"bin\x86\" + AdvInstConsts.AdvInstComAppName;
            Assert.Equal(mTool.Root, AIPathFromRegistry.Instance.AiInstallRootPath);
            Assert.Equal(lExpected, AICmndBase.AiComPath);
            Assert.Equal(mTool.Root + @"bin\x86\" + AdvInstConsts.AdvInstFullAppName, AIPathFromRegistry.GetLatestVerExePath());

            string lAip = mTool.PathOf("Path.aip");
            AppContext.AdvInstCore.NewProject(lAip, "", "", true);
            Assert.Equal(lExpected, AIPathFromRegistry.GetComPathBasedOnAip(lAip));

            // a root set without its closing separator gives the same paths
            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(AdvInstRegConsts.ExtensionVsPathRegistry.TrimEnd('\\')))
            {
                // The root is stored without its trailing separator, which checks that the lookups
                // add the separator back themselves.
                lKey.SetValue("InstallRoot", mTool.Root.TrimEnd(Path.DirectorySeparatorChar));
                try
                {
                    Assert.Equal(lExpected, AICmndBase.AiComPath);
                    Assert.Equal(lExpected, AIPathFromRegistry.GetComPathBasedOnAip(lAip));
                }
                finally
                {
                    // The fixture's root is restored so that later tests in the collection see the
                    // original value.
                    lKey.SetValue("InstallRoot", mTool.Root);
                }
            }
        }

        [Fact]
        public void ACommandRunWithoutItsOutputStillRunsTheTool()
        {
            string lAip = mTool.PathOf("Quiet.aip");
            // The output of the run is never read; the valid aip it leaves behind is the only
            // proof that the tool ran.
            new Execute(string.Format("/NewProject \"{0}\"", lAip), AICmndBase.ApplicationType.Com, true).RunProcessAndWait();

            Assert.True(AiUtils.IsValidAip(lAip));
        }
    }
}
