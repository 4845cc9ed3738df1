/*
 * Event data carrying the name of a build in a settable property.
 */
using System;

namespace Selbedex.AdvInstVSIntegration
{
    public class AipBuildEventArgs : EventArgs
    {
        public string BuildName { get; set; }
    }
}
