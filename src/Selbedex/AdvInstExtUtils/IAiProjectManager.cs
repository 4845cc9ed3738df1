/*
 * Contract for setting or clearing a project's dirty flag.
 */
namespace Selbedex.AdvInstExtUtils
{
    public interface IAiProjectManager
    {
        void SetProjectDirty(bool aDirty);
    }
}
