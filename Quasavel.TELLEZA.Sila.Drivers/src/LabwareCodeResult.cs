/*
 * Two XML-serializable result shapes: rack codes from a side and two bottom positions, and a
 * single tube code.
 */
using System.Xml;
using System.Xml.Serialization;
using Quasavel.CodeReader.Data;


namespace Quasavel.TELLEZA.Sila.Drivers
{
	public class RackCodeResult
	{
		[XmlAttribute]
		public string Version
		{
			get { return "1.0"; }
			// Assigned values are ignored, so deserializing never changes the version.
			set { }
		}

		public CodeGroup SideCode { get; set; }
		public CodeGroup BottomCodeTL { get; set; }
		public CodeGroup BottomCodeBR { get; set; }
	}

	public class TubeCodeResult
	{
		[XmlAttribute]
		public string Version
		{
			get { return "1.0"; }
			set { }
		}

		public CodeGroup TubeCode { get; set; }
	}
}
