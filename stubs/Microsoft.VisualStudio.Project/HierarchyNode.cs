// Stand-in for the MPF project framework: hierarchy nodes (children, item ids, commands, documents).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

[assembly: InternalsVisibleTo("Selbedex.AdvInstVSIntegration")]
[assembly: InternalsVisibleTo("AdvInstVSIntegration.Tests")]

namespace Microsoft.VisualStudio.Project
{
  [Flags]
  public enum QueryStatusResult { NOTSUPPORTED = 0, SUPPORTED = 1, ENABLED = 2, INVISIBLE = 16 }

  public enum DropDataType { None, Shell }

  public enum HierarchyAddType { AddNewItem, AddExistingItem }

  public static class VsMenus
  {
    public static readonly Guid guidStandardCommandSet97 = VSConstants.GUID_VSStandardCommandSet97;
    public static readonly Guid guidStandardCommandSet2K = VSConstants.VSStd2K;
  }

  public class HierarchyNodeEventArgs : EventArgs
  {
    public HierarchyNodeEventArgs(HierarchyNode aChild) { Child = aChild; }
    public HierarchyNode Child { get; private set; }
  }

  /// <summary>
  /// A node of the project hierarchy: its place among its siblings, its item, its commands.
  /// </summary>
  public abstract class HierarchyNode
  {
    public enum DropEffect { None = 0, Copy = 1 }

    private NodeProperties mNodeProperties;

    // Only the project node itself is made without a root.
    protected HierarchyNode() { ID = VSConstants.VSITEMID_ROOT; }

    protected HierarchyNode(ProjectNode aRoot) : this(aRoot, null) { }

    protected HierarchyNode(ProjectNode aRoot, ProjectElement aElement)
    {
      ProjectMgr = aRoot;
      ItemNode = aElement;
      ID = aRoot.NextItemId();
    }

    #region Properties
    public ProjectNode ProjectMgr { get; protected set; }
    public ProjectElement ItemNode { get; protected set; }
    public uint ID { get; private set; }
    public HierarchyNode Parent { get; private set; }
    public HierarchyNode FirstChild { get; private set; }
    public HierarchyNode NextSibling { get; private set; }
    public OleServiceProvider OleServiceProvider { get; } = new OleServiceProvider();
    public virtual string Url => ItemNode?.Url;
    public virtual string Caption => Path.GetFileName(Url);
    public virtual int ImageIndex => -1;
    public virtual object Object => this;
    public NodeProperties NodeProperties => mNodeProperties ?? (mNodeProperties = CreatePropertiesObject());
    #endregion

    #region Children
    public virtual void AddChild(HierarchyNode aNode)
    {
      HierarchyNode lLast = FirstChild;
      while (lLast != null && lLast.NextSibling != null)
        lLast = lLast.NextSibling;
      if (lLast == null)
        FirstChild = aNode;
      else
        lLast.NextSibling = aNode;
      aNode.Parent = this;
      ProjectMgr.OnItemAdded(aNode);
    }

    public virtual void RemoveChild(HierarchyNode aNode)
    {
      if (FirstChild == aNode)
        FirstChild = aNode.NextSibling;
      for (HierarchyNode lNode = FirstChild; lNode != null; lNode = lNode.NextSibling)
        if (lNode.NextSibling == aNode)
          lNode.NextSibling = aNode.NextSibling;
      aNode.Parent = aNode.NextSibling = null;
      ProjectMgr.OnItemDeleted(aNode);
    }

    // Takes the node out of the hierarchy and its item out of the project file; the file too when asked.
    public virtual void Remove(bool aRemoveFromStorage)
    {
      CloseDocumentWindow(this);
      Parent?.RemoveChild(this);
      ItemNode?.RemoveFromProjectFile();
      if (aRemoveFromStorage && File.Exists(Url))
        File.Delete(Url);
    }

    internal HierarchyNode Find(Predicate<HierarchyNode> aMatch)
    {
      HierarchyNode lFound = aMatch(this) ? this : null;
      for (HierarchyNode lNode = FirstChild; lFound == null && lNode != null; lNode = lNode.NextSibling)
        lFound = lNode.Find(aMatch);
      return lFound;
    }
    #endregion

