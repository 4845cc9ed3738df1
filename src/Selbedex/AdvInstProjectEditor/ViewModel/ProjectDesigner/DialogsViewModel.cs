/*
 * Ties the install dialogs view to the project file node through the base view model, and adds no
 * state or behaviour of its own.
 */
using Selbedex.AdvInstProjectEditor.Model;
using Selbedex.AdvInstProjectEditor.View.ProjectDesigner
    .InstallDialogs;
using Selbedex.AdvInstVSIntegration;

namespace Selbedex.AdvInstProjectEditor.ViewModel.ProjectDesigner
{
    public class DialogsViewModel : AiViewModel<DialogsView>
    {
        public DialogsViewModel(DialogsView aDialogsView, AdvInstProjectFileNode aFileNode)
            : base(aDialogsView, aFileNode)
        {

        }
    }    
}
