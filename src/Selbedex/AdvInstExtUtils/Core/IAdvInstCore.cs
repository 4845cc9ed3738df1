namespace Selbedex.AdvInstExtUtils.Core
{
    /// <summary>
    /// The Advanced Installer core: everything the extension asks of the tool goes through it.
    /// </summary>
    public interface IAdvInstCore
    {
        /// <summary>
        /// The tool's language list: &lt;Languages&gt;&lt;Language LongDesc=".." ShortDesc=".."/&gt;&lt;/Languages&gt;.
        /// </summary>
        string GetSupportedLanguages();

        /// <summary>
        /// Creates a new aip; empty type or language leave the tool's default. Throws when the tool fails.
        /// </summary>
        void NewProject(string aAipPath, string aProjectType, string aLanguage, bool aOverwrite);

        /// <summary>
        /// Creates a new aip imported from a vdproj, isproj, wixproj or aip. Throws when the tool fails.
        /// </summary>
        void NewProjectImport(string aSourcePath, string aAipPath, string aProjectType, string aLanguage, bool aOverwrite);

        /// <summary>
        /// Runs a batch of aic commands on the aip and returns the output without warnings. Throws when
        /// the tool fails.
        /// </summary>
        string ExecuteBatchCommands(string aAipPath, string[] aCommands);

        AipContentType GetAipContentType(string aAipPath);

        /// <summary>
        /// Null when there is no licence.
        /// </summary>
        LicenseInfo GetLicenseInfo(string aAipPath);

        /// <summary>
        /// Opens the aip in the tool's GUI at the given view, without waiting.
        /// </summary>
        void EditInAI(string aAipPath, string aView);
    }
}
