/*
 * Serves as the product-wide settings page: the constructor makes this object the property grid's
 * SelectedObject, and the grid lists its attributed properties. Each property passes straight
 * through to the project data object Data from the base view model, reading on get and writing on
 * set, with no checks or conversion here. The attributes decide the grid's grouping, labels and
 * help text, and which fields it lets the user edit. Builds is the one computed value, and the
 * icon is wrapped in an SIcon on each read.
 */
using System.ComponentModel;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstProjectEditor.View.WpfPropertyGrid;
using Selbedex.AdvInstVSIntegration;
using System.Linq;

namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner
{
    public class AIPProductDetails : AiViewModel<PropertyGrid>
    {
        public AIPProductDetails(PropertyGrid aProductDetails, AdvInstProjectFileNode aFileNode)
            : base(aProductDetails, aFileNode)
        {
            // Makes the grid reflect this object, so its attributes are read now and every edit in
            // the grid goes through the setters below.
            mView.SelectedObject = this;
        }

        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Product Name")]
        [Description("The complete name of your application. This field is of PseudoFormatted Type \r\nand can be edited with Smart Edit Control in full Advanced Installer. \r\nThe value in this field is stored in the ProductName property and it can be localized.")]
        public string ProductName
        {
            get
            {
                return Data.ProductName;
            }
            set
            {
                Data.ProductName = value;
            }
        }

        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Product Version")]
        [Description("The application version. A version string has the format \"x.y.z\" where x, y and z are numbers. \r\nWindows Installer actually allows 4 numbers in the string, but the last one is ignored when \r\ncomparing versions. The maximum acceptable version string is \"255.255.65535.65535\". \r\nThe following are examples of valid version strings: \"3\", \"2.0\", \"2.11\", \"5.10.5\".")]
        public string ProductVersion
        {
            get
            {
                return Data.ProductVersion;
            }
            set
            {
                Data.ProductVersion = value;
            }
        }

        [Browsable(true)]
        [Category("Product Details")]
        [ReadOnly(false)]
        [DisplayName("Company Name")]
        [Description("The full name of your company. This field is of PseudoFormatted Type and can be edited with \r\nSmart Edit Control in full Advanced Installer. The value in this field is stored in the Manufacturer property and it can be localized.")]
        public string CompanyName
        {
            get
            {
                return Data.CompanyName;
            }
            set
            {
                Data.CompanyName = value;
            }
        }

        [Browsable(true)]
        [Category("Miscellaneous")]
        [ReadOnly(true)]
        [DisplayName("Builds")]
        [Description("The list of builds that are present in the .AIP file.")]
        public string Builds
        {
            get
            {
                return string.Join("|", (from b in Data.Builds select b.BuildName).ToArray());
            }
        }

        #region Support Info

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Product Url")]
        [Description("The application's home page URL.")]
        public string ProductUrl
        {
            get
            {
                return Data.ProductUrl;
            }
            set
            {
                Data.ProductUrl = value;
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Update Url")]
        [Description("The URL for application update information.")]
        public string UpdateUrl
        {
            get
            {
                return Data.UpdateUrl;
            }
            set
            {
                Data.UpdateUrl = value;
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Technical Support URL")]
        [Description("The URL where the user can get technical support.")]
        public string SupportUrl
        {
            get
            {
                return Data.SupportUrl;
            }
            set
            {
                Data.SupportUrl = value;
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Technical Support Telephone")]
        [Description("The phone number where the user can get technical support.")]
        public string SupportPhone
        {
            get
            {
                return Data.SupportPhone;
            }
            set
            {
                Data.SupportPhone = value;
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Contact")]
        [Description("The e-mail address for technical support.")]
        public string Contact
        {
            get
            {
                return Data.Contact;
            }
            set
            {
                Data.Contact = value;
            }
        }

        [Browsable(true)]
        [Category("Product Support Info")]
        [DisplayName("Comments")]
        [Description("A more detailed description of the application. This information is displayed in the Add or Remove Programs applet in the Control Panel.")]
        public string Comments
        {
            get
            {
                return Data.Comments;
            }
            set
            {
                Data.Comments = value;
            }
        }

        #endregion

        #region Control Panel info

        [Browsable(true)]
        [Category("Add or Remove Programs (Control Panel)")]
        [DisplayName("Icon")]
        [Description("This is the icon which will be showed for the product in the \"Add or Remove Programs\" applet in Control Panel.")]
        public Selbedex.AdvInstProjectEditor.Model.SIcon CPanelIconPath
        {
            get
            {
                return new SIcon(Data.IconPath);
            }
            set
            {
                Data.IconPath = value.ToString();
            }
        }

        #endregion 

        #region Identifiers

        [Browsable(true)]
        [Category("Product IDs")]
        [DisplayName("Product code")]
        [ReadOnly(true)]
        [Description("The product code is a GUID that is the principal identification of an application.")]
        public string ProductCode
        {
            get
            {
                return Data.ProductCode;
            }
            set
            {
                Data.ProductCode = value;
            }
        }

        [Browsable(true)]
        [Category("Product IDs")]
        [DisplayName("Upgrade code")]
        [ReadOnly(true)]
        [Description("The UpgradeCode is a GUID that is primarily used for supporting major upgrades. Different versions of the same product will have the same UpgradeCode. Each stand-alone product should have its own UpgradeCode.")]
        public string UpgradeCode
        {
            get
            {
                return Data.UpgradeCode;
            }
            set
            {
                Data.UpgradeCode = value;
            }
        }

        #endregion
    }

}
