/*
 * Pause command that fires PauseOK just before the async response is sent; its name, trigger and
 * lock handling otherwise come from the base command.
 */
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class PauseCommand : SiLACommand, IPauseCommand
	{
		public override string Name
		{
			get { return "Pause"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerPause; }
		}

		public PauseCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
			: base(silaStateMachine, requestId, lockId)
		{ }

		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			Context.StateMachine.Fire(Trigger.PauseOK);
		}
	}
}
