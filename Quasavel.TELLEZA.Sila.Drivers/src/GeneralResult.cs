/*
 * Describes a general result for XML serialization: a fixed version attribute, document
 * properties, a batch ID and error info.
 */
using System.Xml.Serialization;
using Quasavel.CodeReader.Data;

namespace Quasavel.TELLEZA.Sila.Drivers
{
	public class GeneralResult
	{
		[XmlAttribute]
		public string Version
		{
			get { return "1.0"; }
			// XmlSerializer writes only read/write properties, so this setter exists but discards
			// input; the version stays "1.0".
			set { }
		}

		public DocumentProperties DocumentProperties { get; set; }
		public string BatchID { get; set; }
		public ErrorInfo ErrorInfo { get; set; }
	}
}
