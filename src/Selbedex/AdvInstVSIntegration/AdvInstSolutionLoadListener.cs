/*
 * After a solution opens, runs a new vdproj importer over the listener's service provider and
 * returns its result as the event's HRESULT. An exception from the import is only logged, with its
 * stack trace, and the event then reports S_OK.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Selbedex.AdvInstExtUtils;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Offers, when a solution is opened, to import its unloaded vdproj projects.
    /// </summary>
    public class AdvInstSolutionLoadListener : SolutionListener
    {
        public AdvInstSolutionLoadListener(IServiceProvider aServiceProvider)
            : base(aServiceProvider)
        {
        }

        public override int OnAfterOpenSolution(object aUnkReserved, int aNewSolution)
        {
            try
            {
                return new AdvInstVdprojImporter(ServiceProvider).Import();
            }
            catch (Exception exc)
            {
                AdvInstLogger.Error(exc.Message, exc.StackTrace);
                return VSConstants.S_OK;
            }
        }
    }
}
