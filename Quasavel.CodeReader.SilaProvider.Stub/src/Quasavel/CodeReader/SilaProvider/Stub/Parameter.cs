/*
 * Maps one named setting to XML, with Name as an attribute and Value as element text.
 */
using System.Xml.Serialization;

namespace Quasavel.CodeReader.SilaProvider.Stub
{
    public class Parameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
