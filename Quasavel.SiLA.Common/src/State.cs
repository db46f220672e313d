/*
 * Lists device states for the SiLA data contract, and adds alias names that reuse the same
 * numbers. Only the first nine members carry EnumMember, so serializing any other value through
 * the data contract serializer fails.
 */
using System.Runtime.Serialization;

namespace Quasavel.SiLA.Common
{
    [DataContract(Namespace = Utils.Constants.SILA_NAMESPACE)]
    public enum State
    {
        [EnumMember] startup,
        [EnumMember] resetting,
        [EnumMember] standby,
        [EnumMember] initializing,
        [EnumMember] idle,
        [EnumMember] paused,
        [EnumMember] busy,
        [EnumMember] inError,
        [EnumMember] errorHandling,
        /// <summary>
        /// These four lack EnumMember, so neither they nor the aliases that resolve to them can be
        /// written by the data contract serializer.
        /// </summary>
        aborting,
        pausing,
        continuing,
        standbyExecutingCommand,

        // The state machine's names (Quasavel.SiLA.ServiceProvider): each is the state above it stands for; ClosingDown has none.
        Off = startup,
        Busy = resetting,
        Standby = standby,
        Locking = standbyExecutingCommand,
        Initializing = initializing,
        Idle = idle,
        Executing = busy,
        Pausing = pausing,
        Paused = paused,
        Unpausing = continuing,
        Aborting = aborting,
        ErrorRecoveryRequired = inError,
        /// <summary>
        /// Counting startup as 0, standbyExecutingCommand is 12. That makes ClosingDown 13,
        /// LOCKED_UPDATABLY 14 and EXECUTING_SIMULATION 15, and no other member shares these
        /// values.
        /// </summary>
        ClosingDown = standbyExecutingCommand + 1,

        // The names GetStatus reports and maps from (Quasavel.SiLA.ServiceProvider).
        STANDBY = standby,
        IDLE = idle,
        ERROR = inError,
        ERRORHANDLING = errorHandling,
        ERROR_HANDLING = errorHandling,
        LOCKED_DURABLY = standbyExecutingCommand,
        LOCKED_UPDATABLY = ClosingDown + 1,
        EXECUTING_SIMULATION = ClosingDown + 2
    } ;
}
