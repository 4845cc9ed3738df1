/*
 * Registers one menu command that converts the setup project selected in Solution Explorer, using
 * an importer chosen by the project's kind. Init adds the command to the menu command service and
 * hooks BeforeQueryStatus. Before the menu is shown, that hook makes the command visible only when
 * the selection is a project root that AdvInstProjectOutputsManager.CanImportProject accepts. When
 * the command is invoked, OnConvertToAiProj reads the selection again and compares its kind GUID
 * with three type constants. It then passes the hierarchy to the matching importer and logs any
 * exception instead of letting it escape.
 */
using Selbedex.AdvInstExtUtils;

using MSHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.Text;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  public class AdvInstConvertCmd
  {
    #region Interface
    public AdvInstConvertCmd(IServiceProvider aServiceProvider)
    {
      this.mServiceProvider = aServiceProvider;
      Init();      
    }
    #endregion

    #region Event handling

    /// <summary>
    /// All exceptions, including the one for an unsupported kind, end here and are logged, so the
    /// handler never throws into the shell.
    /// </summary>
    private void OnConvertToAiProj(object sender, EventArgs e)
    {
      try
      {
        OleMenuCommand aMenuCommand = sender as OleMenuCommand;
        if (aMenuCommand == null)
        {
          return;
        }

        // The status query stores nothing, so the selection is read again here. A null result, for
        // example when an item below the project root is selected, ends the call.
        MSHierarchy SelectedProject = GetSelectedProject();
        if (SelectedProject == null)
        {
          return;
        }

        Guid aProjKind = AdvInstAutomationUtil.GetProjectKind(SelectedProject);
        if (AdvInstProjectOutputsManager.kVdprojProjectType == aProjKind)
        {
          AdvInstVdprojImporter importer = new AdvInstVdprojImporter(mServiceProvider);
          importer.Convert(SelectedProject);

        }
        else if (AdvInstProjectOutputsManager.kIsprojProjectType == aProjKind)
        {
          AdvInstIsprojImporter importer = new AdvInstIsprojImporter(mServiceProvider);
          importer.Convert(SelectedProject);
        }
        else if (AdvInstProjectOutputsManager.kWixprojProjectType == aProjKind)
        {
          AdvInstWixprojImporter importer = new AdvInstWixprojImporter(mServiceProvider);
          importer.Convert(SelectedProject);
        }
        else
        {
          // This is thrown only so that the catch below logs its message.
          throw new ApplicationException("Cannot import project. Kind: " + aProjKind.ToString());
        }
      }
      catch (Exception ex)
      {
        AdvInstLogger.Error(ex.Message, ex.StackTrace);
      }
    }

    private void OnBeforeQueryStatus(object sender, EventArgs e)
    {
      OleMenuCommand aMenuCommand = sender as OleMenuCommand;
      if (aMenuCommand == null)
      {
        return;
      }

      bool FlagShowCommand = ShouldShowCommand();
      aMenuCommand.Visible = FlagShowCommand;
      aMenuCommand.Supported = FlagShowCommand;
    }

    #endregion

    #region Methods

    private void Init()
    {
      // If this service is missing or is not an OleMenuCommandService, the command is never
      // registered and the menu item never appears.
      OleMenuCommandService aCommandService = mServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
      if (aCommandService == null)
      {
        return;
      }

      // The command-set GUID and this id must match the ones declared for the menu item, or
      // neither handler is ever called.
      CommandID aMenuCmdConvertId = new CommandID(GuidList.guidAdvancedInstallerImportCmdSet, 515);
      OleMenuCommand aMenuCmdConvert = new OleMenuCommand(OnConvertToAiProj, aMenuCmdConvertId);
      aMenuCmdConvert.BeforeQueryStatus += OnBeforeQueryStatus;
      aCommandService.AddCommand(aMenuCmdConvert);
      
    }

    private bool ShouldShowCommand()
    {
      MSHierarchy SelectedProject = GetSelectedProject();
      if (SelectedProject == null)
      {
        return false;
      }

      return AdvInstProjectOutputsManager.CanImportProject(SelectedProject);
    }

    private MSHierarchy GetSelectedProject()
    {
      MSHierarchy prjHierContext = null;
      IVsMonitorSelection vsMonitorSelection = mServiceProvider.GetService(typeof(IVsMonitorSelection)) as IVsMonitorSelection;
      if (vsMonitorSelection == null)
      {
        // Here a missing selection service throws. In OnConvertToAiProj the exception is caught
        // and logged, but in the status query it propagates to the caller.
        throw new InvalidOperationException();
      }

      IntPtr hierarchyPtr = IntPtr.Zero;
      IntPtr selectionContainerPtr = IntPtr.Zero;
      try
      {

        uint projectItemId;
        IVsMultiItemSelect multiItemSelect = null;
        // GetCurrentSelection returns COM pointers with a reference already added. The finally
        // block releases both, so each call leaves the reference counts as they were.
        ErrorHandler.ThrowOnFailure(vsMonitorSelection.GetCurrentSelection(out hierarchyPtr, out projectItemId, out multiItemSelect, out selectionContainerPtr));
        // VSITEMID_NIL or a zero hierarchy pointer means nothing usable is selected. Only
        // VSITEMID_ROOT, the project node itself, produces a result; a file or folder inside a
        // project gives null.
        if (projectItemId != VSConstants.VSITEMID_NIL && hierarchyPtr != IntPtr.Zero)
        {
          IVsHierarchy selectedHierarchy = Marshal.GetObjectForIUnknown(hierarchyPtr) as IVsHierarchy;
          if (projectItemId == VSConstants.VSITEMID_ROOT)
          {
            //project node
            prjHierContext = selectedHierarchy;
          }
        }
      }
      finally
      {
        if (hierarchyPtr != IntPtr.Zero)
        {
          Marshal.Release(hierarchyPtr);
        }
        if (selectionContainerPtr != IntPtr.Zero)
        {
          Marshal.Release(selectionContainerPtr);
        }
      }

      return prjHierContext;
    }

    #endregion

    #region Members

    IServiceProvider mServiceProvider;

    #endregion
  }
}
