/*
 * Implements the mandatory SiLA operations as a single-instance WCF service. Every operation
 * follows the same path: take the state machine context from the
 * StateMachineInstanceSelectorExtension in the ServiceLocator, build the matching command through
 * the command factory, pass it to the context's HandleCommand, and convert the outcome with
 * SiLAReturnValue.CreateFrom. GetDeviceIdentification and GetStatus also read their out values
 * from the command, which must therefore happen after HandleCommand has returned.
 */
using Quasavel.SiLA.ServiceProvider.Commands;
using Quasavel.SiLA.ServiceProvider.Helpers;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;
using System;
using System.ServiceModel;

namespace Quasavel.SiLA.ServiceProvider.Provider
{
	/// <summary>
	/// InstanceContextMode.Single makes one object serve all calls, so the command factory field
	/// below is shared by every request.
	/// </summary>
	[ServiceBehavior(Name = "silaLibService", InstanceContextMode = InstanceContextMode.Single)]
	public sealed class SiLAServiceProviderMandatoryCommands : ISiLAServiceProviderMandatoryCommands
	{
		ICommandFactory commandFactory = new CommandFactory();

		/// <summary>
		/// Replacing the factory changes how every later request builds its commands, because the
		/// single service instance holds it.
		/// </summary>
		internal ICommandFactory CommandFactory
		{
			set{ commandFactory = value; }
			get{ return commandFactory; }
		}

		public SiLAReturnValue Abort(int requestId, string lockId)
		{
			// The operations keep no device state of their own; that state lives in the context
			// obtained here.
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			ISiLACommand command = CommandFactory.CreateAbortCommand(stateMachineInstance, requestId, lockId);
			// HandleCommand runs the command through the state machine, and CreateFrom turns its
			// result into the operation's return value.
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue DoContinue(int requestId, string lockId)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			ISiLACommand command = CommandFactory.CreateDoContinueCommand(stateMachineInstance, requestId, lockId);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out DeviceIdentification deviceDescription)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			// Typed as IGetDeviceIdentificationCommand so that DeviceDescription can be read once
			// HandleCommand has run the synchronous step that fills it.
			IGetDeviceIdentificationCommand command = CommandFactory.CreateGetDeviceIdentificationCommand(stateMachineInstance, requestId, lockId);
			var result = stateMachineInstance.HandleCommand(command);

			// If that synchronous step never ran, DeviceDescription is still null when it is read
			// here.
			deviceDescription = DeviceIdentification.CreateFrom(command.DeviceDescription);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			// GetStatus takes no lockId, so the command is built from the request id alone.
			IGetStatusCommand command = CommandFactory.CreateGetStatusCommand(stateMachineInstance, requestId);
			var result = stateMachineInstance.HandleCommand(command);

			deviceId = command.DeviceId;
			// The command has already mapped internal states to published ones; Enums.GetStateFrom
			// then converts that value for the out parameter.
			state = Enums.GetStateFrom(command.State);
			// When the command is a GetStatusCommand, SubStates is null, so CreateArrayFrom
			// receives null.
			subStates = CommandDescription.CreateArrayFrom(command.SubStates);
	 		locked = command.Locked;
			PMSId = command.PmsId;
			currentTime = command.CurrentTime;

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue Initialize(int requestId, string lockId)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			ISiLACommand command = CommandFactory.CreateInitializeCommand(stateMachineInstance, requestId, lockId);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue LockDevice(int requestId, string lockId, string lockTimeout, string eventReceiverURI, string PMSId)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			// The lock timeout, event receiver URI and PMS id are passed to the factory as the
			// strings received.
			ISiLACommand command = CommandFactory.CreateLockDeviceCommand(stateMachineInstance, requestId, lockId, lockTimeout, eventReceiverURI, PMSId);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue Pause(int requestId, string lockId)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			ISiLACommand command = CommandFactory.CreatePauseCommand(stateMachineInstance, requestId, lockId);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue Reset(int requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId, string errorHandlingTimeout, bool simulationMode)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			// Reset forwards all its configuration values unchanged to the command factory,
			// including the simulation flag.
			ISiLACommand command = CommandFactory.CreateResetCommand(stateMachineInstance, requestId, lockId, deviceId, eventReceiverURI, PMSId, errorHandlingTimeout, simulationMode);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}

		public SiLAReturnValue UnlockDevice(int requestId, string lockId)
		{
			StateMachineInstanceSelectorExtension extension = ServiceLocator.Instance.GetService<StateMachineInstanceSelectorExtension>();
			ISiLAStateMachineContext stateMachineInstance = extension.StateMachineInstance;

			ISiLACommand command = CommandFactory.CreateUnlockDeviceCommand(stateMachineInstance, requestId, lockId);
			var result = stateMachineInstance.HandleCommand(command);

			return SiLAReturnValue.CreateFrom(result);
		}
	}
}
