/*
 * Visual Studio package that registers the Advanced Installer project type, its item templates,
 * the .aip editor with its views, an options page and a property page, and loads both with and
 * without an open solution. The constructor offers an importer service that is created on first
 * request. Initialize starts the logger, adds a solution load listener, registers the project and
 * editor factories after the base initialization and creates the convert command. The package also
 * exposes the project language chosen in the options page and writes messages to its own Output
 * window pane, which is created lazily.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using System.ComponentModel.Design;
using Selbedex.AdvInstProjectEditor;
using System.Runtime.InteropServices;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    [ProvideProjectFactory(typeof(AdvInstProjectFactory),
        "Advanced Installer Project",
        "Advanced Installer Project (*.aiproj);*.aiproj",
        "aiproj",
        "aiproj",
        @"Templates\Projects\AIBaseProject",
        LanguageVsTemplate = "AIProject",
        NewProjectRequireNewFolderVsTemplate = false)]
    [Microsoft.VisualStudio.Shell.DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\10.0")]
    [ProvideAutoLoad(UIContextGuids.NoSolution)]
    [ProvideAutoLoad(UIContextGuids.SolutionExists)]
    [ProvideObject(typeof(AdvInstGeneralPropertyPage))]
    [ProvideOptionPage(typeof(AdvInstOptionsPage), "Advanced Installer Extension", "General", 0, 0, true)]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideMenuResource(1000, 1)]
    [InstalledProductRegistration("#110", "#112", "13.6", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideProjectItem(typeof(AdvInstProjectFactory), "Advanced Installer Project Items", @"Templates\ProjectItems\AIBaseProject", 500)]
    [ProvideEditorExtension(typeof(EditorFactory), ".aip", 100)] //Register the AIP Editor
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.Code_string)] //allowed editor Code view
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.Designer_string)] //allowed editor Designer view
    [ProvideEditorLogicalView(typeof(EditorFactory), VSConstants.LOGVIEWID.TextView_string)] //allowed editor TextView view
    [Guid("634d2762-4905-4843-b74c-649d410524f9")]
    public sealed class AdvInstVSIntegrationPackage : ProjectPackage
    {
        private AdvInstConvertCmd mConvertCmd;
        // Cached Output pane; stays null until AiOutputWindowPane first obtains it from the Output
        // window.
        private IVsOutputWindowPane mAiOuputWindowPane;

        // The logger is set up only in Initialize, so the constructor traces directly.
        public AdvInstVSIntegrationPackage()
        {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
            (this as IServiceContainer).AddService(typeof(SAdvInstImporter),
                new ServiceCreatorCallback(CreateAdvInstServices));
        }

        // The logger is initialized before anything else so the Info calls below can use it.
        protected override void Initialize()
        {
            AdvInstLogger.Initialize((EnvDTE80.DTE2)this.GetService(typeof(EnvDTE.DTE)), this.ToString());

            AdvInstLogger.Info(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "Entering Initialize() of: {0}", this.ToString()));

            SolutionListeners.Add(new AdvInstSolutionLoadListener(this));

            base.Initialize();

            // The factories are registered only after base.Initialize has run.
            base.RegisterProjectFactory(new AdvInstProjectFactory(this));
            base.RegisterEditorFactory(new EditorFactory(this));

            // Create command instances
            mConvertCmd = new AdvInstConvertCmd(this);

            AdvInstLogger.Info(string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "Exit Initialize() of: {0}", this.ToString()));
        }

        // Called by the service container the first time SAdvInstImporter is requested; any other
        // service type yields null.
        private object CreateAdvInstServices(IServiceContainer container, Type serviceType)
        {
            if (typeof(SAdvInstImporter) == serviceType)
            {
                return new AdvInstImporter(this);
            }

            return null;
        }

        public override string ProductUserContext { get { return "AIBaseProj"; } }

        // Reads the options page on every call, so a changed setting is seen at once, and maps the
        // stored value to its short description through AdvInstLangs.
        public string OptionsProjectLanguage
        {
            get
            {
                AdvInstOptionsPage optionsPage = (AdvInstOptionsPage)GetDialogPage(typeof(AdvInstOptionsPage));
                return AdvInstLangs.Instance.GetLangShortDesc(optionsPage.AiProjectLanguage);
            }
        }


        #region IVsOutputWindowPane

        private IVsOutputWindowPane AiOutputWindowPane
        {
            get
            {
                if (mAiOuputWindowPane == null)
                {
                    IVsOutputWindow outWindow = GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
                    if (outWindow != null)
                    {
                        // A fixed GUID identifies the pane, so CreatePane and GetPane address the
                        // same one.
                        Guid guidAiOutputPane = new Guid("daa45c04-efb6-4e5a-a705-23a33d40537d");

                        // The 1 and 0 make the pane initially visible and keep it from being
                        // cleared with the solution.
                        outWindow.CreatePane(ref guidAiOutputPane,
                                             "Advanced Installer",
                                             1,
                                             0);
                        outWindow.GetPane(ref guidAiOutputPane, out mAiOuputWindowPane);
                    }
                }

                // If the Output window service is missing, null is returned and the lookup is
                // tried again on the next access.
                return mAiOuputWindowPane;
            }
        }

        // The pane is activated for each message, and the text is written as given, so callers add
        // any line break themselves.
        public void WriteToOutput(String message)
        {
            IVsOutputWindowPane aiOutputPane = AiOutputWindowPane;
            if (aiOutputPane != null)
            {
                aiOutputPane.Activate();
                aiOutputPane.OutputStringThreadSafe(message);
            }
        }
        #endregion
    }
}
