using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Tools > Options > Advanced Installer Extension > General. AIPathFromOptions reads AiFullPath
    /// by name, and the package maps AiProjectLanguage to the tool's short language code.
    /// </summary>
    [Guid(GuidList.guidAdvInstVSOptionsPgString)]
    public class AdvInstOptionsPage : DialogPage
    {
        [Category("Advanced Installer")]
        [DisplayName("Installation folder")]
        [Description("The folder where Advanced Installer is installed. When it exists it is used instead of the one found in the registry.")]
        public string AiFullPath { get; set; }

        [Category("Advanced Installer")]
        [DisplayName("Project language")]
        [Description("The language of the new Advanced Installer projects.")]
        [TypeConverter(typeof(LanguageConverter))]
        public string AiProjectLanguage { get; set; } = "English";

        /// <summary>
        /// Offers the languages that the tool lists.
        /// </summary>
        private class LanguageConverter : StringConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext aContext)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext aContext)
            {
                return new StandardValuesCollection(AdvInstLangs.Instance.GetSupportedAdvinstLangs());
            }
        }
    }
}
