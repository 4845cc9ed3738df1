/*
 * Code-behind for a XAML resource dictionary; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstProjectEditor
{
    public partial class BuildTabsResources
    {
        public BuildTabsResources()
        {
            InitializeComponent();
        }
    }
}
