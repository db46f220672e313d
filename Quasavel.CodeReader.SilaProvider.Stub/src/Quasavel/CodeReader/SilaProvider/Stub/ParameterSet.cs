/*
 * Parameters are written as repeated sibling Parameter elements, with no wrapping list element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quasavel.CodeReader.SilaProvider.Stub
{
    public class ParameterSet
    {
        [XmlElement("Parameter")]
        public List<Parameter> ParameterList { get; set; }
    }
}
