using System;
using System.Windows;
using System.Windows.Controls;

using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Interaction logic for LicenseInfoWnd.xaml
    /// </summary>
    public partial class LicenseInfoWnd
    {
        #region Public functions

        /// <summary>
        /// Shows the licence information the tool gave for the current aip. Null means no licence:
        /// every field keeps its empty default.
        /// </summary>
        public void SetLicenseInfo(LicenseInfo aLicInfo)
        {
            if (aLicInfo == null)
                return;

            LicOwner.Text = aLicInfo.Owner;
            LicType.Text = aLicInfo.Type.ToString();
            LicRegDate.Text = aLicInfo.RegisterDate.ToShortDateString();
            LicEndMaintenance.Text = aLicInfo.EndMaintenance.ToShortDateString();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseInfoWnd()
        {
            this.InitializeComponent();

            // The version shown is fixed here and is not read from the command output.
            VerNum.Text = "12.7";
        }

        #endregion
    }
}
