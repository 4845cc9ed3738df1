using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Project.Automation;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Automation object (EnvDTE.Project) of an installer project.
    /// </summary>
    [ComVisible(true)]
    public class OAAdvInstProject : OAProject
    {
        public OAAdvInstProject(AdvInstProjectNode aProject)
            : base(aProject)
        {
        }
    }
}
