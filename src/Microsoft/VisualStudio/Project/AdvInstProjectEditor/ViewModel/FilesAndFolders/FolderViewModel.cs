/*
 * Folder node for a tree of install folders, each holding child folders and files in observable
 * collections that raise PropertyChanged on every change. Setting Name keeps the raw name in
 * ActualName and ToString, while known folder property names get a friendly display name and order
 * tag from a static table. Adding a child folder sets its Parent to this node, so a tree built
 * through Folders.Add can be walked upward.
 */
using Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.VisualStudio.Project.AdvInstProjectEditor.ViewModel.FilesAndFolders
{
  public class FolderViewModel : BaseViewModel
  {
    public const string AppDirPropName = "APPDIR";

    private FolderViewModel mParent;
    private string mName;
    private bool mIsExpanded;
    private string mOriginalText;
    /// <summary>
    /// Order tag used for names missing from the known-folder table; a table match replaces it.
    /// </summary>
    private string mOrderTag = "_Z_";
    /// <summary>
    /// Maps a folder property name to its display name and order tag, e.g. "DesktopFolder" shows as
    /// "Desktop" with tag "_07_". Lookup is case-sensitive because the dictionary uses the default
    /// string comparer.
    /// </summary>
    private static readonly Dictionary<string, Selbedex.AdvInstProjectEditor.KnownFolder> kFriendlyNames = 
      new Dictionary<string, Selbedex.AdvInstProjectEditor.KnownFolder>() 
      {
        { AppDirPropName,           new Selbedex.AdvInstProjectEditor.KnownFolder("Application Folder",      "_01_") },
        { "SHORTCUTDIR",            new Selbedex.AdvInstProjectEditor.KnownFolder("Application Shortcut Folder", "_02_") },
        { "ProgramFilesFolder",     new Selbedex.AdvInstProjectEditor.KnownFolder("Program Files",           "_03_") },
        { "ProgramFiles64Folder",   new Selbedex.AdvInstProjectEditor.KnownFolder("Program Files 64",        "_04_") },
        { "WindowsVolume",          new Selbedex.AdvInstProjectEditor.KnownFolder("Windows Volume",          "_05_") },
        { "StartMenuFolder",        new Selbedex.AdvInstProjectEditor.KnownFolder("Start Menu",              "_06_") },
        { "DesktopFolder",          new Selbedex.AdvInstProjectEditor.KnownFolder("Desktop",                 "_07_") },
        { "FavoritesFolder",        new Selbedex.AdvInstProjectEditor.KnownFolder("Favorites",               "_08_") },
        { "PersonalFolder",         new Selbedex.AdvInstProjectEditor.KnownFolder("My Documents",            "_09_") },
        { "TemplateFolder",         new Selbedex.AdvInstProjectEditor.KnownFolder("Templates",               "_10_") },
        { "SendToFolder",           new Selbedex.AdvInstProjectEditor.KnownFolder("Send To",                 "_11_") },
        { "AdminToolsFolder",       new Selbedex.AdvInstProjectEditor.KnownFolder("Administrative Tools",    "_12_") },
        { "AppDataFolder",          new Selbedex.AdvInstProjectEditor.KnownFolder("Application Data",        "_13_") },
        { "CommonAppDataFolder",    new Selbedex.AdvInstProjectEditor.KnownFolder("Common Application Data", "_14_") },
        { "LocalAppDataFolder",     new Selbedex.AdvInstProjectEditor.KnownFolder("Local Application Data",  "_15_") },
        { "NetHoodFolder",          new Selbedex.AdvInstProjectEditor.KnownFolder("Network Shortcuts",       "_16_") },
        { "RecentFolder",           new Selbedex.AdvInstProjectEditor.KnownFolder("Recent Items",            "_17_") },
        { "PrintHoodFolder",        new Selbedex.AdvInstProjectEditor.KnownFolder("Printer Shortcuts",       "_18_") },
        { "PublicDocumentsFolder",  new Selbedex.AdvInstProjectEditor.KnownFolder("Public Documents",        "_19_") },
        { "WindowsLibrariesFolder", new Selbedex.AdvInstProjectEditor.KnownFolder("Windows Libraries",       "_20_") }
    };

    public bool IsExpanded
    {
      get { return mIsExpanded; }
      set 
      {
        mIsExpanded = value;
        NotifyPropertyChanged("IsExpanded"); 
      }
    }

    /// <summary>
    /// Returns the raw name last assigned to Name, not the friendly display text.
    /// </summary>
    public override string ToString()
    {
      return mOriginalText;
    } 
 
    /// <summary>
    /// Starts empty; an empty value marks the path as not yet filled.
    /// </summary>
    public string Path { get; set; }

    public FolderViewModel Parent
    {
      get { return mParent; }
      set 
      { 
        mParent = value;
        NotifyPropertyChanged("Parent");
      }
    }

    public ObservableCollection<FolderViewModel> Folders { get; set; }
    public ObservableCollection<Selbedex.AdvInstProjectEditor.FileInfo> Files { get; set; }

    public FolderViewModel()
    {
      Files = new ObservableCollection<Selbedex.AdvInstProjectEditor.FileInfo>();
      Folders = new ObservableCollection<FolderViewModel>();
      Path = string.Empty;

      // Raising "Files" on any add, remove or reset lets bindings on the whole collection refresh.
      Files.CollectionChanged += (s, e) => 
      {
        NotifyPropertyChanged("Files");
      };

      Folders.CollectionChanged += (s, e) =>
      {
        NotifyPropertyChanged("Folders");

        // ObservableCollection.Add raises one event per item, so NewItems[0] is the folder just
        // added.
        if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
          (e.NewItems[0] as FolderViewModel).Parent = this;  
        }
      };
    }


    public string Name 
    { 
      get 
      {
        return mName;
      }

      set
      {
        // ActualName and ToString keep the raw value, so lookups by raw name still match after the
        // display name is replaced; e.g. "APPDIR" displays as "Application Folder" but ActualName
        // stays "APPDIR".
        mOriginalText = value;

        Selbedex.AdvInstProjectEditor.KnownFolder aFriendlyName;
        if (kFriendlyNames.TryGetValue(value, out aFriendlyName))
        {
          mName = aFriendlyName.mFriendlyName;
          mOrderTag = aFriendlyName.mOrderTag;
        }
        else
        {
          mName = value;
        }
        ActualName = value;
      }
    }

    public string ActualName
    {
      get;
      private set;
    }

    /// <summary>
    /// Runs the default constructor first so the collections and their handlers exist before Name
    /// is set.
    /// </summary>
    public FolderViewModel(string aFolderName):
    this()
    {
      Name = aFolderName;
    }
  }
}
