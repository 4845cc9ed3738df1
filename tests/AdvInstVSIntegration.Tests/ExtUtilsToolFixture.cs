using System;
using System.IO;
using Microsoft.Win32;
using Selbedex.AdvInstExtUtils;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    /// <summary>
    /// Installs the tool stand-in (stubs/AdvinstTool) into a temporary root laid out as the product
    /// expects and points the registry value the product reads at it; the old value comes back on
    /// Dispose. Test classes that run the tool join the "AdvinstTool" collection.
    /// </summary>
    public class ExtUtilsToolFixture : IDisposable
    {
        private readonly object mPreviousRoot;

        public string Root { get; private set; }

        public string WorkDir { get; private set; }

        public ExtUtilsToolFixture()
        {
            string lTemp = Path.Combine(Path.GetTempPath(), "advinst-tests-" + Guid.NewGuid().ToString("N"));
            Root = lTemp + Path.DirectorySeparatorChar;
            WorkDir = Path.Combine(lTemp, "work");
            string lBin = Path.Combine(lTemp, "bin", "x86");
            Directory.CreateDirectory(lBin);
            Directory.CreateDirectory(WorkDir);

            // the test build copies the stand-in beside the tests (CodeBase: the runner may shadow copy)
            string lTool = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ExtUtilsToolFixture).Assembly.CodeBase).LocalPath), "AdvinstTool.exe");
            File.Copy(lTool, Path.Combine(lBin, AdvInstConsts.AdvInstComAppName));
            File.Copy(lTool, Path.Combine(lBin, AdvInstConsts.AdvInstFullAppName));

            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(AdvInstRegConsts.ExtensionVsPathRegistry.TrimEnd('\\')))
            {
                mPreviousRoot = lKey.GetValue("InstallRoot");
                lKey.SetValue("InstallRoot", Root);
            }
        }

        public string PathOf(string aFileName)
        {
            return Path.Combine(WorkDir, aFileName);
        }

        public void Dispose()
        {
            using (RegistryKey lKey = Registry.CurrentUser.CreateSubKey(AdvInstRegConsts.ExtensionVsPathRegistry.TrimEnd('\\')))
            {
                if (mPreviousRoot == null)
                    lKey.DeleteValue("InstallRoot", false);
                else
                    lKey.SetValue("InstallRoot", mPreviousRoot);
            }
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("AdvinstTool")]
    public class ExtUtilsToolCollection : ICollectionFixture<ExtUtilsToolFixture>
    {
    }
}
