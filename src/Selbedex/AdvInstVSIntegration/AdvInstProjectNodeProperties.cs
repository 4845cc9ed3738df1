using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Project;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Properties of the installer project node shown in the Properties window.
    /// </summary>
    [ComVisible(true)]
    public class AdvInstProjectNodeProperties : ProjectNodeProperties
    {
        public AdvInstProjectNodeProperties(AdvInstProjectNode aNode)
            : base(aNode)
        {
        }
    }
}
