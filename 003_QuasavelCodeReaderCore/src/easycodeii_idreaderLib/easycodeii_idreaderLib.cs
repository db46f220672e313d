using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace easycodeii_idreaderLib
{
    /// <summary>
    /// TypeIdentifier ties these delegates to the COM type library by GUID and name, so the GUID
    /// and names must stay as written.
    /// </summary>
    [TypeIdentifier("a421dfb3-64a2-12de-8a39-0801200c9a47", "easycodeii_idreaderLib.ICOM_ClassEvents_AnalyseBarcode_FinishedEventHandler")]
    public delegate void ICOM_ClassEvents_AnalyseBarcode_FinishedEventHandler([In] int p_error);
    /// <summary>
    /// Reports completion of labware identification, with the result passed as an integer error
    /// code in p_error.
    /// </summary>
    [TypeIdentifier("a421dfb3-64a2-12de-8a39-0801200c9a47", "easycodeii_idreaderLib.ICOM_ClassEvents_AnalyseLabwareIdentification_FinishedEventHandler")]
    public delegate void ICOM_ClassEvents_AnalyseLabwareIdentification_FinishedEventHandler([In] int p_error);
    /// <summary>
    /// Raised when an asynchronous picture capture finishes; p_error carries the outcome code.
    /// </summary>
    [TypeIdentifier("a421dfb3-64a2-12de-8a39-0801200c9a47", "easycodeii_idreaderLib.ICOM_ClassEvents_Camera_TakePictureAsynchronous_FinishedEventHandler")]
    public delegate void ICOM_ClassEvents_Camera_TakePictureAsynchronous_FinishedEventHandler([In] int p_error);
}
