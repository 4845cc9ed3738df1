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
        /// Returns null for non-file URIs. LocalPath decodes every escape and keeps the host of a
        /// network share.
        /// </summary>
        public static FileInfo ToFileInfo(this Uri aUri) => aUri.Scheme.Equals("file") ? new FileInfo(aUri.LocalPath) : null;
    }
}
