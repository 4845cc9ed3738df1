// Stand-in for Visual Studio's service provider (the package's site) and its small services: UI shell, output window, selection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VsServices
{
    /// <summary>
    /// Hands out the service stand-ins by the GUID of the type asked for, both as a managed and as an
    /// OLE service provider.
    /// </summary>
    public class VsSite : IOleServiceProvider, System.IServiceProvider
    {
        #region Members
        private readonly Dictionary<Guid, object> mServices = new Dictionary<Guid, object>();
        #endregion

        #region Interface
        public VsSite(string aSolutionFile)
        {
            Solution = new VsSolution(this, aSolutionFile);
            UIShell = new VsUIShell();
            OutputWindow = new VsOutputWindow();
            Selection = new VsSelection();
            IVsSolution lSolution = StandIn.Of<IVsSolution>(Solution, typeof(IVsRegisterProjectTypes));
            Add(typeof(SVsSolution), lSolution);
            Add(typeof(IVsSolution), lSolution);
            Add(typeof(SVsRegisterProjectTypes), lSolution);
            Add(typeof(EnvDTE.DTE), Solution.Dte);
            Add(typeof(SVsUIShell), StandIn.Of<IVsUIShell>(UIShell));
            Add(typeof(SVsOutputWindow), StandIn.Of<IVsOutputWindow>(OutputWindow));
            Add(typeof(IVsMonitorSelection), StandIn.Of<IVsMonitorSelection>(Selection));
            Add(typeof(IOleServiceProvider), this);
        }

        public VsSolution Solution { get; private set; }
        public VsUIShell UIShell { get; private set; }
        public VsOutputWindow OutputWindow { get; private set; }
        public VsSelection Selection { get; private set; }

        public void Add(Type aServiceType, object aService)
        {
            mServices[aServiceType.GUID] = aService;
        }

        public object GetService(Type aServiceType)
        {
            object lService;
            mServices.TryGetValue(aServiceType.GUID, out lService);
            return lService;
        }

        public int QueryService(ref Guid aServiceGuid, ref Guid aInterfaceGuid, out IntPtr aObject)
        {
            object lService;
            aObject = IntPtr.Zero;
            if (!mServices.TryGetValue(aServiceGuid, out lService))
            {
                return VSConstants.E_NOINTERFACE;
            }
            // This stub ignores aInterfaceGuid and always hands back the service's IUnknown
            // pointer. A real OLE service provider returns a pointer to the interface that was
            // asked for.
            aObject = Marshal.GetIUnknownForObject(lService);
            return VSConstants.S_OK;
        }
        #endregion
    }

    /// <summary>
    /// IVsUIShell: a message box is recorded and answers Answer (IDOK unless set).
    /// </summary>
    public class VsUIShell
    {
        public int Answer = (int)VSConstants.MessageBoxResult.IDOK;
        public readonly List<string> Shown = new List<string>();

        public int ShowMessageBox(uint aRole, ref Guid aClsid, string aTitle, string aText, string aHelpFile, uint aHelpId,
            OLEMSGBUTTON aButtons, OLEMSGDEFBUTTON aDefault, OLEMSGICON aIcon, int aSysAlert, out int aResult)
        {
            Shown.Add(string.IsNullOrEmpty(aTitle) ? aText : aTitle + ": " + aText);
            aResult = Answer;
            return VSConstants.S_OK;
        }

        public int GetDialogOwnerHwnd(out IntPtr aHwnd)
        {
            // This stub gives no owner window, so dialogs get a zero handle. Visual Studio gives
            // the handle of its main window.
            aHwnd = IntPtr.Zero;
            return VSConstants.S_OK;
        }

        public int EnableModeless(int aEnable)
        {
            return VSConstants.S_OK;
        }
    }

    /// <summary>
    /// IVsOutputWindow: the panes created, each keeping the text written to it.
    /// </summary>
    public class VsOutputWindow
    {
        public readonly Dictionary<Guid, VsOutputPane> Panes = new Dictionary<Guid, VsOutputPane>();

        public int CreatePane(ref Guid aPane, string aName, int aVisible, int aClearWithSolution)
        {
            Panes[aPane] = new VsOutputPane { Name = aName };
            return VSConstants.S_OK;
        }

        public int GetPane(ref Guid aPane, out IVsOutputWindowPane aResult)
        {
            VsOutputPane lPane;
            aResult = Panes.TryGetValue(aPane, out lPane) ? StandIn.Of<IVsOutputWindowPane>(lPane) : null;
            return aResult == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }

    public class VsOutputPane
    {
        public string Name;
        public readonly StringBuilder Text = new StringBuilder();

        public int OutputString(string aText)
        {
            lock (Text)
            {
                Text.Append(aText);
            }
            return VSConstants.S_OK;
        }

        public int OutputStringThreadSafe(string aText)
        {
            return OutputString(aText);
        }

        public int Activate()
        {
            return VSConstants.S_OK;
        }

        public int Clear()
        {
            Text.Clear();
            return VSConstants.S_OK;
        }
    }

    /// <summary>
    /// IVsMonitorSelection: the current selection is the root of Hierarchy (nothing when null).
    /// </summary>
    public class VsSelection
    {
        public IVsHierarchy Hierarchy;

        public int GetCurrentSelection(out IntPtr aHierarchy, out uint aItemId, out IVsMultiItemSelect aMulti, out IntPtr aContainer)
        {
            aHierarchy = Hierarchy == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(Hierarchy);
            aItemId = Hierarchy == null ? VSConstants.VSITEMID_NIL : VSConstants.VSITEMID_ROOT;
            aMulti = null;
            aContainer = IntPtr.Zero;
            return VSConstants.S_OK;
        }
    }
}
