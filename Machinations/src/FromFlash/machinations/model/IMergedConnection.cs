/*
 * Contract for objects that expose a read-only MergedConnectionKey.
 */
using Machinations.UserComponents;

namespace Machinations.FromFlash.machinations.model
{
    public interface IMergedConnection
    {
        MergedConnectionKey MergedConnectionKey { get; }
    }
}
