/*
 * Groups a project's name, output group and output file so two instances count as equal when all
 * three strings match, with a hash code that agrees with that equality.
 */
using System;

namespace Selbedex.AdvInstExtUtils
{
    public class ProjectOutput : IEquatable<ProjectOutput>
    {
        /// <summary>
        /// Stores each argument as given; null is accepted for any of them.
        /// </summary>
        public ProjectOutput(String aProjectName, String aOutputGroup, String aOutputFile)
        {
            ProjectName = aProjectName;
            OutputGroup = aOutputGroup;
            OutputFile = aOutputFile;
        }

        /// <summary>
        /// Project Name or GUID as String
        /// </summary>
        public String ProjectName { get; set; }

        /// <summary>
        /// Project's Output Name
        /// </summary>
        public String OutputGroup { get; set; }

        /// <summary>
        /// Compiled Project Output file name as String
        /// </summary>
        public String OutputFile { get; set; }

        public bool Equals(ProjectOutput other)
        {
            if (Object.ReferenceEquals(other, null))
                return false;

            if (Object.ReferenceEquals(this, other))
                return true;

            // String.Equals is ordinal and case-sensitive and treats two nulls as equal.
            return String.Equals(ProjectName, other.ProjectName) &&
                   String.Equals(OutputGroup, other.OutputGroup) &&
                   String.Equals(OutputFile, other.OutputFile);
        }

        public override int GetHashCode()
        {
            // A null field contributes 0, so equal instances with null fields still hash alike.
            int hashProjectName = ProjectName == null ? 0 : ProjectName.GetHashCode();
            int hashOutputGroup = OutputGroup == null ? 0 : OutputGroup.GetHashCode();
            int hashOutputFile = OutputFile == null ? 0 : OutputFile.GetHashCode();

            // XOR ignores field order: swapping two fields' values gives the same hash.
            return hashProjectName ^ hashOutputGroup ^ hashOutputFile;
        }
    }
}
