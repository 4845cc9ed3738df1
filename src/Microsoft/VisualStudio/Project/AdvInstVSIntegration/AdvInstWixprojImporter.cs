using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// Converts a WiX setup project: its .wixproj is imported into a new installer project, then
  /// the source project is unloaded.
  /// </summary>
  public class AdvInstWixprojImporter
  {
    #region Interface
    public AdvInstWixprojImporter(IServiceProvider aServiceProvider)
    {
      mAdvinstImporter = aServiceProvider.GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;
      mSolution = aServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
    }

    public int Convert(IVsHierarchy aProjHierarchy)
    {
      ErrorHandler.ThrowOnFailure(mAdvinstImporter.ImportProject(aProjHierarchy, true, string.Empty, string.Empty));
      ErrorHandler.ThrowOnFailure(mSolution.CloseSolutionElement((uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject, aProjHierarchy, 0));
      return VSConstants.S_OK;
    }
    #endregion

    #region Members
    IAdvInstImporter mAdvinstImporter;
    IVsSolution mSolution;
    #endregion
  }
}
