/*
 * Converts one setup project through the importer service and then unloads the original. Convert
 * takes the project file path from the hierarchy, changes its extension to "isl", and passes that
 * path and the project's name to the importer. Last, it closes the source project with the unload
 * option. Each step throws on a failing HRESULT, so a failed import leaves the source project
 * loaded.
 */
using Selbedex.AdvInstExtUtils;

using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using HResult = Microsoft.VisualStudio.Project.HResult;

using Microsoft.VisualStudio.Shell.Interop;
using MSBuild = Microsoft.Build.Evaluation;
using Microsoft.Internal.VisualStudio.PlatformUI;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  public class AdvInstIsprojImporter
  {
    #region Interface
    public AdvInstIsprojImporter(IServiceProvider aServiceProvider)
    {
      this.mServiceProvider = aServiceProvider;
      // Both services are looked up once, here; if a lookup fails, the field stays null.
      this.mAdvinstImporter = mServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
      this.mSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
    }    
    #endregion

    public int Convert(IVsHierarchy aProjHierarchy)
    {
      string aProjFilePath = string.Empty;
      ErrorHandler.ThrowOnFailure(aProjHierarchy.GetCanonicalName(VSConstants.VSITEMID_ROOT, out aProjFilePath));
      // Example: Setup.isproj becomes Setup.isl in the same folder.
      string aSetupProjFilePath = Path.ChangeExtension(aProjFilePath, "isl");

      object aProjName = null;
      ErrorHandler.ThrowOnFailure(aProjHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, kSourcePropertyId, out aProjName));
      ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProjectFile(aSetupProjFilePath, aProjName as string, Guid.Empty, true, String.Empty, String.Empty));
        
      ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement((uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject, aProjHierarchy, 0));
      
      return VSConstants.S_OK;
    }
    #region Members
    private const int kSourcePropertyId = (int)__VSHPROPID.VSHPROPID_Name;
    IServiceProvider mServiceProvider;
    IAdvInstImporter mAdvinstImporter;
    IVsSolution mSolution;
    #endregion
  }
}
