// Stand-in for Visual Studio's solution (IVsSolution; EnvDTE's DTE, Solution, Projects, configurations) and a project of another kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VsServices
{
    /// <summary>
    /// The projects of one solution, loaded or unloaded, seen both through IVsSolution and through
    /// EnvDTE (Solution, Projects, SolutionBuild). Projects are opened by the project factory
    /// registered for their type (CanCreateProject, then CreateProject), or added as they are.
    /// </summary>
    public class VsSolution
    {
        #region Members
        private readonly VsSite mSite;
        private readonly Dictionary<Guid, IVsProjectFactory> mFactories = new Dictionary<Guid, IVsProjectFactory>();
        private readonly List<IVsSolutionEvents> mSinks = new List<IVsSolutionEvents>();
        #endregion

        #region Interface
        public VsSolution(VsSite aSite, string aFileName)
        {
            mSite = aSite;
            FileName = aFileName;
            Dte = StandIn.Of<DTE2>(new VsDte(this, aSite), typeof(IOleServiceProvider));
        }

        public readonly List<IVsHierarchy> Loaded = new List<IVsHierarchy>();
        public readonly List<IVsHierarchy> Unloaded = new List<IVsHierarchy>();
        /// <summary>The solution configurations (none in a new solution).</summary>
        public readonly VsConfigurations Configurations = new VsConfigurations();
        public readonly DTE2 Dte;
        public readonly string FileName;

        /// <summary>
        /// Adds a project to the solution and tells the listeners that it was opened.
        /// </summary>
        public void AddProject(IVsHierarchy aHierarchy)
        {
            Loaded.Add(aHierarchy);
            foreach (IVsSolutionEvents lSink in mSinks.Where(lS => lS != null).ToList())
            {
                lSink.OnAfterOpenProject(aHierarchy, 1);
            }
        }

        public static string PathOf(IVsHierarchy aHierarchy)
        {
            string lPath;
            aHierarchy.GetCanonicalName(VSConstants.VSITEMID_ROOT, out lPath);
            return lPath;
        }

        private static Guid GuidOf(IVsHierarchy aHierarchy, __VSHPROPID aProperty)
        {
            Guid lGuid;
            aHierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)aProperty, out lGuid);
            return lGuid;
        }

        public string UniqueNameOf(string aPath)
        {
            string lDir = Path.GetDirectoryName(FileName) + Path.DirectorySeparatorChar;
            return aPath.StartsWith(lDir, StringComparison.OrdinalIgnoreCase) ? aPath.Substring(lDir.Length) : aPath;
        }
        #endregion

        #region IVsRegisterProjectTypes, IVsSolution
        public int RegisterProjectType(ref Guid aType, IVsProjectFactory aFactory, out uint aCookie)
        {
            mFactories[aType] = aFactory;
            aCookie = (uint)mFactories.Count;
            return VSConstants.S_OK;
        }

        public int CreateProject(ref Guid aType, string aMoniker, string aLocation, string aName, uint aFlags, ref Guid aIid, out IntPtr aProject)
        {
            aProject = IntPtr.Zero;
            IVsProjectFactory lFactory;
            if (!mFactories.TryGetValue(aType, out lFactory))
            {
                return VSConstants.E_INVALIDARG;
            }
            int lCanCreate;
            ErrorHandler.ThrowOnFailure(lFactory.CanCreateProject(aMoniker, aFlags, out lCanCreate));
            if (lCanCreate == 0)
            {
                return VSConstants.E_ABORT;
            }
            int lCanceled;
            int lHr = lFactory.CreateProject(aMoniker, aLocation, aName, aFlags, ref aIid, out aProject, out lCanceled);
            if (ErrorHandler.Succeeded(lHr) && aProject != IntPtr.Zero)
            {
                AddProject((IVsHierarchy)Marshal.GetObjectForIUnknown(aProject));
            }
            return lHr;
        }

        public int GetProjectFactory(uint aReserved, Guid[] aTypes, string aMoniker, out IVsProjectFactory aFactory)
        {
            mFactories.TryGetValue(aTypes[0], out aFactory);
            return aFactory == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int AdviseSolutionEvents(IVsSolutionEvents aSink, out uint aCookie)
        {
            mSinks.Add(aSink);
            aCookie = (uint)mSinks.Count;
            return VSConstants.S_OK;
        }

        public int UnadviseSolutionEvents(uint aCookie)
        {
            mSinks[(int)aCookie - 1] = null;
            return VSConstants.S_OK;
        }

        public int GetProjectEnum(uint aFlags, ref Guid aType, out IEnumHierarchies aEnum)
        {
            List<IVsHierarchy> lList = new List<IVsHierarchy>();
            if ((aFlags & (uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION) != 0)
            {
                lList.AddRange(Loaded);
            }
            if ((aFlags & (uint)__VSENUMPROJFLAGS.EPF_UNLOADEDINSOLUTION) != 0)
            {
                lList.AddRange(Unloaded);
            }
            if ((aFlags & (uint)__VSENUMPROJFLAGS.EPF_MATCHTYPE) != 0)
            {
                Guid lType = aType;
                lList = lList.FindAll(lH => GuidOf(lH, __VSHPROPID.VSHPROPID_TypeGuid) == lType);
            }
            aEnum = StandIn.Of<IEnumHierarchies>(new VsEnum { Items = lList });
            return VSConstants.S_OK;
        }

        public int GetUniqueNameOfProject(IVsHierarchy aHierarchy, out string aName)
        {
            aName = UniqueNameOf(PathOf(aHierarchy));
            return VSConstants.S_OK;
        }

        public int GetProjectOfUniqueName(string aName, out IVsHierarchy aHierarchy)
        {
            aHierarchy = Loaded.Concat(Unloaded).FirstOrDefault(lH => UniqueNameOf(PathOf(lH)) == aName);
            return aHierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        public int GetProjrefOfProject(IVsHierarchy aHierarchy, out string aProjref)
        {
            aProjref = GuidOf(aHierarchy, __VSHPROPID.VSHPROPID_ProjectIDGuid).ToString("B") + "|" + UniqueNameOf(PathOf(aHierarchy)).Replace('/', '\\');
            return VSConstants.S_OK;
        }

        public int GetGuidOfProject(IVsHierarchy aHierarchy, out Guid aGuid)
        {
            aGuid = GuidOf(aHierarchy, __VSHPROPID.VSHPROPID_ProjectIDGuid);
            return VSConstants.S_OK;
        }

        public int GetProjectOfGuid(ref Guid aGuid, out IVsHierarchy aHierarchy)
        {
            Guid lGuid = aGuid;
            aHierarchy = Loaded.Concat(Unloaded).FirstOrDefault(lH => GuidOf(lH, __VSHPROPID.VSHPROPID_ProjectIDGuid) == lGuid);
            return aHierarchy == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        /// <summary>
        /// Closes a project; with SLNCLOSEOPT_UnloadProject it stays in the solution, unloaded.
        /// </summary>
        public int CloseSolutionElement(uint aOptions, IVsHierarchy aHierarchy, uint aDocCookie)
        {
            // Closing or unloading notifies no advised sink in this stub. Visual Studio sends its
            // IVsSolutionEvents sinks close notifications such as OnBeforeCloseProject.
            if (aHierarchy != null && Loaded.Remove(aHierarchy) && (aOptions & (uint)__VSSLNCLOSEOPTIONS.SLNCLOSEOPT_UnloadProject) != 0)
            {
                Unloaded.Add(aHierarchy);
            }
            return VSConstants.S_OK;
        }
        #endregion

        #region EnvDTE Solution, Projects, SolutionBuild
        public List<Project> ProjectList()
        {
            List<Project> lList = new List<Project>();
            foreach (IVsHierarchy lHierarchy in Loaded)
            {
                object lProject;
                lHierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject, out lProject);
                if (lProject is Project)
                {
                    lList.Add((Project)lProject);
                }
            }
            return lList;
        }

        public Projects get_Projects() { return StandIn.Of<Projects>(this); }
        public int get_Count() { return ProjectList().Count; }
        public IEnumerator GetEnumerator() { return ProjectList().GetEnumerator(); }
        public string get_FullName() { return FileName; }
        public string get_FileName() { return FileName; }
        public DTE get_DTE() { return Dte; }
        public SolutionBuild get_SolutionBuild() { return StandIn.Of<SolutionBuild>(this); }
        public SolutionConfigurations get_SolutionConfigurations() { return StandIn.Of<SolutionConfigurations>(Configurations); }

        public Project Item(object aIndex)
        {
            List<Project> lList = ProjectList();
            Project lProject = aIndex is int ? lList.ElementAtOrDefault((int)aIndex - 1)
                : lList.FirstOrDefault(lP => lP.Name == (string)aIndex || lP.UniqueName == (string)aIndex);
            if (lProject == null)
            {
                throw new ArgumentException("No project " + aIndex);
            }
            return lProject;
        }
        #endregion
    }

    /// <summary>
    /// IEnumHierarchies over a list taken when the enumeration was asked for.
    /// </summary>
    public class VsEnum
    {
        public List<IVsHierarchy> Items;
        private int mNext;

        /// <summary>
        /// Only Next exists on this enumerator, so Skip, Reset and Clone reach the StandIn proxy
        /// and throw NotImplementedException. In Visual Studio, IEnumHierarchies supports all of
        /// them.
        /// </summary>
        public int Next(uint aCount, IVsHierarchy[] aItems, out uint aFetched)
        {
            aFetched = 0;
            while (aFetched < aCount && mNext < Items.Count)
            {
                aItems[aFetched++] = Items[mNext++];
            }
            return aFetched == aCount ? VSConstants.S_OK : VSConstants.S_FALSE;
        }
    }

    /// <summary>
    /// EnvDTE SolutionConfigurations over a list of names; Item throws for a name not in it.
    /// </summary>
    public class VsConfigurations
    {
        public readonly List<string> Names = new List<string>();

        public int get_Count() { return Names.Count; }
        public IEnumerator GetEnumerator() { return Names.Select(Item).ToList().GetEnumerator(); }

        public SolutionConfiguration Item(object aIndex)
        {
            string lName = aIndex is int ? Names.ElementAtOrDefault((int)aIndex - 1) : Names.FirstOrDefault(lN => lN == (string)aIndex);
            if (lName == null)
            {
                throw new ArgumentException("No solution configuration " + aIndex);
            }
            return StandIn.Of<SolutionConfiguration>(new VsConfiguration { Names = Names, Name = lName });
        }
    }

    public class VsConfiguration
    {
        public List<string> Names;
        public string Name;

        public string get_Name() { return Name; }
        public void Delete() { Names.Remove(Name); }
    }

    /// <summary>
    /// EnvDTE's DTE: the solution, the main window (which has no handle here) and the command events
    /// (one per command, kept in Commands by "guid:id"); as an OLE service provider it answers with
    /// the site's services.
    /// </summary>
    public class VsDte
    {
        private readonly VsSolution mSolution;
        private readonly VsSite mSite;
        public readonly Dictionary<string, VsCommandEvents> Commands = new Dictionary<string, VsCommandEvents>();

        public VsDte(VsSolution aSolution, VsSite aSite)
        {
            mSolution = aSolution;
            mSite = aSite;
        }

        public Solution get_Solution() { return StandIn.Of<Solution>(mSolution); }
        public DTE get_DTE() { return mSolution.Dte; }
        /// <summary>
        /// This stub gives a fixed version string. Visual Studio's DTE.Version reports the version
        /// of the running instance.
        /// </summary>
        public string get_Version() { return "17.0 (stand-in)"; }
        public Window get_MainWindow() { return StandIn.Of<Window>(this); }
        public IntPtr get_HWnd() { return IntPtr.Zero; }
        public Events get_Events() { return StandIn.Of<Events>(this); }

        public CommandEvents get_CommandEvents(string aGuid, int aId)
        {
            string lKey = aGuid + ":" + aId;
            if (!Commands.ContainsKey(lKey))
            {
                Commands[lKey] = new VsCommandEvents();
            }
            return StandIn.Of<CommandEvents>(Commands[lKey]);
        }

        public int QueryService(ref Guid aServiceGuid, ref Guid aInterfaceGuid, out IntPtr aObject)
        {
            return mSite.QueryService(ref aServiceGuid, ref aInterfaceGuid, out aObject);
        }
    }

    /// <summary>
    /// EnvDTE CommandEvents of one command: AfterExecute holds the handlers to run after it.
    /// </summary>
    public class VsCommandEvents
    {
        /// <summary>
        /// Nothing in this stub raises this event; the handlers run only when code invokes this
        /// field itself. Visual Studio raises AfterExecute each time the command has run.
        /// </summary>
        public _dispCommandEvents_AfterExecuteEventHandler AfterExecute;

        public void add_AfterExecute(_dispCommandEvents_AfterExecuteEventHandler aHandler) { AfterExecute += aHandler; }
        public void remove_AfterExecute(_dispCommandEvents_AfterExecuteEventHandler aHandler) { AfterExecute -= aHandler; }
    }

    /// <summary>
    /// A project of another kind (for example a setup project to convert) in the solution: its
    /// IVsHierarchy root and its EnvDTE Project, whose configuration manager has one configuration,
    /// the active one (ConfigurationName, PlatformName).
    /// </summary>
    public class VsProject
    {
        private readonly VsSolution mSolution;

        public VsProject(VsSolution aSolution, string aFile, Guid aKind)
        {
            mSolution = aSolution;
            FullName = aFile;
            KindGuid = aKind;
            Id = Guid.NewGuid();
            Hierarchy = StandIn.Of<IVsHierarchy>(this);
            Project = StandIn.Of<Project>(this);
        }

        public readonly string FullName;
        public readonly Guid KindGuid;
        public readonly Guid Id;
        public readonly IVsHierarchy Hierarchy;
        public readonly Project Project;
        public string ConfigurationName = "Debug";
        public string PlatformName = "Any CPU";

        #region IVsHierarchy
        public int GetProperty(uint aItem, int aProperty, out object aValue)
        {
            switch ((__VSHPROPID)aProperty)
            {
                case __VSHPROPID.VSHPROPID_ExtObject: aValue = Project; break;
                case __VSHPROPID.VSHPROPID_Name:
                case __VSHPROPID.VSHPROPID_Caption: aValue = get_Name(); break;
                // Any other property gives null and DISP_E_MEMBERNOTFOUND in this stub. A Visual
                // Studio project hierarchy answers many more root properties.
                default: aValue = null; return VSConstants.DISP_E_MEMBERNOTFOUND;
            }
            return VSConstants.S_OK;
        }

        public int GetGuidProperty(uint aItem, int aProperty, out Guid aGuid)
        {
            aGuid = aProperty == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid ? Id : aProperty == (int)__VSHPROPID.VSHPROPID_TypeGuid ? KindGuid : Guid.Empty;
            return aGuid == Guid.Empty ? VSConstants.DISP_E_MEMBERNOTFOUND : VSConstants.S_OK;
        }

        public int GetCanonicalName(uint aItem, out string aName)
        {
            // This stub ignores aItem, so every item of the hierarchy gets the project file as its
            // canonical name. In Visual Studio, each item has a name of its own.
            aName = FullName;
            return VSConstants.S_OK;
        }
        #endregion

        #region EnvDTE Project
        public string get_Name() { return Path.GetFileNameWithoutExtension(FullName); }
        public string get_FullName() { return FullName; }
        public string get_FileName() { return FullName; }
        public string get_UniqueName() { return mSolution.UniqueNameOf(FullName); }
        public string get_Kind() { return KindGuid.ToString("B").ToUpperInvariant(); }
        public DTE get_DTE() { return mSolution.Dte; }
        public ConfigurationManager get_ConfigurationManager() { return StandIn.Of<ConfigurationManager>(this); }
        #endregion

        #region EnvDTE ConfigurationManager, Configuration
        public Configuration get_ActiveConfiguration() { return StandIn.Of<Configuration>(this); }
        public string get_ConfigurationName() { return ConfigurationName; }
        public string get_PlatformName() { return PlatformName; }

        public Configuration Item(object aName, string aPlatform)
        {
            if ((string)aName != ConfigurationName || aPlatform != PlatformName)
            {
                throw new ArgumentException("No configuration " + aName + "|" + aPlatform);
            }
            return get_ActiveConfiguration();
        }
        #endregion
    }
}
