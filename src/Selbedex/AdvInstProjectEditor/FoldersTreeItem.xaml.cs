/*
 * Provides a folder node for the installer's folder tree. When a known folder identifier is
 * assigned, the node shows a readable name; any other value is shown as given. Children are sorted
 * by their Text, which is the displayed name prefixed with an order tag. Known folders therefore
 * sort first in a fixed numbered order, ahead of other folders, which keep the "_Z_" tag. ToString
 * returns the raw identifier that was assigned.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor
{
	public struct KnownFolder
	{
		public string mFriendlyName;
		public string mOrderTag;

		/// <summary>
		/// The order tag defaults to "_A_" when omitted; every entry in the table below passes its
		/// own numbered tag.
		/// </summary>
		public KnownFolder(string aFriendlyName, string aOrderTag="_A_")
		{
			mFriendlyName = aFriendlyName;
			mOrderTag = aOrderTag;
		}
	}

    public partial class FoldersTreeItem : TreeViewItem
    {
        public const string AppDirPropName = "APPDIR";


        public FoldersTreeItem()
        {
            this.InitializeComponent();
            // Sorting is on the children's Text property, so the order tag, not the visible name,
            // decides each child's position.
            this.Items.SortDescriptions.Add(new SortDescription("Text", ListSortDirection.Ascending));
        }
        /// <summary>
        /// Raw identifier as last assigned, kept for ToString because the visible label may be a
        /// translated friendly name.
        /// </summary>
        private string mOriginalText;
        /// <summary>
        /// Unknown folders keep this tag, and "_Z_" sorts after the numbered tags of known folders.
        /// </summary>
        private string mOrderTag = "_Z_";
        
        public override string ToString()
        {
            return mOriginalText;
        }

        public string Text
        {
            get
            {
                // Example: "DesktopFolder" yields "_07_Desktop", while an unknown "MyDir" yields
                // "_Z_MyDir".
                return string.Format("{0}{1}", mOrderTag, FolderName.Text);
            }

            set
            {
                mOriginalText = value;

                string lFriendlyName;
                KnownFolder lknownFolder;
                // Lookup is case-sensitive, so an identifier differing only in case is shown as-is
                // with the current tag.
                if (kFriendlyNames.TryGetValue(value, out lknownFolder))
                {
                    lFriendlyName = lknownFolder.mFriendlyName;
                    mOrderTag = lknownFolder.mOrderTag;
                }
                else
                {
                    lFriendlyName = value;
                }

                FolderName.Text = lFriendlyName;
            }
        }

        public System.Windows.Media.ImageSource FolderImageSource
        {
            set
            {
                this.FolderImage.Source = value;
            }
        }

        /// <summary>
        /// Maps each installer folder identifier to its display name and sort tag; the tags run
        /// from 01 to 20 in the intended display order.
        /// </summary>
        private static readonly Dictionary<string, KnownFolder> kFriendlyNames = new Dictionary<string, KnownFolder>
            {
                {AppDirPropName, new KnownFolder("Application Folder","_01_")},
				{"SHORTCUTDIR", new KnownFolder("Application Shortcut Folder","_02_")},
                {"ProgramFilesFolder", new KnownFolder("Program Files","_03_")},
                {"ProgramFiles64Folder", new KnownFolder("Program Files 64","_04_")},
                {"WindowsVolume", new KnownFolder("Windows Volume","_05_")},
                {"StartMenuFolder", new KnownFolder("Start Menu","_06_")},
                {"DesktopFolder", new KnownFolder("Desktop","_07_")},
                {"FavoritesFolder", new KnownFolder("Favorites","_08_")},
                {"PersonalFolder", new KnownFolder("My Documents","_09_")},
                {"TemplateFolder", new KnownFolder("Templates","_10_")},
                {"SendToFolder", new KnownFolder("Send To","_11_")},
                {"AdminToolsFolder", new KnownFolder("Administrative Tools","_12_")},
                {"AppDataFolder", new KnownFolder("Application Data","_13_")},
                {"CommonAppDataFolder", new KnownFolder("Common Application Data","_14_")},
                {"LocalAppDataFolder", new KnownFolder("Local Application Data","_15_")},
                {"NetHoodFolder", new KnownFolder("Network Shortcuts","_16_")},
                {"RecentFolder", new KnownFolder("Recent Items","_17_")},
                {"PrintHoodFolder", new KnownFolder("Printer Shortcuts","_18_")},
                {"PublicDocumentsFolder", new KnownFolder("Public Documents","_19_")},
                {"WindowsLibrariesFolder", new KnownFolder("Windows Libraries","_20_")}
            };
    }
}
