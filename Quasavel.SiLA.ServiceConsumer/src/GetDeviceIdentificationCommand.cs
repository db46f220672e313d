/*
 * Builds a synchronous GetDeviceIdentification command. Before each send, the hook writes the
 * request id and the device's lock id into the parameters. After the synchronous reply fills the
 * description slot, the other hook turns that slot into the DeviceIdentification exposed by
 * DeviceDescription.
 */
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class GetDeviceIdentificationCommand : SiLACommandBase, ISyncSiLACommand
    {
        public DeviceIdentification DeviceDescription { get; private set; }

        public GetDeviceIdentificationCommand() : base("GetDeviceIdentification")
        {
            // These slots are added up front, so the hooks can later assign them by key on every
            // send.
            Parameters.Add(ParameterName.LockId, null);
            Parameters.Add(ParameterName.DeviceDescription, null);
        }

        public void OnBeforeSendHook(int requestId, ISiLADeviceInfo silaDeviceInfo)
        {
            RequestId = requestId;
            Parameters[ParameterName.RequestId] = requestId;
            Parameters[ParameterName.LockId] = silaDeviceInfo.LockId;
            // Cleared on each send, so a description left over from an earlier reply is not read
            // again.
            Parameters[ParameterName.DeviceDescription] = null;
        }

        public void OnAfterSyncResponseReceivedHook()
        {
            DeviceDescription = DeviceIdentification.CreateFrom(Parameters[ParameterName.DeviceDescription]);
        }
    }
}
