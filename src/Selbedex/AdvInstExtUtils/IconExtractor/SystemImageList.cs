using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstExtUtils.IconExtractor
{
    /// <summary>
    /// Small icons of the shell's system image list.
    /// </summary>
    public static class SystemImageList
    {
        /// <summary>
        /// The icon the shell shows for files with this extension (e.g. ".txt"); the file need not exist.
        /// </summary>
        public static Icon GetIconFromFileExtension(string aExtension)
        {
            Shell32.SHFILEINFO lInfo = new Shell32.SHFILEINFO();
            Shell32.SHGetFileInfo(aExtension, Shell32.FILE_ATTRIBUTE_NORMAL, ref lInfo, (uint)Marshal.SizeOf(lInfo),
                Shell32.SHGFI_ICON | Shell32.SHGFI_SMALLICON | Shell32.SHGFI_USEFILEATTRIBUTES);
            return TakeIcon(lInfo.hIcon);
        }

        public static Icon GetMyComputerIcon()
        {
            IntPtr lPidl;
            if (Shell32.SHGetSpecialFolderLocation(IntPtr.Zero, Shell32.CSIDL_DRIVES, out lPidl) != 0)
            {
                return null;
            }

            try
            {
                Shell32.SHFILEINFO lInfo = new Shell32.SHFILEINFO();
                Shell32.SHGetFileInfo(lPidl, 0, ref lInfo, (uint)Marshal.SizeOf(lInfo),
                    Shell32.SHGFI_PIDL | Shell32.SHGFI_ICON | Shell32.SHGFI_SMALLICON);
                return TakeIcon(lInfo.hIcon);
            }
            finally
            {
                Marshal.FreeCoTaskMem(lPidl);
            }
        }

        /// <summary>
        /// A managed copy of the icon handle, which is then destroyed; null for no handle.
        /// </summary>
        internal static Icon TakeIcon(IntPtr aIconHandle)
        {
            if (aIconHandle == IntPtr.Zero)
            {
                return null;
            }

            Icon lIcon = (Icon)Icon.FromHandle(aIconHandle).Clone();
            Shell32.DestroyIcon(aIconHandle);
            return lIcon;
        }
    }
}
