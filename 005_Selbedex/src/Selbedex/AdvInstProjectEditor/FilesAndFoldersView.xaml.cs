using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using VsIntegration.UserInterface;
using System.Collections.ObjectModel;
using Selbedex.AdvInstProjectEditor;
using VsIntegration.Util;
using Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel.FilesAndFolders;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Interaction logic for FilesAndFoldersView.xaml
    /// </summary>
    public partial class FilesAndFoldersView : UserControl
    {
        /// <summary>
        /// The depth at which tree nodes are expanded.
        /// </summary>
        private const int mNodeExpandDepth = 1;

        private AdvInstProjectOutputsManager mAdvinstOutputsManager;

        public AdvInstProjectOutputsManager AdvinstOutputsManager
        {
            get { return mAdvinstOutputsManager; }
            set { mAdvinstOutputsManager = value; }
        }

        public FolderViewModel mPreviousSelectedFolder;


        public FilesAndFoldersView()
        {
            InitializeComponent();
            // Both controls share one view model, so selecting in the tree changes the folder
            // whose files the grid lists.
            ViewModel = new Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel.FilesAndFoldersViewModel();
            FilesExplorer.DataContext = ViewModel;
            FilesViewer.DataContext = ViewModel;

            FilesExplorer.SelectedItemChanged += (s, e) =>
            {
                // Selecting the root node, which is not a FolderViewModel, clears the selected
                // folder.
                this.ViewModel.SelectedFolder = FilesExplorer.SelectedItem as FolderViewModel;
            };

            this.RootNode.FolderImageSource = UiUtil.ToBitmapSource(SystemImageList.GetMyComputerIcon());
        }

        public Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel.FilesAndFoldersViewModel ViewModel { get; set; }

        internal static readonly DependencyProperty FilesProperty =
            DependencyProperty.Register("Files", typeof(ObservableCollection<Selbedex.AdvInstProjectEditor.FileInfo>), typeof(FilesAndFoldersView), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(FilesPropertyChangedCallback)));

        internal ObservableCollection<Selbedex.AdvInstProjectEditor.FileInfo> Files
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<Selbedex.AdvInstProjectEditor.FileInfo>)this.GetValue(FilesProperty); }
            set { this.SetValue(FilesProperty, value); }
        }
        

        /// <summary>
        /// After Files changes the tree is rebuilt by Load, so the old selection must be found
        /// again by path, since the old view model object is no longer in the tree.
        /// </summary>
        static void FilesPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilesAndFoldersView lView = d as FilesAndFoldersView;
            if (lView != null)
            {
                FolderViewModel lPreviousSelectedFolder = lView.ViewModel.SelectedFolder;
                lView.ViewModel.Load(lView.Files);
                if(lPreviousSelectedFolder != null)
                {
                    if (lPreviousSelectedFolder != null)
                    {
                        if (lPreviousSelectedFolder != lView.ViewModel.TargetFolder)
                        {
                            // Can be null if the folder is gone; SetSelected then returns without
                            // selecting anything.
                            lPreviousSelectedFolder = GetFolderByPath(lView.ViewModel.TargetFolder, lPreviousSelectedFolder.Path);
                            SetSelected(lView.RootNode, lPreviousSelectedFolder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First checks the direct children, then searches depth-first; returns null if no folder
        /// under it has the path, and never matches the starting folder itself.
        /// </summary>
        public static FolderViewModel GetFolderByPath(FolderViewModel folder, string path)
        {
            //first search down to get a break value faster
            var lFolder = folder.Folders.FirstOrDefault(f => f.Path == path);
            if (lFolder != null)
                return lFolder;

            foreach (var lF in folder.Folders)
            {
                lFolder = GetFolderByPath(lF, path);
                if(lFolder != null)
                    return lFolder;
            }

            return null;
        }

        private static bool SetSelected(ItemsControl parent, object child)
        {
            if (parent == null || child == null)
                return false;

            // Only TreeViewItem parents are expected; another ItemsControl type would give null
            // here.
            var lParent = parent as TreeViewItem;
            lParent.Focus();
            lParent.IsExpanded = true;
            // Expanding and updating the layout creates the child containers, so ContainerFromItem
            // can find them.
            lParent.UpdateLayout();
            var lChild = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;

            if (lChild != null)
            {
                lChild.Focus();
                return lChild.IsSelected = true;
            }
            
            if (parent.Items.Count > 0)
            {
                foreach (var lParentChild in parent.Items)
                {
                    if (SetSelected(parent.ItemContainerGenerator.ContainerFromItem(lParentChild) as ItemsControl, child))
                        return true;
                    else {
                        // Branches that do not hold the target are collapsed again, so only the
                        // path to it stays expanded.
                        lParent.IsExpanded = false;
                    }
                }
            }
            return false;
        }

        private void btnAddProject_Click(object sender, RoutedEventArgs e)
        {
            ProjectOuputsWindow lDepWindow = new ProjectOuputsWindow(mAdvinstOutputsManager);
            lDepWindow.Owner = Window.GetWindow(this);
            var lResult = lDepWindow.ShowModal();
            if (lResult == true)
            {
                // Re-reads the bound Files so that newly added project outputs appear, which also
                // runs the reselect logic.
                BindingOperations.GetBindingExpression(this, FilesAndFoldersView.FilesProperty).UpdateTarget();
            }
        }
    }
}
