using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace Selbedex.AdvInstExtUtils.AICommands
{
    /// <summary>
    /// Reads the tool's install root from the registry, current user first, then local machine:
    /// the "Extension for VS" key and one key per installed version under AdvInstRegConsts.AiPathRegistry,
    /// each with an InstallRoot value that ends with a separator. Values are read on every call.
    /// </summary>
    public class AIPathFromRegistry
    {
        #region Private fields

        private const string kInstallRootValue = "InstallRoot";

        private static AIPathFromRegistry mInstance;

        #endregion

        public static AIPathFromRegistry Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new AIPathFromRegistry();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// The root set for the extension, else the latest installed version's root; null when none.
        /// </summary>
        public string AiInstallRootPath
        {
            get
            {
                return ReadInstallRoot(AdvInstRegConsts.ExtensionVsPathRegistry) ?? GetLatestVersionRoot();
            }
        }

        public static string GetLatestVerRootPath()
        {
            return GetLatestVersionRoot() ?? ReadInstallRoot(AdvInstRegConsts.ExtensionVsPathRegistry);
        }

        public static string GetLatestVerExePath()
        {
            return GetToolPath(GetLatestVerRootPath(), AdvInstConsts.AdvInstFullAppName);
        }

        /// <summary>
        /// The root of the version that saved the aip (its DOCUMENT version attribute) when that
        /// version is installed, else the root the tool commands use (options folder, then registry).
        /// </summary>
        public static string GetRootPathBasedOnAip(string aAipPath)
        {
            string lVersion = ReadAipVersion(aAipPath);
            string lRoot = string.IsNullOrEmpty(lVersion) ? null : ReadInstallRoot(AdvInstRegConsts.AiPathRegistry + lVersion);
            return lRoot ?? AICmndBase.AiInstallRootPath;
        }

        public static string GetComPathBasedOnAip(string aAipPath)
        {
            return GetToolPath(GetRootPathBasedOnAip(aAipPath), AdvInstConsts.AdvInstComAppName);
        }

        public static string GetExePathBasedOnAip(string aAipPath)
        {
            return GetToolPath(GetRootPathBasedOnAip(aAipPath), AdvInstConsts.AdvInstFullAppName);
        }

        #region Private methods

        private static string GetToolPath(string aRootPath, string aAppName)
        {
            if (string.IsNullOrWhiteSpace(aRootPath))
            {
                return null;
            }
            return Path.Combine(aRootPath, AICmndBase.AiFixedSubPath) + aAppName;
        }

        private static string ReadInstallRoot(string aKeyPath)
        {
            foreach (RegistryKey lHive in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey lKey = lHive.OpenSubKey(aKeyPath.TrimEnd('\\')))
                {
                    string lRoot = (lKey == null) ? null : lKey.GetValue(kInstallRootValue) as string;
                    if (!string.IsNullOrWhiteSpace(lRoot))
                    {
                        return lRoot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Version keys are the sub keys whose names are versions; the highest one with a root wins.
        /// </summary>
        private static string GetLatestVersionRoot()
        {
            foreach (RegistryKey lHive in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey lKey = lHive.OpenSubKey(AdvInstRegConsts.AiPathRegistry.TrimEnd('\\')))
                {
                    if (lKey == null)
                    {
                        continue;
                    }

                    Version lLatest = null;
                    string lLatestRoot = null;
                    foreach (string lName in lKey.GetSubKeyNames())
                    {
                        Version lVersion;
                        if (!Version.TryParse(lName, out lVersion) || (lLatest != null && lVersion <= lLatest))
                        {
                            continue;
                        }

                        using (RegistryKey lVersionKey = lKey.OpenSubKey(lName))
                        {
                            string lRoot = lVersionKey.GetValue(kInstallRootValue) as string;
                            if (!string.IsNullOrWhiteSpace(lRoot))
                            {
                                lLatest = lVersion;
                                lLatestRoot = lRoot;
                            }
                        }
                    }

                    if (lLatestRoot != null)
                    {
                        return lLatestRoot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the file cannot be read as an aip.
        /// </summary>
        private static string ReadAipVersion(string aAipPath)
        {
            try
            {
                var lSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader lReader = XmlReader.Create(aAipPath, lSettings))
                {
                    lReader.MoveToContent();
                    return lReader.GetAttribute("version");
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
