/*
 * Holds GUID identifiers as string constants and, for six of the ten, a matching Guid value built
 * when the class is first used. The string and Guid forms of each such identifier stay equal
 * because every Guid field is parsed from its own constant.
 */
namespace Selbedex.AdvInstExtUtils
{
    using System;

    /// <summary>
    /// String constants exist because attribute arguments must be compile-time constants. The Guid
    /// fields are made from some of them for runtime lookups.
    /// </summary>
    public static class GuidList
    {
        public const string guidAdvInstProjectEditorPkgString = "85267c4c-4bfc-40bb-97c3-675639887cec";
        public const string guidAdvInstProjectEditorCmdSetString = "6dfa036a-614e-4a7a-b947-d3b469928f33";
        public const string guidAdvInstProjectEditorEditorFactoryString = "ae40a4d1-a614-4a08-b9e2-b74e011783ed";
        public const string guidAipViewerAdvInstProjectEditorString = "dfa640ba-5d77-4e9e-8caf-82a900ccb12e";
        public const string guidAdvancedInstallerImportCmdSetString = "cc6ead62-57af-441a-9cd2-a679d1c431f4";
        public const string guidAdvInstVSPkgString = "634d2762-4905-4843-b74c-649d410524f9";
        public const string guidAdvInstVSCmdSetString = "b5431066-1006-4e3f-8f8b-3bf4c89da842";
        /// <summary>
        /// Upper-case strings are just as valid as lower-case ones, since Guid parsing ignores
        /// letter case.
        /// </summary>
        public const string guidAdvInstVSOptionsPgString = "27FA9EBC-E505-4B5C-BCC5-29D8548900EF";
        public const string guidAdvInstVSOutWndString = "DAA45C04-EFB6-4E5A-A705-23A33D40537D";
        public const string guidAdvInstProjectFactoryString = "840c416c-b8f3-42bc-b0dd-f6bb14c9f8cb";
        /// <summary>
        /// Each Guid field is parsed from its constant during type initialization, so a malformed
        /// string would throw there and leave every member of GuidList unusable.
        /// </summary>
        public static readonly Guid guidAdvInstProjectEditorCmdSet = new Guid(guidAdvInstProjectEditorCmdSetString);
        public static readonly Guid guidAdvInstProjectEditorEditorFactory = new Guid(guidAdvInstProjectEditorEditorFactoryString);
        public static readonly Guid guidAipViewerAdvInstProjectEditor = new Guid(guidAipViewerAdvInstProjectEditorString);
        public static readonly Guid guidAdvancedInstallerImportCmdSet = new Guid(guidAdvancedInstallerImportCmdSetString);
        public static readonly Guid guidAdvInstVSCmdSet = new Guid(guidAdvInstVSCmdSetString);
        public static readonly Guid guidAdvInstProjectFactory = new Guid(guidAdvInstProjectFactoryString);
    }
}
