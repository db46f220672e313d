// Stand-in for the reader's COM type library easycodeii_idreaderLib: the delegates of the events of COM_Class.
using System.Runtime.InteropServices;

namespace easycodeii_idreaderLib
{
    /// <summary>
    /// Reports completion of a barcode analysis, with the result passed as an integer error code in p_error.
    /// </summary>
    public delegate void ICOM_ClassEvents_AnalyseBarcode_FinishedEventHandler([In] int p_error);
    /// <summary>
    /// Reports completion of labware identification, with the result passed as an integer error
    /// code in p_error.
    /// </summary>
    public delegate void ICOM_ClassEvents_AnalyseLabwareIdentification_FinishedEventHandler([In] int p_error);
    /// <summary>
    /// Raised when an asynchronous picture capture finishes; p_error carries the outcome code.
    /// </summary>
    public delegate void ICOM_ClassEvents_Camera_TakePictureAsynchronous_FinishedEventHandler([In] int p_error);
}
