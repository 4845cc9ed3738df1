using System;

namespace Selbedex.AdvInstExtUtils.Core
{
    /// <summary>
    /// One output group of a solution project. Two groups are equal when project GUID and group id
    /// match; the project name, which a rename changes, is not compared.
    /// </summary>
    public class OutputGroup : IEquatable<OutputGroup>
    {
        public OutputGroup(Guid aProjectGuid, string aProjectName, string aOutputGroupId)
        {
            ProjectGuid = aProjectGuid;
            ProjectName = aProjectName;
            OutputGroupId = aOutputGroupId;
        }

        public Guid ProjectGuid { get; private set; }

        public string ProjectName { get; private set; }

        public string OutputGroupId { get; private set; }

        public bool Equals(OutputGroup aOther)
        {
            if (Object.ReferenceEquals(aOther, null))
                return false;

            return ProjectGuid == aOther.ProjectGuid && String.Equals(OutputGroupId, aOther.OutputGroupId);
        }

        public override bool Equals(object aOther)
        {
            return Equals(aOther as OutputGroup);
        }

        public override int GetHashCode()
        {
            return ProjectGuid.GetHashCode() ^ (OutputGroupId == null ? 0 : OutputGroupId.GetHashCode());
        }
    }
}
