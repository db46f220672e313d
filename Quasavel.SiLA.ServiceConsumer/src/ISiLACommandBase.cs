/*
 * Declares what every command exposes: a name, a request id, parameters keyed by name, a sync
 * return value, and a pre-send hook.
 */
using System.Collections.Generic;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceConsumer
{
    public interface ISiLACommandBase
    {
        string Name { get; }
        int RequestId { get; }
        IDictionary<string, object> Parameters { get; }
        SiLAReturnValue SyncReturnValue { get; set; }

        void OnBeforeSendHook(int requestId, ISiLADeviceInfo silaDeviceInfo);
    }
}
