/*
 * Shows a WPF window that binds to its own properties and displays a logo read from an embedded
 * PNG resource. The constructor loads that bitmap before it sets DataContext, and AdvinstImgSrc
 * turns the bitmap into a WPF image each time it is read. A hyperlink handler opens the link
 * target with the operating system's default handler. Retry closes the window with a true result
 * only when the path from AIPathFromRegistry exists, and Cancel sets a false result. Dispose frees
 * the bitmap.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Internal.VisualStudio.PlatformUI;
using System.Windows;
using Microsoft.VisualStudio.Shell.Interop;
using System.Diagnostics;
using System.IO;
using Selbedex.AdvInstExtUtils.AICommands;
using Selbedex.AdvInstExtUtils;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
  /// <summary>
  /// Interaction logic for AdvInstDownloadPromptDlg.xaml
  /// </summary>
  public sealed partial class AdvInstDownloadPromptDlg : System.Windows.Window, IDisposable
  {
    #region Interface
    
    public AdvInstDownloadPromptDlg(IServiceProvider serviceProvider)
    {
      mServiceProvider = serviceProvider;
      
      InitializeComponent();    
      
      // The logo is read before the window binds to itself, so the Image's first read finds it.
      ThemeResources();
      
      this.DataContext = this;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Builds a new BitmapSource from the full logo bitmap on every read; the GDI handle it is made
    /// from is deleted then.
    /// </summary>
    public System.Windows.Media.ImageSource AdvinstImgSrc
    {
      get
      { 
        // Transparent pixels are filled with the given colour. The finally block deletes the
        // handle even if the conversion throws, so a read never leaves a GDI handle behind.
        IntPtr hBitmap = mThemedImage.GetHbitmap(System.Drawing.Color.Transparent);
        try
        {
          return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, mThemedImage.Width, mThemedImage.Height), null);
        }
        finally
        {
          Shell32.DeleteObject(hBitmap);
        }
      }
    }

    private void OnButtonCancel(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
    }

    private void OnButtonRetry(object sender, RoutedEventArgs e)
    {
      // If the file is still missing, the click does nothing and the window stays open, so the
      // user can press Retry again later.
      if (!File.Exists(AIPathFromRegistry.GetLatestVerExePath()))
      {
        return;
      }
      this.DialogResult = true;
      this.Close();
    }

    private void OnDownload(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      // Marking the event handled ends its routing at this handler.
      e.Handled = true;
    }

    private void ThemeResources()
    {     
      Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Microsoft.VisualStudio.Project.AdvInstVSIntegration.Resources.advinst_logo.png");
      mThemedImage = new System.Drawing.Bitmap(resourceStream);
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      if (mThemedImage != null)
      {
        mThemedImage.Dispose();
      }
    }
    #endregion

    #region Members

    private System.Drawing.Bitmap mThemedImage;
    private IServiceProvider mServiceProvider;

    #endregion
  }
}
