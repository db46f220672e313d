/*
 * Parameter name strings, held as static readonly fields rather than const. They are read at run
 * time and cannot appear in attributes or switch case labels. Most values are the camel-case form
 * of the field name, but callers match the casing of the strings, not the identifiers.
 */
namespace Quasavel.SiLA.Common.Utils
{
    public static class ParameterName
    {
        public static readonly string ConfigLevel = "configLevel";
        public static readonly string ConfigXml = "configXML";
        public static readonly string CurrentTime = "currentTime";
        public static readonly string DeviceDescription = "deviceDescription";
        public static readonly string DeviceId = "deviceId";
        public static readonly string ErrorHandlingTimeout = "errorHandlingTimeout";
        public static readonly string EventReceiverUri = "eventReceiverURI";
        public static readonly string Locked = "locked";
        public static readonly string LockId = "lockId";
        public static readonly string LockTimeout = "lockTimeout";
        public static readonly string Password = "password";
        /// <summary>
        /// Unlike the rest, this value starts with capitals: PMSId rather than pmsId.
        /// </summary>
        public static readonly string PmsId = "PMSId";
        public static readonly string RequestId = "requestId";
        public static readonly string SimulationMode = "simulationMode";
        public static readonly string State = "state";
        public static readonly string SubStates = "subStates";
    }
}
