/*
 * Provides static helpers for working with Advanced Installer: writing a temporary .aic command
 * file, turning text into MSI identifiers and configuration names, checking that a file is an .aip
 * document, computing relative paths, and splitting command output into values by their labels.
 */
using Selbedex.AdvInstExtUtils.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Selbedex.AdvInstExtUtils
{

    public class AiUtils
    {

        const string AipContentCmd = "IsMsiPackage";

        /// <summary>
        /// Writes a UTF-16 temporary file that starts with the ;aic header and IsVsixCmd, followed
        /// by each command on its own line. The file is not deleted here; the returned path is left
        /// for the caller.
        /// </summary>
        public static string CreateAicFile(string[] commands)
        {
            string aicName = Path.GetTempFileName();

            using (var sw = new StreamWriter(aicName, false, Encoding.Unicode))
            {
                sw.WriteLine(";aic");
                sw.WriteLine("IsVsixCmd");

                foreach (var cmd in commands)
                {
                    sw.WriteLine(cmd);
                }

                sw.Flush();
            }

            return aicName;
        }

        /// <summary>
        /// Skips text up to the first ASCII letter or underscore and keeps that character; after
        /// it, only letters, digits, dots and underscores are kept. For example, 1-my app.v2 gives
        /// myapp.v2, while 123 or an empty string gives _. A null input throws.
        /// </summary>
        public static string ExtractValidMsiIdentifier(string aSource)
        {
            string result = string.Empty;

            int i = 0;

            while (i < aSource.Length)
            {
                if ((aSource[i] >= 'A' && aSource[i] <= 'Z') ||
                     (aSource[i] >= 'a' && aSource[i] <= 'z') ||
                     (aSource[i] == '_'))
                {
                    result = result + aSource[i];
                    i++;
                    break;
                }

                i++;
            }

            // identifier cannot be empty
            // if after the stripping above, there is nothing left, insert an underscore
            if (string.IsNullOrEmpty(result))
            {
                result = result + '_';
            }

            while (i < aSource.Length)
            {
                if ((aSource[i] >= 'A' && aSource[i] <= 'Z') ||
                     (aSource[i] >= 'a' && aSource[i] <= 'z') ||
                     (aSource[i] >= '0' && aSource[i] <= '9') ||
                     (aSource[i] == '.') || (aSource[i] == '_'))
                {
                    result = result + aSource[i];
                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Joins the platform and the configuration with an underscore and cleans the result; for
        /// example, Any CPU and Release give AnyCPU_Release, and an empty platform gives just the
        /// configuration name.
        /// </summary>
        public static string ExtractAdvinstConfigName(string aPlatform, string aConfiguration)
        {
            string platformPrefix = aPlatform + ((string.IsNullOrEmpty(aPlatform)) ? "" : "_");
            string configString = platformPrefix + aConfiguration;
            return ExtractValidMsiIdentifier(configString);
        }

        /// <summary>
        /// True only when the root element has a Type attribute equal to Advanced Installer,
        /// ignoring case. Malformed XML returns false, but other errors, such as a missing file,
        /// propagate.
        /// </summary>
        public static bool IsValidAip(string aAipFile)
        {
            try
            {
                XDocument doc;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(aAipFile, settings))
                {
                    doc = XDocument.Load(reader);
                }
                
                XAttribute type = doc.Root.Attribute("Type");
                if (type == null)
                {
                    return false;
                }

                return (string.Compare(type.Value, "Advanced Installer", true) == 0);
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }

        public static string GetRelativePath(string aFromPath, string aToPath)
        {
            Uri fromUri = new Uri(aFromPath);

            // The trailing separator makes the Uri treat aToPath as a directory; for example, from
            // C:\a\b\f.txt to C:\a gives b\f.txt.
            aToPath = (aToPath.EndsWith("" + Path.DirectorySeparatorChar)) ? aToPath : (aToPath + Path.DirectorySeparatorChar);
            Uri toUri = new Uri(aToPath);

            return Uri.UnescapeDataString(toUri.MakeRelativeUri(fromUri).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Finds the labels in aCommands in the order given; the text after each label, up to the
        /// next one, becomes its trimmed value. For example, labels A: and B: on x A: 1 B: 2 give
        /// A: as 1 and B: as 2. No entries are returned if the first label is absent.
        /// </summary>
        public static Dictionary<string, string> ParseAipData(string[] aCommands, string aAipData)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            string cpAipData = aAipData;

            int idxCommand = cpAipData.IndexOf(aCommands[0]);
            if (-1 != idxCommand)
            {
                cpAipData = cpAipData.Substring(idxCommand + aCommands[0].Length);

                for (int i = 0; i < aCommands.Length; i++)
                {
                    string valuePart;

                    if (i < aCommands.Length - 1)
                    {
                        if (0 >= cpAipData.Length)
                        {
                            break;
                        }

                        idxCommand = cpAipData.IndexOf(aCommands[i + 1]);

                        // A missing next label makes this value take all the remaining text. With
                        // two labels the last one is then stored as empty; with more, the loop
                        // breaks and the later labels get no entry.
                        if (-1 == idxCommand)
                        {
                            valuePart = cpAipData;
                            cpAipData = "";
                        }
                        else
                        {
                            valuePart = cpAipData.Substring(0, idxCommand);
                            cpAipData = cpAipData.Substring(idxCommand + aCommands[i + 1].Length);
                        }
                    }
                    else
                    {
                        valuePart = cpAipData;
                        cpAipData = "";
                    }

                    valuePart = valuePart.Trim();

                    result[aCommands[i]] = valuePart;
                }
            }

            return result;
        }

        /// <summary>
        /// Trims only CR and LF; any text that parses as a 32-bit integer, including 0, counts as
        /// Msi, and empty or other text counts as NonMsi.
        /// </summary>
        public static AipContentType ParseAipContentType(string aContentType)
        {
            if (String.IsNullOrEmpty(aContentType))
                return AipContentType.NonMsi;

            aContentType = aContentType.Trim(new char[] { '\n', '\r' });

            int contentValue;
            if(Int32.TryParse(aContentType, out contentValue))
                return AipContentType.Msi;

            return AipContentType.NonMsi;
        }

    }
}
