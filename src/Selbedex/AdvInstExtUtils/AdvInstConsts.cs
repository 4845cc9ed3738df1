/*
 * Collects names, version strings, property keys, tool file names and registry key paths as
 * compile-time constants.
 */
namespace Selbedex.AdvInstExtUtils
{
	public class AdvInstConsts
	{
		public const string ProjectName = "Advanced Installer Project";
		public const string LanguageName = "AIProject";
		public const string DefaultName = "AI Setup Project";
        public const string VersionNumber = "11.2";
        public const string VersionNumberEx = "11.2.0.0";

		public const string DefaultCfgName = "All";

		// properties
		public const string AdvinstCmdLineProp = "AdvinstCmdLine";
		/// <summary>
		/// Filled with string.Format, e.g. a value "x" gives "-buildslist x".
		/// </summary>
		public const string AdvinstCmdLineTemplate = "-buildslist {0}";
		public const string AdvinstComPathProp = "AiComPath";
		public const string AdvinstUseCustomAipTemplate = "UseCustomAipTemplate";
		
		public const string AdvInstFullAppName = "advinst.exe";
		public const string AdvInstComAppName = "AdvancedInstaller.com";
		public const string AdvInstFileExt = ".aip";
	}

	public class AdvInstRegConsts
	{
		public const string AiPathRegistry = @"SOFTWARE\Selbedex\Advanced Installer\";
		public const string ExtensionVsPathSubKey = @"Extension for VS\";
		/// <summary>
		/// AiPathRegistry already ends in a backslash, so the result is that path directly followed
		/// by "Extension for VS\".
		/// </summary>
		public const string ExtensionVsPathRegistry = AiPathRegistry + ExtensionVsPathSubKey;
	}
}
