/*
 * Carries a device's identity as a data contract in the SiLA namespace: nine members serialized in
 * a fixed order, of which only the device class is required. Equals and GetHashCode give the type
 * value semantics. They compare strings by text and the sub-class array by its elements, so equal
 * instances can act as the same dictionary key. CreateFrom builds an instance from any object by
 * calling GetMemberValue once per property, passing a lambda that names the property being filled,
 * and then casting each result to that property's type.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Order numbers 1 to 9 fix the element sequence on the wire. Members with IsRequired false may
    /// be absent from a message; the string and array members then stay null after deserialization.
    /// </summary>
    [DataContract(Namespace = Constants.SILA_NAMESPACE)]
    public sealed class DeviceIdentification
    {
        [DataMember(IsRequired = false, Order = 1)]
        public string Wsdl { get; set; }

        [DataMember(IsRequired = false, Order = 2)]
        public string SiLAInterfaceVersion { get; set; }

        /// <summary>
        /// This is the only required member, so a message without it fails to deserialize. As an
        /// int it can never be null and defaults to 0.
        /// </summary>
        [DataMember(IsRequired = true, Order = 3)]
        public int SiLADeviceClass { get; set; }

        [DataMember(IsRequired = false, Order = 4)]
        public string SiLADeviceClassVersion { get; set; }

        [DataMember(IsRequired = false, Order = 5)]
        public int[] SiLASubDeviceClass { get; set; }

        [DataMember(IsRequired = false, Order = 6)]
        public string DeviceManufacturer { get; set; }

        [DataMember(IsRequired = false, Order = 7)]
        public string DeviceName { get; set; }

        [DataMember(IsRequired = false, Order = 8)]
        public string DeviceSerialNumber { get; set; }

        [DataMember(IsRequired = false, Order = 9)]
        public string DeviceFirmwareVersion { get; set; }

        /// <summary>
        /// The GetType comparison turns away null and every other type before the cast below.
        /// ReferenceEquals then short-cuts the case of comparing an instance with itself.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var di = (DeviceIdentification)obj;

            // String == already compares text, so each string pair matches when both are null or
            // hold equal text. The arrays first use reference ==, then SequenceEqual when both are
            // non-null. Two separate {1, 2} arrays are therefore equal, but null and an empty
            // array are not.
            return (Wsdl == di.Wsdl || Wsdl != null && Wsdl.Equals(di.Wsdl)) &&
                   (SiLAInterfaceVersion == di.SiLAInterfaceVersion ||
                    SiLAInterfaceVersion != null && SiLAInterfaceVersion.Equals(di.SiLAInterfaceVersion)) &&
                   SiLADeviceClass == di.SiLADeviceClass &&
                   (SiLADeviceClassVersion == di.SiLADeviceClassVersion ||
                    SiLADeviceClassVersion != null && SiLADeviceClassVersion.Equals(di.SiLADeviceClassVersion)) &&
                   (SiLASubDeviceClass == di.SiLASubDeviceClass ||
                    SiLASubDeviceClass != null && di.SiLASubDeviceClass != null && SiLASubDeviceClass.SequenceEqual(di.SiLASubDeviceClass)) &&
                   (DeviceManufacturer == di.DeviceManufacturer ||
                    DeviceManufacturer != null && DeviceManufacturer.Equals(di.DeviceManufacturer)) &&
                   (DeviceName == di.DeviceName || DeviceName != null && DeviceName.Equals(di.DeviceName)) &&
                   (DeviceSerialNumber == di.DeviceSerialNumber ||
                    DeviceSerialNumber != null && DeviceSerialNumber.Equals(di.DeviceSerialNumber)) &&
                   (DeviceFirmwareVersion == di.DeviceFirmwareVersion ||
                    DeviceFirmwareVersion != null && DeviceFirmwareVersion.Equals(di.DeviceFirmwareVersion));
        }

        /// <summary>
        /// XOR of the member hashes, with null counting as 0; the sub-class array counts by its
        /// length, since Equals compares its elements.
        /// </summary>
        public override int GetHashCode()
        {
            // Two instances that differ only in sub-class arrays of equal length, such as {1} and
            // {2}, get the same hash, and Equals then tells them apart.
            return (Wsdl != null ? Wsdl.GetHashCode() : 0) ^
                   (SiLAInterfaceVersion != null ? SiLAInterfaceVersion.GetHashCode() : 0) ^ SiLADeviceClass ^
                   (SiLADeviceClassVersion != null ? SiLADeviceClassVersion.GetHashCode() : 0) ^
                   (SiLASubDeviceClass != null ? SiLASubDeviceClass.Length : 0) ^
                   (DeviceManufacturer != null ? DeviceManufacturer.GetHashCode() : 0) ^
                   (DeviceName != null ? DeviceName.GetHashCode() : 0) ^
                   (DeviceSerialNumber != null ? DeviceSerialNumber.GetHashCode() : 0) ^
                   (DeviceFirmwareVersion != null ? DeviceFirmwareVersion.GetHashCode() : 0);
        }

        /// <summary>
        /// Null input returns null rather than an empty instance.
        /// </summary>
        public static DeviceIdentification CreateFrom(object rawData)
        {
            if (rawData == null)
            {
                return null;
            }

            var deviceIdentification = new DeviceIdentification();
            deviceIdentification.Wsdl = (string)rawData.GetMemberValue(() => deviceIdentification.Wsdl);
            deviceIdentification.SiLAInterfaceVersion =
                (string)rawData.GetMemberValue(() => deviceIdentification.SiLAInterfaceVersion);
            // Unboxing to int throws if the value read is null or is not a boxed int. The string
            // and array casts accept null.
            deviceIdentification.SiLADeviceClass =
                (int)rawData.GetMemberValue(() => deviceIdentification.SiLADeviceClass);
            deviceIdentification.SiLADeviceClassVersion =
                (string)rawData.GetMemberValue(() => deviceIdentification.SiLADeviceClassVersion);
            deviceIdentification.SiLASubDeviceClass =
                (int[])rawData.GetMemberValue(() => deviceIdentification.SiLASubDeviceClass);
            deviceIdentification.DeviceManufacturer =
                (string)rawData.GetMemberValue(() => deviceIdentification.DeviceManufacturer);
            deviceIdentification.DeviceName = (string)rawData.GetMemberValue(() => deviceIdentification.DeviceName);
            deviceIdentification.DeviceSerialNumber =
                (string)rawData.GetMemberValue(() => deviceIdentification.DeviceSerialNumber);
            deviceIdentification.DeviceFirmwareVersion =
                (string)rawData.GetMemberValue(() => deviceIdentification.DeviceFirmwareVersion);
            return deviceIdentification;
        }
    }
}
