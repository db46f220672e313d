using System.Xml.Serialization;
using Quasavel.CodeReader.Data;

namespace Quasavel.CodeReader.SilaProvider.Stub
{
	/// <summary>
	/// Enthält Informationen die bei
	/// jedem asynchronen Codereader-Kommando im Antwortstring enthalten sind, z.B.
	/// Fehlerinformationen.
	/// </summary>
    public class GeneralResult  
    {
        #region Fields and Properties

        /// <summary>
        /// DataType version indicator. For SiLa version 1.0 must always be "1.0".
        /// </summary>
        [XmlAttribute]
        public string Version
        {
            // Always reports "1.0"; the empty setter exists so XmlSerializer writes the attribute
            // and accepts it on read, discarding any incoming value.
            get { return "1.0"; }
            set { }
        }
        public DocumentProperties DocumentProperties { get; set; }
        public string BatchID { get; set; }
        public ErrorInfo ErrorInfo { get; set; }
        #endregion Fields and Properties
    }
    #region Derived Datatypes (SiLA Types)
    /// <summary>
    /// Result of a rack read: one code group for the side code and two for the bottom codes.
    /// </summary>
    public class RackCodeResult
    {
        #region Fields and Properties

        /// <summary>
        /// Fixed "1.0" version attribute, same pattern as GeneralResult: the input value is ignored
        /// on deserialization.
        /// </summary>
        [XmlAttribute]
        public string Version
        {
            get { return "1.0"; }
            set { }
        }

        public CodeGroup SideCode { get; set; }
        public CodeGroup BottomCodeTL { get; set; }
        public CodeGroup BottomCodeBR { get; set; }
        #endregion Fields and Properties
    }
    /// <summary>
    /// DataType to contain the result for a reading a barcode from a single tube.
    /// (SiLa-Version only used inside the CodeReader class)
    /// </summary>
    public class TubeCodeResult
    {
        /// <summary>
        /// Fixed "1.0" version attribute; the setter only lets XmlSerializer handle the attribute.
        /// </summary>
        [XmlAttribute]
        public string Version
        {
            get { return "1.0"; }
            set { }
        }
        public CodeGroup TubeCode { get; set; }
    }
    /// <summary>
    /// Datatype do contain the result for the labware identification
    /// (SiLa-Version onle used inside the CodeReader class)
    /// </summary>
    public class LabwareIdentificationResult
    {
        /// <summary>
        /// Fixed "1.0" version attribute; this is the only member the type serializes.
        /// </summary>
        [XmlAttribute]
        public string Version
        {
            get { return "1.0"; }
            set { }
        }
    }
    #endregion
}
