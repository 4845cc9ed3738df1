// Stand-in for the MPF project framework: the configurations of a project (no platforms).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project
{
  // The configurations are the project file's property groups conditioned on $(Configuration); adding, renaming or deleting one changes those groups and tells the advised sinks.
  public class ConfigProvider : IVsCfgProvider2
  {
    private readonly Dictionary<string, ProjectConfig> mConfigs = new Dictionary<string, ProjectConfig>();
    private readonly Dictionary<uint, IVsCfgProviderEvents> mSinks = new Dictionary<uint, IVsCfgProviderEvents>();
    private uint mNextCookie;

    public ConfigProvider(ProjectNode aProject) { ProjectMgr = aProject; }

    public ProjectNode ProjectMgr { get; private set; }

    protected bool IsCfg(string aName) { return ProjectMgr.ConfigNames.Contains(aName); }

    internal ProjectConfig GetProjectConfiguration(string aName)
    {
      ProjectConfig lConfig;
      if (!mConfigs.TryGetValue(aName, out lConfig))
        mConfigs[aName] = lConfig = new ProjectConfig(ProjectMgr, aName);
      return lConfig;
    }

    private void Notify(Action<IVsCfgProviderEvents> aCall)
    {
      foreach (IVsCfgProviderEvents lSink in mSinks.Values.ToList())
        aCall(lSink);
    }

    // Fills aItems up to aCount; aActual gets the number filled, or the total when aItems is null.
    private static void Fill<T>(List<T> aAll, uint aCount, T[] aItems, uint[] aActual)
    {
      int lCount = aItems == null ? aAll.Count : Math.Min((int)aCount, aAll.Count);
      for (int i = 0; aItems != null && i < lCount; i++)
        aItems[i] = aAll[i];
      if (aActual != null)
        aActual[0] = (uint)lCount;
    }

    public virtual int GetCfgs(uint aCount, IVsCfg[] aCfgs, uint[] aActual, uint[] aFlags)
    {
      Fill(ProjectMgr.ConfigNames.Select(n => (IVsCfg)GetProjectConfiguration(n)).ToList(), aCount, aCfgs, aActual);
      if (aFlags != null)
        aFlags[0] = 0;
      return VSConstants.S_OK;
    }

    public virtual int GetCfgNames(uint aCount, string[] aNames, uint[] aActual)
    {
      Fill(ProjectMgr.ConfigNames, aCount, aNames, aActual);
      return VSConstants.S_OK;
    }

    /// <summary>
    /// In this stub the platform list is always empty, so aActual gets 0 and nothing is written to
    /// aNames; MPF's provider reads the platforms from the project and pairs each with every
    /// configuration.
    /// </summary>
    public virtual int GetPlatformNames(uint aCount, string[] aNames, uint[] aActual)
    {
      Fill(new List<string>(), aCount, aNames, aActual);
      return VSConstants.S_OK;
    }

    public virtual int GetSupportedPlatformNames(uint aCount, string[] aNames, uint[] aActual) { return GetPlatformNames(aCount, aNames, aActual); }

    public virtual int GetCfgOfName(string aName, string aPlatform, out IVsCfg aCfg)
    {
      aCfg = IsCfg(aName) ? GetProjectConfiguration(aName) : null;
      return aCfg == null ? VSConstants.E_INVALIDARG : VSConstants.S_OK;
    }

    public virtual int AddCfgsOfCfgName(string aName, string aCloneName, int aPrivate) { return AddCfgsOfCfgNameEx(aName, aCloneName, aPrivate, true); }

    // Adds the configuration's property group, with the properties of aCloneName's when it has one. With aSkipExisting a configuration that exists is left as it is.
    protected int AddCfgsOfCfgNameEx(string aName, string aCloneName, int aPrivate, bool aSkipExisting)
    {
      if (aSkipExisting && IsCfg(aName))
        return VSConstants.S_OK;
      XElement lClone = aCloneName == null ? null : ProjectMgr.GetPropertyGroup(aCloneName, false);
      XElement lGroup = ProjectMgr.GetPropertyGroup(aName, true);
      if (lClone != null)
        lGroup.Add(lClone.Elements());
      Notify(s => s.OnCfgNameAdded(aName));
      return VSConstants.S_OK;
    }

    public virtual int DeleteCfgsOfCfgName(string aName)
    {
      if (!IsCfg(aName))
        return VSConstants.S_OK;
      foreach (XElement lGroup in ProjectMgr.PropertyGroups.Where(g => ProjectNode.ConfigNameOf(g) == aName).ToList())
        lGroup.Remove();
      mConfigs.Remove(aName);
      ProjectMgr.SetProjectFileDirty(true);
      Notify(s => s.OnCfgNameDeleted(aName));
      return VSConstants.S_OK;
    }

    public virtual int RenameCfgsOfCfgName(string aOld, string aNew)
    {
      foreach (XElement lGroup in ProjectMgr.PropertyGroups.Where(g => ProjectNode.ConfigNameOf(g) == aOld).ToList())
        lGroup.SetAttributeValue("Condition", " '$(Configuration)' == '" + aNew + "' ");
      mConfigs.Remove(aOld);
      ProjectMgr.SetProjectFileDirty(true);
      Notify(s => s.OnCfgNameRenamed(aOld, aNew));
      return VSConstants.S_OK;
    }

    public virtual int AddCfgsOfPlatformName(string aPlatform, string aClonePlatform) => VSConstants.E_NOTIMPL;

    public virtual int DeleteCfgsOfPlatformName(string aPlatform) => VSConstants.E_NOTIMPL;

    public virtual int GetCfgProviderProperty(int aPropId, out object aValue)
    {
      aValue = aPropId == (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgAdd || aPropId == (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgDelete
        || aPropId == (int)__VSCFGPROPID.VSCFGPROPID_SupportsCfgRename;
      return VSConstants.S_OK;
    }

    public virtual int AdviseCfgProviderEvents(IVsCfgProviderEvents aSink, out uint aCookie)
    {
      aCookie = ++mNextCookie;
      mSinks[aCookie] = aSink;
      return VSConstants.S_OK;
    }

    public virtual int UnadviseCfgProviderEvents(uint aCookie) { mSinks.Remove(aCookie); return VSConstants.S_OK; }
  }

  // One configuration; its properties live in its property group of the project file. It builds through the project's BuildAsync.
  public class ProjectConfig : IVsProjectCfg2
  {
    private BuildableProjectConfig mBuildable;

    internal ProjectConfig(ProjectNode aProject, string aConfigName) { ProjectMgr = aProject; ConfigName = aConfigName; }

    public ProjectNode ProjectMgr { get; private set; }

    public string ConfigName { get; private set; }

    // The configuration's value, else the one without condition, else null.
    public virtual string GetConfigurationProperty(string aPropertyName, bool aResetCache) { return ProjectMgr.GetPropertyIn(aPropertyName, ConfigName); }

    public virtual void SetConfigurationProperty(string aPropertyName, string aValue) { ProjectMgr.SetPropertyIn(aPropertyName, ConfigName, aValue); }

    public int get_DisplayName(out string aName) { aName = ConfigName; return VSConstants.S_OK; }

    public int get_IsDebugOnly(out int aDebug) { aDebug = 0; return VSConstants.S_OK; }

    public int get_IsReleaseOnly(out int aRelease) { aRelease = 0; return VSConstants.S_OK; }

    public int get_BuildableProjectCfg(out IVsBuildableProjectCfg aBuildable)
    {
      aBuildable = mBuildable ?? (mBuildable = new BuildableProjectConfig(this));
      return VSConstants.S_OK;
    }

    public int get_CanonicalName(out string aName) { aName = ConfigName; return VSConstants.S_OK; }

    public int get_ProjectCfgProvider(out IVsProjectCfgProvider aProvider) { aProvider = null; return VSConstants.E_NOTIMPL; }
    public int get_Platform(out Guid aPlatform) { aPlatform = Guid.Empty; return VSConstants.E_NOTIMPL; }
    public int get_IsPackaged(out int aPackaged) { aPackaged = 0; return VSConstants.S_OK; }
    public int get_IsSpecifyingOutputSupported(out int aSupported) { aSupported = 0; return VSConstants.S_OK; }
    public int get_TargetCodePage(out uint aCodePage) { aCodePage = 0; return VSConstants.E_NOTIMPL; }
    public int get_UpdateSequenceNumber(OLE.Interop.ULARGE_INTEGER[] aNumber) => VSConstants.E_NOTIMPL;
    public int get_RootURL(out string aUrl) { aUrl = null; return VSConstants.E_NOTIMPL; }
    public int EnumOutputs(out IVsEnumOutputs aOutputs) { aOutputs = null; return VSConstants.E_NOTIMPL; }
    public int OpenOutput(string aName, out IVsOutput aOutput) { aOutput = null; return VSConstants.E_NOTIMPL; }
    public int get_CfgType(ref Guid aIid, out IntPtr aCfg) { aCfg = IntPtr.Zero; return VSConstants.E_NOTIMPL; }
    public int get_OutputGroups(uint aCount, IVsOutputGroup[] aGroups, uint[] aActual) => VSConstants.E_NOTIMPL;
    public int OpenOutputGroup(string aName, out IVsOutputGroup aGroup) { aGroup = null; return VSConstants.E_NOTIMPL; }
    public int OutputsRequireAppRoot(out int aRequire) { aRequire = 0; return VSConstants.S_OK; }
    public int get_VirtualRoot(out string aRoot) { aRoot = null; return VSConstants.E_NOTIMPL; }
    public int get_IsPrivate(out int aPrivate) { aPrivate = 0; return VSConstants.S_OK; }
  }

  // Builds its configuration (no clean, no up-to-date check), telling the advised callbacks when the build begins and how it ended.
  internal class BuildableProjectConfig : IVsBuildableProjectCfg
  {
    private readonly ProjectConfig mConfig;
    private readonly Dictionary<uint, IVsBuildStatusCallback> mCallbacks = new Dictionary<uint, IVsBuildStatusCallback>();
    private uint mNextCookie;

    internal BuildableProjectConfig(ProjectConfig aConfig) { mConfig = aConfig; }

    public int get_ProjectCfg(out IVsProjectCfg aConfig) { aConfig = mConfig; return VSConstants.S_OK; }

    public int AdviseBuildStatusCallback(IVsBuildStatusCallback aCallback, out uint aCookie)
    {
      aCookie = ++mNextCookie;
      mCallbacks[aCookie] = aCallback;
      return VSConstants.S_OK;
    }

    public int UnadviseBuildStatusCallback(uint aCookie) { mCallbacks.Remove(aCookie); return VSConstants.S_OK; }

    public int StartBuild(IVsOutputWindowPane aOutput, uint aOptions)
    {
      int lContinue = 1;
      foreach (IVsBuildStatusCallback lCallback in mCallbacks.Values.ToList())
        lCallback.BuildBegin(ref lContinue);
      mConfig.ProjectMgr.BuildAsync(aOptions, mConfig.ConfigName, aOutput, null, (aResult, aTarget) =>
      {
        foreach (IVsBuildStatusCallback lCallback in mCallbacks.Values.ToList())
          lCallback.BuildEnd(aResult == MSBuildResult.Successful ? 1 : 0);
      });
      return VSConstants.S_OK;
    }

    // Answers whether the operation is supported; it is always ready.
    private static int QueryStart(bool aSupported, int[] aSupportedOut, int[] aReady)
    {
      if (aSupportedOut != null)
        aSupportedOut[0] = aSupported ? 1 : 0;
      if (aReady != null)
        aReady[0] = 1;
      return VSConstants.S_OK;
    }

    public int QueryStartBuild(uint aOptions, int[] aSupported, int[] aReady) => QueryStart(true, aSupported, aReady);
    public int QueryStartClean(uint aOptions, int[] aSupported, int[] aReady) => QueryStart(false, aSupported, aReady);
    public int QueryStartUpToDateCheck(uint aOptions, int[] aSupported, int[] aReady) => QueryStart(false, aSupported, aReady);
    /// <summary>
    /// In this stub clean is reported as unsupported and StartClean returns E_NOTIMPL, whereas
    /// MPF's buildable configuration supports clean and runs the project's Clean target.
    /// </summary>
    public int StartClean(IVsOutputWindowPane aOutput, uint aOptions) => VSConstants.E_NOTIMPL;
    public int StartUpToDateCheck(IVsOutputWindowPane aOutput, uint aOptions) => VSConstants.E_NOTIMPL;

    // The build runs to its end within StartBuild.
    public int QueryStatus(out int aDone) { aDone = 1; return VSConstants.S_OK; }
    public int Stop(int aSync) => VSConstants.S_OK;
    public int Wait(uint aMilliseconds, int aTickWhenMessageQNotEmpty) => VSConstants.S_OK;
  }
}
