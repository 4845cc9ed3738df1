using System.Windows.Forms.Integration;

namespace Selbedex.AdvInstProjectEditor.View.WpfPropertyGrid
{
    /// <summary>
    /// Property grid for WPF views: hosts the Windows Forms grid, which reads the Browsable,
    /// Category, DisplayName, ReadOnly and Description attributes of the shown object.
    /// </summary>
    public class PropertyGrid : WindowsFormsHost
    {
        private System.Windows.Forms.PropertyGrid mGrid;

        public PropertyGrid()
        {
            mGrid = new System.Windows.Forms.PropertyGrid();
            mGrid.ToolbarVisible = false;
            Child = mGrid;
        }

        public object SelectedObject
        {
            get { return mGrid.SelectedObject; }
            set { mGrid.SelectedObject = value; }
        }

        /// <summary>
        /// While false the grid shows the values but takes no edits.
        /// </summary>
        public bool IsEditEnabled
        {
            get { return mGrid.Enabled; }
            set { mGrid.Enabled = value; }
        }
    }
}
