// Stand-in for the authoring tool (not the real one): performs the command lines and aic commands of the product's protocol on the .aip XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;

namespace AdvinstTool
{
    /// <summary>
    /// An error the tool reports on stdout with its exit code.
    /// </summary>
    class ToolError : Exception
    {
        public int Code { get; private set; }

        public ToolError(int aCode, string aMessage) : base(aMessage)
        {
            Code = aCode;
        }
    }

    static class Program
    {
        #region Constants

        const string kVersion = "11.2";
        const string kAppFolder = "Application Folder";
        const string kPropsComp = "selbedex.advinst.msicomp.MsiPropsComponent";
        const string kBuildComp = "selbedex.advinst.msicomp.BuildComponent";
        const string kLaunchCondComp = "selbedex.advinst.msicomp.LaunchConditionsComponent";
        const string kFilesComp = "selbedex.advinst.msicomp.MsiFilesComponent";
        const string kDialogsComp = "selbedex.advinst.msicomp.DialogsComponent";
        const string kVsProjectComp = "selbedex.advinst.msicomp.VsProjectComponent";
        const string kRegistryKey = @"SOFTWARE\Selbedex\Advanced Installer\Extension for VS";

        static readonly string[] kMsiTypes = { "simple", "professional", "enterprise", "architect" };
        static readonly string[] kNonMsiTypes = { "msm" };

        static readonly string[][] kLanguages =
        {
            new[] { "English", "en" }, new[] { "French", "fr" }, new[] { "German", "de" }, new[] { "Italian", "it" },
            new[] { "Spanish", "es" }, new[] { "Dutch", "nl" }, new[] { "Japanese", "ja" }, new[] { "Russian", "ru" },
            new[] { "Portuguese (Brazil)", "pt_BR" }, new[] { "Chinese (Simplified)", "zh_CN" }
        };

        // the product properties a source project may carry
        static readonly string[] kImportedProps = { "ProductName", "ProductVersion", "Manufacturer", "ProductCode", "UpgradeCode" };

        #endregion

        /// <summary>
        /// This program's path; under Mono it keeps the backslashes it was started with.
        /// </summary>
        static string SelfPath
        {
            get { return Assembly.GetEntryAssembly().Location.Replace('\\', '/'); }
        }

        static int Main(string[] aArgs)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            try
            {
                string lSelf = Path.GetFileName(SelfPath);
                if (string.Equals(lSelf, "advinst.exe", StringComparison.OrdinalIgnoreCase))
                {
                    // Run under the name advinst.exe, the stub opens no window. It only loads the
                    // aip, which checks its root element, and appends the full path and the -view
                    // value to gui-opened.log, whereas the tool it imitates shows the project in
                    // its editor.
                    OpenInGui(aArgs);
                    return 0;
                }

                switch (aArgs.Length == 0 ? string.Empty : aArgs[0].ToLowerInvariant())
                {
                    case "/newproject":
                        Save(NewProject(Arg(aArgs, 1), Option(aArgs, "-type"), Option(aArgs, "-lang"), HasFlag(aArgs, "-overwrite")), Arg(aArgs, 1));
                        break;
                    case "/newprojectimport":
                        NewProjectImport(aArgs);
                        break;
                    case "/list":
                        if (Option(aArgs, "-option") != "langs")
                            throw new ToolError(1, "Unknown list option.");
                        Console.WriteLine(new XElement("Languages", kLanguages.Select(l =>
                            new XElement("Language", new XAttribute("LongDesc", l[0]), new XAttribute("ShortDesc", l[1])))));
                        break;
                    case "/execute":
                        Execute(Arg(aArgs, 1), Arg(aArgs, 2));
                        break;
                    case "/registerstandin":
                        RegisterStandIn();
                        break;
                    default:
                        throw new ToolError(1, "Unknown command line: " + string.Join(" ", aArgs));
                }
                return 0;
            }
            catch (ToolError e)
            {
                Console.WriteLine(e.Message);
                return e.Code;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException || e is FormatException)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        #region Command lines

