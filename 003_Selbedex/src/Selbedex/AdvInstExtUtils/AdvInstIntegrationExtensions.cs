using System;
using System.IO;
using System.Windows.Media;
using EnvDTE;
using Microsoft.VisualStudio.PlatformUI;

namespace Selbedex.AdvInstExtUtils
{
    /// <summary>
    /// Contains extension methods used by AdvancedInstaller Visual Studio integration classes
    /// </summary>
    public static class AdvInstIntegrationExtensions
    {
        /// <summary>
        /// Returns null for non-file URIs. Only "%20" is unescaped; other escaped characters stay
        /// as they are.
        /// </summary>
        public static FileInfo ToFileInfo(this Uri aUri) => aUri.Scheme.Equals("file") ? new FileInfo(aUri.AbsolutePath.Replace('/', Path.DirectorySeparatorChar).Replace("%20", " ")) : null;
    }
}
