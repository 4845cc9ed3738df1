// Stand-in for the MPF project framework: the package (own site and services), project factory, solution listeners.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IServiceProvider = System.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
  // A package that keeps its own site and services (not the Shell's Package): sited by the host through IVsPackage.SetSite, which runs Initialize.
  public abstract class ProjectPackage : IVsPackage, IServiceContainer, IOleCommandTarget
  {
    private IOleServiceProvider mSite;
    private IServiceProvider mSiteServices;
    private OleMenuCommandService mCommandService;
    private readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();
    private readonly Dictionary<Type, DialogPage> mDialogPages = new Dictionary<Type, DialogPage>();
    private PageContainer mPageContainer;
    private readonly List<SolutionListener> mSolutionListeners = new List<SolutionListener>();

    public abstract string ProductUserContext { get; }

    protected IList<SolutionListener> SolutionListeners { get { return mSolutionListeners; } }

    // Starts the solution listeners, with the one that tells a project node it was opened.
    protected virtual void Initialize()
    {
      mSolutionListeners.Add(new SolutionListenerForProjectOpen(this));
      foreach (SolutionListener lListener in mSolutionListeners)
        lListener.Init();
    }

    public int SetSite(IOleServiceProvider aSite)
    {
      mSite = aSite;
      mSiteServices = new SiteServices(aSite);
      Initialize();
      return VSConstants.S_OK;
    }

    #region Services
    // The package's own services first (a callback is replaced by what it makes), then the host's.
    public object GetService(Type aServiceType)
    {
      if (aServiceType == typeof(IOleServiceProvider))
        return mSite;
      if (aServiceType == typeof(IServiceContainer))
        return this;
      if (aServiceType == typeof(IMenuCommandService) || aServiceType == typeof(OleMenuCommandService))
        return mCommandService ?? (mCommandService = new OleMenuCommandService(this));
      object lService;
      if (mServices.TryGetValue(aServiceType, out lService))
      {
        ServiceCreatorCallback lCallback = lService as ServiceCreatorCallback;
        if (lCallback != null)
          mServices[aServiceType] = lService = lCallback(this, aServiceType);
        return lService;
      }
      return mSiteServices == null ? null : mSiteServices.GetService(aServiceType);
    }

    public void AddService(Type aServiceType, object aServiceInstance) { mServices[aServiceType] = aServiceInstance; }

    /// <summary>
    /// aPromote is ignored, so the service stays inside this package; in the Shell's Package, a
    /// promoted service is proffered to the whole host.
    /// </summary>
    public void AddService(Type aServiceType, object aServiceInstance, bool aPromote) { AddService(aServiceType, aServiceInstance); }

    public void AddService(Type aServiceType, ServiceCreatorCallback aCallback) { mServices[aServiceType] = aCallback; }

    public void AddService(Type aServiceType, ServiceCreatorCallback aCallback, bool aPromote) { AddService(aServiceType, aCallback); }

    public void RemoveService(Type aServiceType) { mServices.Remove(aServiceType); }

    public void RemoveService(Type aServiceType, bool aPromote) { RemoveService(aServiceType); }

    // The options page of the type, made on first use, sited with the package's services, loaded from its saved settings and kept.
    protected DialogPage GetDialogPage(Type aDialogPageType)
    {
      DialogPage lPage;
      if (!mDialogPages.TryGetValue(aDialogPageType, out lPage))
      {
        mDialogPages[aDialogPageType] = lPage = (DialogPage)Activator.CreateInstance(aDialogPageType);
        (mPageContainer ?? (mPageContainer = new PageContainer(this))).Add(lPage);
        lPage.LoadSettingsFromStorage();
      }
      return lPage;
    }

    // The options pages that the package's ProvideOptionPage attributes name.
    private IEnumerable<ProvideOptionPageAttribute> OptionPages => GetType().GetCustomAttributes(typeof(ProvideOptionPageAttribute), true).Cast<ProvideOptionPageAttribute>();

    // Sites the options pages: a page asks the package for its services.
    private class PageContainer : Container
    {
      private readonly ProjectPackage mPackage;

      public PageContainer(ProjectPackage aPackage) { mPackage = aPackage; }

      protected override object GetService(Type aServiceType) => base.GetService(aServiceType) ?? mPackage.GetService(aServiceType);
    }

    protected void RegisterProjectFactory(IVsProjectFactory aFactory)
    {
      IVsRegisterProjectTypes lRegister = GetService(typeof(SVsRegisterProjectTypes)) as IVsRegisterProjectTypes;
      Guid lGuid = aFactory.GetType().GUID;
      uint lCookie;
      if (lRegister != null)
        ErrorHandler.ThrowOnFailure(lRegister.RegisterProjectType(ref lGuid, aFactory, out lCookie));
    }

    protected void RegisterEditorFactory(IVsEditorFactory aFactory)
    {
      IVsRegisterEditors lRegister = GetService(typeof(SVsRegisterEditors)) as IVsRegisterEditors;
      Guid lGuid = aFactory.GetType().GUID;
      uint lCookie;
      if (lRegister != null)
        ErrorHandler.ThrowOnFailure(lRegister.RegisterEditor(ref lGuid, aFactory, out lCookie));
    }
    #endregion

    #region IOleCommandTarget (the package's menu commands)
    public int QueryStatus(ref Guid aCmdGroup, uint aCount, OLECMD[] aCmds, IntPtr aCmdText)
    {
      return ((IOleCommandTarget)GetService(typeof(IMenuCommandService))).QueryStatus(ref aCmdGroup, aCount, aCmds, aCmdText);
    }

    public int Exec(ref Guid aCmdGroup, uint aCmdId, uint aCmdExecOpt, IntPtr aIn, IntPtr aOut)
    {
      return ((IOleCommandTarget)GetService(typeof(IMenuCommandService))).Exec(ref aCmdGroup, aCmdId, aCmdExecOpt, aIn, aOut);
    }
    #endregion

    #region IVsPackage
    public int QueryClose(out int aCanClose) { aCanClose = 1; return VSConstants.S_OK; }

    public int Close()
    {
      foreach (SolutionListener lListener in mSolutionListeners)
        lListener.Dispose();
      return VSConstants.S_OK;
    }

    // "<category>.<page>" of an options page gives the page's automation object (what DTE.Properties[category, page] reads).
    public int GetAutomationObject(string aPropName, out object aAutomation)
    {
      ProvideOptionPageAttribute lOption = OptionPages.FirstOrDefault(o => o.CategoryName + "." + o.PageName == aPropName);
      aAutomation = lOption == null ? null : GetDialogPage(lOption.PageType).AutomationObject;
      return lOption == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
    }

    /// <summary>
    /// Tool windows are never created for a persistence slot here, unlike the Shell's Package,
    /// which creates the tool window its attributes register for that slot.
    /// </summary>
    public int CreateTool(ref Guid aPersistenceSlot) => VSConstants.E_NOTIMPL;

    public int ResetDefaults(uint aFlags) => VSConstants.S_OK;

    // The window of the options page whose GUID is asked for.
    public int GetPropertyPage(ref Guid aPage, VSPROPSHEETPAGE[] aInfo)
    {
      Guid lPage = aPage;
      ProvideOptionPageAttribute lOption = OptionPages.FirstOrDefault(o => o.PageType.GUID == lPage);
      if (lOption == null || aInfo == null || aInfo.Length == 0)
        return VSConstants.E_INVALIDARG;
      aInfo[0].dwSize = (uint)Marshal.SizeOf(typeof(VSPROPSHEETPAGE));
      aInfo[0].hwndDlg = ((System.Windows.Forms.IWin32Window)GetDialogPage(lOption.PageType)).Handle;
      return VSConstants.S_OK;
    }
    #endregion
  }

  // Makes the package's project nodes: CreateProject then Load of the file (or of a copy of the template).
  public abstract class ProjectFactory : IVsProjectFactory
  {
    protected ProjectFactory(ProjectPackage aPackage) { Package = aPackage; }

    protected ProjectPackage Package { get; private set; }

    protected abstract ProjectNode CreateProject();

    protected virtual bool CanCreateProject(string aFileName, uint aFlags) { return true; }

    int IVsProjectFactory.CanCreateProject(string aFileName, uint aFlags, out int aCanCreate)
    {
      aCanCreate = CanCreateProject(aFileName, aFlags) ? 1 : 0;
      return VSConstants.S_OK;
    }

    int IVsProjectFactory.CreateProject(string aFileName, string aLocation, string aName, uint aFlags, ref Guid aIid, out IntPtr aProject, out int aCanceled)
    {
      ProjectNode lNode = CreateProject();
      lNode.Load(aFileName, aLocation, aName, aFlags, ref aIid, out aCanceled);
      aProject = Marshal.GetIUnknownForObject(lNode);
      return VSConstants.S_OK;
    }

    int IVsProjectFactory.SetSite(IOleServiceProvider aSite) => VSConstants.S_OK;

    int IVsProjectFactory.Close() => VSConstants.S_OK;
  }

  // Receives the solution's events once Init has advised it.
  public abstract class SolutionListener : IVsSolutionEvents, IDisposable
  {
    private uint mCookie;

    protected SolutionListener(IServiceProvider aServiceProvider) { ServiceProvider = aServiceProvider; }

    protected IServiceProvider ServiceProvider { get; private set; }

    protected IVsSolution Solution { get; private set; }

    public void Init()
    {
      Solution = ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
      if (Solution != null)
        ErrorHandler.ThrowOnFailure(Solution.AdviseSolutionEvents(this, out mCookie));
    }

    public void Dispose()
    {
      if (Solution != null && mCookie != 0)
        Solution.UnadviseSolutionEvents(mCookie);
      mCookie = 0;
    }

    public virtual int OnAfterOpenProject(IVsHierarchy aHierarchy, int aAdded) => VSConstants.S_OK;
    public virtual int OnQueryCloseProject(IVsHierarchy aHierarchy, int aRemoving, ref int aCancel) => VSConstants.S_OK;
    public virtual int OnBeforeCloseProject(IVsHierarchy aHierarchy, int aRemoved) => VSConstants.S_OK;
    public virtual int OnAfterLoadProject(IVsHierarchy aStubHierarchy, IVsHierarchy aRealHierarchy) => VSConstants.S_OK;
    public virtual int OnQueryUnloadProject(IVsHierarchy aRealHierarchy, ref int aCancel) => VSConstants.S_OK;
    public virtual int OnBeforeUnloadProject(IVsHierarchy aRealHierarchy, IVsHierarchy aStubHierarchy) => VSConstants.S_OK;
    public virtual int OnAfterOpenSolution(object aReserved, int aNewSolution) => VSConstants.S_OK;
    public virtual int OnQueryCloseSolution(object aReserved, ref int aCancel) => VSConstants.S_OK;
    public virtual int OnBeforeCloseSolution(object aReserved) => VSConstants.S_OK;
    public virtual int OnAfterCloseSolution(object aReserved) => VSConstants.S_OK;
  }

  // Tells a project node of this framework that the solution opened it.
  internal class SolutionListenerForProjectOpen : SolutionListener
  {
    public SolutionListenerForProjectOpen(IServiceProvider aServiceProvider) : base(aServiceProvider) { }

    public override int OnAfterOpenProject(IVsHierarchy aHierarchy, int aAdded)
    {
      ProjectNode lProject = aHierarchy as ProjectNode;
      if (lProject != null)
        lProject.RaiseAfterProjectOpen(this);
      return VSConstants.S_OK;
    }
  }
}