        static XDocument NewProject(string aAipPath, string aType, string aLang, bool aOverwrite)
        {
            if (File.Exists(aAipPath) && !aOverwrite)
                throw new ToolError(1, "The project already exists: " + aAipPath);

            string lType = aType ?? "simple";
            string lLang = aLang ?? "en";
            if (!kMsiTypes.Contains(lType) && !kNonMsiTypes.Contains(lType))
                throw new ToolError(1, "Unknown project type: " + lType);
            if (!kLanguages.Any(l => l[1] == lLang))
                throw new ToolError(1, "Unknown language: " + lLang);

            // The new project holds only the root element, the five product properties, one build
            // and, for MSI types, two dialog sequences, while a project made by the imitated tool
            // carries many more components.
            XDocument lDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("DOCUMENT", new XAttribute("Type", "Advanced Installer"), new XAttribute("CreateVersion", kVersion),
                    new XAttribute("version", kVersion), new XAttribute("Modules", lType), new XAttribute("RootPath", "."),
                    new XAttribute("Language", lLang)));

            SetProperty(lDoc, "ProductName", Path.GetFileNameWithoutExtension(aAipPath));
            SetProperty(lDoc, "ProductVersion", "1.0.0");
            SetProperty(lDoc, "Manufacturer", "Your Company");
            SetProperty(lDoc, "ProductCode", Guid.NewGuid().ToString("B").ToUpperInvariant());
            SetProperty(lDoc, "UpgradeCode", Guid.NewGuid().ToString("B").ToUpperInvariant());
            AddRow(lDoc, kBuildComp, "BuildName", "DefaultBuild", "AppDir", @"[ProgramFilesFolder][Manufacturer]\[ProductName]",
                "ShortcutDir", "[ProgramMenuFolder][ProductName]");
            if (kMsiTypes.Contains(lType))
            {
                AddRow(lDoc, kDialogsComp, "Sequence", "FirstInstall", "Dialogs", "WelcomeDlg;FolderDlg;VerifyReadyDlg;ProgressDlg;ExitDialog");
                AddRow(lDoc, kDialogsComp, "Sequence", "Maintenance", "Dialogs", "MaintenanceWelcomeDlg;MaintenanceTypeDlg;VerifyReadyDlg;ProgressDlg;ExitDialog");
            }
            return lDoc;
        }

        static void NewProjectImport(string[] aArgs)
        {
            string lSource = Option(aArgs, "-source");
            string lAipPath = Option(aArgs, "-project");
            if (lSource == null || lAipPath == null)
                throw new ToolError(1, "Both -source and -project are needed.");
            if (!File.Exists(lSource))
                throw new ToolError(1, "The source file was not found: " + lSource);

            XDocument lDoc = NewProject(lAipPath, Option(aArgs, "-type"), Option(aArgs, "-lang"), HasFlag(aArgs, "-overwrite"));
            switch (Path.GetExtension(lSource).ToLowerInvariant())
            {
                case ".aip":
                    lDoc = LoadAip(lSource);
                    break;
                case ".vdproj":
                    ImportVdproj(lDoc, lSource);
                    break;
                case ".wixproj":
                    ImportWixproj(lDoc, lSource);
                    break;
                case ".isproj":
                    ImportIsproj(lDoc, lSource);
                    break;
                default:
                    throw new ToolError(1, "Cannot import this kind of file: " + lSource);
            }
            Save(lDoc, lAipPath);
        }

