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

            // LocalPath decodes every escape and keeps the host of a network share.
            return new System.IO.FileInfo(aUri.LocalPath);
        }
    }
}
