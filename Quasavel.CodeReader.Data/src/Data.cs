/*
 * Defines the object model of a decode result that XmlSerializer writes and reads, with
 * CodeReaderDocument as the root. The root holds document metadata, error info, labware
 * identification (one success result plus a list of failures) and code identification, which nests
 * groups of single Code entries and a Rack. Properties marked XmlAttribute become attributes, and
 * all other public properties become child elements. Every class has a public parameterless
 * constructor, which XmlSerializer needs to rebuild objects when reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using NLog;

namespace Quasavel.CodeReader.Data
{
    /// <summary>
    /// Rack carries no XmlAttribute marks, so each of its properties is written as a child element
    /// of the Rack element.
    /// </summary>
    public class Rack
    {
        public int RackId { get; set; }
        public string PictureFileName { get; set; }
        public int Error { get; set; }
        public string ErrorMessage { get; set; }
        public string Description { get; set; }

        #region Constructors...
        public Rack() {}
        #endregion
    }

    public class CodeIdentification
    {
        public string RackViewName { get; set; }
        public Code RackCode { get; set; }
        public string CodeSettings { get; set; }
        public Rack Rack { get; set; }

        /// <summary>
        /// Starts as an empty list so groups can be added without creating one first; the public
        /// setter lets XmlSerializer or a caller replace it, including with null.
        /// </summary>
        List<CodeGroup> _codeGroups = new List<CodeGroup>();

        public List<CodeGroup> CodeGroups
        {
            get { return _codeGroups; }
            set { _codeGroups = value; }
        }

        #region Constructors...
        public CodeIdentification() {}
        #endregion

        /// <summary>
        /// Looks up a group by Name with ordinal, case-sensitive string equality, so "side" does
        /// not match a group named "Side". Returns null when the list is null or nothing matches,
        /// and the first match when several groups share a name.
        /// </summary>
        public CodeGroup FindCodeGroup(string groupName)
        {
            // Guards against a null list, which the public setter allows.
            if (_codeGroups == null)
            {
                return null;
            }

            return _codeGroups.Find(g => g.Name == groupName);
        }
    }

    /// <summary>
    /// e.g. side codes
    /// </summary>
    public class CodeGroup
    {
        /// <summary>
        /// Starts empty for the same reason as the group list; each item's Group link is not part
        /// of the XML.
        /// </summary>
        List<Code> _codeItems = new List<Code>();

        public List<Code> CodeItems
        {
            get { return _codeItems; }
            set { _codeItems = value; } // for xml de-serialization
        }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Const fields are not serialized; these are names a group's Name can hold, and
        /// FindCodeGroup matches them exactly.
        /// </summary>
        public const string DefaultSideCodeGroupName = "Side";
        public const string DefaultBottomCodeTopLeftGroupName = "BottomTL";
        public const string DefaultBottomCodeBottomRightGroupName = "BottomBR";
        public const string DefaultTubeCodeGroupName = "Tubes";
    }


    /// <summary>
    /// Single code data
    /// </summary>
    public class Code
    {

        [XmlAttribute]
        public int Error { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }

        [XmlAttribute]
        public int PositionNumber { get; set; }

        [XmlAttribute]
        public string PositionText { get; set; }

        [XmlAttribute]
        public string CodeValue { get; set; }

        /// <summary>
        /// Code type. e.g. DATAMATRIX, CODE128, etc...
        /// </summary>
        [XmlAttribute]
        public string CodeType { get; set; }

        /// <summary>
        /// Contains group this code belongs, e.g. Side codes, Bottom code,...
        /// </summary>
        [XmlIgnore]
        public CodeGroup Group { get; set; }
    }

    /// <summary>
    /// Holds one identification attempt: for the reference position, labware type and orientation
    /// stages it keeps a Used flag, an Identified flag and an error number side by side, all
    /// written as attributes.
    /// </summary>
    public class LabwareIdentificationResult
    {
        [XmlAttribute]
        public string LabwareIdentificationSettings { get; set; }

        [XmlAttribute]
        public int Error { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }

        #region Reference position

        [XmlAttribute]
        public bool ReferencePositionUsed { get; set; }

        [XmlAttribute]
        public bool ReferencePositionIdentified { get; set; }

        [XmlAttribute]
        public int ReferencePositionError { get; set; }

        #endregion

        #region Trough type / labware type

        [XmlAttribute]
        public bool LabwareTypeUsed { get; set; }

        [XmlAttribute]
        public bool LabwareTypeIdentified { get; set; }

        [XmlAttribute]
        public int LabwareTypeError { get; set; }

        #endregion

        #region Orientation

        [XmlAttribute]
        public bool LabwareOrientationUsed { get; set; }

        [XmlAttribute]
        public bool LabwareOrientationIdentified { get; set; }

        [XmlAttribute]
        public int LabwareOrientationError { get; set; }

        #endregion

        [XmlAttribute]
        public string CodeReadingCodeSettings { get; set; }

        [XmlAttribute]
        public int CodeReadingPositionDirection { get; set; }

        /// <summary>
        /// Contains labwareId value for LabwareIdentification.Success.LabwareId. NEVER USE
        /// labwareId from white sheet because this might give wrong result in case of identical labwareIds for different labwares.
        /// </summary>
        [XmlAttribute]
        public int LabwareIdentificationId { get; set; }

        /// <summary>
        /// Without XmlAttribute an array becomes a child element wrapping one string element per
        /// item; a null array is left out of the output.
        /// </summary>
        public string[] ArrayCodeReadingLabwareData { get; set; }
    }


    public class LabwareIdentification
    {
        /// <summary>
        /// Starts empty so failures can be added directly, while SuccessResult stays null until it
        /// is assigned.
        /// </summary>
        List<LabwareIdentificationResult> _failureResultsList = new List<LabwareIdentificationResult>();

        public List<LabwareIdentificationResult> FailureResultsList
        {
            get { return _failureResultsList; }
            set { _failureResultsList = value; }
        }

        public LabwareIdentificationResult SuccessResult { get; set; }
    }

    public class DocumentProperties
    {
        public string Application { get; set; }
        public string Decoder { get; set; }
        public DateTime DateCreated { get; set; }
        public double DecodeDuration { get; set; }
    }

    public class ErrorInfo
    {
        public string ErrorMessage { get; set; }
        public int ErrorNumber { get; set; }
    }

    /// <summary>
    /// Contains all the decode data collected / decoded by the Decoding library (Quasavel.CodeReader.Decoding). All data type strings are
    /// stored in English.
    /// </summary>
    public class CodeReaderDocument
    {
        /// <summary>
        /// Creates these sections so callers can set their fields right away; CodeIdentification is
        /// not created here and stays null until it is assigned or read from XML.
        /// </summary>
        public CodeReaderDocument()
        {
            LabwareIdentification = new LabwareIdentification();
            ErrorInfo = new ErrorInfo();
            DocumentProperties = new DocumentProperties();

            // A fresh document carries this value; when reading, XmlSerializer overwrites it with
            // the attribute found in the file, and keeps it if the attribute is absent.
            Version = "1.2";
        }

        [XmlAttribute]
        public string Version { get; set; }

        public DocumentProperties DocumentProperties { get; set; }

        public string BatchID { get; set; }

        public string ProfileName { get; set; }

        public ErrorInfo ErrorInfo { get; set; }

        public LabwareIdentification LabwareIdentification { get; set; }

        public CodeIdentification CodeIdentification { get; set; }

        public string RackTypeId { get; set; }

        /// <summary>
        /// Written as the name of the enum member, not its number.
        /// </summary>
        public PositionDirection RackOrientation { get; set; }

        public bool RackOrientationRecoveryUsed { get; set; }
    }
}
