// Stand-in for the MPF project framework: the project node, its project file (plain XML) and its items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Logging;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using MSBuild = Microsoft.Build.Evaluation;

namespace Microsoft.VisualStudio.Project
{
  public enum MSBuildResult { Failed, Successful }

  public class AfterProjectFileOpenedEventArgs : EventArgs { }

  public class Url
  {
    public Url(string aPath) { Uri = new Uri(aPath); }
    public Uri Uri { get; private set; }
  }

  /// <summary>
  /// The root of a project hierarchy. The project file is kept as XML: its items are the nodes, its
  /// property groups conditioned on $(Configuration) the configurations. MSBuild's own project
  /// (BuildProject) is taken from MSBuild's global collection, or made, only when asked for.
  /// </summary>
  public abstract class ProjectNode : HierarchyNode, IVsUIHierarchy, IVsProject, IOleCommandTarget, IVsGetCfgProvider, IVsBuildPropertyStorage,
    IPersistFileFormat, IVsPersistHierarchyItem
  {
    public enum ImageName { Reference, DanglingReference }

    private static readonly Regex kConfigCondition = new Regex(@"'\$\(Configuration\)(?:\|\$\(Platform\))?'\s*==\s*'([^'|]*)");
    private XDocument mDocument = new XDocument(new XElement(XNamespace.Get("http://schemas.microsoft.com/developer/msbuild/2003") + "Project"));
    private uint mNextItemId = 1;
    private ConfigProvider mConfigProvider;
    private ImageHandler mImageHandler;
    private MSBuild.Project mBuildProject;
    private ReferenceContainerNode mReferenceContainer;

    protected ProjectNode() { ProjectMgr = this; FileTemplateProcessor = new TokenProcessor(); }

    public event EventHandler<HierarchyNodeEventArgs> OnChildAdded;
    public event EventHandler<HierarchyNodeEventArgs> OnChildRemoved;

    #region Properties
    public static System.IServiceProvider ServiceProvider { get; private set; }
    public System.IServiceProvider Site { get; private set; }
    internal IOleServiceProvider OleSite { get; private set; }
    public abstract Guid ProjectGuid { get; }
    public abstract string ProjectType { get; }
    public string FileName { get; private set; }
    public string ProjectFolder => FileName == null ? null : Path.GetDirectoryName(FileName);
    public Url BaseURI => new Url(ProjectFolder + Path.DirectorySeparatorChar);
    public override string Url => FileName;
    public override string Caption => Path.GetFileNameWithoutExtension(FileName);
    public bool IsNewProject { get; private set; }
    public bool IsProjectFileDirty { get; private set; }
    protected bool SupportsProjectDesigner { get; set; }
    public TokenProcessor FileTemplateProcessor { get; private set; }
    public ImageHandler ImageHandler => mImageHandler ?? (mImageHandler = new ImageHandler());
    public ConfigProvider ConfigProvider => mConfigProvider ?? (mConfigProvider = CreateConfigProvider());
    public MSBuild.Project BuildProject => mBuildProject ?? (mBuildProject = MSBuild.ProjectCollection.GlobalProjectCollection.GetLoadedProjects(FileName).FirstOrDefault()
      ?? new MSBuild.Project(FileName));
    #endregion

    #region Loading and saving
    public virtual int SetSite(IOleServiceProvider aSite)
    {
      OleSite = aSite;
      ServiceProvider = Site = new SiteServices(aSite);
      return VSConstants.S_OK;
    }

    // Called by the factory once the node is sited, before it is loaded.
    public virtual void Initialize() { }

    /// <summary>
    /// Loads the project file; a new project (CPF_CLONEFILE) is first copied from its template, and
    /// each of its files from the template's folder through AddFileFromTemplate.
    /// </summary>
    public virtual void Load(string aFileName, string aLocation, string aName, uint aFlags, ref Guid aIid, out int aCanceled)
    {
      aCanceled = 0;
      string lTemplate = null;
      if ((aFlags & (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE) != 0)
      {
        lTemplate = aFileName;
        string lExtension = Path.GetExtension(lTemplate);
        aFileName = Path.Combine(aLocation, aName.EndsWith(lExtension, StringComparison.OrdinalIgnoreCase) ? aName : aName + lExtension);
        Directory.CreateDirectory(aLocation);
        File.Copy(lTemplate, aFileName, true);
        IsNewProject = true;
      }
      FileName = Path.GetFullPath(aFileName);
      mDocument = XDocument.Load(FileName);
      mReferenceContainer = CreateReferenceContainerNode();
      if (mReferenceContainer != null)
        AddChild(mReferenceContainer);
      // Only item groups are read, and only ProjectReference, Content, Compile and None items get
      // nodes; every file node goes straight under the project node, whatever folder its Include
      // names. MPF also builds folder nodes for the paths and nodes for assembly references.
      foreach (XElement lItem in mDocument.Root.Elements(MSBuildName("ItemGroup")).Elements().Where(e => e.Attribute("Include") != null).ToList())
      {
        string lType = lItem.Name.LocalName;
        ProjectElement lElement = new ProjectElement(this, lItem);
        if (lType == "ProjectReference" && mReferenceContainer != null)
          mReferenceContainer.AddChild(mReferenceContainer.CreateProjectReferenceNodeFor(lElement));
        else if (lType == "Content" || lType == "Compile" || lType == "None")
        {
          if (lTemplate != null)
            AddFileFromTemplate(FullPathOf(Path.GetDirectoryName(lTemplate), lElement.GetMetadata("Include")), lElement.Url);
          AddChild(CreateFileNode(lElement));
        }
      }
      IsProjectFileDirty = false;
    }

    public virtual int Save(string aFileToBeSaved, int aRemember, uint aFormatIndex)
    {
      string lFile = string.IsNullOrEmpty(aFileToBeSaved) ? FileName : aFileToBeSaved;
      mDocument.Save(lFile);
      if (aRemember != 0)
      {
        FileName = Path.GetFullPath(lFile);
        IsProjectFileDirty = false;
        if (mBuildProject != null)
          mBuildProject.Xml.ReloadFrom(FileName, false);
      }
      return VSConstants.S_OK;
    }

    public void SetProjectFileDirty(bool aValue) { IsProjectFileDirty = aValue; }

    protected virtual void OnAfterProjectOpen(object aSender, AfterProjectFileOpenedEventArgs aArgs) { }

    internal void RaiseAfterProjectOpen(object aSender) { OnAfterProjectOpen(aSender, new AfterProjectFileOpenedEventArgs()); }
    #endregion

    #region Project file
    internal XName MSBuildName(string aLocalName) => mDocument.Root.Name.Namespace + aLocalName;

    internal string MakeRelative(string aPath)
    {
      string lFolder = ProjectFolder + Path.DirectorySeparatorChar;
      return ProjectFolder != null && aPath.StartsWith(lFolder, StringComparison.OrdinalIgnoreCase) ? aPath.Substring(lFolder.Length) : aPath;
    }

    internal static string FullPathOf(string aFolder, string aInclude)
    {
      string lPath = aInclude.Replace('\\', Path.DirectorySeparatorChar);
      return Path.GetFullPath(aFolder == null ? lPath : Path.Combine(aFolder, lPath));
    }

    // A new group goes after the last one of its kind, or after the last property group.
    private void AddGroup(XElement aGroup)
    {
      XElement lLast = mDocument.Root.Elements(aGroup.Name).LastOrDefault() ?? PropertyGroups.LastOrDefault();
      if (lLast == null)
        mDocument.Root.AddFirst(aGroup);
      else
        lLast.AddAfterSelf(aGroup);
      SetProjectFileDirty(true);
    }

    internal void AddItemElement(XElement aItem)
    {
      XElement lGroup = mDocument.Root.Elements(MSBuildName("ItemGroup")).FirstOrDefault(g => g.Elements(aItem.Name).Any());
      if (lGroup == null)
        AddGroup(lGroup = new XElement(MSBuildName("ItemGroup")));
      lGroup.Add(aItem);
      SetProjectFileDirty(true);
    }

    // The configuration of a property group: null without a condition, empty for another condition.
    internal static string ConfigNameOf(XElement aGroup)
    {
      XAttribute lCondition = aGroup.Attribute("Condition");
      Match lMatch = lCondition == null ? null : kConfigCondition.Match(lCondition.Value);
      return lMatch == null ? null : lMatch.Success ? lMatch.Groups[1].Value : string.Empty;
    }

    internal IEnumerable<XElement> PropertyGroups => mDocument.Root.Elements(MSBuildName("PropertyGroup"));

    internal List<string> ConfigNames => PropertyGroups.Select(ConfigNameOf).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();

    internal XElement GetPropertyGroup(string aConfig, bool aCreate)
    {
      XElement lGroup = PropertyGroups.FirstOrDefault(g => ConfigNameOf(g) == aConfig);
      if (lGroup == null && aCreate)
      {
        lGroup = new XElement(MSBuildName("PropertyGroup"));
        if (aConfig != null)
          lGroup.SetAttributeValue("Condition", " '$(Configuration)' == '" + aConfig + "' ");
        AddGroup(lGroup);
      }
      return lGroup;
    }

    // A configuration's value, else the value without condition, else null.
    internal string GetPropertyIn(string aName, string aConfig)
    {
      XElement lProperty = new string[] { aConfig, null }.Select(c => GetPropertyGroup(c, false)?.Element(MSBuildName(aName))).FirstOrDefault(p => p != null);
      return lProperty?.Value;
    }

    // A null value removes the property.
    internal void SetPropertyIn(string aName, string aConfig, string aValue)
    {
      GetPropertyGroup(aConfig, true).SetElementValue(MSBuildName(aName), aValue);
      SetProjectFileDirty(true);
    }
    #endregion

    #region Nodes
    internal uint NextItemId() => mNextItemId++;

    public HierarchyNode NodeFromItemId(uint aItemId) => Find(n => n.ID == aItemId);

    public ReferenceContainerNode GetReferenceContainer() => mReferenceContainer;

    internal void OnItemAdded(HierarchyNode aNode) { OnChildAdded?.Invoke(this, new HierarchyNodeEventArgs(aNode)); }

    internal void OnItemDeleted(HierarchyNode aNode) { OnChildRemoved?.Invoke(this, new HierarchyNodeEventArgs(aNode)); }

    public virtual FileNode CreateFileNode(ProjectElement aItem) => new FileNode(this, aItem);

    protected virtual ConfigProvider CreateConfigProvider() => new ConfigProvider(this);

    protected virtual ReferenceContainerNode CreateReferenceContainerNode() => new ReferenceContainerNode(this);

    protected virtual Guid[] GetConfigurationIndependentPropertyPages() => null;

    protected virtual Guid[] GetConfigurationDependentPropertyPages() => null;

    protected virtual Guid[] GetPriorityProjectDesignerPages() => null;

    // The property pages the host shows for the project.
    public override object GetProperty(int aPropId)
    {
      Guid[] lPages = aPropId == (int)__VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList ? GetConfigurationIndependentPropertyPages()
        : aPropId == (int)__VSHPROPID2.VSHPROPID_CfgPropertyPagesCLSIDList ? GetConfigurationDependentPropertyPages()
        : aPropId == (int)__VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList ? GetPriorityProjectDesignerPages() : null;
      return lPages != null ? string.Join(";", lPages.Select(g => g.ToString("B"))) : base.GetProperty(aPropId);
    }
    #endregion

    #region Adding items
    public virtual void AddFileFromTemplate(string aSource, string aTarget)
    {
      FileTemplateProcessor.UntokenFile(aSource, aTarget);
      FileTemplateProcessor.Reset();
    }

    /// <summary>
    /// This stub returns E_NOTIMPL, so Add New Item and Add Existing Item do nothing until a
    /// subclass overrides it. In MPF, these commands open the host's Add Item dialog.
    /// </summary>
    protected virtual int AddItemToHierarchy(HierarchyAddType aAddType) => VSConstants.E_NOTIMPL;

    /// <summary>
    /// Adds files under a node as "Content" items: a new one from a template (CLONEFILE, named
    /// aItemName), existing ones copied into the node's folder (OPENFILE) or linked (LINKTOFILE).
    /// </summary>
    public virtual int AddItem(uint aItemIdLoc, VSADDITEMOPERATION aOperation, string aItemName, uint aFilesToOpen, string[] aFiles, IntPtr aDlgOwner, VSADDRESULT[] aResult)
    {
      HierarchyNode lParent = NodeFromItemId(aItemIdLoc) ?? this;
      string lFolder = lParent == this ? ProjectFolder : Path.GetDirectoryName(lParent.Url);
      for (int i = 0; i < aFilesToOpen; i++)
      {
        string lTarget = aOperation == VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE ? aFiles[i]
          : Path.Combine(lFolder, aOperation == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE ? aItemName : Path.GetFileName(aFiles[i]));
        if (aOperation == VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE)
          AddFileFromTemplate(aFiles[i], lTarget);
        else if (aOperation == VSADDITEMOPERATION.VSADDITEMOP_OPENFILE && !NativeMethods.IsSamePath(aFiles[i], lTarget))
          File.Copy(aFiles[i], lTarget, true);
        if (File.Exists(lTarget) && Find(n => NativeMethods.IsSamePath(n.Url, lTarget)) == null)
          lParent.AddChild(CreateFileNode(new ProjectElement(this, lTarget, "Content")));
      }
      if (aResult != null)
        aResult[0] = VSADDRESULT.ADDRESULT_Success;
      return VSConstants.S_OK;
    }

    /// <summary>
    /// Always E_NOTIMPL with a null name, unlike MPF, which builds a name from the suggested root
    /// and extension that no item in the folder already uses.
    /// </summary>
    public int GenerateUniqueItemName(uint aItemIdLoc, string aExt, string aSuggestedRoot, out string aItemName)
    {
      aItemName = null;
      return VSConstants.E_NOTIMPL;
    }
    #endregion

    #region Clipboard, drag and drop
    /// <summary>
    /// Paste stays disabled here unless a subclass says otherwise, unlike MPF, which enables it
    /// when the clipboard holds project items.
    /// </summary>
    protected internal virtual bool AllowPasteCommand() => false;

    protected internal virtual int PasteFromClipboard(HierarchyNode aTargetNode) => VSConstants.E_NOTIMPL;

    // Files from the shell are copied into the project; nothing else is taken.
    internal DropEffect QueryDropEffect(DropDataType aDropDataType, uint aKeyState) => aDropDataType == DropDataType.Shell ? DropEffect.Copy : DropEffect.None;

    /// <summary>
    /// Dropped data is refused with E_NOTIMPL, even though QueryDropEffect offers Copy for shell
    /// files. In MPF, the dropped files are added to the project.
    /// </summary>
    public virtual int Drop(IDataObject aDataObject, uint aKeyState, uint aItemId, ref uint aEffect) => VSConstants.E_NOTIMPL;
    #endregion

    #region Commands
    protected virtual QueryStatusResult QueryStatusCommandFromOleCommandTarget(Guid aCmdGroup, uint aCmd, out bool aHandled)
    {
      aHandled = false;
      return QueryStatusResult.NOTSUPPORTED;
    }

    protected override int QueryStatusOnNode(Guid aCmdGroup, uint aCmd, IntPtr aCmdText, ref QueryStatusResult aResult)
    {
      VSConstants.VSStd97CmdID lCmd = aCmdGroup == VsMenus.guidStandardCommandSet97 ? (VSConstants.VSStd97CmdID)aCmd : 0;
      if (lCmd == VSConstants.VSStd97CmdID.AddNewItem || lCmd == VSConstants.VSStd97CmdID.AddExistingItem
          || (lCmd == VSConstants.VSStd97CmdID.Paste && AllowPasteCommand()))
        aResult |= QueryStatusResult.SUPPORTED | QueryStatusResult.ENABLED;
      else if (lCmd == VSConstants.VSStd97CmdID.Paste)
        aResult |= QueryStatusResult.SUPPORTED;
      else
        return base.QueryStatusOnNode(aCmdGroup, aCmd, aCmdText, ref aResult);
      return VSConstants.S_OK;
    }

    protected override int ExecCommandOnNode(Guid aCmdGroup, uint aCmd, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut)
    {
      VSConstants.VSStd97CmdID lCmd = aCmdGroup == VsMenus.guidStandardCommandSet97 ? (VSConstants.VSStd97CmdID)aCmd : 0;
      if (lCmd == VSConstants.VSStd97CmdID.AddNewItem || lCmd == VSConstants.VSStd97CmdID.AddExistingItem)
        return AddItemToHierarchy(lCmd == VSConstants.VSStd97CmdID.AddNewItem ? HierarchyAddType.AddNewItem : HierarchyAddType.AddExistingItem);
      if (lCmd == VSConstants.VSStd97CmdID.Paste)
        return PasteFromClipboard(this);
      return base.ExecCommandOnNode(aCmdGroup, aCmd, aCmdExecOpt, aIn, aOut);
    }

    // The project answers first; what it leaves is asked of the node.
    private int QueryStatusFor(HierarchyNode aNode, Guid aCmdGroup, uint aCount, OLECMD[] aCmds, IntPtr aCmdText)
    {
      for (int i = 0; i < aCount; i++)
      {
        bool lHandled;
        QueryStatusResult lResult = QueryStatusCommandFromOleCommandTarget(aCmdGroup, aCmds[i].cmdID, out lHandled);
        if (!lHandled)
        {
          lResult = QueryStatusResult.NOTSUPPORTED;
          int lHr = aNode.QueryStatusOnNodeFor(aCmdGroup, aCmds[i].cmdID, aCmdText, ref lResult);
          if (ErrorHandler.Failed(lHr))
            return lHr;
        }
        aCmds[i].cmdf = (uint)lResult;
      }
      return VSConstants.S_OK;
    }

    public int QueryStatus(ref Guid aCmdGroup, uint aCount, OLECMD[] aCmds, IntPtr aCmdText) => QueryStatusFor(this, aCmdGroup, aCount, aCmds, aCmdText);

    public int Exec(ref Guid aCmdGroup, uint aCmdId, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut) => ExecCommandOnNode(aCmdGroup, aCmdId, aCmdExecOpt, aIn, aOut);

    public int QueryStatusCommand(uint aItemId, ref Guid aCmdGroup, uint aCount, OLECMD[] aCmds, IntPtr aCmdText)
      => QueryStatusFor(NodeFromItemId(aItemId) ?? this, aCmdGroup, aCount, aCmds, aCmdText);

    // A double-click or Enter on a file in Solution Explorer opens it and shows its window.
    public int ExecCommand(uint aItemId, ref Guid aCmdGroup, uint aCmdId, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut)
    {
      HierarchyNode lNode = NodeFromItemId(aItemId) ?? this;
      if (lNode is FileNode && aCmdGroup == VSConstants.GUID_VsUIHierarchyWindowCmds
          && (aCmdId == (uint)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick || aCmdId == (uint)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_EnterKey))
      {
        Guid lView = VSConstants.LOGVIEWID_Primary;
        IVsWindowFrame lFrame;
        int lHr = OpenItem(lNode.ID, ref lView, IntPtr.Zero, out lFrame);
        return ErrorHandler.Failed(lHr) || lFrame == null ? lHr : lFrame.Show();
      }
      return lNode.ExecCommandOnNodeFor(aCmdGroup, aCmdId, aCmdExecOpt, aIn, aOut);
    }
    #endregion

    #region Build
    public virtual void PrepareBuild(string aConfig, bool aCleanBuild) { }

    /// <summary>
    /// Builds the target (the default targets when null) of the configuration with MSBuild, the log
    /// going to the output pane, then calls back with the result.
    /// </summary>
    internal virtual void BuildAsync(uint aVsOptions, string aConfig, IVsOutputWindowPane aOutput, string aTarget, Action<MSBuildResult, string> aCallback)
    {
      PrepareBuild(aConfig, false);
      MSBuildResult lResult = MSBuildResult.Failed;
      try
      {
        BuildProject.SetGlobalProperty("Configuration", aConfig);
        Build.Execution.ProjectInstance lInstance = BuildProject.CreateProjectInstance();
        ILogger lLogger = new ConsoleLogger(LoggerVerbosity.Normal, s => aOutput?.OutputStringThreadSafe(s), null, null);
        // The build runs on the calling thread, and the callback fires before BuildAsync returns.
        // It also fires with Failed when MSBuild throws. In MPF, the build is submitted to the
        // MSBuild build manager and completes later.
        if (lInstance.Build(aTarget == null ? lInstance.DefaultTargets.ToArray() : new string[] { aTarget }, new ILogger[] { lLogger }))
          lResult = MSBuildResult.Successful;
      }
      finally
      {
        aCallback(lResult, aTarget);
      }
    }
    #endregion

    #region IVsHierarchy, IVsProject, IVsGetCfgProvider, IVsBuildPropertyStorage
    public int GetSite(out IOleServiceProvider aSite) { aSite = OleSite; return VSConstants.S_OK; }

    public int QueryClose(out int aCanClose) { aCanClose = 1; return VSConstants.S_OK; }

    public virtual int Close() => VSConstants.S_OK;

    public int GetGuidProperty(uint aItemId, int aPropId, out Guid aGuid)
    {
      aGuid = aItemId == VSConstants.VSITEMID_ROOT && aPropId == (int)__VSHPROPID.VSHPROPID_TypeGuid ? ProjectGuid : Guid.Empty;
      return aGuid == Guid.Empty ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
    }

    public int GetProperty(uint aItemId, int aPropId, out object aValue)
    {
      aValue = NodeFromItemId(aItemId)?.GetProperty(aPropId);
      return aValue == null ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
    }

    public int GetCanonicalName(uint aItemId, out string aName)
    {
      HierarchyNode lNode = NodeFromItemId(aItemId);
      aName = lNode?.Url;
      return lNode == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
    }

    /// <summary>
    /// Canonical names are never parsed back to item ids here, unlike MPF, which finds the node
    /// whose path matches.
    /// </summary>
    public int ParseCanonicalName(string aName, out uint aItemId)
    {
      aItemId = VSConstants.VSITEMID_NIL;
      return VSConstants.E_NOTIMPL;
    }

    public int GetNestedHierarchy(uint aItemId, ref Guid aIid, out IntPtr aNested, out uint aNestedItemId)
    {
      aNested = IntPtr.Zero;
      aNestedItemId = VSConstants.VSITEMID_NIL;
      return VSConstants.E_FAIL;
    }

    /// <summary>
    /// No sinks are kept, so the host hears of no item being added, removed or changed; such
    /// changes reach only OnChildAdded and OnChildRemoved. In MPF, the sinks are stored and
    /// notified of item changes.
    /// </summary>
    public int AdviseHierarchyEvents(IVsHierarchyEvents aSink, out uint aCookie) { aCookie = 0; return VSConstants.E_NOTIMPL; }

    public int SetGuidProperty(uint aItemId, int aPropId, ref Guid aGuid) => VSConstants.E_NOTIMPL;
    /// <summary>
    /// Hierarchy properties cannot be set through this stub, unlike MPF, which passes them to the
    /// node.
    /// </summary>
    public int SetProperty(uint aItemId, int aPropId, object aValue) => VSConstants.E_NOTIMPL;
    public int UnadviseHierarchyEvents(uint aCookie) => VSConstants.E_NOTIMPL;
    public int Unused0() => VSConstants.E_NOTIMPL;
    public int Unused1() => VSConstants.E_NOTIMPL;
    public int Unused2() => VSConstants.E_NOTIMPL;
    public int Unused3() => VSConstants.E_NOTIMPL;
    public int Unused4() => VSConstants.E_NOTIMPL;

    public int IsDocumentInProject(string aMkDocument, out int aFound, VSDOCUMENTPRIORITY[] aPriority, out uint aItemId)
    {
      HierarchyNode lNode = Find(n => n != this && NativeMethods.IsSamePath(n.Url, aMkDocument));
      aFound = lNode == null ? 0 : 1;
      aItemId = lNode == null ? VSConstants.VSITEMID_NIL : lNode.ID;
      if (aPriority != null && aPriority.Length > 0)
        aPriority[0] = lNode == null ? VSDOCUMENTPRIORITY.DP_Unsupported : VSDOCUMENTPRIORITY.DP_Standard;
      return VSConstants.S_OK;
    }

    public int GetMkDocument(uint aItemId, out string aMkDocument) => GetCanonicalName(aItemId, out aMkDocument);

    public virtual int OpenItem(uint aItemId, ref Guid aLogicalView, IntPtr aDocDataExisting, out IVsWindowFrame aFrame)
    {
      aFrame = null;
      HierarchyNode lNode = NodeFromItemId(aItemId);
      if (lNode == null)
        throw new ArgumentException(SR.GetString(SR.ParameterMustBeAValidItemId, CultureInfo.CurrentUICulture), "aItemId");
      DocumentManager lManager = lNode.GetDocumentManager();
      return lManager == null ? VSConstants.E_FAIL : lManager.Open(ref aLogicalView, aDocDataExisting, out aFrame);
    }

    public int GetItemContext(uint aItemId, out IOleServiceProvider aServiceProvider)
    {
      aServiceProvider = NodeFromItemId(aItemId)?.OleServiceProvider;
      return aServiceProvider == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
    }

    public int GetCfgProvider(out IVsCfgProvider aProvider) { aProvider = ConfigProvider; return VSConstants.S_OK; }

    // Properties of the project file's property groups (the storage type is not told apart).
    public int GetPropertyValue(string aName, string aConfig, uint aStorage, out string aValue)
    {
      aValue = GetPropertyIn(aName, string.IsNullOrEmpty(aConfig) ? null : aConfig);
      return VSConstants.S_OK;
    }

    public int SetPropertyValue(string aName, string aConfig, uint aStorage, string aValue)
    {
      SetPropertyIn(aName, string.IsNullOrEmpty(aConfig) ? null : aConfig, aValue);
      return VSConstants.S_OK;
    }

    public int RemoveProperty(string aName, string aConfig, uint aStorage) => SetPropertyValue(aName, aConfig, aStorage, null);

    public int GetItemAttribute(uint aItemId, string aName, out string aValue)
    {
      aValue = NodeFromItemId(aItemId)?.ItemNode?.GetMetadata(aName);
      return aValue == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
    }

    public int SetItemAttribute(uint aItemId, string aName, string aValue)
    {
      ProjectElement lItem = NodeFromItemId(aItemId)?.ItemNode;
      lItem?.SetMetadata(aName, aValue);
      return lItem == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
    }
    #endregion

    #region IPersistFileFormat, IVsPersistHierarchyItem (the project file saves through Save, an item through its document data)
    public int GetClassID(out Guid aClassId) { aClassId = ProjectGuid; return VSConstants.S_OK; }

    public int IsDirty(out int aDirty) { aDirty = IsProjectFileDirty ? 1 : 0; return VSConstants.S_OK; }

    public int InitNew(uint aFormatIndex) => VSConstants.S_OK;

    // The factory loads the project; it is not loaded again through here.
    public int Load(string aFileName, uint aMode, int aReadOnly) => VSConstants.E_NOTIMPL;

    public int SaveCompleted(string aFileName) => VSConstants.S_OK;

    public int GetCurFile(out string aFileName, out uint aFormatIndex) { aFileName = FileName; aFormatIndex = 0; return VSConstants.S_OK; }

    public int GetFormatList(out string aFormatList) { aFormatList = null; return VSConstants.E_NOTIMPL; }

    public int IsItemDirty(uint aItemId, IntPtr aDocData, out int aDirty)
    {
      if (aItemId == VSConstants.VSITEMID_ROOT)
        return IsDirty(out aDirty);
      return ((IVsPersistDocData)Marshal.GetObjectForIUnknown(aDocData)).IsDocDataDirty(out aDirty);
    }

    public int SaveItem(VSSAVEFLAGS aSaveFlags, string aSilentSaveAsName, uint aItemId, IntPtr aDocData, out int aCanceled)
    {
      aCanceled = 0;
      if (aItemId == VSConstants.VSITEMID_ROOT)
        return Save(aSilentSaveAsName, 1, 0);
      string lNewName;
      return ((IVsPersistDocData)Marshal.GetObjectForIUnknown(aDocData)).SaveDocData(aSaveFlags, out lNewName, out aCanceled);
    }
    #endregion
  }

  /// <summary>
  /// An item of the project file: its type, its Include and its metadata.
  /// </summary>
  public class ProjectElement
  {
    private readonly ProjectNode mProject;
    private readonly XElement mElement;

    // Adds a new item of the given type for the file to the project file.
    public ProjectElement(ProjectNode aProject, string aItemPath, string aItemType)
      : this(aProject, new XElement(aProject.MSBuildName(aItemType), new XAttribute("Include", aProject.MakeRelative(aItemPath))))
    {
      aProject.AddItemElement(mElement);
    }

    internal ProjectElement(ProjectNode aProject, XElement aElement) { mProject = aProject; mElement = aElement; }

    public string Url => ProjectNode.FullPathOf(mProject.ProjectFolder, GetMetadata("Include"));

    // Empty when missing.
    public string GetMetadata(string aName)
    {
      return aName == "Include" ? (string)mElement.Attribute(aName) : mElement.Element(mElement.Name.Namespace + aName)?.Value ?? string.Empty;
    }

    public void SetMetadata(string aName, string aValue)
    {
      if (aName == "Include")
        mElement.SetAttributeValue(aName, aValue);
      else
        mElement.SetElementValue(mElement.Name.Namespace + aName, aValue);
      mProject.SetProjectFileDirty(true);
    }

    internal void RemoveFromProjectFile()
    {
      XElement lGroup = mElement.Parent;
      mElement.Remove();
      if (lGroup != null && !lGroup.HasElements)
        lGroup.Remove();
      mProject.SetProjectFileDirty(true);
    }
  }
}
