using Microsoft.VisualStudio.Project;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Opens the project designer (the property pages) of an installer project.
    /// </summary>
    public class AdvInstProjectDesignerDocumentManager : ProjectDesignerDocumentManager
    {
        public AdvInstProjectDesignerDocumentManager(AdvInstProjectNode aNode)
            : base(aNode)
        {
        }
    }
}
