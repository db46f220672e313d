/*
 * Extension helpers that fill return codes and messages from the SiLA return code mapping and
 * build SiLAReturnValue replies from callback contexts, with durations written in ISO 8601 form.
 */
using System;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Helpers
{
    internal static class SiLADataConverter
    {
        /// <summary>
        /// Returns false and leaves the value untouched when it is null or the code has no entry in
        /// the mapping.
        /// </summary>
        internal static bool SetReturnCode(this SiLAReturnValue silaReturnValue, int returnCode)
        {
            if (silaReturnValue == null)
            {
                return false;
            }

            // Check whether returnValue isn't valid, i.e. whether it's not part of SiLAReturnCodeToMessageMapping
            if (!SiLA.Common.SiLAReturnCodes.SiLAReturnCodeToMessageMapping.ContainsKey(returnCode))
            {
                return false;
            }

            silaReturnValue.returnCode = returnCode;
            silaReturnValue.message = SiLA.Common.SiLAReturnCodes.SiLAReturnCodeToMessageMapping[returnCode];

            return true;
        }

        /// <summary>
        /// Unlike SetReturnCode, this does not check the code first: ReturnCode is set before the
        /// message lookup, even for a code missing from the mapping.
        /// </summary>
        internal static void SetReturnCodeAndMessage(this CallbackSiLAContext silaContext, int returnCode)
        {
            silaContext.ReturnCode = returnCode;
            silaContext.Message = SiLA.Common.SiLAReturnCodes.SiLAReturnCodeToMessageMapping[silaContext.ReturnCode];
        }

        /// <summary>
        /// For example, 2.5 seconds becomes Duration.FromSeconds(2.5) in ISO 8601 form. An unknown
        /// code leaves returnCode and message at their defaults, because SetReturnCode's result is
        /// not checked.
        /// </summary>
        internal static SiLAReturnValue CreateResponse(double durationInSeconds, int deviceClass, int enmReturnCode)
        {
            var returnValue = new SiLAReturnValue();
            returnValue.duration = Duration.FromSeconds(durationInSeconds).GetISO8601Duration();
            returnValue.deviceClass = deviceClass;
            returnValue.SetReturnCode(enmReturnCode);
            return returnValue;
        }

        internal static SiLAReturnValue CreateResponse(this SyncCallbackSiLAContext silaContext)
        {
            return new SiLAReturnValue()
                              {
                                  duration = silaContext.Duration.GetISO8601Duration(), 
                                  deviceClass = silaContext.DeviceClass, 
                                  returnCode = silaContext.ReturnCode,
                                  message = silaContext.Message
                              };
        }

        /// <summary>
        /// Uses the measured duration passed in, not the context's Duration, which the synchronous
        /// reply uses.
        /// </summary>
        internal static SiLAReturnValue CreateResponse(this AsyncCallbackSiLAContext silaContext, TimeSpan duration)
        {
            return new SiLAReturnValue()
                              {
                                  duration = new Duration(duration).GetISO8601Duration(),
                                  deviceClass = silaContext.DeviceClass,
                                  returnCode = silaContext.ReturnCode,
                                  message = silaContext.Message
                              };
        }
    }
}
