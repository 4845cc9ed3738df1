using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// The package's importer service: makes an installer project from another setup project.
  /// </summary>
  [Guid("0f4a8f0e-3c6b-4b8e-9d54-2b7f6f0c9a11")]
  [ComVisible(true)]
  public interface IAdvInstImporter
  {
    /// <summary>
    /// Imports the project file of aProjHierarchy, named and identified as that project.
    /// </summary>
    int ImportProject(IVsHierarchy aProjHierarchy, bool aCreateNewAdvInstProj, string aLocation, string aName);

    /// <summary>
    /// Creates an installer project in the solution whose aip is imported from aFileToImport when
    /// aCreateNewAdvInstProj is set (else a new empty aip). An empty location or name stands for
    /// the folder of aFileToImport and aProjectName followed by "_AI".
    /// </summary>
    int ImportProjectFile(string aFileToImport, string aProjectName, Guid aProjectGuid, bool aCreateNewAdvInstProj, string aLocation, string aName);

    /// <summary>
    /// True while an import creates its project, so the project's template aip is imported.
    /// </summary>
    bool IsCreateNewAdvInstProj();

    /// <summary>
    /// The file being imported.
    /// </summary>
    string GetCurrentFile();
  }

  /// <summary>
  /// Service type under which the package offers IAdvInstImporter.
  /// </summary>
  [Guid("6d3b1c52-8e0f-4a8b-a2f1-5c9d7e4b3a20")]
  public interface SAdvInstImporter
  {
  }
}