        /// <summary>
        /// vdproj lines read "Key" = "8:value"; a file is a SourcePath followed by its TargetName.
        /// </summary>
        static void ImportVdproj(XDocument aDoc, string aSource)
        {
            var lImportedKeys = new HashSet<string>();
            string lFileSource = null;
            foreach (string lLine in File.ReadLines(aSource))
            {
                Match lMatch = Regex.Match(lLine, "^\\s*\"(\\w+)\"\\s*=\\s*\"\\d+:(.*)\"\\s*$");
                if (!lMatch.Success)
                    continue;

                string lKey = lMatch.Groups[1].Value;
                string lValue = lMatch.Groups[2].Value.Replace(@"\\", @"\");
                if (kImportedProps.Contains(lKey) && lImportedKeys.Add(lKey))
                    SetProperty(aDoc, lKey, lValue);
                else if (lKey == "SourcePath")
                    lFileSource = lValue;
                else if (lKey == "TargetName" && !string.IsNullOrEmpty(lFileSource) && lValue.Length > 0)
                {
                    AddRow(aDoc, kFilesComp, "Folder", kAppFolder, "Name", lValue, "SourcePath", ResolvePath(aSource, lFileSource));
                    lFileSource = null;
                }
            }
        }

        static void ImportWixproj(XDocument aDoc, string aSource)
        {
            foreach (XElement lCompile in XDocument.Load(aSource).Descendants().Where(e => e.Name.LocalName == "Compile"))
            {
                string lWxs = ResolvePath(aSource, (string)lCompile.Attribute("Include") ?? string.Empty);
                if (!lWxs.EndsWith(".wxs", StringComparison.OrdinalIgnoreCase) || !File.Exists(lWxs))
                    continue;

                XDocument lWix = XDocument.Load(lWxs);
                XElement lProduct = lWix.Descendants().FirstOrDefault(e => e.Name.LocalName == "Product");
                if (lProduct != null)
                {
                    string[][] lMap = { new[] { "Name", "ProductName" }, new[] { "Version", "ProductVersion" },
                        new[] { "Manufacturer", "Manufacturer" }, new[] { "Id", "ProductCode" }, new[] { "UpgradeCode", "UpgradeCode" } };
                    foreach (string[] lPair in lMap)
                    {
                        string lValue = (string)lProduct.Attribute(lPair[0]);
                        if (!string.IsNullOrEmpty(lValue) && lValue != "*")
                            SetProperty(aDoc, lPair[1], lValue);
                    }
                }
                foreach (XElement lFile in lWix.Descendants().Where(e => e.Name.LocalName == "File" && e.Attribute("Source") != null))
                {
                    string lFileSource = (string)lFile.Attribute("Source");
                    AddRow(aDoc, kFilesComp, "Folder", kAppFolder, "Name", (string)lFile.Attribute("Name") ?? FileName(lFileSource),
                        "SourcePath", ResolvePath(lWxs, lFileSource));
                }
            }
        }

        /// <summary>
        /// Reads the Property table of each InstallShield project the isproj names (XML form only).
        /// </summary>
        static void ImportIsproj(XDocument aDoc, string aSource)
        {
            foreach (XElement lItem in XDocument.Load(aSource).Descendants().Where(e => e.Name.LocalName == "InstallShieldProject"))
            {
                string lInclude = ((string)lItem.Attribute("Include") ?? string.Empty).Replace("$(MSBuildProjectDirectory)", ".");
                string lIsm = ResolvePath(aSource, lInclude);
                if (!File.Exists(lIsm))
                    continue;

                XDocument lIsmDoc;
                try
                {
                    lIsmDoc = XDocument.Load(lIsm);
                }
                catch (XmlException)
                {
                    continue;
                }

                var lRows = from t in lIsmDoc.Descendants("table")
                            where (string)t.Attribute("name") == "Property"
                            from r in t.Elements("row")
                            select r.Elements("td").Select(d => d.Value).ToArray();
                foreach (string[] lRow in lRows.Where(r => r.Length >= 2 && kImportedProps.Contains(r[0])))
                    SetProperty(aDoc, lRow[0], lRow[1]);
            }
        }

        /// <summary>
        /// The GUI launcher: records which aip it opened, at which view, in gui-opened.log beside itself.
        /// </summary>
        static void OpenInGui(string[] aArgs)
        {
            string lAipPath = Arg(aArgs, 0);
            LoadAip(lAipPath);
            string lLog = Path.Combine(Path.GetDirectoryName(SelfPath), "gui-opened.log");
            File.AppendAllText(lLog, string.Format("{0}|{1}{2}", Path.GetFullPath(lAipPath), Option(aArgs, "-view") ?? string.Empty, Environment.NewLine));
        }

        /// <summary>
        /// Points the product at this installation (the root two folders above this program).
        /// </summary>
        static void RegisterStandIn()
        {
            string lRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SelfPath), "..", ".."));
            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(kRegistryKey))
            {
                lKey.SetValue("InstallRoot", lRoot.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            }
            Console.WriteLine("InstallRoot = " + lRoot);
        }

        #endregion

        #region aic commands

        /// <summary>
        /// Echoes each command, then prints its result; the aip is written only by Save.
        /// </summary>
        static void Execute(string aAipPath, string aAicPath)
        {
            XDocument lDoc = LoadAip(aAipPath);

            foreach (string lLine in File.ReadAllLines(aAicPath))
            {
                if (lLine.Trim().Length == 0 || lLine.StartsWith(";") || lLine.Trim() == "IsVsixCmd")
                    continue;

                Console.WriteLine(lLine);
                string[] lTokens = Tokenize(lLine);
                switch (lTokens[0])
                {
                    case "IsMsiPackage":
                        string lModules = (string)lDoc.Root.Attribute("Modules") ?? "simple";
                        Console.WriteLine(kNonMsiTypes.Contains(lModules) ? lModules : "1");
                        break;
                    case "GetLicInfo":
                        Console.WriteLine("<License LicensedTo=\"\" LicenseType=\"None\" RegDate=\"\" MpEnds=\"\" />");
                        break;
                    case "GetProperty":
                        XElement lProp = Rows(lDoc, kPropsComp).FirstOrDefault(r => (string)r.Attribute("Property") == Option(lTokens, "-name"));
                        Console.WriteLine(lProp == null ? string.Empty : (string)lProp.Attribute("Value"));
                        break;
                    case "SetProperty":
                        SetProperty(lDoc, Required(lTokens, "-name"), Required(lTokens, "-value"));
                        break;
                    case "ListBuilds":
                        foreach (XElement lBuild in Rows(lDoc, kBuildComp))
                            Console.WriteLine("{0}|{1}|{2}", (string)lBuild.Attribute("BuildName"), (string)lBuild.Attribute("AppDir"), (string)lBuild.Attribute("ShortcutDir"));
                        break;
                    case "ListLaunchConditions":
                        string lBuildName = Required(lTokens, "-build");
                        foreach (XElement lCond in Rows(lDoc, kLaunchCondComp).Where(r => string.IsNullOrEmpty((string)r.Attribute("BuildName")) || (string)r.Attribute("BuildName") == lBuildName))
                            Console.WriteLine("{0}|{1}", (string)lCond.Attribute("Type"), (string)lCond.Attribute("Condition"));
                        break;
                    case "ListFiles":
                        ListFiles(lDoc, aAipPath);
                        break;
                    case "ListDialogs":
                        foreach (XElement lSequence in Rows(lDoc, kDialogsComp))
                            Console.WriteLine("{0}|{1}", (string)lSequence.Attribute("Sequence"), (string)lSequence.Attribute("Dialogs"));
                        break;
                    case "AddVsOutputGroup":
                        RemoveVsOutputGroup(lDoc, Required(lTokens, "-project_id"), Required(lTokens, "-output_group"));
                        AddRow(lDoc, kVsProjectComp, "ProjectId", Required(lTokens, "-project_id"), "ProjectName", Required(lTokens, "-project_name"),
                            "OutputGroup", Required(lTokens, "-output_group"), "Solution", Option(lTokens, "-solution") ?? string.Empty,
                            "Outputs", Option(lTokens, "-outputs") ?? string.Empty);
                        break;
                    case "RemVsOutputGroup":
                        RemoveVsOutputGroup(lDoc, Required(lTokens, "-project_id"), Required(lTokens, "-output_group"));
                        break;
                    case "Save":
                        Save(lDoc, aAipPath);
                        break;
                    default:
                        throw new ToolError(2, "Unknown command: " + lLine);
                }
            }
        }

        /// <summary>
        /// The aip's files, then the files of its VS output rows, which install in the Application Folder.
        /// </summary>
        static void ListFiles(XDocument aDoc, string aAipPath)
        {
            foreach (XElement lFile in Rows(aDoc, kFilesComp))
                Console.WriteLine("{0}|{1}|{2}|||", ((string)lFile.Attribute("Folder")).Replace('\\', Path.DirectorySeparatorChar),
                    (string)lFile.Attribute("Name"), ResolvePath(aAipPath, (string)lFile.Attribute("SourcePath")));

            foreach (XElement lRow in Rows(aDoc, kVsProjectComp))
                foreach (string lOutput in ((string)lRow.Attribute("Outputs") ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    Console.WriteLine("{0}|{1}|{2}|{3}|{4}|{5}", kAppFolder, FileName(lOutput), lOutput,
                        (string)lRow.Attribute("ProjectId"), (string)lRow.Attribute("ProjectName"), (string)lRow.Attribute("OutputGroup"));
        }

        static void RemoveVsOutputGroup(XDocument aDoc, string aProjectId, string aOutputGroup)
        {
            Guid lId = new Guid(aProjectId);
            Rows(aDoc, kVsProjectComp).Where(r => new Guid((string)r.Attribute("ProjectId")) == lId
                && (string)r.Attribute("OutputGroup") == aOutputGroup).ToList().ForEach(r => r.Remove());
        }

        #endregion

        #region The aip file

        static XDocument LoadAip(string aAipPath)
        {
            if (!File.Exists(aAipPath))
                throw new ToolError(1, "The project was not found: " + aAipPath);

            XDocument lDoc = XDocument.Load(aAipPath);
            if (lDoc.Root.Name != "DOCUMENT" || (string)lDoc.Root.Attribute("Type") != "Advanced Installer")
                throw new ToolError(1, "Not an Advanced Installer project: " + aAipPath);
            return lDoc;
        }

        static void Save(XDocument aDoc, string aAipPath)
        {
            aDoc.Save(aAipPath);
        }

        static IEnumerable<XElement> Rows(XDocument aDoc, string aComponent)
        {
            return aDoc.Root.Elements("COMPONENT").Where(c => (string)c.Attribute("cid") == aComponent).Elements("ROW");
        }

        static XElement Component(XDocument aDoc, string aComponent)
        {
            XElement lComp = aDoc.Root.Elements("COMPONENT").FirstOrDefault(c => (string)c.Attribute("cid") == aComponent);
            if (lComp == null)
            {
                lComp = new XElement("COMPONENT", new XAttribute("cid", aComponent));
                aDoc.Root.Add(lComp);
            }
            return lComp;
        }

        /// <summary>
        /// Adds a ROW with the given attribute name / value pairs.
        /// </summary>
        static void AddRow(XDocument aDoc, string aComponent, params string[] aPairs)
        {
            XElement lRow = new XElement("ROW");
            for (int i = 0; i + 1 < aPairs.Length; i += 2)
                lRow.SetAttributeValue(aPairs[i], aPairs[i + 1]);
            Component(aDoc, aComponent).Add(lRow);
        }

        static void SetProperty(XDocument aDoc, string aName, string aValue)
        {
            XElement lRow = Rows(aDoc, kPropsComp).FirstOrDefault(r => (string)r.Attribute("Property") == aName);
            if (lRow == null)
                AddRow(aDoc, kPropsComp, "Property", aName, "Value", aValue);
            else
                lRow.SetAttributeValue("Value", aValue);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A path written with \ or / made absolute against the folder of aRelativeTo.
        /// </summary>
        static string ResolvePath(string aRelativeTo, string aPath)
        {
            string lPath = aPath.Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(aRelativeTo)), lPath));
        }

        static string FileName(string aPath)
        {
            return Path.GetFileName(aPath.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Splits a command line at blanks; "..." keeps blanks and "" in it is a literal quote.
        /// </summary>
        static string[] Tokenize(string aLine)
        {
            var lTokens = new List<string>();
            int i = 0;
            while (i < aLine.Length)
            {
                if (char.IsWhiteSpace(aLine[i]))
                {
                    i++;
                    continue;
                }

                var lToken = new StringBuilder();
                if (aLine[i] == '"')
                {
                    for (i++; i < aLine.Length; i++)
                    {
                        if (aLine[i] == '"' && i + 1 < aLine.Length && aLine[i + 1] == '"')
                            lToken.Append(aLine[++i]);
                        else if (aLine[i] == '"')
                            break;
                        else
                            lToken.Append(aLine[i]);
                    }
                    i++;
                }
                else
                {
                    for (; i < aLine.Length && !char.IsWhiteSpace(aLine[i]); i++)
                        lToken.Append(aLine[i]);
                }
                lTokens.Add(lToken.ToString());
            }
            return lTokens.ToArray();
        }

        static string Arg(string[] aArgs, int aIndex)
        {
            if (aIndex >= aArgs.Length)
                throw new ToolError(1, "Missing argument.");
            return aArgs[aIndex];
        }

        static string Option(string[] aArgs, string aName)
        {
            int lIndex = Array.FindIndex(aArgs, a => string.Equals(a, aName, StringComparison.OrdinalIgnoreCase));
            return (lIndex < 0 || lIndex + 1 >= aArgs.Length) ? null : aArgs[lIndex + 1];
        }

        static string Required(string[] aArgs, string aName)
        {
            string lValue = Option(aArgs, aName);
            if (lValue == null)
                throw new ToolError(2, "Missing option " + aName);
            return lValue;
        }

        static bool HasFlag(string[] aArgs, string aName)
        {
            return aArgs.Any(a => string.Equals(a, aName, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
