/*
 * Builds a LockDevice command. The lock timeout is stored as an ISO 8601 duration string at
 * construction. The PMS id and the event receiver URI are copied from the device info in the
 * pre-send hook.
 */
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class LockDeviceCommand : SiLACommand
    {
        public LockDeviceCommand(Duration lockTimeout) : base("LockDevice")
        {
            Parameters.Add(ParameterName.LockTimeout, lockTimeout.GetISO8601Duration());
            Parameters.Add(ParameterName.PmsId, null);
            Parameters.Add(ParameterName.EventReceiverUri, null);
        }

        protected override void OnBeforeSendHook(ISiLADeviceInfo silaDeviceInfo)
        {
            Parameters[ParameterName.PmsId] = silaDeviceInfo.PmsId;
            // The URI is sent as its absolute string, so EventReceiverUri must be non-null here.
            Parameters[ParameterName.EventReceiverUri] = silaDeviceInfo.EventReceiverUri.AbsoluteUri;
        }
    }
}
