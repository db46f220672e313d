using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Status entry for one queued or running command. The namespace and member order define the
    /// wire format and must not change.
    /// </summary>
    [DataContract(Namespace = "http://sila.coop")]
    public sealed class CommandDescription
    {
        /// <summary> Gets or sets the request identifier. </summary>
        /// <value> The request identifier. </value>
        [DataMember(IsRequired = true, Order = 1)]
        public int requestId { get; set; }
        /// <summary> Gets or sets the name of the command. </summary>
        /// <value> The name of the command. </value>
        [DataMember(IsRequired = false, Order = 2)]
        public string commandName { get; set; }
        /// <summary> Gets or sets the queue position. </summary>
        /// <value> The queue position. </value>
        [DataMember(IsRequired = true, Order = 3)]
        public int queuePosition { get; set; }
        /// <summary> Gets or sets the started at. </summary>
        /// <value> The started at. </value>
        [DataMember(IsRequired = false, Order = 4)]
        public DateTime startedAt { get; set; }
        /// <summary> Gets or sets the state of the current. </summary>
        /// <value> The state of the current. </value>
        [DataMember(IsRequired = false, Order = 5)]
        public Substate currentState { get; set; }
        /// <summary> Gets or sets how much data is waiting. </summary>
        /// <value> For example, the amount of data waiting. </value>
        [DataMember(IsRequired = false, Order = 6)]
        public int dataWaiting { get; set; }

        /// <summary> Indicates whether the current <see cref="CommandDescription"/> is equal to 
        /// 		  another <see cref="CommandDescription"/>. </summary>
        /// <param name="obj"> An object to compare with this object. </param>
        /// <returns> true if the current object is equal to the <paramref name="obj">other</paramref> 
        /// 		  parameter; otherwise, false. </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = (CommandDescription)obj;

            // Compares every data member; startedAt uses DateTime equality, which compares ticks
            // and ignores Kind.
            return requestId.Equals(other.requestId)
                   && (commandName == other.commandName || commandName != null && commandName.Equals(other.commandName))
                   && queuePosition.Equals(other.queuePosition)
                   && startedAt.Equals(other.startedAt)
                   && currentState.Equals(other.currentState)
                   && dataWaiting.Equals(other.dataWaiting);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns> A hash code for the current <see cref="System.Object"/>. </returns>
        public override int GetHashCode()
        {
            return requestId ^(commandName != null ? commandName.GetHashCode() : 0) ^queuePosition ^ startedAt.GetHashCode() ^ currentState.GetHashCode() ^ dataWaiting;
        }

        /// <summary> Query if 'rawData' is valid by checking it has all needed members. </summary>
        /// <param name="rawData"> Raw data to use. </param>
        /// <returns> <see cref="CommandDescription"/>. </returns>
        public static CommandDescription CreateFrom(object rawData)
        {
            // Null source gives a null result, in line with SiLAReturnValue.CreateFrom.
            if (rawData == null) return null;

            var commandDescription = new CommandDescription();

            commandDescription.requestId = (int)Utilities.GetMemberValue(rawData, () => commandDescription.requestId);
            commandDescription.commandName = (string)Utilities.GetMemberValue(rawData, () => commandDescription.commandName);
            commandDescription.queuePosition = (int)Utilities.GetMemberValue(rawData, () => commandDescription.queuePosition);
            commandDescription.startedAt = (DateTime)Utilities.GetMemberValue(rawData, () => commandDescription.startedAt);
            // The enum goes through its name because the source may be a Substate enum from
            // another generated assembly, which a direct cast would not convert. Matching is
            // case-insensitive.
            commandDescription.currentState = Enums.GetSubstateFrom(Utilities.GetMemberValue(rawData, () => commandDescription.currentState));
            commandDescription.dataWaiting = (int)Utilities.GetMemberValue(rawData, () => commandDescription.dataWaiting);

            return commandDescription;
        }

        /// <summary> Creates new <see cref="CommandDescription"/>[] from the input 'rawDataArray'. </summary>
        /// <param name="rawDataArray"> The raw data array, usually returned from a return value. </param>
        /// <returns> A deep copy of <see cref="CommandDescription"/>[]. </returns>
        public static CommandDescription[] CreateArrayFrom(object rawDataArray)
        {
            // A null source gives null, not an empty array; the input must otherwise implement
            // IEnumerable, or the cast throws InvalidCastException.
            if (rawDataArray == null) return null;

            var enumerable = ((IEnumerable)rawDataArray).Cast<object>();

            var array = new List<CommandDescription>();

            foreach (var rawData in enumerable)
            {
                // Null elements become null entries, so the result length always equals the source
                // count.
                array.Add(CreateFrom(rawData));
            }

            return array.ToArray();
        }
    }
}
