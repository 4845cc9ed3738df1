using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for PerBuildSurface.xaml
    /// </summary>
    //content control cannot be used because it will be problematic to set data context
    [ContentProperty("Child")]
    public partial class PerBuildSurface : UserControl
    {
        /// <summary>
        /// XAML content goes into the border, whose DataContext is the build selected in AipBuilds.
        /// </summary>
        public UIElement Child
        {
            set { this.BuildContentBorder.Child = value; }
        } 
        
        #region Constructors

        public PerBuildSurface()
        {
            InitializeComponent();
        }

        #endregion
    }
}
