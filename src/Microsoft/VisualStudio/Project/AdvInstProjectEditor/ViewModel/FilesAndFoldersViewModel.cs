/*
 * Builds the folder tree shown under a "Target Computer" root from a flat list of files whose Path
 * values hold folder names joined by the directory separator. Load clears the root's child
 * folders, then for each file walks or creates one folder per path part and adds the file to the
 * deepest folder. Every new folder gets its file list grouped by project and output group.
 */
using Selbedex.AdvInstProjectEditor;
using Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel;
using Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel.FilesAndFolders;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel
{
  public class FilesAndFoldersViewModel : BaseViewModel
  {
    public const string GROUPS_CATHEGORY = "Cathegory";
    public const string GROUPS_PROJECT = "ProjectName";
    public const string GROUPS_OUTPUT = "ProjectOutputGroup";

    private FolderViewModel mSelectedFolder;

    public FolderViewModel SelectedFolder
    {
      get { return mSelectedFolder; }
      set
      {
        mSelectedFolder = value;
        NotifyPropertyChanged("SelectedFolder");
      }
    }

    public FolderViewModel TargetFolder { get; private set; }

    public FilesAndFoldersViewModel()
    {
      TargetFolder = new FolderViewModel()
      {
        Name = "Target Computer"
      };
      SelectedFolder = TargetFolder;//set the folder tree as default
    }

    private void AddGroups(FolderViewModel aFolder)
    {
      // The default view is shared by every binding to this Files collection, so the grouping set
      // here shows wherever the list is bound.
      ICollectionView aCollectionView = CollectionViewSource.GetDefaultView(aFolder.Files);

      aCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(GROUPS_PROJECT));
      if (aCollectionView != null && aCollectionView.CanSort)
      {
        aCollectionView.SortDescriptions.Clear();
        aCollectionView.SortDescriptions.Add(new SortDescription(GROUPS_PROJECT, ListSortDirection.Descending));
      }

      aCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(GROUPS_OUTPUT));
      // The output sort follows the project sort, so groups stay ordered by project first.
      if (aCollectionView != null && aCollectionView.CanSort)
      {
        aCollectionView.SortDescriptions.Add(new SortDescription(GROUPS_OUTPUT, ListSortDirection.Descending));
      }            
    }

    public void Load(ObservableCollection<FileInfo> aFiles)
    {
      // Only child folders are cleared; files held by the root itself stay.
      TargetFolder.Folders.Clear();

      char[] aSeparator = { System.IO.Path.DirectorySeparatorChar };
      foreach (FileInfo aFile in aFiles)
      {
        // RemoveEmptyEntries drops parts from leading, trailing or doubled separators, so
        // "APPDIR\bin\" yields two parts.
        string[] aPathParts = aFile.Path.Split(aSeparator, StringSplitOptions.RemoveEmptyEntries);

        FolderViewModel aParentFolder = SetFolder(aPathParts, TargetFolder, 0);
        aParentFolder.Files.Add(aFile);
      }
    }

    private FolderViewModel SetFolder(string[] path, FolderViewModel aParentFolder, int aFolderIndex)
    {
      string aCurrentFolderName = path[aFolderIndex];
      // Matches on ActualName, the raw name, because known folders display a different Name.
      FolderViewModel aFoundFolder = aParentFolder.Folders.FirstOrDefault(f => f.ActualName == aCurrentFolderName);

      if (aFoundFolder == null)
      {
        aFoundFolder = new FolderViewModel(aCurrentFolderName);
        aParentFolder.Folders.Add(aFoundFolder);
        AddGroups(aFoundFolder);
      }

      // Path is filled once, each part followed by a separator: for "APPDIR\\bin" the bin folder
      // gets "APPDIR\\bin\\".
      if (aFoundFolder.Path == string.Empty)
      {
        for (int i = 0; i <= aFolderIndex; i++)
        {
          aFoundFolder.Path += path[i] + System.IO.Path.DirectorySeparatorChar;
        }
      }

      // Recurses one part deeper until the last part; the folder for the last part is returned to
      // receive the file.
      if (aFolderIndex < path.Length - 1)
      {
        return SetFolder(path, aFoundFolder, ++aFolderIndex);
      }

      return aFoundFolder;
    }
  }
}
