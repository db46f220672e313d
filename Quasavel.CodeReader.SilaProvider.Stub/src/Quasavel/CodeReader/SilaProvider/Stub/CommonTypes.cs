using Ch.InfoteamSoftware.Sila.CsBaseTypes;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Data;
using System;


namespace Quasavel.CodeReader.SilaProvider.Stub
{
    #region Extensions
    /// <summary>
    /// Erweiterungsmethoden
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Belegt CsCmndResponse-Instanz mit den Ergebnisdaten eines erfolgreichen Initial- oder Continuationtask-Kommandos.
        /// </summary>
        /// <param name="obj">Zielobjekt</param>
        internal static void InitSucceeded(this CsCmndResponse obj)
        {
            obj.Success = true;
            obj.ReturnCode = SilaReturnCodes.AsyncCommandSucceeded;
            obj.Message = SilaReturnCodes.GetErrorMessage(SilaReturnCodes.AsyncCommandSucceeded).ToCharArray();
        }
        /// <summary>
        /// Belegt CsCmndResponse-Instanz mit den Ergebnisdaten eines fehlgeschlagenen Initial- oder Continuationtask-Kommandos.
        /// Generiert Fehlermeldung aus Ausnahmenachricht.
        /// </summary>
        /// <param name="obj">Zielobjekt</param>
        /// <param name="e">Ausnahmeobjekt das Fehlerursache enthält</param>
        internal static void InitFromException(this CsCmndResponse obj, Exception e)
        {
            // Success stays true even on failure; the error is carried only by ReturnCode and
            // Message.
            obj.Success = true;
            var easyCodeException = e as EasyCodeException;
            if (easyCodeException != null)
            {
                // Reader error numbers are offset into their own range, e.g. error 5 becomes 2005,
                // so they cannot collide with 3 or 1000.
                obj.ReturnCode = easyCodeException.ErrorNumber + SilaReturnCodes.EasyCodeErrorNumberRangeBegin;
                obj.Message = ("EasyCodeII error: " + easyCodeException.Message).ToCharArray();
            }
            else
            {
                obj.ReturnCode = SilaReturnCodes.Exception;
                // Chains every inner exception message, e.g. "outer ==> inner ==> root", so the
                // root cause reaches the client.
                var text = e.Message;
                // The loop stops at the innermost exception; an exception with no inner one yields
                // just its own message.
                for (var ex = e; ex.InnerException != null;ex = ex.InnerException)
                    text += " ==> " + ex.InnerException.Message;

                obj.Message = text.ToCharArray();
            }
        }
        /// <summary>
        /// Belegt CsCmndResponse-Instanz mit den Ergebnisdaten eines fehlgeschlagenen Initial- oder Continuationtask-Kommandos.
        /// Fehlermeldung wird von CodeReaderSingleton-Instanz als Klartext abgefragt.
        /// </summary>
        /// <param name="obj">Zielobjekt</param>
        /// <param name="errorNumber">CodeReader-Fehlercode</param>
        internal static void InitFromEasyCodeError(this CsCmndResponse obj, int errorNumber)
        {
            // Like InitFromException, the response is marked successful and the failure lives in
            // the return code.
            obj.Success = true;
            obj.ReturnCode = errorNumber + SilaReturnCodes.EasyCodeErrorNumberRangeBegin;
            // Queries the shared reader instance for the plain-text message, so it must be
            // obtainable when this is called.
            var reader = CodeReaderSingleton.Instance();
            obj.Message = ("EasyCodeII error: " + reader.GetEasyCodeErrorMessage(errorNumber)).ToCharArray();
        }
    }
    #endregion
    #region helper types
    /// <summary>
    /// Diesen Datentyp gibt es in SiLA nicht. Er ist nur für intern genutzt global im Providerprojekt.
    /// </summary>
    public class ReadCodeParameter
    {
        /// <summary>
        /// Beschreibung des Barcode-Reads
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Parameter des Barcode-Reads
        /// </summary>
        public BarcodeReadingParameter BarcodeReadingParameter { get; set; }
    }
    /// <summary>
    /// Configuration
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The name of the Stub configuration .rds file that should be initialized and subsequently used by any subsequent initial tasks (GetSampleCodes, GetWellCodes, etc.)
        /// </summary>
        public string ReaderSettingsName { get; set; }
  }
    #endregion
}
