using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EnvDTE;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectOuputsWindow.xaml
    /// </summary>
    public partial class ProjectOuputsWindow
    {
        #region Public properties

        /// <summary>
        /// Target tree structure
        /// </summary>
        public List<ProjectNode> ProjectNodes { get; private set; }

        #endregion

        #region Private members

        /// <summary>
        /// Backing field for DetectReferences, which the checkbox binds to.
        /// </summary>
        private bool mDetectReferences;
        
        private AdvInstProjectOutputsManager mAdvinstManager;

        #endregion

        #region Public methods
        /// <summary>
        /// True if property should be added when evaluate a Primary Output
        /// or False otherwise
        /// </summary>
        public bool DetectReferences
        {
            get { return mDetectReferences; }
            set 
            { 
                // Set the flag for detect references
                mDetectReferences = value;
                // The flag is stored before the loop so that CheckedChanged handlers fired below
                // already see detection on and carry the check down into deeper references.
                // Turning detection off unchecks nothing.
                if (!value)
                    return;

                // If flag is true, iterate over all projects that are checked and
                // check the referenced outputs
                foreach (ProjectNode projectNode in ProjectNodes)
                {
                    // Only projects whose references group is checked pass the check on to their
                    // referenced outputs.
                    if (projectNode.ProjectReferencesOutput.IsChecked)
                    {
                        // Iterate over all referenced projects and check them
                        foreach (ProjectOutputNode reference in projectNode.ProjectReferencesOutput.References)
                        {
                            reference.IsChecked = true;
                        }
                    }
                }
            }
        }

        public ProjectOuputsWindow(AdvInstProjectOutputsManager aAdvinstManager)
        {
            mAdvinstManager = aAdvinstManager;

            // The list must exist before PopulateTree fills it and before DetectReferences reads
            // it.
            ProjectNodes = new List<ProjectNode>();

            // Must run before PopulateTree, which sets ProjectsTree.ItemsSource.
            InitializeComponent();

            // Build eponymous target tree of project nodes
            PopulateTree();
            
            // Create a reference in data context to get a live data binding
            this.DataContext = this; 
        }
                
        #endregion

        #region Event handlers

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Update advinstManager with new settings
            SaveTree();
            // Setting DialogResult closes the window. SaveTree runs first so the manager is
            // updated before the caller sees true.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets all loaded projects in the solution,
        /// and populate a hierarchical structure with all groups for each project that can be included as outputs.
        /// </summary>
        private void PopulateTree()
        {
            // Get all projects from solution and popoulate target hierarchy
            // Get solution
            IVsSolution solution = mAdvinstManager.ServiceProvider.GetService(typeof(IVsSolution)) as IVsSolution;

            // Retrieve projects
            foreach (Project project in AdvInstAutomationUtil.GetAllProjects(mAdvinstManager.AutomationDTE))
            {
                // Build project node from given project
                if (mAdvinstManager.ShouldIgnoreProject(project))
                    continue; 

                // Projects the manager ignores get no node, so they can be neither saved nor
                // matched as references.
                ProjectNode projNode = new ProjectNode(project);

                // Retrieve and set project's icon
                projNode.SetIcon(GetProjectIcon(solution, projNode));
                
                ProjectNodes.Add(projNode);

                // Build the tree
                Guid projectGuid = AdvInstAutomationUtil.GetProjectGuid(mAdvinstManager.ServiceProvider, project);
                // Create project output node for primary output group which will contain the project's files
                ProjectOutputNode primaryOutput = new ProjectOutputNode(null)
                {
                    OutputName = AdvInstProjectOutputsManager.kOutputGrpPrimary,
                    IsChecked = (null != mAdvinstManager.ReferencedOutputs.Find(x => x.ProjectGuid == projectGuid && x.OutputGroupId == AdvInstProjectOutputsManager.kOutputGrpPrimary))
                };

                // Create project output node for references output group which will contain the files from
                // referenced projects(aka. project references output group)
                ProjectOutputNode projectReferencesOutput = new ProjectOutputNode(null)
                {
                    OutputName = AdvInstProjectOutputsManager.kOutputGrpReferences,
                    IsChecked = (null != mAdvinstManager.ReferencedOutputs.Find(x => x.ProjectGuid == projectGuid && x.OutputGroupId == AdvInstProjectOutputsManager.kOutputGrpReferences))
                };
                // Only the references group gets the handler; checking a primary output never
                // propagates.
                projectReferencesOutput.CheckedChanged += ReferencesOutputCheckedChanged;

                // Primary output first, then references. Both are copied into the References list
                // of every project that references this one.
                projNode.ProjectOutputs.Add(primaryOutput);
                projNode.ProjectOutputs.Add(projectReferencesOutput);

                // Set the files in its group
                SetProjectOutputNodeFiles(projNode);
            }

            // Set the references in project reference output groups
            SetProjectsRefences();

            // Set target hierarchy as data source for tree view
            this.ProjectsTree.ItemsSource = ProjectNodes;
        }

        /// <summary>
        /// With detection on, checking a references group checks both outputs of each referenced
        /// project. A checked references group among them repeats this down the chain. Unchecking
        /// does nothing.
        /// </summary>
        private void ReferencesOutputCheckedChanged(object sender, EventArgs e)
        {
            ProjectOutputNode projOutputNode = sender as ProjectOutputNode;
            if (DetectReferences && projOutputNode.IsChecked)
            {
                foreach (ProjectOutputNode reference in projOutputNode.References)
                    reference.IsChecked = true;
            }
        }

        /// <summary>
        /// Set all project's references(referenced project's primary and references group)
        /// into its Project References group.
        /// </summary>
        private void SetProjectsRefences()
        {
            // Runs after every node exists, so a reference to a project listed later in the
            // solution is still found.
            foreach (ProjectNode curProjectNode in ProjectNodes)
            {
                // Get project's references off VSProject
                VSProject vsProject = curProjectNode.Project.Object as VSProject;
                // Projects whose automation object is not a VSProject get no references.
                if (vsProject != null)
                {
                    var projectReferencesEnm = vsProject.References.GetEnumerator();
                    while (projectReferencesEnm.MoveNext())
                    {
                        // Check every reference
                        Reference projectRef = (Reference)projectReferencesEnm.Current;

                        // Only project-to-project references have a SourceProject; assembly and
                        // COM references are skipped here.
                        if (null != projectRef.SourceProject)
                        {
                            // Search the current reference in ProjectNodes collection
                            ProjectNode referencedProjNode = ProjectNodes.Find(pn => pn.Project.UniqueName == projectRef.SourceProject.UniqueName);

                            // Matching is by UniqueName. References to ignored projects have no
                            // node and are skipped.
                            if (null != referencedProjNode)
                            {
                                // Add its primary and references output to the current project project references output group
                                curProjectNode.ProjectReferencesOutput.References.AddRange(referencedProjNode.ProjectOutputs);
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Get output group for all project outputs of a project and set their file lists.
        /// </summary>
        /// <param name="aProjectNode">Project node for which to set files.</param>
        private void SetProjectOutputNodeFiles(ProjectNode aProjectNode)
        {
               // Set files for primary output node
                foreach (ProjectOutputNode projectOutput in aProjectNode.ProjectOutputs)
                {
                    // Get output files out of project
                    projectOutput.Files.AddRange(
                        mAdvinstManager.GetOutputFiles(aProjectNode.Project, projectOutput.OutputName));
                }
        }


        /// <summary>
        /// Get the path to Select Output Group using the target tree structure of ProjectNodes.
        /// </summary>
        private void SaveTree()
        {
            // Log
            AdvInstLogger.Info(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                "{0}: Entering SaveTree()", this.ToString()));

            // Every output of every listed project is reported as added or removed, changed or
            // not. Any exception is traced and swallowed, so OK still returns true, and
            // notifications sent before the error stay sent.
            try
            {
                // Save all project outputs
                foreach (ProjectNode projNode in ProjectNodes)
                {
                    // Save all project outputs for current project
                    foreach (ProjectOutputNode projOutput in projNode.ProjectOutputs)
                    {
                        // Notify
                        this.mAdvinstManager.NotifyProjectChanged(this, new AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs
                        {
                            Project = projNode.Project,
                            Reason = projOutput.IsChecked ? AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputAdded
                                                     : AdvInstProjectOutputsManager.ProjectOutputChangeEventArgs.ChangeReason.ProjectOutputRemoved,
                            OutputName = projOutput.OutputName
                        }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }

            // Log
            AdvInstLogger.Info(String.Format(System.Globalization.CultureInfo.CurrentCulture,
                "{0}: Exit SaveTree()", this.ToString()));
        }

        /// <summary>
        /// Tries the hierarchy's image list icon, then its icon handle property, then the shell
        /// icon of the project file. Returns null if all of them fail or the solution does not know
        /// the project.
        /// </summary>
        Bitmap GetProjectIcon(IVsSolution aSolution, ProjectNode aProjectNode)
        {
            IVsHierarchy projectHierarchy;
            if (ErrorHandler.Failed(aSolution.GetProjectOfUniqueName(aProjectNode.Project.UniqueName, out projectHierarchy)))
            {
                return null;
            }

            IntPtr hIcon = GetIconWithImageList(projectHierarchy, VSITEMID_ROOT);
            // The image list and the shell hand out new icons, destroyed once copied; the
            // hierarchy keeps the icon handle it answers.
            bool destroyIcon = true;
            if (hIcon == IntPtr.Zero)
            {
                hIcon = GetIconWithoutImageList(projectHierarchy, VSITEMID_ROOT);
                destroyIcon = (hIcon == IntPtr.Zero);
                if (hIcon == IntPtr.Zero)
                {
                    hIcon = GetShellIcon(aProjectNode.Project.FullName);
                }
            }

            if (hIcon != IntPtr.Zero)
            {
                Bitmap bitmap = System.Drawing.Bitmap.FromHicon(hIcon);
                if (destroyIcon)
                    Shell32.DestroyIcon(hIcon);
                return bitmap;
            }

            return null;
        }

        IntPtr GetIconWithImageList(IVsHierarchy hierarchy, uint itemId)
        {
            object imageListValue;
            IntPtr imageListHandle;
            object iconIndexValue;
            int index;
            IntPtr hIcon = IntPtr.Zero;

            // The image list is read from the root item, while the index is read for itemId.
            if (hierarchy.GetProperty(VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out imageListValue) == VSConstants.S_OK)
            {
                // The property holds a native handle boxed as a number; converting through Int64
                // keeps it whole in a 64-bit process.
                imageListHandle = new IntPtr(Convert.ToInt64(imageListValue));
                if (hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_IconIndex, out iconIndexValue) == VSConstants.S_OK)
                {
                    index = Convert.ToInt32(iconIndexValue);
                    hIcon = UnsafeNativeMethods.ImageList_GetIcon(imageListHandle, index, (uint)ImageListDrawItemConstants.ILD_NORMAL);
                }
            }

            return hIcon;
        }

        IntPtr GetIconWithoutImageList(IVsHierarchy aHierarchy, uint aItemId)
        {
            IntPtr hIcon = IntPtr.Zero;

            object iconHandleValue;
            if (aHierarchy.GetProperty(aItemId, (int)__VSHPROPID.VSHPROPID_IconHandle, out iconHandleValue) == VSConstants.S_OK)
            {
                hIcon = new IntPtr(Convert.ToInt64(iconHandleValue));
            }

            return hIcon;
        }

        IntPtr GetShellIcon(string fullFileName)
        {
            IntPtr hIcon = IntPtr.Zero;

            if (!string.IsNullOrEmpty(fullFileName))
            {
                Shell32.SHFILEINFO shInfo = new Shell32.SHFILEINFO();
                // SHGetFileInfo needs the size of the structure it fills.
                uint fileInfoSize = (uint)Marshal.SizeOf(shInfo);
                // A small icon is requested to match the 16x16 image in the tree.
                Shell32.SHGetFileInfo(fullFileName, 0, ref shInfo, fileInfoSize, Shell32.SHGFI_ICON | Shell32.SHGFI_SMALLICON);
                if (shInfo.hIcon != IntPtr.Zero)
                {
                    hIcon = shInfo.hIcon;
                }
            }

            return hIcon;
        }

        private void HyperlinkCheckAll_RequestNavigate(object sender, RoutedEventArgs e)
        {
            SelectAllNodes(true);
        }

        private void HyperlinkCheckNone_RequestNavigate(object sender, RoutedEventArgs e)
        {
            SelectAllNodes(false);
        }

        /// <summary>
        /// Sets every output directly. Checking a references group still fires propagation when
        /// detection is on.
        /// </summary>
        private void SelectAllNodes(bool aSelect)
        {
            foreach (ProjectNode projectNode in ProjectNodes)
            {
                foreach (ProjectOutputNode projectOutput in projectNode.ProjectOutputs)
                {
                    projectOutput.IsChecked = aSelect;
                }
            }
        }

        private const int S_OK = 0;
        private const uint VSITEMID_NIL = 0xFFFFFFFF;
        /// <summary>
        /// Hierarchy item id of the project node itself, used to ask for the project's own icon.
        /// </summary>
        private const uint VSITEMID_ROOT = VSConstants.VSITEMID_ROOT;
        private const int IMAGE_NONE = -1;
        #endregion
    }
}
