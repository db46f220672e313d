/*
 * Holds the provider's numeric return codes and turns a code into message text; only the success
 * code has its own wording.
 */
using System;

namespace Quasavel.CodeReader.SilaProvider.Stub
{
    internal class SilaReturnCodes
    {
        internal const int AsyncCommandSucceeded = 3;
        internal const int Exception = 1000;
        /// <summary>
        /// EasyCode error numbers are shifted past this base, so error 5 is reported as 2005.
        /// </summary>
        internal const int EasyCodeErrorNumberRangeBegin = 2000;
        internal static string GetErrorMessage(int errorNumber)
        {
            switch (errorNumber)
            {
                                case AsyncCommandSucceeded: 
                    return "Command completed successfully.";
                default:
                    return String.Format("Error number {0}.", errorNumber);
            }
        }
    }
}
