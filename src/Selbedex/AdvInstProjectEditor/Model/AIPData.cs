/*
 * Holds a project's product details and icon path, plus its file, build and install-dialog
 * collections. Each property setter stores the value, calls OnContentChanged and then raises
 * OnPropertyChanged with the property's name. The collection setters move the shared
 * CollectionChanged handler from the old collection to the new one, so adding or removing items
 * also reaches OnContentChanged. Setting FileName passes the same name on to every build already
 * in Builds.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Interop;
using Selbedex.AdvInstExtUtils.IconExtractor;

//
// This is the Model of the AI project data
//

namespace Selbedex.AdvInstProjectEditor.Model
{
	public class AIPData : AIPBaseData
	{
		private string mProductName;
		private string mProductVersion;
		private string mCompanyName;
		private string mProductUrl;
		private string mUpdateUrl;
		private string mSupportUrl;
		private string mSupportPhone;
		private string mContact;
		private string mComments;

		private string mIconPath;

		private ObservableCollection<FileInfo> mFiles;
		private ObservableCollection<AIPBuildData> mBuilds;
		private ObservableCollection<DialogsSequence> mInstallDialogs;

		private string mProductCode;
		private string mUpgradeCode;

		/// <summary>
		/// When true, item changes inside the three collections skip OnContentChanged; replacing a
		/// whole collection through its setter still calls it.
		/// </summary>
		private bool mContentChangeGuard;
		
		public override string FileName
		{
			get { return base.FileName; }
			set 
			{
				base.FileName = value;
				// Only builds present at this moment get the name; a build added later keeps its
				// own until FileName is set again.
				foreach (AIPBuildData build in Builds)
				{
					build.FileName = value;
				}
			}
		}

		public AIPData(string aFileName)
		{
			// Writes the backing field, not FileName: Builds is still null at this point, so the
			// override's foreach would throw.
			mFileName = aFileName;
			// Going through the setters hooks CollectionChanged on each new collection, and each
			// assignment also calls OnContentChanged.
			Files = new ObservableCollection<FileInfo>();
			Builds = new ObservableCollection<AIPBuildData>();
			InstallDialogs = new ObservableCollection<DialogsSequence>();
		}

		/// <summary>
		/// One handler serves Files, Builds and InstallDialogs, so the sender is not checked.
		/// </summary>
		private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!mContentChangeGuard)
			{
				OnContentChanged();
			}
		}

		public string ProductName
		{
			get { return mProductName; }
			set 
			{
				mProductName = value;
				OnContentChanged();
				OnPropertyChanged("ProductName");
			}
		}

		public string ProductVersion
		{
			get { return mProductVersion; }
			set 
			{ 
				mProductVersion = value;
				OnContentChanged();
				OnPropertyChanged("ProductVersion");
			}
		}

		public string CompanyName
		{
			get { return mCompanyName; }
			set 
			{ 
				mCompanyName = value;
				OnContentChanged();
				OnPropertyChanged("CompanyName");
			}
		}

		public string ProductUrl
		{
			get { return mProductUrl; }
			set
			{
				mProductUrl = value;
				OnContentChanged();
				OnPropertyChanged("ProductUrl");
			}
		}

		public string UpdateUrl
		{
			get { return mUpdateUrl; }
			set
			{
				mUpdateUrl = value;
				OnContentChanged();
				OnPropertyChanged("UpdateUrl");
			}
		}

		public string SupportUrl
		{
			get { return mSupportUrl; }
			set
			{
				mSupportUrl = value;
				OnContentChanged();
				OnPropertyChanged("SupportUrl");
			}
		}

		public string SupportPhone
		{
			get { return mSupportPhone; }
			set
			{
				mSupportPhone = value;
				OnContentChanged();
				OnPropertyChanged("SupportPhone");
			}
		}

		public string Contact
		{
			get { return mContact; }
			set
			{
				mContact = value;
				OnContentChanged();
				OnPropertyChanged("Contact");
			}
		}

		public string Comments
		{
			get { return mComments; }
			set
			{
				mComments = value;
				OnContentChanged();
				OnPropertyChanged("Comments");
			}
		}

		

		
		public string ProductCode
		{
			get { return mProductCode; }
			set
			{
				// Unlike the other string setters, ProductCode and UpgradeCode notify only when
				// the value really differs, so assigning the same code twice raises nothing.
				if (mProductCode != value)
				{
					mProductCode = value;
					OnContentChanged();
					OnPropertyChanged("ProductCode");
				}	
			}
		}

		public string UpgradeCode
		{
			get { return mUpgradeCode; }
			set
			{
				if (mUpgradeCode != value)
				{
					mUpgradeCode = value;
					OnContentChanged();
					OnPropertyChanged("UpgradeCode");
				}
			}
		}

		public string IconPath
		{
			get { return mIconPath; }
			set 
			{
				mIconPath = value; 
				OnContentChanged();
				OnPropertyChanged("IconPath");
			}
		}

		public ObservableCollection<FileInfo> Files
		{
			get { return mFiles; }
			set 
			{
				// Null on the first assignment from the constructor, so there is nothing to unhook
				// yet.
				if (mFiles != null)
				{
					mFiles.CollectionChanged -= CollectionChanged;
				}
				mFiles = value;
				// value must not be null, because subscribing dereferences it; unhooking first
				// keeps a replaced collection from still triggering OnContentChanged.
				mFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(CollectionChanged);
				OnContentChanged();
				OnPropertyChanged("Files");
			}
		}

		public ObservableCollection<AIPBuildData> Builds
		{
			get { return mBuilds; }
			set
			{
				if (mBuilds != null)
				{
					mBuilds.CollectionChanged -= CollectionChanged;
				}
				mBuilds = value;
				mBuilds.CollectionChanged += new NotifyCollectionChangedEventHandler(CollectionChanged);
				OnContentChanged();
				OnPropertyChanged("Builds");
			}
		}

		public ObservableCollection<DialogsSequence> InstallDialogs
		{
			get { return mInstallDialogs; }
			set
			{
				if (mInstallDialogs != null)
				{
					mInstallDialogs.CollectionChanged -= CollectionChanged;
				}
				mInstallDialogs = value;
				mInstallDialogs.CollectionChanged += new NotifyCollectionChangedEventHandler(CollectionChanged);
				OnContentChanged();
				OnPropertyChanged("InstallDialogs");
			}
		}
	}
}
