using System;
using System.Linq;
using System.Xml.Linq;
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
        #region Constants

        // Command to issue to AdvinstCmd in order to collect license
        // information.
        const string GetLicInfoCmnd = "GetLicInfo";

        // Names of License elements containing owner, type, registering
        // date and maintenance end information
        const string LicOwnerFieldName = "LicensedTo";
        const string LicTypeFieldName = "LicenseType";
        const string LicRegDateFieldName = "RegDate";
        const string LicEndMaintFieldName = "MpEnds";

        // The License element begins with '<License' substring. The output
        // may also contain FastSign link or other information after the end
        // tag, so it's needed to distinguish it
        const string StartLicDescript = "<License";

        #endregion

        #region Public functions

        /// <summary>
        /// Uses current AdvinstCmd console output to extract license information.
        /// Console contains data which is parsed to extract license element after
        /// StartLicDescript (StartLicDescript included).
        /// </summary>
        /// <param name="aAipPath">Current path to AIP project</param>
        public void SetAipPath(string aAipPath)
        {
            // Get data from console for license.
            string cmndOutput;
            // Runs only the GetLicInfo command against the project; a nonzero return code means
            // the command failed.
            int iRetCode = AiUtils.ExecuteBatchCommands(aAipPath, new string[] { GetLicInfoCmnd }, out cmndOutput);

            // On failure or blank output every license field keeps its empty default.
            if (iRetCode != 0 || String.IsNullOrWhiteSpace(cmndOutput))
            {
                // Command was not executed succesfully or the result is invalid.
                return;
            }

            // Get the license xml
            int iIndex = cmndOutput.IndexOf(StartLicDescript);

            if (iIndex < 0)
            {
                // License data is not available
                return;
            }

            // Drops any console text before the License element so that parsing starts at its
            // opening tag.
            cmndOutput = cmndOutput.Substring(iIndex);

            // Create the license XML
            XElement xLic = XElement.Parse(cmndOutput);
            if (null == xLic)
                return;

            // The license details are attributes of the License element, not child elements.
            XAttribute attLicOwner = xLic.Attribute(LicOwnerFieldName);
            XAttribute attLicType = xLic.Attribute(LicTypeFieldName);
            XAttribute attLicRegDate = xLic.Attribute(LicRegDateFieldName);
            XAttribute attLicMntEnd = xLic.Attribute(LicEndMaintFieldName);

            // A missing attribute leaves only its own field unchanged, so partial data still fills
            // the other fields.
            if (attLicOwner != null)
                LicOwner.Text = attLicOwner.Value;
            if (attLicType != null)
                LicType.Text = attLicType.Value;
            if (attLicRegDate != null)
                LicRegDate.Text = attLicRegDate.Value;
            if (attLicMntEnd != null)
                LicEndMaintenance.Text = attLicMntEnd.Value;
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
