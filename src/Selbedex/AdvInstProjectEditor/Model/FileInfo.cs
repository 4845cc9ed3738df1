using System;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Selbedex.AdvInstExtUtils.IconExtractor;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor.Model
{
	public class FileInfoBase
	{
		public string ProjectName { get; set; }
		public string ProjectOutputGroup { get; set; }
	

		public string SourcePath { get; set; }

		public string ProjectId { get; set; }

		public FileInfoBase(string aProjId = "", string aOutputGroup ="", string aProjName = "", string aSrcPath = "")
		{
			ProjectId = aProjId;
			ProjectOutputGroup = aOutputGroup;
			ProjectName = aProjName;
			SourcePath = aSrcPath;
		}
	}

	/// <summary>
	/// Shares its name with System.IO.FileInfo, which is why that type is fully qualified below.
	/// </summary>
	public class FileInfo : FileInfoBase
	{
		/// <summary>
		/// No icon index: GetIcon skips binary extraction and uses the associated icon.
		/// </summary>
		public const int REGULAR_ICON_FILE_INDEX = (-1);
		public const string NO_PROJECT = "Regular Files";

		private const int kKByte = 1024;
		private string mIconSourcePath = null;
		private bool mIsVirtual = false;
		private int mIconIndex = REGULAR_ICON_FILE_INDEX;

		public FileInfo(bool aIsVirtual) : base("", "", "", "")
		{
			Name = string.Empty;
			Path = string.Empty;
			SourcePath = string.Empty;
			ProjectName = string.Empty;
			ProjectOutputGroup = string.Empty;
			mIsVirtual = aIsVirtual;
		}

		public string Name { get; set; }

		public string Path { get; set; }

		public string Cathegory
		{
			get
			{
				if (!string.IsNullOrEmpty(ProjectName))
				{
					return "Projects Outputs";
				}
				else
				{
					return "Files";
				}
			}
		}

		/// <summary>
		/// Reads the file on every access; returns -1 when SourcePath does not exist.
		/// </summary>
		public long FileSize
		{
			get
			{
				if (File.Exists(SourcePath))
				{
					System.IO.FileInfo lFileInfo = new System.IO.FileInfo(SourcePath);
					return lFileInfo.Length;
				}
				return -1;
			}
		}

		public string FileSizeFormatKb
		{
			get
			{
				// Virtual files count as 1 byte and show "1 KB". Sizes round up: 1500 bytes gives
				// 2 KB, 0 bytes gives 0 KB.
				long lFileSize = mIsVirtual ? 1 : FileSize;
				if (lFileSize < 0 && ! mIsVirtual)
				{
					return "???";
				}
				return string.Format("{0} KB", Math.Ceiling((double)lFileSize/kKByte));
			}
		}

		public string IconSourcePath
		{
			// IconSourcePath differs from SourcePath when file is shortcut
			get
			{
				if (mIconSourcePath != null)
				{
					return mIconSourcePath;
				}
				else
				{
					return SourcePath;
				}
			}
			set 
			{
				mIconSourcePath = value;
			}
		}

		public int IconIndex
		{
			get {return mIconIndex;}
			set {mIconIndex = value;}
		}

		public bool IsShortcut
		{
			// True when an icon source path was set that differs from SourcePath.
			get { return IconSourcePath != SourcePath; }
		}

		/// <summary>
		/// Builds a new image on every read. The stream is not disposed because the image uses it
		/// as its source; the icon and bitmap it is made from are.
		/// </summary>
		public BitmapImage IconSource
		{
			get
			{
				Icon lFileIcon = GetIcon();

				if (lFileIcon != null)
				{
					Bitmap lBitmapIcon = lFileIcon.ToBitmap();

					MemoryStream lMemoryStream = new MemoryStream();
					lBitmapIcon.Save(lMemoryStream, System.Drawing.Imaging.ImageFormat.Png);
					// The PNG copy is all the image needs: the bitmap and the icon made for this read
					// are released (the shared question-mark icon stays).
					lBitmapIcon.Dispose();
					if (lFileIcon != SystemIcons.Question)
						lFileIcon.Dispose();

					BitmapImage lIconBitmap = new BitmapImage();
					lIconBitmap.BeginInit();
					// Rewind after Save so decoding starts at the PNG header.
					lMemoryStream.Seek(0, SeekOrigin.Begin);
					lIconBitmap.StreamSource = lMemoryStream;
					lIconBitmap.EndInit();

					return lIconBitmap;
				}
				return null;
			}
		}

		public string Solution { get; set; }
		public bool IsVirtual { get { return mIsVirtual; } }

		/// <summary>
		/// Order: indexed extraction first, then a shortcut's .ico, then the associated icon. A
		/// missing file gives the question-mark icon; an empty path uses Name's extension.
		/// </summary>
		private Icon GetIcon()
		{
			string lFileExtension = System.IO.Path.GetExtension(IconSourcePath);

			if (!string.IsNullOrEmpty(IconSourcePath))
			{
				// icon file type (*.ico); return first icon from *.ico files
				if (File.Exists(IconSourcePath))
				{
					if (mIconIndex != REGULAR_ICON_FILE_INDEX)
					{
						Icon lExtractedIcon = ExtractIconFromBinary(IconSourcePath, IconIndex);
						if (lExtractedIcon != null)
						{
							return lExtractedIcon;
						}
					}

					if (lFileExtension == ".ico" && IsShortcut)
					{
						return new Icon(IconSourcePath);
					}
					// file has an icon or a default icon will be provided
					return Icon.ExtractAssociatedIcon(IconSourcePath);
				}
				// the file was not found (or we do not have an open solution)
				// return the 'Question Mark' icon
				return SystemIcons.Question;
			}
			else
			{
				// we use file only with its name(it is not compiled yet)
				// return the associated icon based on its file type
				return SystemImageList.GetIconFromFileExtension(System.IO.Path.GetExtension(this.Name));
			}
		}

		/// <summary>
		/// Any failure returns null so the caller falls back to the other icon sources.
		/// </summary>
		private Icon ExtractIconFromBinary(string binaryFile, int index)
		{
			try
			{
				IconExtractor lExtractor = new IconExtractor(binaryFile);
				return lExtractor.GetIcon(index);
			}
			catch
			{
				return null;
			}
		}
	}

	public struct SIcon
	{
		public string mPath;

		public SIcon(string aPath)
		{
			mPath = aPath;
		}

		public override string ToString()
		{
			return mPath;
		}
	}
}
