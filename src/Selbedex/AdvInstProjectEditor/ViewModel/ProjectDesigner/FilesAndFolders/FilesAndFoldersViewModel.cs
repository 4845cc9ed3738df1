/*
 * Turns the project's flat file list into a folder tree for display. Each file path is split into
 * folder names, and FolderViewModel nodes are found or created under a fixed "Target Computer"
 * root. The file is then added to the last folder of its path. Known installer folder names are
 * shown under friendly names. Each rebuild makes new nodes, so the selected folder is found again
 * by its Path string. Every new folder's file view is grouped and sorted by project and output
 * group, and a command opens the outputs dialog and asks the project to reload its data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstProjectEditor.View.Dialogs;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner.FilesAndFolders;
using Selbedex.AdvInstVSIntegration;


namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner.FilesAndFolders
{
    public class FolderViewModel : BaseViewModel
    {
        public const string AppDirPropName = "APPDIR";

        /// <summary>
        /// Tag for names not in kFriendlyNames. The Name setter replaces it with the table's tag
        /// for known folders.
        /// </summary>
        private string mOrderTag = "_Z_";

        public ObservableCollection<FolderViewModel> Folders { get; set; }

        public ObservableCollection<FileInfo> Files { get; set; }

        /// <summary>
        /// Filled by SetFolder with every segment from the root, each followed by a separator.
        /// GetFolderByPath compares folders by this string.
        /// </summary>
        public string Path { get; set; }

        private FolderViewModel mParent = null;
        /// <summary>
        /// Set automatically when the folder is added to another folder's Folders collection.
        /// </summary>
        public FolderViewModel Parent
        {
            get
            {
                return mParent;
            }
            set
            {
                mParent = value;
                NotifyPropertyChanged("Parent");
            }
        }

        private string mName = null;
        /// <summary>
        /// Keeps the raw value as ActualName and ToString text, and shows a friendly name for known
        /// keys. For example, "APPDIR" gives Name "Application Folder" and order tag "_01_", while
        /// "bin" stays "bin". The lookup is case-sensitive, and a null value makes TryGetValue
        /// throw.
        /// </summary>
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mOriginalText = value;

                KnownFolder aFolder;

                if (kFriendlyNames.TryGetValue(value, out aFolder))
                {
                    mName = aFolder.mFriendlyName;
                    mOrderTag = aFolder.mOrderTag;
                }
                else
                {
                    mName = value;
                }

                ActualName = value;
            }
        }

        /// <summary>
        /// The raw folder name, which SetFolder matches against to find an existing child.
        /// </summary>
        public string ActualName { get; private set; }

        public struct KnownFolder
        {
            public string mFriendlyName;
            public string mOrderTag;

            /// <summary>
            /// The order tag defaults to "_A_" when omitted, though every table entry below gives
            /// its own.
            /// </summary>
            public KnownFolder(string aFriendlyName, string aOrderTag = "_A_")
            {
                mFriendlyName = aFriendlyName;
                mOrderTag = aOrderTag;
            }
        }

        /// <summary>
        /// Keyed by the raw folder name as it appears in file paths.
        /// </summary>
        private static readonly Dictionary<string, KnownFolder> kFriendlyNames = new Dictionary<string, KnownFolder>()
        {
            { "APPDIR"                      , new KnownFolder("Application Folder",            "_01_") },
            { "SHORTCUTDIR"                 , new KnownFolder("Application Shortcut Folder",   "_02_") },

            { "ProgramFilesFolder"          , new KnownFolder("Program Files",                 "_03_") },
            { "ProgramFiles64Folder"        , new KnownFolder("Program Files 64",              "_04_") },
            { "WindowsVolume"               , new KnownFolder("Windows Volume",                "_05_") },

            { "StartMenuFolder"             , new KnownFolder("Start Menu",                    "_06_") },
            { "DesktopFolder"               , new KnownFolder("Desktop",                       "_07_") },
            { "FavoritesFolder"             , new KnownFolder("Favorites",                     "_08_") },
            { "PersonalFolder"              , new KnownFolder("My Documents",                  "_09_") },
            { "TemplateFolder"              , new KnownFolder("Templates",                     "_10_") },
            { "SendToFolder"                , new KnownFolder("Send To",                       "_11_") },
            { "AdminToolsFolder"            , new KnownFolder("Administrative Tools",          "_12_") },

            { "AppDataFolder"               , new KnownFolder("Application Data",              "_13_") },
            { "CommonAppDataFolder"         , new KnownFolder("Common Application Data",       "_14_") },
            { "LocalAppDataFolder"          , new KnownFolder("Local Application Data",        "_15_") },

            { "NetHoodFolder"               , new KnownFolder("Network Shortcuts",             "_16_") },
            { "RecentFolder"                , new KnownFolder("Recent Items",                  "_17_") },
            { "PrintHoodFolder"             , new KnownFolder("Printer Shortcuts",             "_18_") },
            { "PublicDocumentsFolder"       , new KnownFolder("Public Documents",              "_19_") },
            { "WindowsLibrariesFolder"      , new KnownFolder("Windows Libraries",            "_20_") }
        };

        /// <summary>
        /// Returned by ToString, so it stays null if Name was never set.
        /// </summary>
        private string mOriginalText;

        private bool mIsExpanded = false;
        public bool IsExpanded
        {
            get
            {
                return mIsExpanded;
            }
            set
            {
                mIsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Path starts as "", which SetFolder takes to mean that the path is not yet filled.
        /// </summary>
        public FolderViewModel()
        {
            Files   = new ObservableCollection<FileInfo>();
            Folders = new ObservableCollection<FolderViewModel>();
            Path    = string.Empty;

            Files.CollectionChanged += (s, e) => { NotifyPropertyChanged("Files"); };

            // Only NewItems[0] gets this folder as parent, which covers the single-item Add calls
            // made in SetFolder. Clear raises Reset and leaves parents as they were.
            Folders.CollectionChanged += (s, e) =>
            {
                NotifyPropertyChanged("Folders");

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    ((e.NewItems[0]) as FolderViewModel).Parent = this;
                }
            };
        }

        public FolderViewModel(string aFolderName)
            : this()
        {
            this.Name = aFolderName;
        }

        /// <summary>
        /// Shows the raw name, such as "APPDIR", not the friendly one.
        /// </summary>
        public override string ToString()
        {
            return mOriginalText;
        }
    }

    public class FilesAndFoldersViewModel : AiViewModel<FilesAndFoldersView>
    {
        private const string GROUPS_CATHEGORY   = "Cathegory";
        private const string GROUPS_PROJECT     = "ProjectName";
        private const string GROUPS_OUTPUT      = "ProjectOutputGroup";
        /// <summary>
        /// Display name of the tree's root, which is not in the known folder table.
        /// </summary>
        private const string TARGET_COMPUTER    = "Target Computer";

        private FolderViewModel mSelectedFolder;
        /// <summary>
        /// The model's live file list, read again on each rebuild.
        /// </summary>
        private ObservableCollection<FileInfo> Files
        {
            get
            {
                return mFileNode.Data.Files;
            }
        }

        public FolderViewModel SelectedFolder
        {
            get
            {
                return mSelectedFolder;
            }
            set
            {
                mSelectedFolder = value;
                NotifyPropertyChanged("SelectedFolder");
            }
        }

        /// <summary>
        /// Created once. Only its children are dropped and rebuilt by UpdateUI.
        /// </summary>
        public FolderViewModel TargetFolder { get; private set; }

        /// <summary>
        /// The root is selected before the first build, so the first UpdateUI does not try to
        /// restore a selection.
        /// </summary>
        public FilesAndFoldersViewModel(FilesAndFoldersView aFilesAndFoldersView, AdvInstProjectFileNode aFileNode)
            : base(aFilesAndFoldersView, aFileNode)
        {
            TargetFolder = new FolderViewModel() { Name = TARGET_COMPUTER };
            SelectedFolder = TargetFolder;
            UpdateUI();
        }

        #region Commands

        public ICommand AddOutputCmd
        {
            get
            {
                return new ViewCommand((p) => OpenOutputsWindow());
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the tree from scratch. Each file path is split on the directory separator and
        /// empty segments are dropped, so "APPDIR\bin\" becomes {"APPDIR","bin"} and the file lands
        /// in the APPDIR/bin node. Every path must have at least one non-empty segment, since
        /// SetFolder reads path[0].
        /// </summary>
        public override void UpdateUI()
        {
            var previous = SelectedFolder;
            TargetFolder.Folders.Clear();
            
            foreach (var file in Files)
            {
                string[] path = file.Path.Split(System.IO.Path.DirectorySeparatorChar).Where(x =>
                    !string.IsNullOrEmpty(x)).ToArray();

                FolderViewModel folder = SetFolder(path, TargetFolder, 0);
                folder.Files.Add(file);
            }

            // The old selection belongs to the discarded tree, so the folder with the same Path is
            // looked up in the new one. If that folder is gone, SelectedFolder becomes null. The
            // root is skipped because its Path is "" and the search never compares the root
            // itself.
            if (previous != null && previous != TargetFolder)
            {
                SelectedFolder = GetFolderByPath(TargetFolder, previous.Path);
                mView.SetSelected(mView.RootNode, SelectedFolder);
            }
        }

        /// <summary>
        /// Walks one segment per call. It reuses the child whose ActualName matches or creates one;
        /// a new child gets its parent set by the collection handler and its file grouping set up.
        /// It then recurses until the last segment and returns that deepest folder.
        /// </summary>
        private FolderViewModel SetFolder(string[] path, FolderViewModel aParentFolder, int aFolderIndex)
        {
            string currentFolderName = path[aFolderIndex];

            FolderViewModel newFolder = (from childFolder in aParentFolder.Folders
                                                where childFolder.ActualName == currentFolderName
                                                select childFolder).FirstOrDefault();

            if (newFolder == null)
            {
                newFolder = new FolderViewModel(currentFolderName);
                aParentFolder.Folders.Add(newFolder);
                AddGroups(newFolder);
            }

            // Path is filled only the first time, and an existing folder keeps its value. Each
            // segment is followed by a separator: {"APPDIR", "bin"} at index 1 gives "APPDIR\bin\".
            if (newFolder.Path == string.Empty)
            {
                for (int localFolderIndex = 0; localFolderIndex <= aFolderIndex; localFolderIndex++)
                {
                    newFolder.Path += path[localFolderIndex] + System.IO.Path.DirectorySeparatorChar;
                }
            }

            // When the index reaches the last segment, recursion stops and this folder receives
            // the file.
            if (aFolderIndex < path.Length - 1)
            {
                return SetFolder(path, newFolder, ++aFolderIndex);
            }

            return newFolder;
        }

        private void SetSelectedItem()
        {
            if (SelectedFolder != null && SelectedFolder != null && SelectedFolder != TargetFolder)
            {
                // Reset SelectedFolder to same Folder View Model, but from the new data
                SelectedFolder = GetFolderByPath(TargetFolder, SelectedFolder.Path);
                // Move the selection to the new ItemControl;
                mView.SetSelected(mView.RootNode, SelectedFolder);
            }
        }

        /// <summary>
        /// Checks the direct children first, then searches each child's subtree in order. It
        /// returns the first folder whose Path matches, or null. The folder passed in is never
        /// compared itself.
        /// </summary>
        private FolderViewModel GetFolderByPath(FolderViewModel folder, string path)
        {
            FolderViewModel result = (from fold in folder.Folders
                                     where fold.Path == path
                                     select fold).FirstOrDefault();

            if (result != null)
                return result;

            foreach (FolderViewModel fold in folder.Folders)
            {
                result = GetFolderByPath(fold, path);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// The default view is shared by every binding to the same collection, so the grouping set
        /// here is what the file list shows. Files are grouped by project and then by output group,
        /// both sorted descending.
        /// </summary>
        private void AddGroups(FolderViewModel aFolder)
        {
            ICollectionView collView = CollectionViewSource.GetDefaultView(aFolder.Files);
            collView.GroupDescriptions.Add(new PropertyGroupDescription(GROUPS_PROJECT));

            if (collView != null && collView.CanSort)
            {
                collView.SortDescriptions.Clear();
                collView.SortDescriptions.Add(new SortDescription(GROUPS_PROJECT, ListSortDirection.Descending));
            }
            
            collView.GroupDescriptions.Add(new PropertyGroupDescription(GROUPS_OUTPUT));

            // The output sort follows the project sort, so groups stay ordered by project first.
            if (collView != null && collView.CanSort)
            {
                collView.SortDescriptions.Add(new SortDescription(GROUPS_OUTPUT, ListSortDirection.Descending));
            }
        }

        #region Additional feautres

        /// <summary>
        /// Opens the outputs dialog modally. Only a true result starts the asynchronous reload of
        /// the project data. Any exception, including a failed cast when ProjectMgr is not an
        /// AdvInstProjectNode, is logged and shown in a message box.
        /// </summary>
        private void OpenOutputsWindow()
        {
            try
            {
                var outputsManager = mFileNode.OutputsManager;

                var win = new ProjectOuputsWindow(outputsManager);
                if (win.ShowDialog() == true)
                {
                    ((AdvInstProjectNode)(mFileNode.ProjectMgr)).UpdateAipDataAsync();
                }
            }
            catch (Exception e)
            {
                Selbedex.AdvInstExtUtils.AdvInstLogger.Error(e.Message, e.StackTrace);

                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
