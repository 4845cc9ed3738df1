/*
 * Creates the project nodes for Advanced Installer projects and decides whether a project may be
 * created or opened at all. CanCreateProject first checks that the Advanced Installer executable
 * found through the registry exists and, if not, shows a download prompt modally over the shell;
 * cancelling it stops creation. When an existing file is opened, its targets import is repaired
 * before the base factory decides. CreateProject builds the node, sites it on the package's
 * service provider and only then initializes it.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Internal.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Selbedex.AdvInstExtUtils.AICommands;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Selbedex.AdvInstVSIntegration
{
    [System.Runtime.InteropServices.Guid("840c416c-b8f3-42bc-b0dd-f6bb14c9f8cb")]
    public class AdvInstProjectFactory : ProjectFactory
    {
        public AdvInstProjectFactory(AdvInstVSIntegrationPackage package) :
            base(package)
        {
        }

        protected override ProjectNode CreateProject()
        {
            AdvInstProjectNode project = new AdvInstProjectNode((AdvInstVSIntegrationPackage)this.Package);
            project.SetSite((IOleServiceProvider)((IServiceProvider)this.Package).GetService(typeof(IOleServiceProvider)));
            // In newer versions of ProjectPackage it is expected that the node is initialized after SetSite is invoked.
            project.Initialize();

            return project;
        }

        protected override bool CanCreateProject(string fileName, uint flags)
        {
            string aiExePath = AIPathFromRegistry.GetLatestVerExePath();
            if (!File.Exists(aiExePath))
            {
                IVsUIShell shellService = ((IServiceProvider)this.Package).GetService(typeof(SVsUIShell)) as IVsUIShell;
                // Without the shell service no prompt can be shown, so creation is refused
                // outright.
                if (shellService == null)
                {
                    return false;
                }

                AdvInstDownloadPromptDlg dlg = new AdvInstDownloadPromptDlg(this.Package);
                IntPtr hwnd;
                shellService.GetDialogOwnerHwnd(out hwnd);

                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Modeless shell windows are disabled while the prompt is up and re-enabled in
                // finally, even if ShowModal throws.
                shellService.EnableModeless(0);
                try
                {
                    // A result of 2 from the prompt refuses creation; any other result goes on as
                    // if the executable were present.
                    if (WindowHelper.ShowModal(dlg, hwnd) == 2)
                    {
                        return false;
                    }
                }
                finally
                {
                    shellService.EnableModeless(1);
                }
            }

            // An existing project whose build targets import no longer resolves is repaired
            // before it is opened.
            if ((flags & (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE) != 0)
            {
                new AdvInstProjectUpgrade(fileName, (IServiceProvider)this.Package).UpdateImportTarget();
            }

            return base.CanCreateProject(fileName, flags);
        }

        /// <summary>
        /// AdvInstProjectUpgrade builds the versioned targets folder from this value, e.g.
        /// "...\Advanced Installer 13.6\AdvInstExtTasks.Targets".
        /// </summary>
        public Version GetFactoryVersion() { return new Version("13.6"); }
    }
}
