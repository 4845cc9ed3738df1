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

  // One configuration; its properties live in its property group of the project file.
  public class ProjectConfig : IVsCfg
  {
    internal ProjectConfig(ProjectNode aProject, string aConfigName) { ProjectMgr = aProject; ConfigName = aConfigName; }

    public ProjectNode ProjectMgr { get; private set; }

    public string ConfigName { get; private set; }

    // The configuration's value, else the one without condition, else null.
    public virtual string GetConfigurationProperty(string aPropertyName, bool aResetCache) { return ProjectMgr.GetPropertyIn(aPropertyName, ConfigName); }

    public virtual void SetConfigurationProperty(string aPropertyName, string aValue) { ProjectMgr.SetPropertyIn(aPropertyName, ConfigName, aValue); }

    public int get_DisplayName(out string aName) { aName = ConfigName; return VSConstants.S_OK; }

    public int get_IsDebugOnly(out int aDebug) { aDebug = 0; return VSConstants.S_OK; }

    public int get_IsReleaseOnly(out int aRelease) { aRelease = 0; return VSConstants.S_OK; }
  }
}
