/*
 * Holds the user-facing texts of the project system as constants. Only ErrInvalidAipFile has a
 * placeholder, so it alone must go through string.Format with the refused file's path; the rest
 * are shown as written.
 */
namespace Selbedex.AdvInstVSIntegration
{
    /// <summary>
    /// Texts the project system shows to the user.
    /// </summary>
    internal static class Strings
    {
        public const string AdvInstExtCaption = "Advanced Installer";

        /// <summary>
        /// {0} is the path of the refused file.
        /// </summary>
        public const string ErrInvalidAipFile = "The file \"{0}\" is not a valid Advanced Installer project.";
        public const string AdvinstAipExists = "The project already contains an Advanced Installer project file (.aip). Only one is allowed.";
        public const string ErrMultipleAip = "Only one Advanced Installer project file (.aip) can be added to the project.";

        /// <summary>
        /// These three texts share their first sentence and differ only in the verb asked of the
        /// user: add, rename or remove.
        /// </summary>
        public const string ErrAddBuild = "Configurations follow the builds of the .aip file. Add the build in Advanced Installer instead.";
        public const string ErrRenameBuild = "Configurations follow the builds of the .aip file. Rename the build in Advanced Installer instead.";
        public const string ErrRemBuild = "Configurations follow the builds of the .aip file. Remove the build in Advanced Installer instead.";
    }
}
