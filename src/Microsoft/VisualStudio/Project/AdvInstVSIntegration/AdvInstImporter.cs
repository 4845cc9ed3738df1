using System;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstExtUtils;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// Creates an installer project from the package's project template while the template's aip
  /// is imported from another setup project, then records that project's GUID in the new one.
  /// </summary>
  public class AdvInstImporter : IAdvInstImporter
  {
    #region Interface
    /// <summary>
    /// Project property holding, in "B" form, the GUID of the project an installer project was
    /// imported from.
    /// </summary>
    public const string kImportedProjectPropertyName = "ImportedProjectGuid";

    public AdvInstImporter(IServiceProvider aServiceProvider)
    {
      mServiceProvider = aServiceProvider;
    }

    public int ImportProject(IVsHierarchy aProjHierarchy, bool aCreateNewAdvInstProj, string aLocation, string aName)
    {
      IVsSolution aSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
      string aProjFilePath;
      object aProjName;
      Guid aProjGuid;
      ErrorHandler.ThrowOnFailure(aProjHierarchy.GetCanonicalName(VSConstants.VSITEMID_ROOT, out aProjFilePath));
      ErrorHandler.ThrowOnFailure(aProjHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_Name, out aProjName));
      ErrorHandler.ThrowOnFailure(aSolution.GetGuidOfProject(aProjHierarchy, out aProjGuid));

      return ImportProjectFile(aProjFilePath, aProjName as string, aProjGuid, aCreateNewAdvInstProj, aLocation, aName);
    }

    public int ImportProjectFile(string aFileToImport, string aProjectName, Guid aProjectGuid, bool aCreateNewAdvInstProj, string aLocation, string aName)
    {
      IVsSolution aSolution = mServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
      if (aSolution == null)
      {
        return VSConstants.E_UNEXPECTED;
      }

      string aProjLocation = string.IsNullOrEmpty(aLocation) ? Path.GetDirectoryName(aFileToImport) : aLocation;
      string aProjName = string.IsNullOrEmpty(aName)
        ? (string.IsNullOrEmpty(aProjectName) ? Path.GetFileNameWithoutExtension(aFileToImport) : aProjectName) + "_AI"
        : aName;

      // The project template's aip is made by AdvInstProjectNode.AddFileFromTemplate, which asks
      // this service whether to import it from mCurrentFile.
      mCurrentFile = aFileToImport;
      mCreateNewAdvInstProj = aCreateNewAdvInstProj;
      try
      {
        Guid aFactoryGuid = GuidList.guidAdvInstProjectFactory;
        Guid aIid = Guid.Empty;
        IntPtr aProject;
        int aHr = aSolution.CreateProject(ref aFactoryGuid, ProjectTemplatePath, aProjLocation, aProjName,
                                         (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE, ref aIid, out aProject);
        if (aHr != VSConstants.S_OK)
        {
          return aHr;
        }
      }
      finally
      {
        mCurrentFile = null;
        mCreateNewAdvInstProj = false;
      }

      if (aProjectGuid != Guid.Empty)
      {
        MarkImported(aSolution, Path.Combine(aProjLocation, aProjName + ".aiproj"), aProjectGuid);
      }
      return VSConstants.S_OK;
    }

    public bool IsCreateNewAdvInstProj()
    {
      return mCreateNewAdvInstProj;
    }

    public string GetCurrentFile()
    {
      return mCurrentFile;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// The .aiproj of the package's project template.
    /// </summary>
    private static string ProjectTemplatePath
    {
      get
      {
        return Path.Combine(Path.GetDirectoryName(typeof(AdvInstImporter).Assembly.Location),
                            "Templates", "Projects", "AIBaseProject", "AIBaseProject.aiproj");
      }
    }

    /// <summary>
    /// Stores the source project's GUID in the installer project whose file is aProjFile, so the
    /// source is not offered for import again.
    /// </summary>
    private void MarkImported(IVsSolution aSolution, string aProjFile, Guid aProjectGuid)
    {
      IEnumHierarchies aEnumHierarchies;
      Guid aFactoryGuid = GuidList.guidAdvInstProjectFactory;
      uint aFlags = (uint)__VSENUMPROJFLAGS.EPF_ALLINSOLUTION | (uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE;
      ErrorHandler.ThrowOnFailure(aSolution.GetProjectEnum(aFlags, ref aFactoryGuid, out aEnumHierarchies));
      if (aEnumHierarchies == null)
      {
        return;
      }

      IVsHierarchy[] aHierArray = new IVsHierarchy[1];
      uint aFetched;
      while (aEnumHierarchies.Next(1, aHierArray, out aFetched) == VSConstants.S_OK && aFetched == 1)
      {
        string aCanonicalName;
        IVsBuildPropertyStorage aBuildProperty = aHierArray[0] as IVsBuildPropertyStorage;
        if (aBuildProperty != null && aHierArray[0].GetCanonicalName(VSConstants.VSITEMID_ROOT, out aCanonicalName) == VSConstants.S_OK &&
            NativeMethods.IsSamePath(aCanonicalName, aProjFile))
        {
          ErrorHandler.ThrowOnFailure(aBuildProperty.SetPropertyValue(kImportedProjectPropertyName, null,
            (uint)_PersistStorageType.PST_PROJECT_FILE, aProjectGuid.ToString("B")));
        }
      }
    }

    #endregion

    #region Members

    private IServiceProvider mServiceProvider;
    private string mCurrentFile;
    private bool mCreateNewAdvInstProj;
    #endregion
  }
}
