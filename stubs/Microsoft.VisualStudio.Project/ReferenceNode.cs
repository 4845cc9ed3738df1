// Stand-in for the MPF project framework: the references folder and project-to-project references.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
  // The "References" folder; its children are the ProjectReference items of the project file.
  public class ReferenceContainerNode : HierarchyNode
  {
    public ReferenceContainerNode(ProjectNode aRoot) : base(aRoot) { }

    public override string Url { get { return "References"; } }

    public override string Caption { get { return "References"; } }

    protected virtual ProjectReferenceNode CreateProjectReferenceNode(ProjectElement aElement) { return new ProjectReferenceNode(ProjectMgr, aElement); }

    protected virtual ProjectReferenceNode CreateProjectReferenceNode(VSCOMPONENTSELECTORDATA aSelectorData)
    {
      return new ProjectReferenceNode(ProjectMgr, aSelectorData.bstrTitle, aSelectorData.bstrFile, aSelectorData.bstrProjRef);
    }

    internal ProjectReferenceNode CreateProjectReferenceNodeFor(ProjectElement aElement) { return CreateProjectReferenceNode(aElement); }

    public IList<ReferenceNode> EnumReferences()
    {
      List<ReferenceNode> lReferences = new List<ReferenceNode>();
      for (HierarchyNode lNode = FirstChild; lNode != null; lNode = lNode.NextSibling)
        if (lNode is ReferenceNode)
          lReferences.Add((ReferenceNode)lNode);
      return lReferences;
    }

    // Adds a reference to a project (the only kind this stand-in knows); a project already referenced gives its existing reference. aWrapperTool is for COM references.
    public ReferenceNode AddReferenceFromSelectorData(VSCOMPONENTSELECTORDATA aSelectorData, string aWrapperTool = null)
    {
      if (aSelectorData.type != VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project)
        return null;
      ProjectReferenceNode lReference = CreateProjectReferenceNode(aSelectorData);
      ReferenceNode lExisting = ((List<ReferenceNode>)EnumReferences()).Find(r => NativeMethods.IsSamePath(r.Url, lReference.Url));
      if (lExisting != null)
        return lExisting;
      lReference.AddReference();
      AddChild(lReference);
      return lReference;
    }
  }

  public abstract class ReferenceNode : HierarchyNode
  {
    protected ReferenceNode(ProjectNode aRoot, ProjectElement aElement) : base(aRoot, aElement) { }

    protected ReferenceNode(ProjectNode aRoot) : base(aRoot) { }

    public override int ImageIndex
    {
      get { return (int)(CanShowDefaultIcon() ? ProjectNode.ImageName.Reference : ProjectNode.ImageName.DanglingReference); }
    }

    protected virtual bool CanShowDefaultIcon() { return File.Exists(Url); }

    protected override bool CanDeleteItem(__VSDELETEITEMOPERATION aDeleteOperation)
    {
      return aDeleteOperation == __VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject;
    }
  }

  // A reference to another project of the solution: its name, file and project GUID.
  public class ProjectReferenceNode : ReferenceNode
  {
    private readonly string mReferencedProjectFullPath;
    private EnvDTE.Project mReferencedProjectObject;
    private OAProjectReference mAutomationObject;

    public ProjectReferenceNode(ProjectNode aRoot, ProjectElement aElement) : base(aRoot, aElement)
    {
      mReferencedProjectFullPath = aElement.Url;
      ReferencedProjectName = aElement.GetMetadata("Name");
      Guid lGuid;
      Guid.TryParse(aElement.GetMetadata("Project"), out lGuid);
      ReferencedProjectGuid = lGuid;
    }

    // aProjectReference is the solution's reference string "{guid}|file|...": the GUID, then the project file whose name is joined to aProjectPath.
    public ProjectReferenceNode(ProjectNode aRoot, string aReferencedProjectName, string aProjectPath, string aProjectReference) : base(aRoot)
    {
      ReferencedProjectName = aReferencedProjectName;
      string[] lParts = aProjectReference.Split('|');
      Guid lGuid;
      Guid.TryParse(lParts[0], out lGuid);
      ReferencedProjectGuid = lGuid;
      string lFile = lParts.Length > 1 ? lParts[1] : string.Empty;
      mReferencedProjectFullPath = Path.Combine(aProjectPath, lFile.Substring(lFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
    }

    public string ReferencedProjectName { get; private set; }

    public Guid ReferencedProjectGuid { get; private set; }

    public override string Url { get { return mReferencedProjectFullPath; } }

    public override string Caption { get { return ReferencedProjectName; } }

    public override object Object { get { return mAutomationObject ?? (mAutomationObject = new OAProjectReference(this)); } }

    // The referenced project's automation object; when not set, found through the solution by GUID.
    protected internal EnvDTE.Project ReferencedProjectObject
    {
      get
      {
        IVsSolution lSolution = mReferencedProjectObject == null ? GetService(typeof(SVsSolution)) as IVsSolution : null;
        IVsHierarchy lHierarchy;
        object lProject;
        Guid lGuid = ReferencedProjectGuid;
        if (lSolution != null && lSolution.GetProjectOfGuid(ref lGuid, out lHierarchy) == VSConstants.S_OK && lHierarchy != null
            && lHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out lProject) == VSConstants.S_OK)
          mReferencedProjectObject = lProject as EnvDTE.Project;
        return mReferencedProjectObject;
      }
      set { mReferencedProjectObject = value; }
    }

    // Writes the ProjectReference item for a reference made from the solution.
    internal void AddReference()
    {
      ItemNode = new ProjectElement(ProjectMgr, Url, "ProjectReference");
      ItemNode.SetMetadata("Name", ReferencedProjectName);
      ItemNode.SetMetadata("Project", ReferencedProjectGuid.ToString("B"));
    }
  }
}
