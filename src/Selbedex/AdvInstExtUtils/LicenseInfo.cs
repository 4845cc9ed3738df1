/*
 * Holds a license's owner, type and two dates; a new instance starts as Simple, and its dates keep
 * the DateTime default until set.
 */
using System;
using System.Dynamic;

namespace Selbedex.AdvInstExtUtils
{
    public class LicenseInfo
    {
        public LicenseInfo()
        {
            Type = LicenseType.Simple;
        }

        public string Owner { get; set; }
        public LicenseType Type { get; set; }
        public DateTime RegisterDate { get; set; }
        public DateTime EndMaintenance { get; set; }

        public enum LicenseType
        {
            Simple,
            Enterprise,
            Professional,
            Architect
        };
    }
}
