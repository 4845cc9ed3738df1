using System;

namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Raised when files dropped or pasted on the project cannot be added as its aip.
    /// </summary>
    public class AdvInstAipAddException : Exception
    {
        public AdvInstAipAddException(string aMessage)
            : base(aMessage)
        {
        }
    }
}
