/*
 * Five substates in the SiLA data-contract namespace; each carries EnumMember, so any of them
 * serializes by its name.
 */
using System.Runtime.Serialization;

namespace Quasavel.SiLA.Common
{
    [DataContract(Namespace = Utils.Constants.SILA_NAMESPACE)]
    public enum Substate
    {
        [EnumMember] asynchPaused,
        [EnumMember] pauseRequested,
        [EnumMember] processing,
        [EnumMember] responseWaiting,
        [EnumMember] dataWaiting
    }
}
