using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Lists the aip's builds by name; the selected one is the data context of the per-build surface.
    /// The first build is selected whenever a new list is shown.
    /// </summary>
    public class BuildsNavigator : ListBox
    {
        public BuildsNavigator()
        {
            DisplayMemberPath = "BuildName";
            IsSynchronizedWithCurrentItem = true;
        }
    }
}
