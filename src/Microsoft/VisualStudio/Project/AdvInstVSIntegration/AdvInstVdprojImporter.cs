/*
 * Finds setup projects with the ".vdproj" extension among the solution's unloaded projects and
 * passes them to the importer service. Import handles them in bulk and Convert handles one at a
 * time. Import lists the candidates and drops any already recorded as imported by an existing
 * project of the importer's type. It then lets the user untick entries in AdvInstImportDlg and
 * imports the rest. It returns early when no candidates remain or the dialog is cancelled. Convert
 * imports one hierarchy and then unloads it from the solution.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using System.Collections.Generic;
#pragma warning disable 1591

using HResult = Microsoft.VisualStudio.Project.HResult;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  public class AdvInstVdprojImporter
  {
    #region Interface
    public AdvInstVdprojImporter(IServiceProvider aServiceProvider)
    {
      this.mServiceProvider = aServiceProvider;
      mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
      
      mDTE = mServiceProvider.GetService(typeof(EnvDTE.DTE)) as EnvDTE.DTE;
      mAdvinstImporter = mServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
      
    }

    public int Import()
    {      
      List<IVsHierarchy> aProjectsList;
      ErrorHandler.ThrowOnFailure(DetectVdProjects(out aProjectsList));

      // early exit if there are no vdproj projects      
      if (aProjectsList.Count == 0)
      {
        return VSConstants.S_OK;
      }

      // PromptToImport edits aProjectsList in place through the dialog. Any result other than S_OK
      // ends the import quietly, such as S_FALSE on Cancel or E_INVALIDARG when there is no UI
      // shell.
      if (PromptToImport(ref aProjectsList) != VSConstants.S_OK)
      {
        return VSConstants.S_OK;
      }

      // early exit if no vdproj project was selected for import
      if (aProjectsList.Count == 0)
      {
        return VSConstants.S_OK;
      }

      ErrorHandler.ThrowOnFailure(ImportProjects(aProjectsList));

      return VSConstants.S_OK;
      
    }

    public int Convert(IVsHierarchy aProjHierarchy)
    {
      // The import runs first and the unload second. Because each call throws on failure, a failed
      // import leaves the source project loaded.
      ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProject(aProjHierarchy, true, string.Empty, string.Empty));
      ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement((uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject, aProjHierarchy, 0));
      return VSConstants.S_OK;
    }    

    #endregion

    #region Private Methods

    private int DetectVdProjects(out List<IVsHierarchy> aProjectList)
    {
      aProjectList = new List<IVsHierarchy>();
      IEnumHierarchies aEnumHierarchies = null;
      Guid aGuid = Guid.Empty;
      // With only EPF_UNLOADEDINSOLUTION set, the walk covers unloaded projects. No type filter
      // applies, because EPF_MATCHTYPE is not among the flags.
      uint aFlags = (uint)__VSENUMPROJFLAGS.EPF_UNLOADEDINSOLUTION;
      
      int aHr = mSolution.GetProjectEnum(aFlags, ref aGuid, out aEnumHierarchies);
      if (aHr != VSConstants.S_OK)
      {
        return aHr;
      }
      
      if (aEnumHierarchies == null)
      {//no projects in the solution
        return VSConstants.S_OK;
      }
      
      IVsHierarchy[] aHierArray = new IVsHierarchy[1];
      uint aFetched = 0;

      // Projects are fetched one at a time. The loop ends when Next returns anything but S_OK or
      // fetches nothing.
      while (aEnumHierarchies.Next(1, aHierArray, out aFetched) == VSConstants.S_OK && aFetched == 1)
      {                
        string aCanonicalName;
        aHr = aHierArray[0].GetCanonicalName(VSConstants.VSITEMID_ROOT, out aCanonicalName);
        if (aHr != VSConstants.S_OK)
        {
          return aHr;
        }

        // The comparison is case-sensitive, so a ".VDPROJ" file is not collected.
        if (Path.GetExtension(aCanonicalName) == ".vdproj")
        {
          //confirm this project was not imported already
          if (IsProjectAlreadyImported(aHierArray[0]) != true)
          {
            aProjectList.Add(aHierArray[0]);
          }
        }
      }

      return VSConstants.S_OK;
    }

    private int ImportProjects(List<IVsHierarchy> aProjectList)
    {
      foreach (IVsHierarchy aCurrentProj in aProjectList)
      {        
        string aCanonicalName;
        int aHr = aCurrentProj.GetCanonicalName(VSConstants.VSITEMID_ROOT, out aCanonicalName);
        if (aHr != VSConstants.S_OK)
        {
          return aHr;
        }

        if (Path.GetExtension(aCanonicalName) == ".vdproj")
        {
          mAdvinstImporter.ImportProject(aCurrentProj, true, string.Empty, string.Empty);
        }
      }

      return VSConstants.S_OK;
    }

    private int RemoveProjects(List<IVsHierarchy> aProjectsList)
    {
      foreach (IVsHierarchy aCurrentProj in aProjectsList)
      {
        ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement((uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject, aCurrentProj, 0));        
      }
      return VSConstants.S_OK;
    }

    private int PromptToImport(ref List<IVsHierarchy> aProjectList)
    {
      IVsUIShell uiShell = mServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell;
      if (uiShell == null)
      {
        return VSConstants.E_INVALIDARG;
      }

      var dlg = new AdvInstImportDlg(ref aProjectList, mSolution, uiShell);

      IntPtr owner;
      uiShell.GetDialogOwnerHwnd(out owner);

      dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
      
      // The shell's modeless windows are disabled while the dialog runs. The finally block
      // re-enables them even if ShowModal throws.
      uiShell.EnableModeless(0);
      try
      {
        Microsoft.Internal.VisualStudio.PlatformUI.WindowHelper.ShowModal(dlg, owner);
      }
      finally
      {
        uiShell.EnableModeless(1);
      }

      // Only OK sets DialogResult to true. Any other close returns S_FALSE, which Import treats as
      // nothing to do.
      if (dlg.DialogResult.Value != true)
      {
        return VSConstants.S_FALSE;
      }

      return VSConstants.S_OK;
    }

    private bool? IsProjectAlreadyImported(IVsHierarchy aProject)
    {
      IEnumHierarchies aEnumHierarchies = null;
      Guid aGuidProjFactory = Selbedex.AdvInstExtUtils.GuidList.guidAdvInstProjectFactory;
      // Lists every project in the solution whose type matches the importer's project factory
      // GUID.
      uint aFlags = (uint)__VSENUMPROJFLAGS.EPF_ALLINSOLUTION | (uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE;

      ErrorHandler.ThrowOnFailure(mSolution.GetProjectEnum(aFlags, ref aGuidProjFactory, out aEnumHierarchies));

      if (aEnumHierarchies == null)
      {
        return null;
      }

      Guid aProjId;
      // In "B" format the GUID has braces, for example "{0F8FAD5B-D9CB-469F-A165-70867728950E}".
      // That text is compared with a property stored in each listed project's file.
      ErrorHandler.ThrowOnFailure(mSolution.GetGuidOfProject(aProject, out aProjId));
      
      IVsHierarchy[] aHierArray = new IVsHierarchy[1];
      uint aFetched;
      while (aEnumHierarchies.Next(1, aHierArray, out aFetched) == VSConstants.S_OK && aFetched == 1)
      {
        IVsBuildPropertyStorage aBuildProperty =  aHierArray[0] as IVsBuildPropertyStorage;
        if (aBuildProperty != null)
        {
          //check if this ai project was imported
          string aValue;
          // The property is read from the project file with a null configuration name, so the
          // lookup is not tied to any configuration. A match means that project was imported from
          // aProject.
          ErrorHandler.ThrowOnFailure(aBuildProperty.GetPropertyValue(AdvInstImporter.kImportedProjectPropertyName, null, (uint)_PersistStorageType.PST_PROJECT_FILE, out aValue));
          
          if (aProjId.ToString("B") == aValue)
          {
            return true;
          }
        }
      }
      return false;
    }

    #endregion

    #region Members

    private IServiceProvider mServiceProvider;    
    private IVsSolution mSolution;
    private EnvDTE.DTE mDTE;
    IAdvInstImporter mAdvinstImporter;
    #endregion
  }
}
