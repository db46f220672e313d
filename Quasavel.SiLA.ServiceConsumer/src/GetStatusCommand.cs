/*
 * Builds a synchronous GetStatus command that reads its results from its own parameter dictionary.
 * The constructor creates empty slots for each status field. The pre-send hook sets the request id
 * and nulls those slots again, so nothing from a previous send survives. After the synchronous
 * reply fills them, the post-response hook copies and converts them into the typed properties.
 */
using System;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.ServiceConsumer
{
    public sealed class GetStatusCommand : SiLACommandBase, ISyncSiLACommand
    {
        public string DeviceId { get; private set; }
        public State State { get; private set; }
        public CommandDescription[] SubStates { get; private set; }
        public bool Locked { get; private set; }
        public string PmsId { get; private set; }
        public DateTime CurrentTime { get; private set; }

        public GetStatusCommand() : base("GetStatus")
        {
            // Add throws on a duplicate key, so each slot is created once here and the hooks then
            // only overwrite it through the indexer.
            Parameters.Add(ParameterName.DeviceId, null);
            Parameters.Add(ParameterName.State, null);
            Parameters.Add(ParameterName.SubStates, null);
            Parameters.Add(ParameterName.Locked, null);
            Parameters.Add(ParameterName.PmsId, null);
            Parameters.Add(ParameterName.CurrentTime, null);
        }

        public void OnBeforeSendHook(int requestId, ISiLADeviceInfo silaDeviceInfo)
        {
            RequestId = requestId;
            Parameters[ParameterName.RequestId] = requestId;
            Parameters[ParameterName.DeviceId] = null;
            Parameters[ParameterName.State] = null;
            Parameters[ParameterName.SubStates] = null;
            Parameters[ParameterName.Locked] = null;
            Parameters[ParameterName.PmsId] = null;
            Parameters[ParameterName.CurrentTime] = null;
        }

        public void OnAfterSyncResponseReceivedHook()
        {
            // State and SubStates go through converters, while the remaining fields are cast
            // directly.
            DeviceId = (string)Parameters[ParameterName.DeviceId];
            State = Enums.GetStateFrom(Parameters[ParameterName.State]);
            SubStates = CommandDescription.CreateArrayFrom(Parameters[ParameterName.SubStates]);
            // Locked and CurrentTime are unboxed directly, so a reply that leaves either slot null
            // or of another type throws here. The string casts accept null.
            Locked = (bool)Parameters[ParameterName.Locked];
            PmsId = (string)Parameters[ParameterName.PmsId];
            CurrentTime = (DateTime)Parameters[ParameterName.CurrentTime];
        }
    }
}
