// Stand-in for the MPF project framework: the automation objects (EnvDTE / VSLangProj) of a project.
using System;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

namespace Microsoft.VisualStudio.Project.Automation
{
  // The EnvDTE.Project of a project node; what a project system of this kind has no use for throws.
  [ComVisible(true)]
  public class OAProject : EnvDTE.Project
  {
    public OAProject(ProjectNode aProject) { Project = aProject; }

    public ProjectNode Project { get; private set; }

    public string Name { get { return Project.Caption; } set { throw new NotImplementedException(); } }
    public string FileName => Project.FileName;
    public string FullName => Project.FileName;
    public string Kind => Project.ProjectGuid.ToString("B");
    public DTE DTE => (DTE)Project.GetService(typeof(DTE));
    public object Object => Project;
    public bool IsDirty { get { return Project.IsProjectFileDirty; } set { Project.SetProjectFileDirty(value); } }
    public bool Saved { get { return !IsDirty; } set { IsDirty = !value; } }

    public string UniqueName
    {
      get
      {
        IVsSolution lSolution = Project.GetService(typeof(SVsSolution)) as IVsSolution;
        string lName;
        return lSolution != null && lSolution.GetUniqueNameOfProject(Project, out lName) == VSConstants.S_OK ? lName : Project.FileName;
      }
    }

    public void Save(string aFileName = "") { ErrorHandler.ThrowOnFailure(Project.Save(aFileName, 1, 0)); }

    public void SaveAs(string aNewFileName) { Save(aNewFileName); }

    /// <summary>
    /// Collection, ProjectItems, Properties, ConfigurationManager and the other members from here
    /// down throw NotImplementedException in this stub, whereas MPF's OAProject answers
    /// ProjectItems and Properties with live automation collections of the project.
    /// </summary>
    public Projects Collection => throw new NotImplementedException();
    public ProjectItems ProjectItems => throw new NotImplementedException();
    public Properties Properties => throw new NotImplementedException();
    public object ExtenderNames => throw new NotImplementedException();
    public string ExtenderCATID => throw new NotImplementedException();
    public ConfigurationManager ConfigurationManager => throw new NotImplementedException();
    public Globals Globals => throw new NotImplementedException();
    public ProjectItem ParentProjectItem => throw new NotImplementedException();
    public CodeModel CodeModel => throw new NotImplementedException();
    public object get_Extender(string aExtenderName) => throw new NotImplementedException();
    public void Delete() => throw new NotImplementedException();
  }

  // The VSLangProj.VSProject of a project node: its project and DTE.
  [ComVisible(true)]
  public class OAVSProject : VSProject
  {
    private readonly ProjectNode mProject;

    public OAVSProject(ProjectNode aProject) { mProject = aProject; }

    public EnvDTE.Project Project => (EnvDTE.Project)mProject.GetAutomationObject();
    public DTE DTE => (DTE)mProject.GetService(typeof(DTE));
    /// <summary>
    /// References and the members below throw NotImplementedException in this stub, whereas MPF's
    /// OAVSProject returns the collection of the project's references here.
    /// </summary>
    public References References => throw new NotImplementedException();
    public BuildManager BuildManager => throw new NotImplementedException();
    public ProjectItem WebReferencesFolder => throw new NotImplementedException();
    public string TemplatePath => throw new NotImplementedException();
    public VSProjectEvents Events => throw new NotImplementedException();
    public Imports Imports => throw new NotImplementedException();
    public bool WorkOffline { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public ProjectItem CreateWebReferencesFolder() => throw new NotImplementedException();
    public ProjectItem AddWebReference(string aUrl) => throw new NotImplementedException();
    public void Refresh() => throw new NotImplementedException();
    public void CopyProject(string aDestFolder, string aDestUncPath, prjCopyProjectOption aCopyProjectOption, string aUsername, string aPassword) => throw new NotImplementedException();
    public void Exec(prjExecCommand aCommand, int aSuppressUI, object aIn, out object aOut) => throw new NotImplementedException();
    public void GenerateKeyPairFiles(string aPublicPrivateFile, string aPublicOnlyFile = "0") => throw new NotImplementedException();
    public string GetUniqueFilename(object aDispatch, string aRoot, string aDesiredExt) => throw new NotImplementedException();
  }

  // The VSLangProj.Reference of a project reference: its name, path and source project.
  [ComVisible(true)]
  public class OAProjectReference : Reference
  {
    private readonly ProjectReferenceNode mReference;

    public OAProjectReference(ProjectReferenceNode aReference) { mReference = aReference; }

    public EnvDTE.Project SourceProject => mReference.ReferencedProjectObject;
    public string Name => mReference.Caption;
    public string Path => mReference.Url;
    public string Identity => mReference.ReferencedProjectGuid.ToString("B");
    public prjReferenceType Type => prjReferenceType.prjReferenceTypeAssembly;
    public EnvDTE.Project ContainingProject => (EnvDTE.Project)mReference.ProjectMgr.GetAutomationObject();
    public DTE DTE => (DTE)mReference.GetService(typeof(DTE));
    public void Remove() { mReference.Remove(false); }
    /// <summary>
    /// Collection and the version, culture and extender members below throw NotImplementedException
    /// in this stub, whereas MPF gives a project reference the references collection that contains
    /// it.
    /// </summary>
    public References Collection => throw new NotImplementedException();
    public string Description => throw new NotImplementedException();
    public string Culture => throw new NotImplementedException();
    public int MajorVersion => throw new NotImplementedException();
    public int MinorVersion => throw new NotImplementedException();
    public int RevisionNumber => throw new NotImplementedException();
    public int BuildNumber => throw new NotImplementedException();
    public bool StrongName => throw new NotImplementedException();
    public bool CopyLocal { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public object ExtenderNames => throw new NotImplementedException();
    public string ExtenderCATID => throw new NotImplementedException();
    public string PublicKeyToken => throw new NotImplementedException();
    public string Version => throw new NotImplementedException();
    public object get_Extender(string aExtenderName) => throw new NotImplementedException();
  }
}
