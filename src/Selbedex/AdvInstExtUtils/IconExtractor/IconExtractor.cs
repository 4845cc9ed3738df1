using System;
using System.Drawing;

namespace Selbedex.AdvInstExtUtils.IconExtractor
{
    /// <summary>
    /// Reads the icons stored in a binary (exe, dll, ico).
    /// </summary>
    public class IconExtractor
    {
        private readonly string mFileName;

        public IconExtractor(string aFileName)
        {
            mFileName = aFileName;
        }

        /// <summary>
        /// The small icon at aIndex (a negative index is a resource id), or null when the file has none.
        /// </summary>
        public Icon GetIcon(int aIndex)
        {
            IntPtr[] lSmall = new IntPtr[1];
            if (Shell32.ExtractIconEx(mFileName, aIndex, null, lSmall, 1) == 0 || lSmall[0] == IntPtr.Zero)
            {
                return null;
            }
            return SystemImageList.TakeIcon(lSmall[0]);
        }
    }
}
