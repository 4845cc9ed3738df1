/*
 * Integrates a project type into Visual Studio whose root node holds .aip files as children,
 * building on the Managed Package Framework ProjectNode. Paste, drop and the Add Item commands
 * refuse a second aip child, and a paste or drop is rejected unless it is exactly one valid aip
 * file; accepted files are added through AddItem. Aip children report their builds through
 * AddAipBuildEventHandler and RemoveAipBuildEventHandler, which count references per build name in
 * mBuilds and add or delete a project configuration when a name first appears or its count reaches
 * zero. After the project opens, the node listens for solution-configuration switches, and each
 * switch reloads every aip child on a worker thread and refreshes it on the UI thread. A build
 * raises AdvinstBuild and sets the AdvinstCmdLine and AiComPath global properties on the build
 * project; the completion callback raises AdvinstPostBuild, whose handler removes both properties
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
#region #using directives

using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.Automation;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;
using EnvDTE;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Interop;
using Selbedex.AdvInstExtUtils.UIBlockingNotification;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstExtUtils.Core;
using static Microsoft.VisualStudio.VSConstants;
using static Microsoft.VisualStudio.Project.VsMenus;
using static Selbedex.AdvInstExtUtils.AdvInstLogger;
using static Selbedex.AdvInstExtUtils.AICommands.AIPathFromRegistry;
using static System.Windows.MessageBox;
using System.Windows;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using MessageBox = System.Windows.MessageBox;
using VsMenus = Microsoft.VisualStudio.Project.VsMenus;

#endregion

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// This is the Advanced Installer project node, it is the root of the project hierarchy
    /// When the user adds an aip as the childe, it will contain the AipFile node
    /// </summary>
    [Guid("bbc753e0-2de8-11e0-91fa-0800200c9a66")]
    public sealed class AdvInstProjectNode : ProjectNode
    {
        #region Fields
        /// <summary>
        /// Project has the value 0, matching the first image appended in InitNonThemedImageList,
        /// whose position ImageIndex reports.
        /// </summary>
        internal enum MyCustomProjectImageName
        {
            Project
        }

        /// <summary>
        /// The list of images to use when our project appears in a hierarchy
        /// Note that this list matches and extends the list from
        /// the base Project/Package template so that everything appears nice and consistent
        /// </summary>
        /// <see cref="AdvInstProjectNode.MyCustomProjectImageName"/>
        /// 
        internal static int mProjecNodeImageOffset;
        /// <summary>
        /// Loaded once from the embedded bitmap resource and shared by every project node; each
        /// node copies these images into its own ImageHandler in InitNonThemedImageList.
        /// </summary>
        private static ImageList mProjectNodeImageList =
            Utilities.GetImageList(typeof(AdvInstProjectNode).Assembly.GetManifestResourceStream("Microsoft.VisualStudio.Project.AdvInstVSIntegration.Resources.AdvInstProjectImageList.bmp"));

        /// <summary>
        /// Project type name
        /// </summary>
        internal const string ProjectTypeName = "Advanced Installer Project";

        /// <summary>
        /// Standard clipboard format of a list of dropped files
        /// </summary>
        private const ushort ClipboardFormatHDrop = 15;

        /// <summary>
        /// Private object used for safe concurrent accessing of mCurrentConfiguration
        /// </summary>
        private object mSyncCurrentConfigurationObj = new object();

        /// <summary>
        /// Used for the project language option, the importer service lookup and writing to the
        /// output pane.
        /// </summary>
        private AdvInstVSIntegrationPackage mPackage;
        /// <summary>
        /// Created on first read of the VSProject property and reused after that.
        /// </summary>
        private VSLangProj.VSProject vsProject = null;
        /// <summary>
        /// Set once an aip has been imported, so PerformNewProjectImport imports only once; the
        /// ProjectAutoImported getter also reports true for a project that is not new.
        /// </summary>
        private bool mProjectAutoImported;
        /// <summary>
        /// Last solution configuration name seen by SolutionCfgChanged_AfterExecute; a switch to
        /// the same name does not reload aip data. It is written under
        /// mSyncCurrentConfigurationObj.
        /// </summary>
        private string mCurrentConfiguration;
        /// <summary>
        /// Kept in a field because a DTE CommandEvents object stops raising events once it is
        /// garbage collected, and the AfterExecute subscription must last as long as the node.
        /// </summary>
        private CommandEvents mSolutionCfgChanged;
        private CommandEvents mSolutionPlatformChanged;

        /// <summary>
        /// list of builds associated with this project and the number of AIPs which requires this build
        /// </summary>
        private Dictionary<string, int> mBuilds = new Dictionary<string, int>();
        /// <summary>
        /// Gets a <see cref="IAdvInstCore"/> instance, the Advanced Installer core interface
        /// </summary>
        public IAdvInstCore AdvInstCore { get; private set; }

        public delegate void AdvinstProjectBuildEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised at the start of PrepareBuild, before the base class prepares the build.
        /// </summary>
        public event AdvinstProjectBuildEventHandler AdvinstPrepareBuild;
        /// <summary>
        /// Raised at the start of BuildAsync, before the AdvinstCmdLine and AiComPath global
        /// properties are set.
        /// </summary>
        public event AdvinstProjectBuildEventHandler AdvinstBuild;
        /// <summary>
        /// Raised before the base Save writes the project file, so subscribers run before anything
        /// is persisted.
        /// </summary>
        public event AdvinstProjectBuildEventHandler AdvinstSave;
        /// <summary>
        /// Raised from the BuildAsync completion wrapper, before the caller's UI-thread callback;
        /// the constructor subscribes AdvinstPostBuildEventHandler so the build-only global
        /// properties are removed after every build.
        /// </summary>
        public event AdvinstProjectBuildEventHandler AdvinstPostBuild;
        #endregion

        /// <summary>
        /// Hooks child add and remove so build reference counts follow the aip children, and loads
        /// the node images before ImageIndex can be queried.
        /// </summary>
        public AdvInstProjectNode(AdvInstVSIntegrationPackage package)
        {
            mPackage = package;
            AdvInstCore = Selbedex.AdvInstExtUtils.AppContext.AdvInstCore;
            InitializeImageList();
            SupportsProjectDesigner = true;
            OnChildAdded += AdvInstProjectNode_OnChildAdded;
            OnChildRemoved += AdvInstProjectNode_OnChildRemoved;
            AdvinstPostBuild += AdvinstPostBuildEventHandler;
        }

        #region PasteFromClipboard tools

        /// <summary>
        /// Paste is enabled only when the OLE clipboard offers the file-drop format; any clipboard
        /// error is logged and treated as nothing to paste.
        /// </summary>
        protected internal override bool AllowPasteCommand()
        {
            IDataObject dataObject = null;
            try
            {
                // ThrowOnFailure turns a failing HRESULT into a COMException, which the
                // ExternalException catch below handles.
                ErrorHandler.ThrowOnFailure(UnsafeNativeMethods.OleGetClipboard(out dataObject));
                if (dataObject == null)
                {
                    return false;
                }

                FORMATETC format = DragDropHelper.CreateFormatEtc(ClipboardFormatHDrop);
                return dataObject.QueryGetData(new FORMATETC[] { format }) == VSConstants.S_OK;
            }
            catch (ExternalException exc)
            {
                AdvInstLogger.Info("Exception :" + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds the clipboard files through AdvInstProcessSelectionDataObject, then lets the shell
        /// clipboard helper finish the paste with the chosen drop effect. That effect is None
        /// whenever processing failed.
        /// </summary>
        protected internal override int PasteFromClipboard(HierarchyNode targetNode)
        {
            // Replaced only by the helper's Paste result or by the HRESULT of a COMException; a
            // null target or a missing helper returns before this value is used.
            int result = (int)OleConstants.OLECMDERR_E_NOTSUPPORTED;

            if (targetNode == null)
            {
                return VSConstants.E_INVALIDARG;
            }

            IVsUIHierWinClipboardHelper clipboardHelper = (IVsUIHierWinClipboardHelper)GetService(typeof(SVsUIHierWinClipboardHelper));

            if (clipboardHelper == null)
            {
                return VSConstants.E_FAIL;
            }

            try
            {
                IDataObject dataObject = null;
                ErrorHandler.ThrowOnFailure(UnsafeNativeMethods.OleGetClipboard(out dataObject));

                if (dataObject == null)
                {
                    return VSConstants.E_UNEXPECTED;
                }

                // Determine where to paste. By default it will be where the user has selected.
                // However our caller might have specified a new target node to attach to so use that if it differs.
                HierarchyNode.DropEffect dropEffect = HierarchyNode.DropEffect.None;
                DropDataType dropDataType = DropDataType.None;

                try
                {
                    // The data type returned by AddItem processing picks the drop effect; key
                    // state 0 asks QueryDropEffect for the effect that applies with no modifier
                    // keys held.
                    dropDataType = AdvInstProcessSelectionDataObject(dataObject, targetNode.GetDragTargetHandlerNode());
                    dropEffect = this.QueryDropEffect(dropDataType, 0);
                }
                catch (AdvInstAipAddException exc)
                {
                    AdvInstLogger.Info("Exception : " + exc.Message);
                    // No message box is shown under automation; the error stays logged only, and
                    // dropEffect stays None.
                    if (!Utilities.IsInAutomationFunction(this.Site))
                    {
                        string message = exc.Message;
                        string title = string.Empty;
                        OLEMSGICON icon = OLEMSGICON.OLEMSGICON_CRITICAL;
                        OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
                        OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;
                        VsShellUtilities.ShowMessageBox(this.Site, title, message, icon, buttons, defaultButton);
                    }
                }
                catch (ExternalException exc)
                {
                    AdvInstLogger.Info("Exception : " + exc.Message);
                    // A COM failure is tolerated only when the files came from the shell; for any
                    // other source it is rethrown after the finally block has still called Paste.
                    if (dropDataType != DropDataType.Shell)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs after success and after either catch, including the rethrow, so the
                    // helper is always told the final effect.
                    result = clipboardHelper.Paste(dataObject, (uint)dropEffect);
                }
            }
            catch (COMException comReplicateException)
            {
                AdvInstLogger.Info("Exception : " + comReplicateException.Message);
                // The exception's HRESULT becomes the return value, so the caller sees the real
                // failure code.
                result = comReplicateException.ErrorCode;
            }

            return result;
        }

        /// <summary>
        /// Called during cut/copy/paste and drag/drop operations.
        /// 1) Verifies the DataFormat of the DataObject being pasted/droppped.
        /// 2) Extracts a list of dorpped files to be added to the project.
        /// <para><paramref name="targetNode"/> the destination HierarchyNode to become the parent of the dropped items.</para>
        /// </summary>
        internal DropDataType AdvInstProcessSelectionDataObject(IDataObject dataObject, HierarchyNode targetNode)
        {
            // HRESULT for a user-cancelled add; together with ADDRESULT_Cancel it is treated as a
            // quiet outcome below, not as an error.
            const int OLECMDERR_E_CANCELED = unchecked((int)0x80040103);
            DropDataType dropDataType = DropDataType.None;

            // Scan & extract the dropped files & folders.
            List<string> droppedFiles = DragDropHelper.GetDroppedFiles(ClipboardFormatHDrop, dataObject, out dropDataType);

            // Nothing in the file-drop format was found; the None result makes both callers report
            // no drop effect.
            if (droppedFiles.Count == 0)
            {
                return DropDataType.None;
            }

            // Every dropped path must be a valid aip; Find returns the first one that is not, and
            // that path is named in the error.
            string file = droppedFiles.Find(x => !AiUtils.IsValidAip(x));
            if (file != null)
            {
                throw new AdvInstAipAddException(String.Format(Strings.ErrInvalidAipFile, file));
            }

            // Checks run in order: invalid file, existing aip child, more than one file. For
            // example, two valid aips dropped on a project that already has one report
            // AdvinstAipExists, not ErrMultipleAip.
            if (HasAipChild())
            {
                throw new AdvInstAipAddException(Strings.AdvinstAipExists);
            }

            if (droppedFiles.Count > 1)
            {
                throw new AdvInstAipAddException(Strings.ErrMultipleAip);
            }

            string[] source = droppedFiles.ToArray();

            // A null target means the files are added directly under the project root.
            HierarchyNode parentNode = (targetNode == null) ? this : targetNode;
            // Preset to Failure so the cancel check below tests a defined value even if AddItem
            // never writes the result.
            VSADDRESULT[] vsaddresult = new VSADDRESULT[1];
            vsaddresult[0] = VSADDRESULT.ADDRESULT_Failure;
            // VSADDITEMOP_OPENFILE adds the existing file at its current path; exactly one file
            // reaches this call because of the count check above.
            int hr = AddItem(parentNode.ID, VSADDITEMOPERATION.VSADDITEMOP_OPENFILE, null, (uint)droppedFiles.Count, source, IntPtr.Zero, vsaddresult);

            // S_OK, S_FALSE, the cancel HRESULT or a cancel result all end quietly; any other
            // failing HRESULT is thrown for Drop or PasteFromClipboard to handle.
            if (hr != VSConstants.S_OK && hr != VSConstants.S_FALSE && hr != OLECMDERR_E_CANCELED && vsaddresult[0] != VSADDRESULT.ADDRESULT_Cancel)
            {
                ErrorHandler.ThrowOnFailure(hr);
            }

            return dropDataType;
        }
        #endregion

        #region Advinst IDropTarget members

        /// <summary>
        /// Accepts a drag-drop onto the hierarchy through the same single-aip rules used by paste,
        /// returning S_OK only for files dropped from the shell.
        /// </summary>
        public override int Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            if (pDataObject == null)
            {
                return VSConstants.E_INVALIDARG;
            }

            // Reset first so every early exit and every failure reports no drop effect.
            pdwEffect = (uint)DropEffect.None;

            // Determine the source of the drop.
            HierarchyNode targetNode = NodeFromItemId(itemid);
            if (targetNode != null)
            {
                // Redirects the drop to the node that handles drops for the item under the cursor.
                targetNode = targetNode.GetDragTargetHandlerNode();
            }
            else
            {
                // When the item id does not resolve to a node, S_FALSE is returned and no drop
                // takes place.
                return VSConstants.S_FALSE;
            }

            int result;

            try
            {
                DropDataType dropDataType = DropDataType.None;
                dropDataType = AdvInstProcessSelectionDataObject(pDataObject, targetNode);

                pdwEffect = (uint)QueryDropEffect(dropDataType, grfKeyState);
                // Only shell file drops count as success. An empty or unrecognised drop gives
                // DropDataType.None and returns E_FAIL, although pdwEffect still carries the
                // queried effect.
                result = (dropDataType == DropDataType.Shell) ? VSConstants.S_OK : VSConstants.E_FAIL;
            }
            catch (Exception exc)
            {
                // Expected user errors (a rejected aip or a missing file) are shown unless under
                // automation and reported as E_FAIL; any other exception propagates.
                if (exc is AdvInstAipAddException || exc is FileNotFoundException)
                {
                    AdvInstLogger.Info("Exception : " + exc.Message);
                    if (!Utilities.IsInAutomationFunction(this.Site))
                    {
                        string message = exc.Message;
                        string title = string.Empty;
                        OLEMSGICON icon = OLEMSGICON.OLEMSGICON_CRITICAL;
                        OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
                        OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;
                        VsShellUtilities.ShowMessageBox(this.Site 
                                                        ,title
                                                        ,message
                                                        ,icon
                                                        ,buttons 
                                                        ,defaultButton);
                    }
                    return VSConstants.E_FAIL;
                }

                // Re-throw to preserve the callstack and exception User Unhandled flags.
                throw;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Gets the index of the project image to display in hierarchies (Solution Explorer).
        /// </summary>
        public override int ImageIndex
        {
            // Index of the first image this node appended to its ImageHandler, which is the
            // Project entry of MyCustomProjectImageName.
            get { return mProjecNodeImageOffset; }
        }

        /// <summary>
        /// Sets up the nodes image list for use.
        /// </summary>
        private void InitializeImageList()
        {
            InitNonThemedImageList();// For now we do not support themed icons
        }

        /// <summary>
        /// Set up the image list with platform independend images.
        /// </summary>
        private void InitNonThemedImageList()
        {
            //Add Icons
            mProjecNodeImageOffset = this.ImageHandler.ImageList.Images.Count;
            // The offset is read before appending, so it indexes the first new image; for example,
            // if the handler already holds 20 images, the project image gets index 20.
            foreach (Image img in mProjectNodeImageList.Images)
            {
                ImageHandler.AddImage(img);
            }
        }

        /// <summary>
        /// Reloads the current solution configuration's aip data when it is changed.
        /// </summary>
        private void SolutionCfgChanged_AfterExecute(string Guid, int ID, object CustomIn, object CustomOut)
        {
            // SolutionCfg also fires for commands that carry no name; CustomIn holds the selected
            // configuration name. Example: switching from Debug to Release gives "Release", which
            // differs from the stored name and triggers a reload, while choosing Debug again does
            // nothing.
            if (ID == (int)VSConstants.VSStd97CmdID.SolutionCfg && CustomIn != null && CustomIn.ToString() != mCurrentConfiguration)
            {
                // The lock covers storing the name and scheduling the tasks; the reload work
                // itself runs in the tasks after the lock is released.
                lock (mSyncCurrentConfigurationObj)
                {
                    mCurrentConfiguration = CustomIn.ToString();
                    UpdateAipDataAsync();
                }
            }
        }

        /// <summary>
        /// Reloads the data of each aip child on a worker thread and refreshes
        /// its UI and build configurations on the UI thread.
        /// </summary>
        public void UpdateAipDataAsync()
        {
            Task task = null;
            
            try
            {
                // Only direct children are visited, and each aip child gets its own task, so
                // several reloads can run at once.
                for (HierarchyNode Iterator = this.FirstChild; Iterator != null; Iterator = Iterator.NextSibling)
                {
                    if (Iterator is AdvInstProjectFileNode)
                    {
                        AdvInstProjectFileNode iter = Iterator as AdvInstProjectFileNode;

                        // capturing DTE.Dispatcher in order to access the UI thread from this worker thread
                        var dte = iter.OutputsManager.AutomationDTE;
                        // The WPF dispatcher of the main window's root visual gives the worker a
                        // way back to the UI thread; a failure while getting it lands in the catch
                        // below, before any task for this child starts.
                        var dispatcher = HwndSource.FromHwnd(dte.MainWindow.HWnd).RootVisual.Dispatcher;

                        // Reading the aip and loading its data run off the UI thread.
                        // Dispatcher.Invoke is synchronous, so the worker waits until the UI
                        // refresh and build-configuration update have finished on the UI thread.
                        task = Task.Factory.StartNew(() =>
                        {
                            iter.UpdateAipFile();
                            iter.LoadData();
                            dispatcher.Invoke(new Action(() =>
                            {
                                iter.OnRefreshUIRequest();
                                iter.UpdateBuildConfigs();
                            }));
                        });
                        // A failure inside the task is logged when the task ends.
                        task.ContinueWith(t => AdvInstLogger.Error(t.Exception.InnerException.Message, t.Exception.InnerException.StackTrace),
                            TaskContinuationOptions.OnlyOnFaulted);

                    }
                }
            }
            catch (Exception ex)
            {
                AdvInstLogger.Error(ex.Message);
                AdvInstLogger.Error(ex.StackTrace);
                // task holds only the most recently started task, so only its status is logged. A
                // failure inside a task that has already started does not reach this catch; the
                // task's own continuation logs it.
                if(task is Task)
                {
                    // Logs only the status of the last task started; earlier tasks are covered by
                    // their own continuations.
                    AdvInstLogger.Error(task.Status.ToString());

                    if(task.Exception is Exception)
                    {
                        AdvInstLogger.Error(task.Exception.Message);
                        AdvInstLogger.Error(task.Exception.StackTrace);
                    }
                }
                AdvInstLogger.Warning("Nothing to refresh...");
            }
        }

        /// <summary>
        /// Called if our Project gets loaded. This implementation overridden to ensure our build-configs funcionality.
        /// </summary>
        protected override void OnAfterProjectOpen(object sender, AfterProjectFileOpenedEventArgs e)
        {
            // we need to check if the project is new
            // a new project doesn't contains any configurations
            // the reason code is placed before the call to base is because we need to add the confiuration before the build
            // system starts calling us
            int solutionConfigCount = this.VSProject.Project.DTE.Solution.SolutionBuild.SolutionConfigurations.Count;
            // With no solution configurations yet, an "All" configuration is added with
            // propagation, so the solution gains a matching configuration before the build system
            // queries the project.
            if (solutionConfigCount == 0)
            {
                AddConfiguration("All", true);
            }
            else
            {
                uint[] pchConfig = new uint[1];
                IVsCfg[] cfgs = null;
                // Standard two-call pattern: the first call, with no array, only returns the count
                // in pchConfig; the second fills an array of that size.
                int Result = this.ConfigProvider.GetCfgs(0, null, pchConfig, null);
                if (ErrorHandler.Succeeded(Result) && pchConfig[0] > 0)
                {
                    cfgs = new IVsCfg[pchConfig[0]];
                    this.ConfigProvider.GetCfgs((uint)cfgs.Length, cfgs, pchConfig, null);
                }
            }
            // Runs in both branches and deletes the solution's "All" configuration only when other
            // configurations exist beside it.
            DeleteDefaultAdvinstConfig();
            // The command set GUID is passed in braced "B" format together with the SolutionCfg
            // id, so only that one command's AfterExecute is observed.
            mSolutionCfgChanged = this.VSProject.Project.DTE.Events.CommandEvents[VSConstants.GUID_VSStandardCommandSet97.ToString("B"), (int)VSConstants.VSStd97CmdID.SolutionCfg];
            mSolutionCfgChanged.AfterExecute += SolutionCfgChanged_AfterExecute;
            base.OnAfterProjectOpen(sender, e);
        }

        #region properties overriden from ProjectNode

        /// <summary>
        /// Created on first use and cached; CreateServices hands out this same object when the
        /// VSProject service is requested.
        /// </summary>
        internal VSLangProj.VSProject VSProject 
        {
            get 
            {
                if (vsProject == null)
                {
                    vsProject = new OAVSProject(this);
                }
                return vsProject;
            }
        }

        public override Guid ProjectGuid
        {
            // The factory's GUID serves as the project type GUID, tying this node to
            // AdvInstProjectFactory.
            get { return typeof(AdvInstProjectFactory).GUID; }
        }

        public override string ProjectType
        {
            get { return ProjectTypeName; }
        }        
     
        #endregion properties overriden from ProjectNode

        #region overriden methods

        /// <summary>
        /// Return the automation object for the intVSIntegration object.
        /// </summary>
        /// <returns>Returns the OAAdvInstProject instance for this AdvInstVSIntegration object</returns>
        public override object GetAutomationObject()
        {
            // A new automation wrapper is created on every call; it is not cached.
            return new OAAdvInstProject(this);
        }

        /// <summary>
        /// Every file item becomes an AdvInstProjectFileNode. Requests on the node for the DTE
        /// Project or VSProject service resolve through CreateServices to this project, and
        /// ProjectItem requests resolve through the node's own creator.
        /// </summary>
        public override FileNode CreateFileNode(ProjectElement item)
        {
            AdvInstProjectFileNode node = new AdvInstProjectFileNode(this, item);
            node.OleServiceProvider.AddService(typeof(EnvDTE.Project), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
            node.OleServiceProvider.AddService(typeof(EnvDTE.ProjectItem), node.ServiceCreator, false);
            node.OleServiceProvider.AddService(typeof(VSProject), new OleServiceProvider.ServiceCreatorCallback(CreateServices), false);
            return node;
        }

        protected override Guid[] GetConfigurationIndependentPropertyPages()
        {
            // Null means the project shows no configuration-independent property pages.
            return null;
        }

        protected override Guid[] GetConfigurationDependentPropertyPages()
        {
            // The same general page also serves as the priority page of the project designer.
            return new Guid[] {typeof(AdvInstGeneralPropertyPage).GUID};
        }

        protected override Guid[] GetPriorityProjectDesignerPages()
        {
            return new Guid[] {typeof(AdvInstGeneralPropertyPage).GUID};
        }

        /// <summary>
        /// Only templates with the exact extension ".aip" are processed. Any other existing source
        /// passes the existence check and is not copied here.
        /// </summary>
        public override void AddFileFromTemplate(string source, string target)
        {
            try
            {
                if (!File.Exists(source))
                    throw new FileNotFoundException(string.Format("Template file not found: {0}", source));

                if (Path.GetExtension(source) == ".aip")
                {
                    if (AiUtils.IsValidAip(source)) // we can open an .aip project as a sub item in another project
                    {
                        // A valid aip template is copied to the target with its tokens replaced;
                        // Reset clears the processor so the next template starts fresh.
                        FileTemplateProcessor.UntokenFile(source, target);
                        FileTemplateProcessor.Reset();
                    }
                    else
                    {
                        // An aip template that is not a valid aip triggers creating a new aip at
                        // target: it is imported from the importer's current file when the
                        // importer asks for that, otherwise a blank one is created.
                        IAdvInstImporter importer = ((System.IServiceProvider)mPackage).GetService(typeof(SAdvInstImporter)) as IAdvInstImporter;

                        if (null != importer && importer.IsCreateNewAdvInstProj())
                        {
                            AdvInstCore.NewProjectImport(importer.GetCurrentFile(), target, "", mPackage.OptionsProjectLanguage, true);
                            // Marks the import as done so opening the item later does not run
                            // PerformNewProjectImport's initial import a second time.
                            ProjectAutoImported = true;
                        }
                        else
                        {
                            try
                            {
                                AdvInstCore.NewProject(target, "", mPackage.OptionsProjectLanguage, true);
                            }
                            catch (Exception e)
                            {
                                // The user sees the error here; the rethrow reaches the outer
                                // catch, which wraps it.
                                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                // no aip was made: the item is not added
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including a missing template, becomes a FileLoadException naming
                // the target, with the original exception kept as the inner exception.
                throw new FileLoadException("Failed to add template file to project", target, e);
            }
        }

        /// <summary>
        /// Derived in the case of project designers supporting, else return null.
        /// </summary>
        protected internal override DocumentManager GetDocumentManager()
        {
            // The constructor sets SupportsProjectDesigner to true, so the designer document
            // manager is returned.
            if (SupportsProjectDesigner)
            {
                return new AdvInstProjectDesignerDocumentManager(this);
            }
            return null;
        }

        protected override ReferenceContainerNode CreateReferenceContainerNode()
        {
            return new AdvinstReferenceContainerNode(this);
        }

        protected override NodeProperties CreatePropertiesObject()
        {
            return new AdvInstProjectNodeProperties(this);
        }

        /// <summary>
        /// Opens the Add Item dialog rooted at the project folder. AddNewItem asks for new items
        /// with a suggested name and a location field; any other type asks for existing items with
        /// multi-select. A failing HRESULT throws; otherwise S_OK is returned whatever the user
        /// chose.
        /// </summary>
        protected override int AddItemToHierarchy(HierarchyAddType addType)
        {
            string filter = string.Empty;
            int dontShowAgain;
            IVsAddProjectItemDlg addItemDialog = GetService(typeof(IVsAddProjectItemDlg)) as IVsAddProjectItemDlg;
            uint editorFlags = 0;
            // The directory of the project file, used as the dialog's starting folder.
            string initialPath = Path.GetDirectoryName(this.BaseURI.Uri.LocalPath);
            Guid projectGuid = this.ProjectGuid;

            if (addType == HierarchyAddType.AddNewItem)
            {
                editorFlags = (int)(__VSADDITEMFLAGS.VSADDITEM_AddNewItems | 
                                __VSADDITEMFLAGS.VSADDITEM_SuggestTemplateName | 
                                __VSADDITEMFLAGS.VSADDITEM_ShowLocationField);
            }
            else
            {
                editorFlags = (int)(__VSADDITEMFLAGS.VSADDITEM_AddExistingItems | 
                                    __VSADDITEMFLAGS.VSADDITEM_AllowMultiSelect);
            }

            int hr = addItemDialog.AddProjectItemDlg(this.ID, ref projectGuid, this.ProjectMgr, editorFlags, null, null, ref initialPath, ref filter, out dontShowAgain);
            ErrorHandler.ThrowOnFailure(hr);
            return VSConstants.S_OK;
        
        }

        #endregion

        #region helper methods
        /// <summary>
        /// Creates the services exposed by this project.
        /// </summary>
        /// <param name="serviceType">The type of the service.</param>
        /// <returns>An instance to the service or null if the service cannot be created.</returns>
        private object CreateServices(Type serviceType)
        {
            // Any service type other than VSProject or EnvDTE.Project yields null.
            object service = null;
            if (typeof(VSProject) == serviceType)
            {
                service = this.VSProject;
            }
            else if (typeof(EnvDTE.Project) == serviceType)
            {
                service = GetAutomationObject();
            }

            return service;
        }
        #endregion

        public bool ProjectAutoImported 
        {
            // True when the project is not new or an import is already recorded. For example,
            // reopening an existing project gives true, so no initial import runs, while a freshly
            // created project reads false until the flag is set.
            get { return ((false == IsNewProject) | mProjectAutoImported | mProjectAutoImported); }
            set { mProjectAutoImported = value; }
        }

        /// <summary>
        /// Writes a message in Visual Studio Output window Advanced Installer pane
        /// </summary>
        /// <param name="message">The message to be written to output</param>
        public void WriteToOutput(string message)
        {           
            // Forwards to the package, which owns the output pane.
            mPackage.WriteToOutput(message);
        }

        /// <summary>
        /// Callback handler for command status. It hides the debugging commands and the add reference command.
        /// </summary>
        protected override QueryStatusResult QueryStatusCommandFromOleCommandTarget(Guid cmdGroup, uint cmd, out bool handled)
        {
            // Debugging and startup commands are hidden. Setting handled to true and returning
            // INVISIBLE keeps the base class from enabling them; any other command falls through
            // to the base.
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                //hide the commands which are not supported by an installer project
                switch ((VSConstants.VSStd97CmdID)cmd)
                {
                    case VSConstants.VSStd97CmdID.SetStartupProject:
                    case VSConstants.VSStd97CmdID.StepInto:
                    case VSConstants.VSStd97CmdID.StepOut:
                    case VSConstants.VSStd97CmdID.StepOver:
                    case VSConstants.VSStd97CmdID.Start:
                    case VSConstants.VSStd97CmdID.StartNoDebug:
                        handled = true;
                        return QueryStatusResult.INVISIBLE;
                }
            }
            else if (cmdGroup == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)cmd)
                {
                    case VSConstants.VSStd2KCmdID.PROJSTARTDEBUG:
                    case VSConstants.VSStd2KCmdID.PROJSTEPINTO:
                    case VSConstants.VSStd2KCmdID.ADDREFERENCE:
                        handled = true;
                        return QueryStatusResult.INVISIBLE;
                }
            }
            return base.QueryStatusCommandFromOleCommandTarget(cmdGroup, cmd, out handled);
        }

        protected override int QueryStatusOnNode(Guid cmdGroup, uint cmd, IntPtr pCmdText, ref QueryStatusResult result)
        {
            // Also hides NewFolder on the node; OR-ing INVISIBLE into result keeps any flags
            // already set.
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                VSConstants.VSStd97CmdID nCmd = (VSConstants.VSStd97CmdID)(int)cmd;
                switch (nCmd)
                {
                    case VSConstants.VSStd97CmdID.NewFolder:
                    case VSConstants.VSStd97CmdID.SetStartupProject:
                    case VSConstants.VSStd97CmdID.StepInto:
                    case VSConstants.VSStd97CmdID.StepOut:
                    case VSConstants.VSStd97CmdID.StepOver:
                    case VSConstants.VSStd97CmdID.Start:
                        {
                            result |= QueryStatusResult.INVISIBLE;
                            return VSConstants.S_OK;
                        }
                }
            }

            return base.QueryStatusOnNode(cmdGroup, cmd, pCmdText, ref result);
        }
        protected override int ExecCommandOnNode(Guid cmdGroup, uint cmd, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                VSConstants.VSStd97CmdID nCmd = (VSConstants.VSStd97CmdID)(int)cmd;
                switch (nCmd)
                {
                    case Microsoft.VisualStudio.VSConstants.VSStd97CmdID.AddNewItem:
                    case Microsoft.VisualStudio.VSConstants.VSStd97CmdID.AddExistingItem:
                        {
                            // Add New Item and Add Existing Item are refused with an informational
                            // message while an aip child exists; returning S_OK marks the command
                            // handled, so the base never runs.
                            if (HasAipChild())
                            {
                                string message = Strings.AdvinstAipExists;
                                string title = string.Empty;
                                OLEMSGICON icon = OLEMSGICON.OLEMSGICON_INFO;
                                OLEMSGBUTTON buttons = OLEMSGBUTTON.OLEMSGBUTTON_OK;
                                OLEMSGDEFBUTTON defaultButton = OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST;
                                VsShellUtilities.ShowMessageBox(ProjectMgr.Site,
                                                                title,
                                                                message,
                                                                icon,
                                                                buttons,
                                                                defaultButton);
                                return VSConstants.S_OK;
                            }
                            break;
                        }
                    case VSConstants.VSStd97CmdID.BuildCtx:
                    case VSConstants.VSStd97CmdID.RebuildCtx:
                        {
                            // Pending edits in an open project designer are flushed before a build
                            // so they reach the project file; the build itself then proceeds in
                            // the base.
                            CommitPendingChanges();
                            break;
                        }
                }
            }

            return base.ExecCommandOnNode(cmdGroup, cmd, nCmdexecopt, pvaIn, pvaOut);
        }

        /// <summary>
        /// Counts how many aips require each build name and adds a configuration only when a name
        /// is first seen. Example: two events for "Release" leave a count of 2 and add the
        /// configuration once.
        /// </summary>
        public void AddAipBuildEventHandler(object source, AipBuildEventArgs e)
        {
            int count;
            
            bool isNewBuild = false;
            // The entry is removed and re-added with the incremented count, leaving one entry per
            // name.
            if( ! mBuilds.TryGetValue(e.BuildName, out count) )
            {
                count = 0;
                isNewBuild = true;
            }
            else
            {
                mBuilds.Remove(e.BuildName);
            }
            count++;
            mBuilds.Add(e.BuildName, count);

            if (isNewBuild)
            {
                this.AddConfiguration(e.BuildName);
            }

        }


        /// <summary>
        /// Decrements a build's count and deletes its configuration when the count reaches zero.
        /// Example: "Release" at 2 drops to 1 and stays; at 1 its entry is dropped and the
        /// configuration deleted. Unknown names are ignored.
        /// </summary>
        public void RemoveAipBuildEventHandler(object source, AipBuildEventArgs e)
        {
            int count;
            if (mBuilds.TryGetValue(e.BuildName, out count))
            {
                mBuilds.Remove(e.BuildName);
                count--;
                if (0 < count)
                {
                    mBuilds.Add(e.BuildName, count);
                }
                else
                {
                    // The entry is already gone from mBuilds when this runs, so an exception from
                    // the delete leaves the counter and the configurations out of step.
                    RemoveConfiguration(e.BuildName);
                }
            }
        }

        private void AdvInstProjectNode_OnChildAdded(object sender, HierarchyNodeEventArgs e)
        {
            // Builds the configurations of a newly added aip child; only InvalidOperationException
            // is logged and absorbed, and other exceptions propagate.
            AdvInstProjectFileNode fileNode = e.Child as AdvInstProjectFileNode;
            if (null != fileNode)
            {
                // An aip the tool cannot read (one missing on disk, say) must not stop the project loading.
                try
                {
                    fileNode.UpdateBuildConfigs();
                }
                catch (InvalidOperationException ex)
                {
                    AdvInstLogger.Error(ex.Message, ex.StackTrace);
                }
            }
        }

        private void AdvInstProjectNode_OnChildRemoved(object sender, HierarchyNodeEventArgs e)
        {
            AdvInstProjectFileNode fileNode = e.Child as AdvInstProjectFileNode;

            if (null != fileNode)
            {
                // Releases the builds of an aip child as it leaves the hierarchy.
                fileNode.DisposeBuilds();

            }
        }

        #region Configuration functions

        private void AddConfiguration(string aConfigName, bool aPropagate = false)
        {
            try
            {
                // Propagation 1 also creates matching solution configurations. Any exception is
                // ignored, so a failed add never interrupts the caller.
                ConfigProvider.AddCfgsOfCfgName(aConfigName, null, aPropagate ? 1 : 0);
            }
            catch (Exception)
            {
            }

        }

        private void RemoveConfiguration(string aConfigName)
        {
            // No catch here, so a failure propagates to RemoveAipBuildEventHandler.
            ConfigProvider.DeleteCfgsOfCfgName(aConfigName);
        }

        protected override ConfigProvider CreateConfigProvider()
        {
            return new AdvInstConfigProvider(this);
        }

        internal bool IsBuild(string aBuildName)
        {
            // "All" always counts as a build; any other name counts only while mBuilds holds an
            // entry for it.
            return ((aBuildName == "All") || mBuilds.ContainsKey(aBuildName));
        }

        public override void PrepareBuild(string config, bool cleanBuild)
        {
            if (AdvinstPrepareBuild != null)
            {
                AdvinstPrepareBuild(this, new EventArgs());
            }
            base.PrepareBuild(config, cleanBuild);
        }

        internal override void BuildAsync(uint vsopts, string config, IVsOutputWindowPane output, string target, Action<MSBuildResult, string> uiThreadCallback)
        {
            if (AdvinstBuild != null)
            {
                AdvinstBuild(this, new EventArgs());
            }
            // Building "All" passes no build list; any other configuration name restricts the
            // build to that name. Example: "Release" gives AdvinstCmdLine "-buildslist Release".
            if (config != "All")
            {
                var newCmdLine = String.Format("-buildslist {0}", config);

                // Each global property change is made inside an AdvInstProjectModifyGuard scope
                // that ends right after the change.
                using (new AdvInstProjectModifyGuard(this.BuildProject))
                {
                    this.BuildProject.SetGlobalProperty("AdvinstCmdLine", newCmdLine);
                }
            }
            // Pass the AiCom path that matches the aip child to the build
            string aicomPath = Selbedex.AdvInstExtUtils.AICommands.AIPathFromRegistry.GetComPathBasedOnAip(GetAipChildPath());

            // The path comes from the first aip child, or from an empty string when there is none.
            using (new AdvInstProjectModifyGuard(this.BuildProject))
            {
                this.BuildProject.SetGlobalProperty("AiComPath", aicomPath);
            }
            
            // After Build, raise the post build event before calling back
            Action<MSBuildResult, string> BuildComplete = (res, str) =>
            {
                // Runs when the base build completes: the post-build event removes the global
                // properties before the caller's callback sees the result.
                if(AdvinstPostBuild != null)
                {
                    AdvinstPostBuild(this, new EventArgs());
                }
                uiThreadCallback(res, str);
            };
            
            // The base build receives the wrapper, not the caller's callback, so AdvinstPostBuild
            // is always raised first.
            base.BuildAsync(vsopts, config, output, target, BuildComplete);
        }

        public override int Save(string fileToBeSaved, int remember, uint formatIndex)
        {
            // Subscribers run before the base writes the project file.
            if(this.AdvinstSave != null)
            {
                AdvinstSave(this, new EventArgs());
            }

            return base.Save(fileToBeSaved, remember, formatIndex);
        }

        private void DeleteDefaultAdvinstConfig()
        {
            try
            {
                SolutionConfigurations solutionConfigs = this.VSProject.Project.DTE.Solution.SolutionBuild.SolutionConfigurations;
                // Any exception from the lookup or the delete is ignored, because removing "All"
                // is optional.
                if (solutionConfigs.Count == 0) { return; }
                SolutionConfiguration allConfig = solutionConfigs.Item("All");
                // Example: a solution with All and Debug has a count of 2, so All is deleted; a
                // solution with only All keeps it.
                if (solutionConfigs.Count == 1) { return; }
                allConfig.Delete();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region private methods

        private void PerformNewProjectImport(AdvInstProjectFileNode aNode)
        {
            try
            {
                // The flag is set before the import runs, so a failing import is not retried on
                // the next open; its exception is ignored.
                if (false == ProjectAutoImported)
                {
                    ProjectAutoImported = true;

                    aNode.PerformInitialImport();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public override int OpenItem(uint itemId, ref Guid logicalView, IntPtr punkDocDataExisting, out IVsWindowFrame frame)
        {
            // Continues after any result other than E_FAIL, resolving the opened item to find out
            // whether it is an aip child.
            int operationResult = base.OpenItem(itemId, ref logicalView, punkDocDataExisting, out frame);
            if (VSConstants.E_FAIL != operationResult)
            {
                HierarchyNode child = this.NodeFromItemId(itemId);
                if (child == null)
                {
                    // The base open accepted an id that does not map to a node here, so the
                    // argument is rejected.
                    throw new ArgumentException(SR.GetString(SR.ParameterMustBeAValidItemId, CultureInfo.CurrentUICulture), "itemId");
                }
                
                AdvInstProjectFileNode aipChild = child as AdvInstProjectFileNode;
                if (null != aipChild)
                {
                    // Runs the one-time initial import for an aip child. The save that follows
                    // calls base.Save directly, so AdvinstSave is not raised for it.
                    PerformNewProjectImport(aipChild);

                    // we perform a save after the import to make sure the changes to the aip are persistent
                    ErrorHandler.ThrowOnFailure(base.Save(this.FileName, 1, 0));
                }
            }

            return operationResult;
        }

        private bool HasAipChild()
        {
            // Only direct children are checked; this is the test behind the single-aip rule in
            // paste, drop and the Add Item commands.
            for (HierarchyNode Iterator = this.FirstChild; Iterator != null; Iterator = Iterator.NextSibling)
            {
                if (Iterator is AdvInstProjectFileNode)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetAipChildPath()
        {
            for (HierarchyNode Iterator = this.FirstChild; Iterator != null; Iterator = Iterator.NextSibling)
            {
                if (Iterator is AdvInstProjectFileNode)
                {
                    // Returns the Url of the first aip child found; with no aip child the result
                    // is an empty string.
                    return (Iterator as AdvInstProjectFileNode).Url;
                }
            }
            return string.Empty;
        }

        private void CommitPendingChanges()
        {
            IVsUIHierarchy hierarchy;
            uint itemId;
            IVsWindowFrame projectDesignerFrame;
            // Acts only when the project designer is open on this project's file; otherwise there
            // is nothing to commit.
            if (VsShellUtilities.IsDocumentOpen(
                   ProjectNode.ServiceProvider, Url, VSConstants.GUID_ProjectDesignerEditor, out hierarchy, out itemId, out projectDesignerFrame))
            {
                object projectDesigner;
                ErrorHandler.ThrowOnFailure(projectDesignerFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out projectDesigner));
                IVsWindowPaneCommit commitWindowPane = projectDesigner as IVsWindowPaneCommit;
                if (commitWindowPane != null)
                {
                    int cancelled;
                    // The cancelled output is not checked, so the build goes ahead even if the
                    // designer declines the commit.
                    commitWindowPane.CommitPendingEdit(out cancelled);
                }
            }
        }

        #endregion

        #region private events handlers
        private void AdvinstPostBuildEventHandler(object sender, EventArgs e)
        {
            // Removes both properties after every build; AdvinstCmdLine is set only for
            // configurations other than "All", so after an "All" build its removal finds nothing
            // to remove.
            using (new AdvInstProjectModifyGuard(this.BuildProject))
            {
                this.BuildProject.RemoveGlobalProperty("AiComPath");

                this.BuildProject.RemoveGlobalProperty("AdvinstCmdLine");
            }
        }
        #endregion
    }
}
