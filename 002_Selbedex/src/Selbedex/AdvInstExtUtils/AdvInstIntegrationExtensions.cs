using System;

namespace Selbedex.AdvInstExtUtils
{
    public static class AdvInstIntegrationExtensions
    {
        public static System.IO.FileInfo ToFileInfo(this Uri aUri)
        {
            // Only file URIs map to a local path; any other scheme yields null.
            if (!aUri.Scheme.Equals("file"))
            {
                return null;
            }

            string absolutePath = aUri.AbsolutePath;

            absolutePath = absolutePath.Replace('/', System.IO.Path.DirectorySeparatorChar);
            // Only the encoded space is decoded; any other percent escape stays as it is.
            absolutePath = absolutePath.Replace("%20", " ");

            return new System.IO.FileInfo(absolutePath);
        }
    }
}
