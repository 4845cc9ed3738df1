/*
 * Implements the core by building command lines for the tool and running them through AICmndBase
 * in Run, which turns a non-zero exit into an InvalidOperationException carrying the output.
 * Creating and importing projects just run one command. Queries about an aip write their commands
 * into a temporary command file, run /execute on it, and parse the output; GetAipContentType and
 * GetLicenseInfo turn tool failures into a default answer. EditInAI instead starts the GUI
 * executable of the version that saved the aip, without waiting for it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Selbedex.AdvInstExtUtils.AICommands;

namespace Selbedex.AdvInstExtUtils.Core
{
    /// <summary>
    /// The core that runs the tool's command-line program (AICmndBase) and reads its output.
    /// </summary>
    public class AiCommandLine : IAdvInstCore
    {
        #region Private fields

        /// <summary>
        /// The batch command whose output value says whether the aip builds an MSI package.
        /// </summary>
        private const string kAipContentCmd = "IsMsiPackage";

        private const string kGetLicInfoCmd = "GetLicInfo";

        private const string kLicenseTag = "<License";

        #endregion

        #region IAdvInstCore

        public string GetSupportedLanguages()
        {
            return Run("/List -option langs");
        }

        public void NewProject(string aAipPath, string aProjectType, string aLanguage, bool aOverwrite)
        {
            // For example, NewProject("Setup.aip", "", "", true) runs: /NewProject "Setup.aip"
            // -overwrite
            Run(string.Format("/NewProject \"{0}\" {1}", aAipPath, FormatOptions(aProjectType, aLanguage, aOverwrite)));
        }

        public void NewProjectImport(string aSourcePath, string aAipPath, string aProjectType, string aLanguage, bool aOverwrite)
        {
            Run(string.Format("/NewProjectImport -source \"{0}\" -project \"{1}\" {2}",
                aSourcePath, aAipPath, FormatOptions(aProjectType, aLanguage, aOverwrite)));
        }

        public string ExecuteBatchCommands(string aAipPath, string[] aCommands)
        {
            // The command file is deleted in the finally block whether the run succeeds or throws.
            string lAicFile = AiUtils.CreateAicFile(aCommands);
            try
            {
                // remove possible warnings since the Current Project may not be saved
                return AiOutputTools.TrimWarnings(Run(string.Format("/execute \"{0}\" \"{1}\"", aAipPath, lAicFile)));
            }
            finally
            {
                File.Delete(lAicFile);
            }
        }

        /// <summary>
        /// A tool that fails counts as non-MSI, as the output of a non-MSI project does.
        /// </summary>
        public AipContentType GetAipContentType(string aAipPath)
        {
            try
            {
                string[] lCommands = new string[] { kAipContentCmd };
                string lValue;
                // lValue stays null when the output has no IsMsiPackage entry, and that null is
                // passed on to ParseAipContentType.
                AiUtils.ParseAipData(lCommands, ExecuteBatchCommands(aAipPath, lCommands)).TryGetValue(kAipContentCmd, out lValue);
                return AiUtils.ParseAipContentType(lValue);
            }
            catch (InvalidOperationException)
            {
                // Only the InvalidOperationException that Run throws is caught; any other
                // exception propagates.
                return AipContentType.NonMsi;
            }
        }

        /// <summary>
        /// Reads the first License element of the GetLicInfo output. No element, a licence type that is
        /// not a LicenseInfo.LicenseType, or a failing tool give null: there is no licence.
        /// </summary>
        public LicenseInfo GetLicenseInfo(string aAipPath)
        {
            try
            {
                string lOutput = ExecuteBatchCommands(aAipPath, new string[] { kGetLicInfoCmd });
                int lIndex = lOutput.IndexOf(kLicenseTag);
                if (lIndex < 0)
                {
                    return null;
                }

                // the output may go on after the element, so only the element itself is read
                XElement lLicense;
                // Fragment conformance lets the reader start at an element inside a larger text
                // that has no XML declaration.
                var lSettings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
                using (XmlReader lReader = XmlReader.Create(new StringReader(lOutput.Substring(lIndex)), lSettings))
                {
                    lReader.MoveToContent();
                    // ReadFrom consumes exactly that one element, so any output after it is never
                    // parsed.
                    lLicense = (XElement)XNode.ReadFrom(lReader);
                }

                LicenseInfo.LicenseType lType;
                // Case is ignored, and a missing attribute fails TryParse. A numeric string such
                // as "99" parses to a value that is not defined, which IsDefined then rejects.
                if (!Enum.TryParse((string)lLicense.Attribute("LicenseType"), true, out lType)
                    || !Enum.IsDefined(typeof(LicenseInfo.LicenseType), lType))
                {
                    return null;
                }

                LicenseInfo lInfo = new LicenseInfo();
                lInfo.Type = lType;
                lInfo.Owner = (string)lLicense.Attribute("LicensedTo");
                // ParseDate gives DateTime.MinValue when a date attribute is missing or cannot be
                // read.
                lInfo.RegisterDate = ParseDate((string)lLicense.Attribute("RegDate"));
                lInfo.EndMaintenance = ParseDate((string)lLicense.Attribute("MpEnds"));
                return lInfo;
            }
            catch (Exception e) when (e is InvalidOperationException || e is XmlException)
            {
                return null;
            }
        }

        public void EditInAI(string aAipPath, string aView)
        {
            // This is null when no install root is found, which is reported as the tool not being
            // installed.
            string lExePath = AIPathFromRegistry.GetExePathBasedOnAip(aAipPath);
            if (lExePath == null)
            {
                throw new InvalidOperationException("Advanced Installer is not installed.");
            }

            // Without a view, only the quoted aip path is passed; otherwise the view name follows
            // "-view" without quotes.
            string lArgs = string.IsNullOrEmpty(aView)
                ? string.Format("\"{0}\"", aAipPath)
                : string.Format("\"{0}\" -view {1}", aAipPath, aView);

            ProcessStartInfo lStartInfo = new ProcessStartInfo(lExePath, lArgs);
            // The executable is started directly rather than through the shell, and the method
            // returns without waiting for it.
            lStartInfo.UseShellExecute = false;
            Process.Start(lStartInfo);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs one command line and returns its output; a non-zero exit throws with the output as
        /// message.
        /// </summary>
        private static string Run(string aCommandLine)
        {
            string lOutput;
            int lResult = new AICmndBase(aCommandLine).Execute(out lOutput);
            if (lResult != 0)
            {
                // The message is the trimmed output, or, when the output is blank, the exit code
                // and the command line.
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(lOutput)
                    ? string.Format("Advanced Installer failed with code {0}: {1}", lResult, aCommandLine)
                    : lOutput.Trim());
            }
            return lOutput;
        }

        private static string FormatOptions(string aProjectType, string aLanguage, bool aOverwrite)
        {
            // Empty parts leave extra spaces: type "" with language "en" and no overwrite gives "
            // -lang en ", which Trim makes "-lang en". Gaps inside the string, as in "-type X
            // -overwrite", remain.
            return string.Format("{0} {1} {2}",
                string.IsNullOrEmpty(aProjectType) ? string.Empty : string.Format("-type {0}", aProjectType),
                string.IsNullOrEmpty(aLanguage) ? string.Empty : string.Format("-lang {0}", aLanguage),
                aOverwrite ? "-overwrite" : string.Empty).Trim();
        }

        private static DateTime ParseDate(string aDate)
        {
            DateTime lDate;
            // The return value is ignored. A failed parse leaves lDate at default(DateTime), which
            // is DateTime.MinValue.
            DateTime.TryParse(aDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out lDate);
            return lDate;
        }

        #endregion
    }
}
