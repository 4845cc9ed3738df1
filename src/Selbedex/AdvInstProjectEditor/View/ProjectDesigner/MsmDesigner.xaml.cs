using System;
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Designer of an aip that is not an MSI package (merge module and the other non-MSI types):
    /// names the file and opens it in the tool.
    /// </summary>
    public partial class MsmDesigner : UserControl
    {
        private AdvInstProjectFileNode mFileNode;

        internal MsmDesigner(AdvInstProjectFileNode aFileNode)
        {
            InitializeComponent();

            mFileNode = aFileNode;
            AIPMsmData lData = new AIPMsmData(this);
            lData.FileName = aFileNode.Url;
            DataContext = lData;
        }

        private void FullAiEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mFileNode.EditInAI(null, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
