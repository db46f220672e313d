/*
 * Builds a Reset command whose device id, event receiver URI, PMS id, error-handling timeout and
 * simulation flag are all refilled from the device info just before each send, so every send
 * reflects the current settings.
 */
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class ResetCommand : SiLACommand
    {
        public ResetCommand() : base("Reset")
        {
            Parameters.Add(ParameterName.DeviceId, null);
            Parameters.Add(ParameterName.EventReceiverUri, null);
            Parameters.Add(ParameterName.PmsId, null);
            Parameters.Add(ParameterName.ErrorHandlingTimeout, null);
            // Starts as false rather than null, so this slot holds a bool even before the hook
            // runs.
            Parameters.Add(ParameterName.SimulationMode, false);
        }

        protected override void OnBeforeSendHook(ISiLADeviceInfo silaDeviceInfo)
        {
            Parameters[ParameterName.DeviceId] = silaDeviceInfo.DeviceId;
            Parameters[ParameterName.EventReceiverUri] = silaDeviceInfo.EventReceiverUri.AbsoluteUri;
            Parameters[ParameterName.PmsId] = silaDeviceInfo.PmsId;
            // The timeout is sent as an ISO 8601 duration string, matching the format LockDevice
            // uses for its lock timeout.
            Parameters[ParameterName.ErrorHandlingTimeout] = silaDeviceInfo.ErrorHandlingTimeout.GetISO8601Duration();
            Parameters[ParameterName.SimulationMode] = silaDeviceInfo.SimulationMode;
        }
    }
}
