using System.Collections;
using System.Windows.Controls;

namespace Selbedex.AdvInstProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Lists the aip's builds by name; the selected one is the data context of the per-build surface.
    /// The first build is selected whenever a new list is shown; each navigator keeps its own
    /// selection, also when two of them show the same builds collection.
    /// </summary>
    public class BuildsNavigator : ListBox
    {
        public BuildsNavigator()
        {
            DisplayMemberPath = "BuildName";
        }

        protected override void OnItemsSourceChanged(IEnumerable aOldValue, IEnumerable aNewValue)
        {
            base.OnItemsSourceChanged(aOldValue, aNewValue);
            if (Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }
    }
}
