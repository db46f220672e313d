/*
 * Unlocks the device: the asynchronous part stops the lock timeout timer and fires UnlockDeviceOK,
 * with no parameters beyond the request and lock ids.
 */
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class UnlockDeviceCommand : SiLACommand, IUnlockDeviceCommand
	{
		public override string Name
		{
			get { return "UnlockDevice"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerUnlockDevice; }
		}

		public UnlockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
			: base(silaStateMachine, requestId, lockId)
		{ }

		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			// Runs whether or not a timer was started; LockDevice without a timeout starts none.
			Context.LockTimeoutTimerStop();
			Context.StateMachine.Fire(Trigger.UnlockDeviceOK);
		}
	}
}
