/*
 * Declares the factory that builds one command object per mandatory SiLA operation, plus the
 * interfaces those commands expose. Each create method binds a command to an
 * ISiLAStateMachineContext, a request id and, except for GetStatus, a lock id; the other arguments
 * vary by operation.
 */
using Quasavel.SiLA.Common;
using Quasavel.SiLA.ServiceProvider.StateMachine;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	public interface ICommandFactory
	{
		IAbortCommand CreateAbortCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);

		IDoContinueCommand CreateDoContinueCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);

		IGetDeviceIdentificationCommand CreateGetDeviceIdentificationCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);

		/// <summary>
		/// GetStatus is the only create method without a lockId, matching the GetStatus contract
		/// operation, which takes none.
		/// </summary>
		IGetStatusCommand CreateGetStatusCommand(ISiLAStateMachineContext silaStateMachine, int requestId);

		IInitializeCommand CreateInitializeCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);

		/// <summary>
		/// lockTimeout arrives as a string, while LockTimeoutTimerStart on the context takes
		/// milliseconds as a double.
		/// </summary>
		ILockDeviceCommand CreateLockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId, string lockTimeout, string eventReceiverUri, string pmsId);

		IPauseCommand CreatePauseCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);

		IResetCommand CreateResetCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId, string deviceId, string eventReceiverUri, string pmsId, string errorHandlingTimeout, bool simulationMode);

		IUnlockDeviceCommand CreateUnlockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId);
	}

	public interface IGetDeviceIdentificationCommand : ISiLACommand
	{
		DeviceIdentification DeviceDescription { get; set; }
	}

	/// <summary>
	/// The read-only properties mirror the out parameters of the GetStatus contract operation, in
	/// the same order.
	/// </summary>
	public interface IGetStatusCommand : ISiLACommand
	{
		string DeviceId { get; }

		State State { get; }

		Quasavel.SiLA.Common.CommandDescription[] SubStates { get; }

		bool Locked { get; }

		string PmsId { get;  }

		System.DateTime CurrentTime { get; }
	}

	/// <summary>
	/// These empty interfaces add no members to ISiLACommand; they only tell command kinds apart by
	/// type.
	/// </summary>
	public interface IAbortCommand : ISiLACommand
	{
	}

	public interface IDoContinueCommand : ISiLACommand
	{
	}

	public interface IInitializeCommand : ISiLACommand
	{
	}

	public interface ILockDeviceCommand : ISiLACommand
	{
	}

	public interface IPauseCommand : ISiLACommand
	{
	}

	public interface IUnlockDeviceCommand : ISiLACommand
	{
	}

	/// <summary>
	/// A plug-in command (optional common or device-specific) run through the state machine.
	/// </summary>
	public interface INonMandatoryCommand : ISiLACommand
	{
	}

	/// <summary>
	/// Of the Reset factory inputs, only these three are exposed; deviceId and errorHandlingTimeout
	/// are not.
	/// </summary>
	public interface IResetCommand : ISiLACommand
	{
		string EventReceiverUri { get; }

		string PmsId { get; }
		bool SimulationMode { get; }
	}
}
