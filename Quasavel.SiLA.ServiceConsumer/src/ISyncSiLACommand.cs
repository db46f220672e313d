/*
 * Adds a hook that runs after a synchronous reply, for commands that read results back from their
 * parameters.
 */
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface ISyncSiLACommand : ISiLACommandBase
    {
        void OnAfterSyncResponseReceivedHook();
    }
}
