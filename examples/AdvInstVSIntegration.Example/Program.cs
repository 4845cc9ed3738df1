// The example: does Visual Studio's part for the extension under Mono, with the service stand-ins of stubs/VsServices.
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstVSIntegration;
using VsServices;

namespace AdvInstVSIntegration.Example
{
    /// <summary>
    /// Loads the package, opens the sample .aiproj through the project factory, adds a new .aip from
    /// the item template, shows the configurations and the aip's data, and converts the sample
    /// .vdproj with command 515. Each step prints its result, or where and why the product's code
    /// stops under Mono; the next step goes on.
    /// </summary>
    public static class Program
    {
        #region Members
        /// <summary>
        /// The site object shared by every step: it supplies the solution, the selection, the
        /// output window and the UI shell that the package talks to, and the end of Main reads what
        /// it collected.
        /// </summary>
        private static VsSite mSite;
        private static AdvInstVSIntegrationPackage mPackage;
        /// <summary>
        /// Stays null when the CreateProject step fails. The fallback step is then skipped, and the
        /// steps that call Provider or Aip throw a NullReferenceException, which Step reports.
        /// </summary>
        private static AdvInstProjectNode mProject;
        #endregion

        public static void Main(string[] aArgs)
        {
            // A fresh folder on each run: the old one is deleted because File.Copy below does not
            // overwrite, and files left by an earlier conversion would otherwise remain.
            string lDir = Path.Combine(Path.GetTempPath(), "advinst-example");
            if (Directory.Exists(lDir))
            {
                Directory.Delete(lDir, true);
            }
            Directory.CreateDirectory(lDir);
            foreach (string lFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample")))
            {
                File.Copy(lFile, Path.Combine(lDir, Path.GetFileName(lFile)));
            }
            Console.WriteLine("Working folder: " + lDir);
            // GetLatestVerExePath returns null when no install root is found, and the line then
            // shows nothing after "Tool: ".
            Console.WriteLine("Tool: " + Selbedex.AdvInstExtUtils.AICommands.AIPathFromRegistry.GetLatestVerExePath());

            mSite = new VsSite(Path.Combine(lDir, "Sample.sln"));
            mPackage = new AdvInstVSIntegrationPackage();
            // SetSite is expected to run the package's Initialize. The step then checks that the
            // convert command ended up in the package's menu command service.
            Step("Load the package (SetSite -> Initialize)", () =>
            {
                ((IVsPackage)mPackage).SetSite(mSite);
                return "convert command 515 registered: " + (ConvertCommand() != null);
            });

            string lAiproj = Path.Combine(lDir, "Sample.aiproj");
            IVsProjectFactory lFactory = new AdvInstProjectFactory(mPackage);
            Step("Ask AdvInstProjectFactory whether it can open Sample.aiproj (CanCreateProject)", () =>
            {
                int lCanCreate;
                // ThrowOnFailure turns a failing HRESULT into an exception, so Step prints it
                // instead of the step going on with an unset lCanCreate.
                ErrorHandler.ThrowOnFailure(lFactory.CanCreateProject(lAiproj, (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, out lCanCreate));
                return "can create: " + lCanCreate;
            });

            Step("Open Sample.aiproj through AdvInstProjectFactory (CreateProject)", () =>
            {
                // The project is requested as IUnknown and the pointer is turned back into the
                // managed object. The cast fails with InvalidCastException if the factory returned
                // something other than an AdvInstProjectNode.
                Guid lIid = VSConstants.IID_IUnknown;
                IntPtr lPtr;
                int lCanceled;
                ErrorHandler.ThrowOnFailure(lFactory.CreateProject(lAiproj, lDir, "Sample",
                    (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE, ref lIid, out lPtr, out lCanceled));
                mProject = (AdvInstProjectNode)Marshal.GetObjectForIUnknown(lPtr);
                // The project is registered in the site's solution so that later steps and
                // services that enumerate the solution can find it.
                mSite.Solution.AddProject(mProject);
                return "project '" + mProject.Caption + "', configurations: " + Configurations();
            });

            Step("Add a new Setup.aip from the item template", () =>
            {
                string lTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "ProjectItems", "AIBaseProject", "Setup.aip");
                return AddAip(VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE, lTemplate);
            });
            // Runs only when the template step left no aip node under the project. HasAip returns
            // false rather than throwing when there is none.
            if (mProject != null && !HasAip())
            {
                Step("Add Setup.aip made by the core's NewProject (the call AddFileFromTemplate makes) as an existing item", () =>
                {
                    string lAip = Path.Combine(lDir, "Setup.aip");
                    // Default language: the options page that OptionsProjectLanguage reads is a DialogPage, which needs WPF.
                    mProject.AdvInstCore.NewProject(lAip, "", "", true);
                    return AddAip(VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, lAip);
                });
            }

            Step("Configurations that the aip's builds produce", () =>
            {
                string lNames = Configurations();
                // The project node's AddConfiguration swallows errors: when none came, the provider's own call tells why.
                if (lNames == "(none)")
                {
                    // The names were read before this call, so the step still prints "(none)". The
                    // call is only there so that a failing HRESULT becomes an exception that Step
                    // reports.
                    ErrorHandler.ThrowOnFailure(Provider().AddCfgsOfCfgName("All", null, 1));
                }
                return lNames;
            });

            Step("The aip's data, read through AdvInstProjectFileNode.Data", () =>
            {
                // Aip throws InvalidOperationException when the project has no aip node, and Step
                // prints that message.
                AIPData lData = Aip().Data;
                return string.Format("product '{0}' {1} by '{2}', builds: {3}", lData.ProductName, lData.ProductVersion,
                    lData.CompanyName, string.Join(", ", lData.Builds.Select(lB => lB.BuildName)));
            });

            Step("Convert SampleSetup.vdproj (context command 515)", () =>
            {
                string lVdproj = Path.Combine(lDir, "SampleSetup.vdproj");
                // The vdproj is wrapped with the vdproj project type, added to the solution, and
                // made the current selection before the command is queried and invoked.
                VsProject lSetup = new VsProject(mSite.Solution, lVdproj, AdvInstProjectOutputsManager.kVdprojProjectType);
                mSite.Solution.AddProject(lSetup.Hierarchy);
                mSite.Selection.Hierarchy = lSetup.Hierarchy;
                // This is null when the package did not register command 515; reading OleStatus
                // then throws, and Step reports the exception.
                OleMenuCommand lCommand = ConvertCommand();
                int lStatus = lCommand.OleStatus; // runs the command's BeforeQueryStatus
                lCommand.Invoke();
                Console.WriteLine("   command visible: {0}; vdproj unloaded: {1}; files now: {2}", lCommand.Visible,
                    mSite.Solution.Unloaded.Contains(lSetup.Hierarchy), string.Join(", ", Directory.GetFiles(lDir).Select(Path.GetFileName)));
                // The command's handler swallows every error; its importer, called alone, tells why it stopped.
                return mSite.Solution.Unloaded.Contains(lSetup.Hierarchy) ? "converted"
                    : "importer alone: " + new AdvInstVdprojImporter(mPackage).Convert(lSetup.Hierarchy);
            });

            Console.WriteLine();
            // After all steps, prints the text each output pane collected and every message the UI
            // shell recorded as shown.
            foreach (VsOutputPane lPane in mSite.OutputWindow.Panes.Values)
            {
                Console.WriteLine("Output pane '" + lPane.Name + "':" + Environment.NewLine + lPane.Text);
            }
            foreach (string lMessage in mSite.UIShell.Shown)
            {
                Console.WriteLine("Message box shown: " + lMessage);
            }
            Console.WriteLine("The example ran to its end.");
        }

        #region Helpers
        /// <summary>
        /// Prints the step's title and its result line. Any exception is reduced to the innermost
        /// cause, the first stack frame in product code, and a guessed reason, so the next step
        /// still runs.
        /// </summary>
        private static void Step(string aTitle, Func<string> aStep)
        {
            Console.WriteLine();
            Console.WriteLine("== " + aTitle);
            try
            {
                Console.WriteLine("   " + aStep());
            }
            catch (Exception lEx)
            {
                // Wrappers such as reflection or COM invocation exceptions are unwound down to the
                // exception that actually started the failure.
                Exception lInner = lEx;
                while (lInner.InnerException != null)
                {
                    lInner = lInner.InnerException;
                }
                // Picks the first frame line containing " Selbedex." or ".Project.". StackTrace is
                // null for an exception that was never thrown, which leaves an empty location
                // here.
                string lAt = (lInner.StackTrace ?? "").Split('\n').FirstOrDefault(lL => lL.Contains(" Selbedex.") || lL.Contains(".Project.")) ?? "";
                Console.WriteLine("   stops: " + lInner.GetType().Name + ": " + lInner.Message);
                // Keeps only the text before the parameter list, so "at Selbedex.A.B (string x)"
                // prints as "at Selbedex.A.B".
                Console.WriteLine("   " + (lAt == "" ? "in the called product method itself" : lAt.Split('(')[0].Trim()));
                string lText = lInner.ToString();
                // The WPF assembly names are tested first, so text mentioning both WPF and MSBuild
                // is reported as WPF.
                Console.WriteLine("   why: " + (lText.Contains("Presentation") || lText.Contains("WindowsBase") || lText.Contains("System.Xaml")
                    ? "WPF does not run under Mono" : lText.Contains("Microsoft.Build") ? "MSBuild does not run under Mono" : "see above"));
            }
        }

        /// <summary>
        /// Returns null when the package's IMenuCommandService is not an OleMenuCommandService, or
        /// when the import command set has no command 515.
        /// </summary>
        private static OleMenuCommand ConvertCommand()
        {
            OleMenuCommandService lService = ((IServiceProvider)mPackage).GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            return lService == null ? null : lService.FindCommand(new CommandID(GuidList.guidAdvancedInstallerImportCmdSet, 515)) as OleMenuCommand;
        }

        /// <summary>
        /// Adds one file named Setup.aip under the project root. The single-element array receives
        /// the add result. The size shown is that of the file the new aip node points to, and Aip
        /// throws if AddItem succeeded but left no aip node.
        /// </summary>
        private static string AddAip(VSADDITEMOPERATION aOperation, string aFile)
        {
            VSADDRESULT[] lResult = new VSADDRESULT[1];
            ErrorHandler.ThrowOnFailure(mProject.AddItem(VSConstants.VSITEMID_ROOT, aOperation, "Setup.aip", 1, new[] { aFile }, IntPtr.Zero, lResult));
            return lResult[0] + ": " + Aip().Url + " (" + new System.IO.FileInfo(Aip().Url).Length + " bytes)";
        }

        /// <summary>
        /// Only the InvalidOperationException from Aip becomes false; any other exception still
        /// propagates to the caller.
        /// </summary>
        private static bool HasAip()
        {
            try
            {
                return Aip() != null;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks only the direct children of the project root and returns the first aip node it
        /// finds, so an aip inside a folder is not found.
        /// </summary>
        private static AdvInstProjectFileNode Aip()
        {
            for (HierarchyNode lNode = mProject.FirstChild; lNode != null; lNode = lNode.NextSibling)
            {
                if (lNode is AdvInstProjectFileNode)
                {
                    return (AdvInstProjectFileNode)lNode;
                }
            }
            throw new InvalidOperationException("The project holds no aip.");
        }

        private static IVsCfgProvider2 Provider()
        {
            IVsCfgProvider lProvider;
            ErrorHandler.ThrowOnFailure(((IVsGetCfgProvider)mProject).GetCfgProvider(out lProvider));
            // The cast throws InvalidCastException when the provider does not implement
            // IVsCfgProvider2.
            return (IVsCfgProvider2)lProvider;
        }

        /// <summary>
        /// Uses the two-call pattern: the first call, with size 0 and a null array, returns only
        /// the count; the second fills an array of that size. For example, a count of 2 gives an
        /// output like "Debug, Release".
        /// </summary>
        private static string Configurations()
        {
            uint[] lCount = new uint[1];
            Provider().GetCfgNames(0, null, lCount);
            string[] lNames = new string[lCount[0]];
            Provider().GetCfgNames(lCount[0], lNames, lCount);
            return lNames.Length == 0 ? "(none)" : string.Join(", ", lNames);
        }
        #endregion
    }
}
