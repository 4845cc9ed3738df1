using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Selbedex.AdvInstExtUtils
{
    public static class UiUtil
    {
        /// <summary>
        /// A WPF image of the icon; null for no icon.
        /// </summary>
        public static BitmapSource ToBitmapSource(Icon aIcon)
        {
            if (aIcon == null)
            {
                return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(aIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
