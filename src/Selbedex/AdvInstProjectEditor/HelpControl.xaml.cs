/*
 * Backs the help menu control. Each button first closes the SecondaryOptions popup and then does
 * one action. It either opens a web page through the shell, shows the license window for the
 * current designer, or opens a topic in a local compiled help file. The help file is located under
 * the install root that a registry helper reports. Failures are shown in message boxes rather than
 * thrown, and the popup's open and close events disable and re-enable its toggle.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstExtUtils.AICommands;
using Selbedex.AdvInstExtUtils;
using Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner;



namespace Selbedex.AdvInstProjectEditor
{
	/// <summary>
    /// Interaction logic for HelpControl.xaml
	/// </summary>
	public partial class HelpControl : UserControl
	{
		//1_click_help constants
		const string AdvancedInstallerProductPage = "http://www.product-site.example";
		/// <summary>
		/// Page opened through the shell's default handler for the online-help button.
		/// </summary>
		const string AdvancedInstallerOnlineHelpPage = "http://www.product-site.example/user-guide/ai-ext-vs.html";
		const string AdvInstHelpFile = "advinst.chm";
        /// <summary>
        /// Topic paths passed into the local help file; they are resolved inside the help file, not
        /// on disk.
        /// </summary>
        const string AdvInstHelpVsExtTopic = "/user-guide/ai-ext-vs.html";
        const string AdvInstHelpVsExtTutorialTopic = "/user-guide/tutorial-ai-ext-vs.html";

		public HelpControl()
		{
			InitializeComponent();
		}

		private void OnlineHelpButton_Click(object sender, RoutedEventArgs e)
		{
			SecondaryOptions.IsOpen = false;
			try
			{
				// The shell opens the address with the default browser; any failure, such as a
				// missing handler, ends in the error box below.
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AdvancedInstallerOnlineHelpPage));
			}
			catch (Exception)
			{
				MessageBox.Show("Cannot load Advanced Installer Online Help", "Help load error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void LicenseInfoButton_Click(object sender, RoutedEventArgs e)
		{
			SecondaryOptions.IsOpen = false;
			// The designer's view model is the data context; it reads the licence through the aip's node.
			ProjectDesignerViewModel lDesigner = DataContext as ProjectDesignerViewModel;
			LicenseInfoWnd lLicenseWnd = new LicenseInfoWnd();
			// A data context that is not the designer view model still opens the window, with null
			// license information.
			lLicenseWnd.SetLicenseInfo(lDesigner != null ? lDesigner.LicenseInfo : null);
			lLicenseWnd.ShowModal();
        }

        private void ProductPageButton_Click(object sender, RoutedEventArgs e)
        {
            SecondaryOptions.IsOpen = false;
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AdvancedInstallerProductPage));
            }
            catch (Exception)
            {
                MessageBox.Show("Cannot load Advanced Installer Home Page", "Web page load error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

		private void LocalHelpButton_Click(object sender, RoutedEventArgs e)
		{
			SecondaryOptions.IsOpen = false;
			ShowHelpTopic(AdvInstHelpVsExtTopic);
		}

		private static void ShowHelpTopic(string aTopicUrl)
		{
			// The root path and file name are joined directly, so the root must already end with a
			// directory separator for the file to be found.
			string helpPath = AIPathFromRegistry.GetLatestVerRootPath() + AdvInstHelpFile;
			if (File.Exists(helpPath))
			{
				try
				{
					// Passing null as parent opens the help viewer without an owner window.
					System.Windows.Forms.Help.ShowHelp(null, helpPath, System.Windows.Forms.HelpNavigator.Topic, aTopicUrl);
				}
				catch (Exception)
				{
					MessageBox.Show("Cannot load Advanced Installer Local Help file", "Help load error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			else
			{
				MessageBox.Show("Advanced Installer Local Help file cannot be found", "Missing file", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void GetStartedHelpButton_Click(object sender, RoutedEventArgs e)
		{
			SecondaryOptions.IsOpen = false;
			ShowHelpTopic(AdvInstHelpVsExtTutorialTopic);
		}

		private void SecondaryOptions_Opened(object sender, EventArgs e)
		{
			// Disabled while the popup is open so the toggle cannot act on it again until it
			// closes.
			ActivateSecondaryOptions.IsEnabled = false;
		}

		private void SecondaryOptions_Closed(object sender, EventArgs e)
		{
			ActivateSecondaryOptions.IsEnabled = true;
		}
	}
}
