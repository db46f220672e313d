/*
 * Holds the settings of one device instance as XML elements. Four string properties are guarded on
 * both sides: each setter passes the value to Throw.IfNullEmptyOrWhitespace, and each getter
 * passes the backing field to Throw.IfNull. Because XmlSerializer reads every public property when
 * writing, those four should be assigned before the object is read or serialized. DeviceId and
 * Port have no checks.
 */
using System.Xml.Serialization;
using Quasavel.SiLA.Common.Utils;

namespace Quasavel.SiLA.Common.ServiceHosting
{
    public sealed class SiLADeviceInstanceConfiguration
    {
        /// <summary>
        /// These backing fields start null until the matching setter runs, and that null is what
        /// the getter guards test.
        /// </summary>
        private string silaNamespace;
        private string pluginDllPath;
        private string urlName;
        private string deviceAddress;

        #region Properties

        [XmlElement]
        public string SiLANamespace
        {
            get
            {
                Throw.IfNull(silaNamespace, "silaNamespace");
                return silaNamespace;
            }
            set
            {
                Throw.IfNullEmptyOrWhitespace(value, "silaNamespace");
                silaNamespace = value;
            }
        }

        [XmlElement]
        public string PluginDllPath
        {
            get
            {
                Throw.IfNull(pluginDllPath, "pluginDllPath");
                return pluginDllPath;
            }
            set
            {
                Throw.IfNullEmptyOrWhitespace(value, "pluginDllPath");
                pluginDllPath = value;
            }
        }

        [XmlElement]
        public string DeviceId { get; set; }

        /// <summary>
        /// There is no range check here; an absent element leaves the default 0.
        /// </summary>
        [XmlElement]
        public int Port { get; set; }

        [XmlElement]
        public string UrlName
        {
            get
            {
                Throw.IfNull(urlName, "urlName");
                return urlName;
            }
            set
            {
                Throw.IfNullEmptyOrWhitespace(value, "urlName");
                urlName = value;
            }
        }

        [XmlElement]
        public string DeviceAddress
        {
            get
            {
                Throw.IfNull(deviceAddress, "deviceAddress");
                return deviceAddress;
            }
            set
            {
                Throw.IfNullEmptyOrWhitespace(value, "deviceAddress");
                deviceAddress = value;
            }
        }

        #endregion
    }
}
