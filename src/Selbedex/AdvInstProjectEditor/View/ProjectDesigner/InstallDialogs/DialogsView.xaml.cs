using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner.InstallDialogs
{
    /// <summary>
    /// Shows the install dialog sequences of the aip (the Dialogs of the designer's view model).
    /// </summary>
    public partial class DialogsView : UserControl
    {
        public DialogsView()
        {
            InitializeComponent();
        }
    }
}
