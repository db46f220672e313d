using System;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Converts enums from other assemblies, such as generated copies, into this assembly's enums
    /// by name.
    /// </summary>
    public static class Enums
    {
        /// <summary> Get the <see cref="State"/> from the equivalent enum item. </summary>
        /// <param name="rawEnum"> The raw enum. </param>
        /// <returns> The associated <see cref="State"/>. </returns>
        public static State GetStateFrom(object rawEnum)
        {
            // Parses rawEnum.ToString() ignoring case; throws NullReferenceException on null and
            // ArgumentException for a name this enum lacks. An exact name is taken first, since
            // "Busy" and "busy" are two states.
            string name = rawEnum.ToString();
            return (State) Enum.Parse(typeof (State), name, !Enum.IsDefined(typeof (State), name));
        }

        /// <summary> Get the <see cref="Substate"/> from the equivalent enum item. </summary>
        /// <param name="rawEnum"> The raw enum. </param>
        /// <returns> The associated <see cref="Substate"/>. </returns>
        public static Substate GetSubstateFrom(object rawEnum)
        {
            // Same name-based conversion as GetStateFrom, with the same failures on null or
            // unknown names.
            return (Substate) Enum.Parse(typeof (Substate), rawEnum.ToString(), true);
        }
    }
}
