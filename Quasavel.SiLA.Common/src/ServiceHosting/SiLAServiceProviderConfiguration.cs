/*
 * Loads the service configuration XML in two reads: the file is first validated against a schema
 * held in the resources, then opened again and deserialized, each Device element becoming one
 * entry of DeviceInstances. Both reads set XmlResolver to null, so no external resources are
 * fetched.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Quasavel.SiLA.Common.ServiceHosting
{
    [XmlRoot("ServiceConfig")]
    public sealed class SiLAServiceProviderConfiguration
    {
        [XmlElement("Device")]
        public List<SiLADeviceInstanceConfiguration> DeviceInstances { get; set; }

        public SiLAServiceProviderConfiguration()
        { }

        public static SiLAServiceProviderConfiguration LoadFromFile(string configFilePath)
        {
            ThrowIfNotValidToSchema(configFilePath);

            using (var textReader = new XmlTextReader(configFilePath))
            {
                textReader.XmlResolver = null;
                // Null if the root element deserializes to another type.
                // ReSharper disable once PossibleNullReferenceException
                return new XmlSerializer(typeof(SiLAServiceProviderConfiguration)).Deserialize(textReader) as SiLAServiceProviderConfiguration;
            }
        }

        private static void ThrowIfNotValidToSchema(string configFilePath)
        {
            // see http://support.microsoft.com/kb/307379/en
            var configXml = new XmlDocument();
            configXml.XmlResolver = null;
            configXml.Load(configFilePath);

            var schema = XmlSchema.Read(new StringReader(Resources.SiLAServiceProviderConfigSchema), null);
            configXml.Schemas.Add(schema);

            // With a null handler, Validate throws XmlSchemaValidationException at a schema error,
            // so LoadFromFile stops before deserializing.
            configXml.Validate(null);
        }
    }
}