    #region Virtual members
    public virtual object GetProperty(int aPropId)
    {
      switch ((__VSHPROPID)aPropId)
      {
        case __VSHPROPID.VSHPROPID_Name:
        case __VSHPROPID.VSHPROPID_Caption:
          return Caption;
        case __VSHPROPID.VSHPROPID_IconIndex:
          return ImageIndex;
        case __VSHPROPID.VSHPROPID_IconHandle:
          return GetIconHandle(false);
        case __VSHPROPID.VSHPROPID_ExtObject:
          return GetAutomationObject();
        case __VSHPROPID.VSHPROPID_BrowseObject:
          return NodeProperties;
      }
      // In this stub every other property id gives null, including the parent, first-child and
      // next-sibling ids, which MPF's HierarchyNode answers with the item ids of the neighbouring
      // nodes.
      return null;
    }

    public virtual object GetIconHandle(bool aOpen) => null;

    public virtual object GetAutomationObject() => null;

    protected virtual NodeProperties CreatePropertiesObject() => null;

    protected internal virtual DocumentManager GetDocumentManager() => null;

    protected internal virtual HierarchyNode GetDragTargetHandlerNode() => this;

    protected virtual bool CanDeleteItem(__VSDELETEITEMOPERATION aDeleteOperation) => false;

    protected virtual void CloseDocumentWindow(HierarchyNode aNode) { aNode.GetDocumentManager()?.Close(__FRAMECLOSE.FRAMECLOSE_PromptSave); }

