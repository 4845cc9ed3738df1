/*
 * P/Invoke declarations for the shell, user32 and gdi32 calls the icon helpers make. SHGetFileInfo
 * and ExtractIconEx hand back icon handles that the caller owns. SystemImageList.TakeIcon copies
 * each handle into a managed Icon and then frees it with DestroyIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace Selbedex.AdvInstExtUtils
{
    /// <summary>
    /// The shell32 / user32 / gdi32 calls the icon helpers make.
    /// </summary>
    public class Shell32
    {
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_SMALLICON = 0x1;
        public const uint SHGFI_PIDL = 0x8;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        public const int CSIDL_DRIVES = 0x11;

        /// <summary>
        /// Sequential layout with CharSet.Auto follows the native SHFILEINFO. The two strings are
        /// fixed inline buffers of 260 and 80 characters, so Marshal.SizeOf gives the size passed
        /// as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Item id list overload, used together with SHGFI_PIDL; the caller frees the list it got
        /// from SHGetSpecialFolderLocation with Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Returns 0 on success; GetMyComputerIcon treats any other result as no icon.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
