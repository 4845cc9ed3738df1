/*
 * Keeps fixed GUID strings as compile-time constants and parses one of them into a System.Guid.
 */
namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    static class GuidList
    {
        public const string guidAdvInstVSPkgString = "634d2762-4905-4843-b74c-649d410524f9";
        public const string guidAdvInstVSCmdSetString = "b5431066-1006-4e3f-8f8b-3bf4c89da842";
        public const string guidAdvInstVSOptionsPgString = "27FA9EBC-E505-4B5C-BCC5-29D8548900EF";
        public const string guidAdvInstVSOutWndString = "DAA45C04-EFB6-4E5A-A705-23A33D40537D";
        public const string guidAdvInstProjectEditorFactory = "1e1c4d22-5069-489f-8005-be4092a4d6e7";

        /// <summary>
        /// Parsed from the string constant above, so both always hold the same GUID; a malformed
        /// string would throw when the class is first used.
        /// </summary>
        public static readonly System.Guid guidAdvInstVSCmdSet =
                    new System.Guid(guidAdvInstVSCmdSetString);
    };
}
