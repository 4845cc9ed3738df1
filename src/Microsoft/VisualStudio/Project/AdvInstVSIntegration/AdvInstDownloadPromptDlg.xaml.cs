using Selbedex.AdvInstExtUtils.AICommands;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using static Selbedex.AdvInstExtUtils.VsThemeUtil;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Interaction logic for AdvInstDownloadPromptDlg.xaml
    /// </summary>
    public sealed partial class AdvInstDownloadPromptDlg : Window, IDisposable
    {
        #region members
        /// <summary>
        /// Serves as wrappers around a dynamic-link library (DLL) bitmap resource, 
        /// in order to avoid resource freeing problems.
        /// </summary>
        Bitmap mThemedImage;
        /// <summary>
        /// Queried for IVsUIShell5 when the logo is themed, so the provider must supply SVsUIShell
        /// before the constructor runs.
        /// </summary>
        IServiceProvider mServiceProvider;
        #endregion

        #region properties

        public System.Windows.Media.ImageSource AdvinstImgSrc
        {
            get
            {
                // Each read builds a new BitmapSource from a fresh GDI handle taken from the
                // themed bitmap, so mThemedImage must be set before the binding first reads this
                // property. The handle is deleted once the source is made.
                IntPtr hBitmap = mThemedImage.GetHbitmap(System.Drawing.Color.Transparent);
                try
                {
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                          hBitmap,
                          IntPtr.Zero,
                          new Int32Rect(0, 0,
                              mThemedImage.Width,
                              mThemedImage.Height),
                          null);
                }
                finally
                {
                    Selbedex.AdvInstExtUtils.Shell32.DeleteObject(hBitmap);
                }
            }
        }
        #endregion

        #region methods

        public AdvInstDownloadPromptDlg(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
            InitializeComponent();
            // The logo is themed before the window binds to itself, so the Image's first read of
            // AdvinstImgSrc finds it.
            ThemeResources();

            // The window binds to itself so the Image can reach AdvinstImgSrc.
            this.DataContext = this;
        }

        //Closes the modal dialog signaling failed prerequisite downloading
        void OnButtonCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        /// <summary>
        /// Event handler for Retry button. Checks if Advance Installer exe is found on the machine
        /// which start the prerequisite building. If not just return without closing the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnButtonRetry(object sender, RoutedEventArgs e)
        {
            // The dialog closes only once the authoring tool's executable is found; otherwise
            // Retry leaves it open so the user can install and press again.
            if (!File.Exists(AIPathFromRegistry.GetLatestVerExePath()))
            {
                return;
            }
            DialogResult = true;
            Close();
        }

        void OnDownload(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link opens in the default browser; marking the event handled stops the Hyperlink
            // from navigating inside the window itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }


        void ThemeResources()
        {
            // The stream and the decoded bitmap are released once the themed copy is made.
            using (Stream fileStream = Assembly.GetExecutingAssembly().
                                    GetManifestResourceStream("Microsoft.VisualStudio.Project.AdvInstVSIntegration.Resources.advinst_logo.png"))
            // The bitmap is read from the embedded PNG whose logical name is set in the project
            // file, so the two names must match.
            using (Bitmap decodedImage = new Bitmap(fileStream))
            {
                IVsUIShell5 uiShell = mServiceProvider.GetService(typeof(SVsUIShell)) as IVsUIShell5;

                // The theme colour category that holds ToolWindowBackground.
                Guid environmentCategory = Microsoft.VisualStudio.PlatformUI.EnvironmentColors.Category;
                uint backGroundColor = uiShell.GetThemedColor(ref environmentCategory, "ToolWindowBackground", (uint)__THEMEDCOLORTYPE.TCT_Background);
                // Black pixels become transparent, then the rest is themed against the tool window
                // background so the logo stays readable in dark themes.
                mThemedImage = GetInvertedBitmap(uiShell, decodedImage, Color.Black, backGroundColor);
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes the class.
        /// </summary>
        public void Dispose()
        {
            if (mThemedImage != null)
            {
                mThemedImage.Dispose();
            }
        }
        #endregion
        #endregion
    }
}
