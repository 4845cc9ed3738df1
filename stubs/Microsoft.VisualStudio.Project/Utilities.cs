// Stand-in for the MPF project framework: helpers, native declarations, strings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using IServiceProvider = System.IServiceProvider;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;

namespace Microsoft.VisualStudio.Project
{
  public enum HResult { S_OK = 0 }

  public enum OleConstants { OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100), OLECMDERR_E_UNKNOWNGROUP = unchecked((int)0x80040104) }

  public enum PropPageStatus { Dirty = 0x1, Clean = 0x4 }

  public enum ImageListDrawItemConstants { ILD_NORMAL = 0 }

  // The services of a host's site: asked directly when the site is a managed service provider too, else through QueryService.
  internal sealed class SiteServices : IServiceProvider
  {
    private readonly IOleServiceProvider mSite;

    public SiteServices(IOleServiceProvider aSite) { mSite = aSite; }

    public object GetService(Type aServiceType)
    {
      IServiceProvider lManaged = mSite as IServiceProvider;
      if (lManaged != null || mSite == null)
        return lManaged == null ? null : lManaged.GetService(aServiceType);
      Guid lService = aServiceType.GUID;
      Guid lUnknown = VSConstants.IID_IUnknown;
      IntPtr lObject;
      if (mSite.QueryService(ref lService, ref lUnknown, out lObject) != VSConstants.S_OK || lObject == IntPtr.Zero)
        return null;
      try { return Marshal.GetObjectForIUnknown(lObject); }
      finally { Marshal.Release(lObject); }
    }
  }

  // The images of the nodes (16x16).
  public class ImageHandler
  {
    public ImageList ImageList { get; set; } = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };

    public void AddImage(Image aImage) { ImageList.Images.Add(aImage); }

    public IntPtr GetIconHandle(int aIndex)
      => aIndex < 0 || aIndex >= ImageList.Images.Count ? IntPtr.Zero : ((Bitmap)ImageList.Images[aIndex]).GetHicon();
  }

  // Copies template files to their targets. No token is registered anywhere, so the copy replaces none.
  public class TokenProcessor
  {
    public void UntokenFile(string aSource, string aDestination)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(aDestination));
      File.Copy(aSource, aDestination, true);
    }

    /// <summary>
    /// Reset does nothing in this stub. In MPF, Reset clears the token replacements registered on
    /// the processor.
    /// </summary>
    public void Reset() { }
  }

  public static class Utilities
  {
    // The 16x16 images of a strip bitmap (magenta is transparent); none without a stream.
    public static ImageList GetImageList(Stream aImageStream)
    {
      ImageList lList = new ImageHandler().ImageList;
      lList.TransparentColor = Color.Magenta;
      if (aImageStream != null)
        lList.Images.AddStrip(new Bitmap(aImageStream));
      return lList;
    }

    public static bool IsInAutomationFunction(IServiceProvider aServiceProvider)
    {
      IVsExtensibility3 lExtensibility = aServiceProvider == null ? null : aServiceProvider.GetService(typeof(EnvDTE.IVsExtensibility)) as IVsExtensibility3;
      int lInAutomation = 0;
      if (lExtensibility != null)
        lExtensibility.IsInAutomationFunction(out lInAutomation);
      return lInAutomation != 0;
    }
  }

  public static class DragDropHelper
  {
    public static FORMATETC CreateFormatEtc(ushort aFormat)
    {
      return new FORMATETC { cfFormat = aFormat, dwAspect = (uint)DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = (uint)TYMED.TYMED_HGLOBAL };
    }

    // The files of a shell drop (a DROPFILES block in global memory); none for other data.
    public static List<string> GetDroppedFiles(ushort aFormat, IDataObject aDataObject, out DropDataType aDropDataType)
    {
      List<string> lFiles = new List<string>();
      aDropDataType = DropDataType.None;
      FORMATETC[] lFormat = new FORMATETC[] { CreateFormatEtc(aFormat) };
      if (aDataObject.QueryGetData(lFormat) != VSConstants.S_OK)
        return lFiles;
      STGMEDIUM[] lMedium = new STGMEDIUM[1];
      aDataObject.GetData(lFormat, lMedium);
      IntPtr lDrop = lMedium[0].unionmember;
      if (lDrop == IntPtr.Zero)
        return lFiles;
      // Whatever format is asked for, this stub reads its data as a shell DROPFILES block and
      // marks it Shell. MPF instead parses the Visual Studio project-item formats as their own
      // string lists and marks them VsStg.
      aDropDataType = DropDataType.Shell;
      // DROPFILES: pFiles (offset of the names), pt (8 bytes), fNC, fWide; names end with an empty one.
      IntPtr lName = new IntPtr(lDrop.ToInt64() + Marshal.ReadInt32(lDrop));
      bool lWide = Marshal.ReadInt32(lDrop, 16) != 0;
      for (string lFile = Read(lName, lWide); lFile.Length > 0; lFile = Read(lName, lWide))
      {
        lFiles.Add(lFile);
        lName = new IntPtr(lName.ToInt64() + (lFile.Length + 1) * (lWide ? 2 : 1));
      }
      return lFiles;
    }

    private static string Read(IntPtr aName, bool aWide) => aWide ? Marshal.PtrToStringUni(aName) : Marshal.PtrToStringAnsi(aName);
  }

  public static class NativeMethods
  {
    public const int WM_KEYFIRST = 0x0100;
    public const int WM_KEYLAST = 0x0109;
    public const int WM_MOUSEFIRST = 0x0200;
    public const int WM_MOUSELAST = 0x020E;

    [DllImport("user32.dll")]
    public static extern IntPtr SetParent(IntPtr aChild, IntPtr aNewParent);

    [DllImport("user32.dll")]
    public static extern bool IsDialogMessageA(IntPtr aDialog, ref MSG aMsg);

    public static bool IsSamePath(string aFirst, string aSecond)
    {
      if (string.IsNullOrEmpty(aFirst) || string.IsNullOrEmpty(aSecond))
        return false;
      try
      {
        return string.Equals(Path.GetFullPath(aFirst).TrimEnd(Path.DirectorySeparatorChar),
          Path.GetFullPath(aSecond).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
      }
      catch (ArgumentException)
      {
        return false;
      }
    }
  }

  public static class UnsafeNativeMethods
  {
    // Without OLE (not on Windows) the clipboard is kept in the process.
    private static IDataObject sClipboard;

    [DllImport("ole32.dll", EntryPoint = "OleGetClipboard")]
    private static extern int OleGetClipboardNative(out IDataObject aDataObject);

    [DllImport("ole32.dll", EntryPoint = "OleSetClipboard")]
    private static extern int OleSetClipboardNative(IDataObject aDataObject);

    public static int OleGetClipboard(out IDataObject aDataObject)
    {
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        return OleGetClipboardNative(out aDataObject);
      aDataObject = sClipboard;
      return VSConstants.S_OK;
    }

    public static int OleSetClipboard(IDataObject aDataObject)
    {
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
        return OleSetClipboardNative(aDataObject);
      sClipboard = aDataObject;
      return VSConstants.S_OK;
    }

    [DllImport("comctl32.dll")]
    public static extern IntPtr ImageList_GetIcon(IntPtr aImageList, int aIndex, uint aFlags);
  }

  public static class SR
  {
    public const string ParameterMustBeAValidItemId = "ParameterMustBeAValidItemId";

    /// <summary>
    /// Any other name comes back unchanged as its own text in this stub. MPF looks every name up in
    /// its string resources.
    /// </summary>
    public static string GetString(string aName, CultureInfo aCulture)
      => aName == ParameterMustBeAValidItemId ? "The parameter must be a valid item identifier." : aName;
  }
}
