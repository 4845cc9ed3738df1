using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Collections;

using OLEInterop = Microsoft.VisualStudio.OLE.Interop;

using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Linq;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// Specifies the common behaviour for a PropertyPage.
  /// </summary>
  [System.CLSCompliant(false)]
  [ComVisible(true)]
  public abstract class AdvInstCommonPropertyPage : OLEInterop.IPropertyPage, IDisposable
  {
    /// <summary>
    /// The hosted Windows Forms control. Every IPropertyPage call below parents, sizes, shows or
    /// disposes this one instance.
    /// </summary>
    public abstract Control Control { get; }

    #region fields
    /// <summary>
    /// A single lock shared by all page instances, used only to serialize Dispose.
    /// </summary>
    private static volatile object Mutex = new object();

    private OLEInterop.IPropertyPageSite mSite;
    private ProjectConfig[] mProjectConfigs;
    private bool mDirty;
    private ProjectNode mProject;
    private bool mIsDisposed;
    #endregion fields
    #region properties
    /// <summary>
    /// The site is notified only when the value actually changes, so repeated sets raise no extra
    /// status events. Without a site the flag is still stored.
    /// </summary>
    public bool IsDirty
    {
      get { return mDirty; }
      set
      {
        if (mDirty != value)
        {
          mDirty = value;
          if (mSite != null)
            mSite.OnStatusChange((uint)(mDirty ? PropPageStatus.Dirty : PropPageStatus.Clean));
        }
      }
    }

    public string Name
    {
      get;
      set;
    }

    public ProjectNode ProjectMgr
    {
      get { return mProject; }
    }
    #endregion properties
    #region virtual methods

    public virtual void Activate(IntPtr hWndParent, OLEInterop.RECT[] pRect, int bModal)
    {
      NativeMethods.SetParent(Control.Handle, hWndParent);
    }

    /// <summary>
    /// A clean page returns S_OK without calling ApplyChanges. Exceptions become an HRESULT so they
    /// do not cross the COM boundary.
    /// </summary>
    public virtual int Apply()
    {
      if (!IsDirty)
        return VSConstants.S_OK;

      try
      {
        return ApplyChanges();
      }
      catch (Exception e)
      {
        return Marshal.GetHRForException(e);
      }
    }

    public virtual void Deactivate()
    {
      Control.Dispose();
    }

    /// <summary>
    /// Only element 0 is filled, so the caller must pass an array of at least one element. The page
    /// size is taken from the control's current size.
    /// </summary>
    public virtual void GetPageInfo(OLEInterop.PROPPAGEINFO[] pPageInfo)
    {
      if (null == pPageInfo)
        throw new ArgumentNullException("pPageInfo");

      OLEInterop.PROPPAGEINFO info = new OLEInterop.PROPPAGEINFO();
      info.cb = (uint)Marshal.SizeOf(typeof(OLEInterop.PROPPAGEINFO));
      info.dwHelpContext = 0;
      info.pszDocString = null;
      info.pszHelpFile = null;
      info.pszTitle = Name;
      info.SIZE.cx = Control.Width;
      info.SIZE.cy = Control.Height;
      pPageInfo[0] = info;
    }

    public virtual void Help(string helpDir)
    {
    }

    /// <summary>
    /// Per IPropertyPage, S_OK means dirty and S_FALSE means clean.
    /// </summary>
    public virtual int IsPageDirty()
    {
      if (!IsDirty)
        return VSConstants.S_FALSE;

      return VSConstants.S_OK;
    }

    /// <summary>
    /// RECT holds edges, not a size. For example, left 10 and right 310 give a width of 300.
    /// </summary>
    public virtual void Move(OLEInterop.RECT[] arrRect)
    {
      if (null == arrRect)
        throw new ArgumentNullException("arrRect");

      OLEInterop.RECT r = arrRect[0];
      Control.Location = new Point(r.left, r.top);
      Control.Size = new Size(r.right - r.left, r.bottom - r.top);
    }

    /// <summary>
    /// A null array is ignored and keeps the current state. A count of zero clears the project.
    /// ProjectConfig objects replace the config list. NodeProperties sets the project only when
    /// none is set yet and leaves the configs untouched. BindProperties runs only once a project is
    /// known.
    /// </summary>
    public virtual void SetObjects(uint count, object[] punk)
    {
      if (punk == null)
        return;

      if (count > 0)
      {
        if (punk[0] is ProjectConfig)
        {
          ArrayList configs = new ArrayList();

          // Every element up to count must be a ProjectConfig once element 0 is one; otherwise the
          // cast throws.
          for (int i = 0; i < count; i++)
          {
            ProjectConfig config = (ProjectConfig)punk[i];
            if (mProject == null || mProject != (punk[0] as ProjectConfig).ProjectMgr)
              mProject = config.ProjectMgr;
            configs.Add(config);
          }
          mProjectConfigs = (ProjectConfig[])configs.ToArray(typeof(ProjectConfig));
        }
        else if (punk[0] is NodeProperties && mProject == null)
          mProject = (punk[0] as NodeProperties).Node.ProjectMgr;
      }
      else
        mProject = null;

      if (mProject != null)
        this.UpdateObjects();
    }

    public virtual void SetPageSite(OLEInterop.IPropertyPageSite pPageSite)
    {
      mSite = pPageSite;
    }

    public virtual void Show(uint nCmdShow)
    {
      // SW_HIDE (0) comes when the host switches to another page.
      if (nCmdShow == 0)
      {
        Control.Hide();
        return;
      }
      Control.Visible = true;
      Control.Show();
    }

    /// <summary>
    /// Only keyboard and mouse messages are offered to the page's dialog handling. S_OK tells the
    /// host the message was consumed, and S_FALSE lets the host process it.
    /// </summary>
    public virtual int TranslateAccelerator(OLEInterop.MSG[] pMsg)
    {
      if (null == pMsg)
        throw new ArgumentNullException("arrMsg");

      // Translate keys for the child controls of the page.
      // NOTE: msg.hwnd does not have to be the actual window with focus - for compatibility reasons
      //       VS is using the first child control of the page's view hwnd to check if the message
      //       is for the page's context (since VS Dev11 beta). 
      // --> To support as well all versions we check if the message refers to a child of the page
      //     and therefore ask the page itself to handle the message instead of using another
      //     window handle check to run the loop for message handling. 

      OLEInterop.MSG msg = pMsg[0];
      if ((msg.message >= NativeMethods.WM_KEYFIRST && msg.message <= NativeMethods.WM_KEYLAST)
        || (msg.message >= NativeMethods.WM_MOUSEFIRST && msg.message <= NativeMethods.WM_MOUSELAST))
      {
        if (NativeMethods.IsDialogMessageA(Control.Handle, ref msg))
        {
          return VSConstants.S_OK;
        }
      }

      return VSConstants.S_FALSE;
    }
    #endregion virtual methods
    #region helper methods
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A disposing value of false skips the control and only sets the flag.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (mIsDisposed != true)
      {
        lock (Mutex)
        {
          if (disposing)
          {
            // Dispose managed resources.
            Control.Dispose();
          }

          // Note disposing has been done.
          mIsDisposed = true;
        }
      }
    }

    /// <summary>
    /// Updates the objects that need to be updated once the IPropertyPage.SetObject is called.
    /// Derived classes implement BindProperties to perform the update.
    /// </summary>
    protected void UpdateObjects()
    {
      try
      {
        this.BindProperties();
      }
      catch (Exception)
      {
        throw;
      }
    }
    protected abstract int ApplyChanges();
    protected abstract void BindProperties();

    #region configuration independent version


    /// <summary>
    /// A missing or empty value yields null rather than a type default. Conversion uses the
    /// invariant culture, so "42" converted to int gives 42 on any locale.
    /// </summary>
    public object GetTypedConfigProperty(string name, Type type)
    {
      string value = GetConfigProperty(name);
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }

      return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
    }

    public object GetTypedProperty(string name, Type type)
    {
      string value = GetProperty(name);
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }

      return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
    }

    /// <summary>
    /// safer way to get a property. When something fails, return the empty string
    /// </summary>
    public string GetProperty(string propertyName)
    {
      string value;
      if (ProjectMgr != null && ProjectMgr.BuildProject.GlobalProperties.TryGetValue(propertyName, out value))
        return value;
      return String.Empty;
    }

    /// <summary>
    /// When a project is set, mProjectConfigs must have been filled by SetObjects. The result is ""
    /// when the selected configs disagree, null when none of them return a value, and the trimmed
    /// common value otherwise. The true flag is passed only for the first config.
    /// </summary>
    public string GetConfigProperty(string propertyName)
    {
      if (ProjectMgr != null)
      {
        string value = null;
        bool firstTime = true;
        for (int i = 0; i < mProjectConfigs.Length; i++)
        {
          string currentValue = mProjectConfigs[i].GetConfigurationProperty(propertyName, firstTime);
          firstTime = false;
          if (currentValue != null)
        {
          string currentPageValue = currentValue.Trim();
          if (i == 0) // first time we get it.
            value = currentPageValue;
          else if (value != currentPageValue)
            // when we have different options, we return INDETERMINATE value
            return "";
        }
        }

        return value;
      }
      return String.Empty;
    }

    /// <summary>
    /// Null is stored as an empty string. The value is written to every selected config before the
    /// project is marked dirty. Nothing happens when there is no project.
    /// </summary>
    public void SetConfigProperty(string name, string value)
    {
      if (value == null)
        value = String.Empty;
      if (ProjectMgr != null)
      {

        for (int i = 0, count = mProjectConfigs.Length; i < count; i++)
        {
          mProjectConfigs[i].SetConfigurationProperty(name, value);
        }

        ProjectMgr.SetProjectFileDirty(true);
      }
    }
    #endregion

    #endregion helper methods
  }
}
