using System;

namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// One saved rack result of the reader application's database. The fields are filled by
    /// reference from the COM calls in EasyCodeApp.
    /// </summary>
    public class DbRecordRack
    {
        public string PictureFileName;
        public int Error;
        public string Description;
    }

    /// <summary>
    /// One code group (e.g. "Tubes", "Side") of a saved rack result.
    /// </summary>
    public class DbRecordGroup
    {
        public int Number;
        public string Name;
        public int Error;
        public string Description;
    }

    /// <summary>
    /// One position of a code group with the code read there.
    /// </summary>
    public class DbRecordContainer
    {
        public string Code;
        public string CodeType;
        public int PositionNumber;
        public string PositionText;
        public int Quality;
        public string QualityDetails;
        public int Error;
        public string Description;
    }

    /// <summary>
    /// Result of a labware identification, parsed from the application's interface parameter list.
    /// ArrayCodeReadingParameter holds the strings handed on to code reading.
    /// </summary>
    public class AnalyseLabwareIdentificationResult
    {
        public bool ReferencePositionUsed;
        public bool ReferencePositionIdentified;
        public int ReferencePositionError;
        public bool LabwareTypeUsed;
        public bool LabwareTypeIdentified;
        public int LabwareTypeError;
        public bool LabwareOrientationUsed;
        public bool LabwareOrientationIdentified;
        public int LabwareOrientationError;
        public bool CodeReadingUsed;
        public int CodeReadingPositionDirection;
        public string CodeReadingSettingsName;
        public Array ArrayCodeReadingParameter;
    }
}
