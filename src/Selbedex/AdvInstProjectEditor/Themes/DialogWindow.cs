namespace Selbedex.AdvInstProjectEditor.Themes
{
    /// <summary>
    /// Base of the editor's dialogs: the Visual Studio themed dialog window, shown modal over the
    /// IDE with ShowModal.
    /// </summary>
    public class DialogWindow : Microsoft.VisualStudio.PlatformUI.DialogWindow
    {
    }
}
