/*
 * Whether an aip is an MSI package, which picks its designer.
 */
namespace Selbedex.AdvInstExtUtils.Core
{
    public enum AipContentType
    {
        Msi,
        NonMsi
    }
}
