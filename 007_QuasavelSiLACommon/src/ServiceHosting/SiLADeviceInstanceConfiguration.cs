using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quasavel.SiLA.Common.ServiceHosting
{
    /// <summary>
    /// One Device element of the configuration file.
    /// </summary>
    public sealed class SiLADeviceInstanceConfiguration
    {
        /// <summary>
        /// anyURI keeps the address as text in XML; an invalid URI fails during deserialization.
        /// </summary>
        [XmlElement(DataType = "anyURI")]
        public Uri Uri { get; set; }
        public string DeviceAssemblyFilePath { get; set; }
        public string Namespace { get; set; }
        public string DeviceClass { get; set; }
        [XmlArray]
        [XmlArrayItem("Field")]
        public List<FieldOfParameterConvention> ParameterConvention { get; set; }

        public SiLADeviceInstanceConfiguration() { }
    }
}
