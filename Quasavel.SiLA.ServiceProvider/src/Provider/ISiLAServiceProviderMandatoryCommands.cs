/*
 * Declares the WCF service contract for the mandatory SiLA operations, each bound to a fixed SOAP
 * action under the contract namespace and returning a SiLAReturnValue. The inputs of each
 * operation line up with the ICommandFactory create method for the same operation.
 */
using System;
using System.ServiceModel;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Provider
{
    [RequiredParametersBehavior]
    [ServiceContract(Namespace = "http://sila.coop")]
    public interface ISiLAServiceProviderMandatoryCommands
    {
        [OperationContract(Action = "http://sila.coop/Abort")]
        SiLAReturnValue Abort(
            int requestId, string lockId);

        [OperationContract(Action = "http://sila.coop/DoContinue")]
        SiLAReturnValue DoContinue(
            int requestId, string lockId);

        /// <summary>
        /// WCF sends the out parameter back in the reply message alongside the return value.
        /// </summary>
        [OperationContract(Action = "http://sila.coop/GetDeviceIdentification")]
        SiLAReturnValue GetDeviceIdentification(
            int requestId, string lockId, out DeviceIdentification deviceDescription);

        /// <summary>
        /// GetStatus takes no lockId. Its out parameters match the properties of IGetStatusCommand
        /// in order: device id, state, sub-states, locked flag, PMS id and current time.
        /// </summary>
        [OperationContract(Action = "http://sila.coop/GetStatus")]
        SiLAReturnValue GetStatus(
            int requestId, out string deviceId, out State state,
            out CommandDescription[] subStates, out bool locked, out String PMSId, out System.DateTime currentTime);

        [OperationContract(Action = "http://sila.coop/Initialize")]
        SiLAReturnValue Initialize(
            int requestId, string lockId);

        [OperationContract(Action = "http://sila.coop/LockDevice")]
        SiLAReturnValue LockDevice(
            int requestId, string lockId, string lockTimeout, string eventReceiverURI, string PMSId);

        [OperationContract(Action = "http://sila.coop/Pause")]
        SiLAReturnValue Pause(
            int requestId, string lockId);

        /// <summary>
        /// simulationMode is the only non-string setting; errorHandlingTimeout, like the lock
        /// timeout in LockDevice, travels as a string.
        /// </summary>
        [OperationContract(Action = "http://sila.coop/Reset")]
        SiLAReturnValue Reset(
            int requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId,
            string errorHandlingTimeout, bool simulationMode);


        [OperationContract(Action = "http://sila.coop/UnlockDevice")]
        SiLAReturnValue UnlockDevice(
            int requestId, string lockId);
    }
}
