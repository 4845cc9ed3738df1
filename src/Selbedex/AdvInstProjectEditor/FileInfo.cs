/*
 * Describes one installer file entry for display, with its name, target and source paths, owning
 * project, a category, a size label and an icon. IconSource gets an icon from GetIcon and turns it
 * into a WPF image. GetIcon tries, in turn, an indexed icon from a binary, a direct .ico load for
 * shortcuts, and the shell's associated icon. A missing source file gets a question-mark
 * placeholder, and a blank icon path gets an icon looked up from the name's extension.
 * IconSourcePath falls back to SourcePath until it is set explicitly, and IsShortcut depends on
 * that fallback.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Selbedex.AdvInstExtUtils.IconExtractor;
using VsIntegration.Util;
using System.IO;

namespace Selbedex.AdvInstProjectEditor
{
	public class FileInfo
	{
        #region constants
        
        /// <summary>
        /// Sentinel index meaning "no icon index chosen"; while IconIndex holds it, GetIcon skips
        /// indexed extraction.
        /// </summary>
        public const int REGULAR_ICON_FILE_INDEX = -1;
        public const string NO_PROJECT = "Regular Files";

        #endregion

        #region variables
        
        private string mIconSourcePath;
        private bool mIsVirtual;
        
        #endregion
		
		#region constructors

        /// <summary>
        /// Every string property starts empty rather than null, and mIconSourcePath stays null so
        /// IconSourcePath mirrors SourcePath; aIsVirtual is fixed here and only changes how the
        /// size is labelled.
        /// </summary>
        public FileInfo(bool aIsVirtual)
        {
            Name = string.Empty;
            Path = string.Empty;
            SourcePath = string.Empty;
            ProjectName = string.Empty;
            ProjectOutputGroup = String.Empty;
            mIsVirtual = aIsVirtual;
        }

		#endregion

        #region properties

        public string Name { get; set; }

        public string Path { get; set; }

        public string SourcePath { get; set; }

        /// <summary>
        /// Any non-empty ProjectName puts the entry in the project-outputs group; entries with an
        /// empty or null ProjectName fall under plain files.
        /// </summary>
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

        public string ProjectName { get; set; }

        public string ProjectOutputGroup { get; set; }

        /// <summary>
        /// Reads the disk on every access; returns -1 when SourcePath names no existing file, which
        /// includes the empty default.
        /// </summary>
        public long FileSize
        {
            get
            {
                if (System.IO.File.Exists(SourcePath))
                {
                    return new System.IO.FileInfo(SourcePath).Length;
                }
                return -1;
            }
        }

        public string FileSizeFormatKb
        {
            get
            {
                // A virtual entry is treated as 1 byte, so it always shows "1 KB" and never
                // reaches the "???" branch.
                long lFileSize = mIsVirtual ? 1 : FileSize;

                if (lFileSize < 0 && !mIsVirtual)
                {
                    return "???";
                }

                // Rounds up to whole kilobytes: 1500 bytes gives 1500/1024 = 1.46, shown as "2
                // KB", while 0 bytes shows "0 KB".
                return string.Format("{0} KB", Math.Ceiling(lFileSize / 1024.0));
            }
        }

        public string IconSourcePath
        {
            get
            {
                // Only null triggers the fallback; an explicit empty string is kept, and assigning
                // null restores the fallback to SourcePath.
                if (mIconSourcePath != null)
                {
                    return mIconSourcePath;
                }

                return SourcePath;
            }
            set
            {
                mIconSourcePath = value;
            }
        }

        private int mIconIndex = REGULAR_ICON_FILE_INDEX;

        public int IconIndex
        {
            get { return mIconIndex; }
            set { mIconIndex = value; }
        }

        public bool IsShortcut
        {
            // True once an explicit icon path differing from SourcePath has been set; GetIcon uses
            // this to load .ico files directly.
            get { return IconSourcePath != SourcePath; }
        }


		// the bitmap format PNG is used as a workaround for a side effect problem
		// caused by the bitmap transparency : 
		// unexpected color changing is done for parts of the icon
		// if some of it's pixels are defined with a color and some not.
        public BitmapImage IconSource
        {
            get
            {
                // A new icon and a new image are built on every read, so callers binding to this
                // pay the extraction cost each time.
                Icon lIcon = GetIcon();
                if (lIcon != null)
                {
                    Bitmap lBitmap = lIcon.ToBitmap();

                    MemoryStream lMemStream = new MemoryStream();
                    lBitmap.Save(lMemStream, ImageFormat.Png);
                    // The PNG copy is all the image needs: the bitmap and the icon made for this
                    // read are released (the shared question-mark icon stays).
                    lBitmap.Dispose();
                    if (lIcon != SystemIcons.Question)
                        lIcon.Dispose();

                    BitmapImage lBitmapImage = new BitmapImage();
                    lBitmapImage.BeginInit();
                    // Save left the stream positioned at its end; rewinding lets the image decode
                    // from the first byte, and the stream stays open as the image's source.
                    lMemStream.Seek(0, SeekOrigin.Begin);
                    lBitmapImage.StreamSource = lMemStream;
                    lBitmapImage.EndInit();

                    return lBitmapImage;
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// Returns a new Icon, the shared SystemIcons.Question, or the extension-based icon, and
        /// the caller disposes only the non-shared ones.
        /// </summary>
        private Icon GetIcon()
        {
            string lIconFileExtension = System.IO.Path.GetExtension(IconSourcePath);

            // A blank IconSourcePath skips all file checks and derives an icon from the extension
            // of Name instead.
            if (!(string.IsNullOrEmpty(IconSourcePath)))
            {
                if (File.Exists(IconSourcePath))
                {
                    if (mIconIndex != REGULAR_ICON_FILE_INDEX)
                    {
                        // A failed extraction comes back as null, so control falls through to the
                        // associated-icon path below.
                        Icon lExtractedIcon = this.ExtractIconFromBinary(IconSourcePath, this.IconIndex);

                        if (lExtractedIcon != null)
                        {
                            return lExtractedIcon;
                        }
                    }

                    if (lIconFileExtension == ".ico"
                        && this.IsShortcut)
                    {
                        //ExtractAssociatedIcon doesn't work
                        return new Icon(IconSourcePath);
                    }

                    //shell32 error exception raised on this call if IconSourcePath file is not valid
                    return Icon.ExtractAssociatedIcon(IconSourcePath);
                }

                // An icon path naming no existing file yields the shared system question-mark
                // icon.
                return SystemIcons.Question;
            }

            else
            {
                //try to deduce an icon based on extension.

                return SystemImageList.GetIconFromFileExtension(System.IO.Path.GetExtension(Name));
            }

        }

        /// <summary>
        /// Any failure while extracting is swallowed and turned into null, which GetIcon treats as
        /// "try the next source".
        /// </summary>
        private Icon ExtractIconFromBinary(string binaryFile, int index)
        {
            try
            {
                return new IconExtractor(binaryFile).GetIcon(index);
            }
            catch
            {
                return null;
            }
        }

    }
}
