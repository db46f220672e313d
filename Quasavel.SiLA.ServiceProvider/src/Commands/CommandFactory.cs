/*
 * Creates each SiLA command object for a state machine context and request ID, behind the
 * ICommandFactory interface, so callers depend only on the command interfaces. Every method only
 * forwards its arguments to the matching command constructor and returns the new instance.
 */
using Quasavel.SiLA.ServiceProvider.StateMachine;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
    public sealed class CommandFactory : ICommandFactory
    {
        public IAbortCommand CreateAbortCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new AbortCommand(silaStateMachine, requestId, lockId);
        }

        public IDoContinueCommand CreateDoContinueCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new DoContinueCommand(silaStateMachine, requestId, lockId);
        }

        public IGetDeviceIdentificationCommand CreateGetDeviceIdentificationCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new GetDeviceIdentificationCommand(silaStateMachine, requestId, lockId);
        }

        /// <summary>
        /// Unlike the other commands, the status query takes no lock ID, so it is built without
        /// one.
        /// </summary>
        public IGetStatusCommand CreateGetStatusCommand(ISiLAStateMachineContext silaStateMachine, int requestId)
        {
            return new GetStatusCommand(silaStateMachine, requestId);
        }

        public IInitializeCommand CreateInitializeCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new InitializeCommand(silaStateMachine, requestId, lockId);
        }

        /// <summary>
        /// The lock timeout, event receiver URI and PMS ID are passed to the command as strings,
        /// with no parsing at this point.
        /// </summary>
        public ILockDeviceCommand CreateLockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId, string lockTimeout, string eventReceiverUri, string pmsId)
        {
            return new LockDeviceCommand(silaStateMachine, requestId, lockId, lockTimeout, eventReceiverUri, pmsId);
        }

        public IPauseCommand CreatePauseCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new PauseCommand(silaStateMachine, requestId, lockId);
        }

        /// <summary>
        /// Reset carries the device settings that the command applies: device ID, event receiver
        /// URI, PMS ID, error handling timeout and simulation mode.
        /// </summary>
        public IResetCommand CreateResetCommand(ISiLAStateMachineContext silaStateMachine,
                                                int requestId,
                                                string lockId,
                                                string deviceId,
                                                string eventReceiverUri,
                                                string pmsId,
                                                string errorHandlingTimeout,
                                                bool simulationMode)
        {
            return new ResetCommand(silaStateMachine, requestId, lockId, deviceId, eventReceiverUri, pmsId, errorHandlingTimeout, simulationMode);
        }

        public IUnlockDeviceCommand CreateUnlockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
        {
            return new UnlockDeviceCommand(silaStateMachine, requestId, lockId);
        }
    }
}
