namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    /// The hosted device's class, identifier and address, as the commands and callback contexts
    /// report them.
    /// </summary>
    public sealed class DriverConfiguration
    {
        public int DeviceClass { get; private set; }

        /// <summary>
        /// Set from the configuration file; a Reset gives the device a new one.
        /// </summary>
        public string DeviceId { get; internal set; }

        public string DeviceAddress { get; private set; }

        public DriverConfiguration(int deviceClass, string deviceId, string deviceAddress)
        {
            DeviceClass = deviceClass;
            DeviceId = deviceId;
            DeviceAddress = deviceAddress;
        }
    }
}
