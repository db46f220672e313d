using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.Common
{
    /// <summary> Encapsulate deep copies of native <see cref="SiLAReturnValue"/>. </summary>
    [DataContract(Namespace = "http://sila.coop")]
    public sealed class SiLAReturnValue
    {
        /// <summary> Gets or sets the return code. </summary>
        /// <value> The return code. </value>
        [DataMember(IsRequired = true, Order = 1)]
        public int returnCode { get; set; }
        /// <summary> Gets or sets the message. </summary>
        /// <value> The message. </value>
        [DataMember(IsRequired = false, Order = 2)]
        public string message { get; set; }
        /// <summary> Gets or sets the duration in ISO 8601-Format. E.g. "PT300S" (5 minutes). </summary>
        /// <value> The duration. </value>
        [DataMember(IsRequired = false, Order = 3)]
        public string duration { get; set; }
        /// <summary> Gets or sets the device class. </summary>
        /// <value> The device class. </value>
        [DataMember(IsRequired = true, Order = 4)]
        public int deviceClass { get; set; }

        /// <summary> Query if 'rawData' is valid by checking it has all needed members. If so, deep 
        /// 		  copies them into the new instance. </summary>
        /// <param name="rawData"> Raw data to use. </param>
        /// <returns> <see cref="SiLAReturnValue"/>. </returns>
        public static SiLAReturnValue CreateFrom(object rawData)
        {
            // A null source gives a null copy and not an exception, so callers can pass results
            // through unchanged.
            if (rawData == null)
                return null;
            else
            {
                // Members are looked up by name on rawData's runtime type, so it may be an
                // instance of a copy of this class compiled into another namespace.
                var deepCopy = new SiLAReturnValue();

                // The casts throw if rawData has a same-named member of another type. Reading from
                // a null member into an int field throws NullReferenceException.
                deepCopy.returnCode = (int)Utilities.GetMemberValue(rawData, () => deepCopy.returnCode);
                deepCopy.message = (string)Utilities.GetMemberValue(rawData, () => deepCopy.message);
                deepCopy.duration = (string)Utilities.GetMemberValue(rawData, () => deepCopy.duration);
                deepCopy.deviceClass = (int)Utilities.GetMemberValue(rawData, () => deepCopy.deviceClass);

                return deepCopy;
            }
        }

        /// <summary> Indicates whether the current <see cref="SiLAReturnValue"/> is equal to another 
        /// 		  <see cref="SiLAReturnValue"/>. </summary>
        /// <param name="obj"> An object to compare with this object. </param>
        /// <returns> true if the current object is equal to the <paramref name="obj">other</paramref> 
        /// 		  parameter; otherwise, false. </returns>
        public override bool Equals(object obj)
        {
            // Exact type comparison means an instance of the generated copy of this type is never
            // equal to this one, even with identical values.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = (SiLAReturnValue)obj;

            // Strings compare ordinally; two null messages or durations count as equal.
            return returnCode.Equals(other.returnCode)
                   && (message == other.message || message != null && message.Equals(other.message))
                   && (duration == other.duration || duration != null && duration.Equals(other.duration))
                   && deviceClass.Equals(other.deviceClass);
        }

        /// <summary> Serves as a hash function for a particular type. </summary>
        /// <returns> A hash code for the current <see cref="SiLAReturnValue"/>. </returns>
        public override int GetHashCode()
        {
            // XOR is used to combine the fields, so swapping equal returnCode and deviceClass
            // values gives the same hash; it stays consistent with Equals.
            return returnCode ^ (message!=null ? message.GetHashCode() : 0) ^ (duration != null ? duration.GetHashCode() : 0) ^ deviceClass;
        }

        /// <summary> Returns a <see cref="string"/> that represents the current <see cref="SiLAReturnValue"/>. </summary>
        /// <returns> A <see cref="string"/> that represents the current <see cref="SiLAReturnValue"/>. </returns>
        public override string ToString()
        {
            return "returnCode=" + returnCode + ", message=" + message + ", duration=" + duration + ", deviceClass=" + deviceClass;
        }
    }

}
