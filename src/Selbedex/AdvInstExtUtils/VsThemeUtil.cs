/*
 * Recolors a bitmap for the current Visual Studio theme. It copies the input, makes one color
 * transparent, and copies the locked pixels into a byte array. The shell's ThemeDIBits rewrites
 * them against a background color, and they are copied back. The caller owns the returned bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace Selbedex.AdvInstExtUtils
{
    public class VsThemeUtil
    {
        public static Bitmap GetInvertedBitmap(IVsUIShell5 shell5, Bitmap inputBitmap, Color transparentColor, uint backgroundColor)
        {
            Bitmap output = null;
            byte[] internalData = null;
            Rectangle imageArea;
            BitmapData bmpData = null;
            IntPtr Scan0;
            int Size = 0;

            try
            {
                output = new Bitmap(inputBitmap);
                output.MakeTransparent(transparentColor);

                imageArea = new Rectangle(0, 0, output.Width, output.Height);
                bmpData = output.LockBits(imageArea, ImageLockMode.ReadWrite, output.PixelFormat);

                Scan0 = bmpData.Scan0;
                // Stride can be negative for bottom-up bitmaps, so its absolute value is used: a
                // stride of 64 and a height of 16 give 1024 bytes.
                Size = Math.Abs(bmpData.Stride) * output.Height;

                internalData = new byte[Size];

                Marshal.Copy(Scan0, internalData, 0, Size);
                shell5.ThemeDIBits((uint)internalData.Length, internalData, (uint)output.Width, (uint)output.Height, true, backgroundColor);
                Marshal.Copy(internalData, 0, Scan0, Size);
                output.UnlockBits(bmpData);
            }
            catch (Exception e)
            {
                throw e;

            }
            return output;
        }
    }
}
