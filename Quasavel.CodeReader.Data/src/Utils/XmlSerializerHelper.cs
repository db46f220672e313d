/*
 * Wraps XmlSerializer to turn objects of any type T into XML strings, files and XmlDocument
 * objects and back, including from an XDocument. Every method creates a new XmlSerializer for
 * typeof(T), so T must be a type that XmlSerializer can handle. String output with
 * XmlWriterSettings is the central path: the boolean overload and SerializeToXmlDocument build
 * settings and pass through it. Defaults differ by target, with string output dropping the
 * declaration and indentation while file output indents.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using NLog;

namespace Quasavel.CodeReader.Data.Utils
{
    // Helpful code from https://stackoverflow.com/questions/29960/how-do-i-wrap-textwriter-to-get-string
    public static class XmlSerializerHelper
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Writes through a StringWriter with XmlSerializer's own defaults, so the output keeps the
        /// XML declaration, which names utf-16 because that is the StringWriter's encoding. A call
        /// with only the object binds here rather than to the overload with optional parameters.
        /// </summary>
        public static string SerializeToXmlString<T>(T obj)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(stringWriter, obj);
                return stringWriter.ToString();
            }
        }

        public static string SerializeToXmlString<T>(T obj, XmlWriterSettings settings)
        {
            Log.Debug("> SerializeToXmlString");

            // Use default settings if not specified
            if (settings == null)
            {
                // Only a null argument gets these defaults; settings that are passed in are used
                // as given.
                settings = new XmlWriterSettings();

                // No indents needed. Some applications do not like indents.
                settings.Indent = false;

                // No unneeded "<?xml version="1.0" encoding="utf-8"?>" header. USE true IF encoding is wanted...
                settings.OmitXmlDeclaration = true;
            }

            StringBuilder strBuilder = new StringBuilder();
            // The builder is read only after the writer is disposed, so everything the writer
            // buffered has reached it.
            using (XmlWriter xmlWriter = XmlWriter.Create(strBuilder, settings))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(xmlWriter, obj);
                xmlWriter.Flush();
            }

            // Logs the whole XML text at Debug level, which can be long for large documents.
            Log.Debug("< SerializeToXmlString xmlString='{0}'", strBuilder.ToString());

            return strBuilder.ToString();
        }

        /// <summary>
        /// NEVER USE!!! Serialization without XML header cannot be correctly deserialized!!!
        /// </summary>
        public static string SerializeToXmlString<T>(T obj, bool omitXmlDeclaration = false, bool indent = false)
        {
            // Maps the two flags onto settings; with the default arguments the declaration is kept
            // and nothing is indented.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = indent;
            xmlWriterSettings.OmitXmlDeclaration = omitXmlDeclaration;
            return SerializeToXmlString<T>(obj, xmlWriterSettings);
        }

        public static T DeserializeFromXmlString<T>(string xmlString)
        {
            using (StringReader stringReader = new StringReader(xmlString))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(stringReader);
            }
        }

        public static void SerializeToXmlFile<T>(T obj, string xmlFile, XmlWriterSettings settings = null)
        {
            Log.Debug("> SerializeToXmlFile");

            // Use default settings if not specified
            if (settings == null)
            {
                // Default settings set only Indent, so OmitXmlDeclaration stays false and the file
                // starts with a declaration; XmlWriter.Create replaces any existing file at that
                // path.
                settings = new XmlWriterSettings();
                settings.Indent = true;
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (XmlWriter outputFile = XmlWriter.Create(xmlFile, settings))
            {
                xmlSerializer.Serialize(outputFile, obj);
            }

            Log.Debug("< SerializeToXmlFile");
        }

        public static T DeserializeFromXmlFile<T>(string filename)
        {
            Log.Debug("DeserializeFromXmlFile fileName='{0}'", filename);

            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                // Normalization off leaves whitespace and line breaks in attribute values as
                // written, and a null resolver stops the reader from loading external DTDs or
                // entities.
                reader.Normalization = false;
                reader.XmlResolver = null;

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Goes through the string form and parses it back, so the result is a new XmlDocument with
        /// no link to obj.
        /// </summary>
        public static XmlDocument SerializeToXmlDocument<T>(T obj, bool omitXmlDeclaration, bool indent)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = indent;
            xmlWriterSettings.OmitXmlDeclaration = omitXmlDeclaration;

            string xmlString = SerializeToXmlString(obj, xmlWriterSettings);

            XmlDocument retDocument = new XmlDocument();
            retDocument.XmlResolver = null;

            retDocument.LoadXml(xmlString);

            return retDocument;
        }

        /// <summary>
        /// Reads the XDocument's in-memory tree through a reader, without writing it out as text
        /// first.
        /// </summary>
        public static T Deserialize<T>(XDocument doc)
        {
            using (XmlReader reader = doc.CreateReader())
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(reader);
            }
        }
    }
}
