/*
 * Hosts the files-and-folders tree view. It copies each tree selection into the view model's
 * SelectedFolder and gives the root node the system "My Computer" icon. SetSelected walks the tree
 * depth-first to find an item's container. It expands each node it enters and collapses branches
 * that did not contain the item, so only the path to the found item stays open.
 */
using System.Windows.Controls;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstExtUtils.IconExtractor;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner.FilesAndFolders
{
    /// <summary>
    /// Interaction logic for FilesAndFoldersView.xaml
    /// </summary>
    public partial class FilesAndFoldersView : UserControl
    {
        public FilesAndFoldersView()
        {
            InitializeComponent();

            FilesExplorer.SelectedItemChanged += (s, e) =>
            {
                FilesAndFoldersViewModel lViewModel = DataContext as FilesAndFoldersViewModel;
                if (lViewModel != null)
                {
                    // A selection that is not a folder view model, such as the root node, sets
                    // SelectedFolder to null.
                    lViewModel.SelectedFolder = FilesExplorer.SelectedItem as FolderViewModel;
                }
            };

            this.RootNode.FolderImageSource = UiUtil.ToBitmapSource(SystemImageList.GetMyComputerIcon());
        }

        /// <summary>
        /// Selects the tree item of child below parent, expanding the path to it. Returns false
        /// when child is not found.
        /// </summary>
        public bool SetSelected(ItemsControl parent, object child)
        {
            if (parent == null || child == null)
                return false;

            var lParent = parent as TreeViewItem;
            lParent.Focus();
            lParent.IsExpanded = true;
            // Expanding and then forcing layout generates the child containers now, so
            // ContainerFromItem below can find them.
            lParent.UpdateLayout();
            var lChild = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;

            if (lChild != null)
            {
                lChild.Focus();
                // The assignment's value is true, so a found child reports success.
                return lChild.IsSelected = true;
            }
            
            if (parent.Items.Count > 0)
            {
                foreach (var lParentChild in parent.Items)
                {
                    // Children whose containers have not been generated come back as null, and the
                    // recursive call returns false for them at once.
                    if (SetSelected(parent.ItemContainerGenerator.ContainerFromItem(lParentChild) as ItemsControl, child))
                        return true;
                    else {
                        // Collapses the branch the failed search had expanded, so that only the
                        // successful path stays open.
                        var lBranch = parent.ItemContainerGenerator.ContainerFromItem(lParentChild) as TreeViewItem;
                        if (lBranch != null)
                            lBranch.IsExpanded = false;
                    }
                }
            }
            return false;
        }
    }
}
