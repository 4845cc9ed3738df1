using System;
using System.Threading;
using Microsoft.Build.Evaluation;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Holds the MSBuild project for the changes made inside a using block, so a build or another
    /// thread does not change its global properties at the same time.
    /// </summary>
    public sealed class AdvInstProjectModifyGuard : IDisposable
    {
        private Project mProject;

        public AdvInstProjectModifyGuard(Project aProject)
        {
            mProject = aProject;
            Monitor.Enter(mProject);
        }

        public void Dispose()
        {
            if (mProject != null)
            {
                Monitor.Exit(mProject);
                mProject = null;
            }
        }
    }
}