    protected virtual int QueryStatusOnNode(Guid aCmdGroup, uint aCmd, IntPtr aCmdText, ref QueryStatusResult aResult) => (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;

    protected virtual int ExecCommandOnNode(Guid aCmdGroup, uint aCmd, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut) => (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;

    // The project node routes the host's calls for any item through these.
    internal int QueryStatusOnNodeFor(Guid aCmdGroup, uint aCmd, IntPtr aCmdText, ref QueryStatusResult aResult)
      => QueryStatusOnNode(aCmdGroup, aCmd, aCmdText, ref aResult);

    internal int ExecCommandOnNodeFor(Guid aCmdGroup, uint aCmd, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut)
      => ExecCommandOnNode(aCmdGroup, aCmd, aCmdExecOpt, aIn, aOut);
    #endregion

    public object GetService(Type aServiceType) => ProjectMgr.Site?.GetService(aServiceType);
  }

  public class FileNode : HierarchyNode
  {
    public FileNode(ProjectNode aRoot, ProjectElement aElement) : base(aRoot, aElement) { }

    protected internal override DocumentManager GetDocumentManager() => new FileDocumentManager(this);

    protected internal override HierarchyNode GetDragTargetHandlerNode() => Parent;

    protected override bool CanDeleteItem(__VSDELETEITEMOPERATION aDeleteOperation) => true;
  }

  /// <summary>
  /// The services a node offers to the editors opened on it (its item context).
  /// </summary>
  public class OleServiceProvider : IOleServiceProvider
  {
    public delegate object ServiceCreatorCallback(Type aServiceType);

    private readonly Dictionary<Guid, KeyValuePair<Type, object>> mServices = new Dictionary<Guid, KeyValuePair<Type, object>>();

    /// <summary>
    /// This stub ignores aShouldDispose, whereas MPF's OleServiceProvider keeps the flag and
    /// disposes such services when it is itself disposed.
    /// </summary>
    public void AddService(Type aServiceType, object aServiceInstance, bool aShouldDispose)
    {
      mServices[aServiceType.GUID] = new KeyValuePair<Type, object>(aServiceType, aServiceInstance);
    }

    public int QueryService(ref Guid aSid, ref Guid aIid, out IntPtr aObject)
    {
      aObject = IntPtr.Zero;
      KeyValuePair<Type, object> lEntry;
      if (!mServices.TryGetValue(aSid, out lEntry))
        return VSConstants.E_NOINTERFACE;
      object lService = lEntry.Value is ServiceCreatorCallback ? ((ServiceCreatorCallback)lEntry.Value)(lEntry.Key) : lEntry.Value;
      if (lService == null)
        return VSConstants.E_NOINTERFACE;
      IntPtr lUnknown = Marshal.GetIUnknownForObject(lService);
      try { return Marshal.QueryInterface(lUnknown, ref aIid, out aObject); }
      finally { Marshal.Release(lUnknown); }
    }
  }

  /// <summary>
  /// Opens and closes the document of a node through the host's open-document service.
  /// </summary>
  public abstract class DocumentManager
  {
    protected DocumentManager(HierarchyNode aNode) { Node = aNode; }

    protected HierarchyNode Node { get; private set; }

    // Opens the document without showing its frame.
    public virtual int Open(ref Guid aLogicalView, IntPtr aDocDataExisting, out IVsWindowFrame aFrame)
    {
      Guid lEditor = Guid.Empty;
      return OpenWithSpecific(ref lEditor, ref aLogicalView, aDocDataExisting, out aFrame);
    }

    // An empty editor type opens the standard editor of the file, another the given editor.
    protected int OpenWithSpecific(ref Guid aEditorType, ref Guid aLogicalView, IntPtr aDocDataExisting, out IVsWindowFrame aFrame)
    {
      aFrame = null;
      IVsUIShellOpenDocument lOpen = Node.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
      ProjectNode lProject = Node.ProjectMgr;
      return lOpen == null ? VSConstants.E_FAIL : aEditorType == Guid.Empty
        ? lOpen.OpenStandardEditor((uint)__VSOSEFLAGS.OSE_ChooseBestStdEditor, Node.Url, ref aLogicalView, Node.Caption, lProject, Node.ID, aDocDataExisting, lProject.OleSite, out aFrame)
        : lOpen.OpenSpecificEditor(0, Node.Url, ref aEditorType, null, ref aLogicalView, Node.Caption, lProject, Node.ID, aDocDataExisting, lProject.OleSite, out aFrame);
    }

    public virtual void Close(__FRAMECLOSE aCloseFlag)
    {
      IVsUIShellOpenDocument lOpen = Node.GetService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
      Guid lView = Guid.Empty;
      IVsUIHierarchy lHierarchy;
      IVsWindowFrame lFrame;
      int lOpened;
      if (lOpen != null && lOpen.IsDocumentOpen(Node.ProjectMgr, Node.ID, Node.Url, ref lView, (uint)__VSIDOFLAGS.IDO_IgnoreLogicalView,
          out lHierarchy, new uint[1], out lFrame, out lOpened) == VSConstants.S_OK && lOpened != 0)
        lFrame?.CloseFrame((uint)aCloseFlag);
    }
  }

  public class FileDocumentManager : DocumentManager
  {
    public FileDocumentManager(FileNode aNode) : base(aNode) { }
  }

  // Opens the project designer on the project file.
  public class ProjectDesignerDocumentManager : DocumentManager
  {
    public ProjectDesignerDocumentManager(ProjectNode aNode) : base(aNode) { }

    public override int Open(ref Guid aLogicalView, IntPtr aDocDataExisting, out IVsWindowFrame aFrame)
    {
      Guid lEditor = VSConstants.GUID_ProjectDesignerEditor;
      return OpenWithSpecific(ref lEditor, ref aLogicalView, aDocDataExisting, out aFrame);
    }
  }

  // The browse object of a node (what the Properties window shows).
  [ComVisible(true)]
  public class NodeProperties
  {
    public NodeProperties(HierarchyNode aNode) { Node = aNode; }

    [System.ComponentModel.Browsable(false)]
    public HierarchyNode Node { get; private set; }
  }

  [ComVisible(true)]
  public class ProjectNodeProperties : NodeProperties
  {
    public ProjectNodeProperties(ProjectNode aNode) : base(aNode) { }
  }
}
