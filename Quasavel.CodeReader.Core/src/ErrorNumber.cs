/*
 * Defines the numeric result codes of the code reader: zero for success, low numbers for general
 * EasyCode camera and grab outcomes, the 100 range for barcode analysis, 200 for labware
 * identification, and the 800 range for ID reader checks and profile runs. IsBarcodeDecoded
 * separates results that still carry code data from pure failures.
 */
namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Known error numbers.
    /// </summary>
    public static class ErrorNumber
    {
        public const int Succeeded = 0;

        public const int EasyCode_GeneralApplication = 3;
        public const int EasyCode_GrabCameraPictureError = 14;

        public const int EasyCode_GrabCameraAborted = 17;
        public const int EasyCode_ExternalCameraTriggerNotActivated = 19;

        public const int EasyCode_Barcode_AnalysingAborted = 100;
        public const int EasyCode_Barcode_MoreThanOneCodeFound = 103;
        public const int EasyCode_Barcode_NoCodeDecoded = 104;
        public const int EasyCode_Barcode_MaskMismatch = 105;
        public const int EasyCode_Barcode_NoCodeDetected = 106;
        public const int EasyCode_Barcode_NoReadableCharacters = 107;

        public const int EasyCode_LabwareIdentification_AnalysingAborted = 200;

        public const int IDReader_RackOrientation_Undefined = 820;
        public const int IDReader_SideCodeAndBottomCodeAreDifferent = 821;
        public const int IDReader_BothBottomCodesDetected = 822;
        public const int IDReader_Barcode_ExpectedCodeNotDetected = 823;

        public const int IDReader_Profile_Error = 830;
        public const int IDReader_Profile_RunCanceled = 831;

        /// <summary>
        /// Return true, when decoded. Mask mismatch means also Code-data was decoded.
        /// </summary>
        public static bool IsBarcodeDecoded(int errorNumber)
        {
            // Besides success, MoreThanOneCodeFound and MaskMismatch also count as decoded.
            // NoCodeDecoded, NoCodeDetected, the abort codes and every other number give false.
            return errorNumber == ErrorNumber.Succeeded ||
                   errorNumber == ErrorNumber.EasyCode_Barcode_MoreThanOneCodeFound ||
                   errorNumber == ErrorNumber.EasyCode_Barcode_MaskMismatch;
        }
    }
}
