using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration;
using VsServices;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// The project property page shows the selected configuration's properties and applies
    /// the edits to them (a WinForms page: the tests run under Xvfb).
    /// </summary>
    public class IntegrationPropertyPageTests
    {
        [Fact]
        public void ThePageShowsTheConfigurationOutputPathAndAppliesItsEdit()
        {
            string lFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            AdvInstProjectNode lProject = IntegrationHost.Open(new VsSite(Path.Combine(lFolder, "Setup.sln")), lFolder, new string[0]);
            IVsBuildPropertyStorage lStorage = lProject;
            lStorage.SetPropertyValue("OutputPath", "All", 0, @"bin\All");

            // the property group written for "All" makes it a configuration of the project's own provider
            IVsCfg lConfig;
            lProject.ConfigProvider.GetCfgOfName("All", "", out lConfig);

            using (AdvInstGeneralPropertyPage lPage = new AdvInstGeneralPropertyPage())
            {
                lPage.SetObjects(1, new object[] { lConfig });
                TextBox lOutputPath = lPage.Control.Controls.OfType<TextBox>().Single();
                Assert.Equal(@"bin\All", lOutputPath.Text);
                Assert.False(lPage.IsDirty);

                lOutputPath.Text = @"out\Setup";
                Assert.True(lPage.IsDirty);
                Assert.Equal(VSConstants.S_OK, lPage.Apply());
            }

            string lValue;
            lStorage.GetPropertyValue("OutputPath", "All", 0, out lValue);
            Assert.Equal(@"out\Setup", lValue);
        }
    }
}
