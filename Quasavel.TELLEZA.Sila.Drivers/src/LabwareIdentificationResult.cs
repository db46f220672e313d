/*
 * XML result carrying only a fixed "1.0" version attribute.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Quasavel.TELLEZA.Sila.Drivers
{
	public class LabwareIdentificationResult
	{
		[XmlAttribute]
		public string Version
		{
			get { return "1.0"; }
			set { }
		}
	}
}
