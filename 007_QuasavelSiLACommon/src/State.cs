using System.Runtime.Serialization;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Device states; member names are serialized as written, so renaming one changes the wire
    /// value.
    /// </summary>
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
        /// Members without EnumMember are not part of the data contract and cannot be serialized.
        /// </summary>
        aborting,
        pausing,
        continuing,
        standbyExecutingCommand
    } ;
}
