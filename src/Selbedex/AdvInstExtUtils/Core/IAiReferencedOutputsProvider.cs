using System.Collections.Generic;

namespace Selbedex.AdvInstExtUtils.Core
{
    /// <summary>
    /// Supplies the project output groups an installer project references.
    /// </summary>
    public interface IAiReferencedOutputsProvider
    {
        List<OutputGroup> GetReferencedOutputs();

        void AddOutputGroup(string aProjectGuid, string aOutputGroup);
    }
}
