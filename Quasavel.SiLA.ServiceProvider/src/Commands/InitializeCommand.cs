/*
 * Starts device initialization through the state machine, and just before the async response is
 * sent it fires InitializeFailed or InitializeOK, depending on whether an unrecoverable error
 * occurred.
 */
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class InitializeCommand : SiLACommand, IInitializeCommand
	{
		public override string Name
		{
			get { return "Initialize"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerInitialize; }
		}

		public InitializeCommand(ISiLAStateMachineContext siLAStateMachine, int requestId, string lockId)
			: base(siLAStateMachine, requestId, lockId)
		{
			// The context is the default callback target; a registered async callback replaces it
			// with its own target, while the sync callback contributes only its method.
			this.CallbackMethodsObject = Context;
			if (Context.InitializeSyncCallback != null)
			{
				this.SyncCallbackMethodInfo = Context.InitializeSyncCallback.Method;
			}
			if (Context.InitializeAsyncCallback != null)
			{
				this.AsyncCallbackMethodInfo = Context.InitializeAsyncCallback.Method;
				this.CallbackMethodsObject = Context.InitializeAsyncCallback.Target;
			}
		}

		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			if (IsAsyncPartExecutionUnrecoverableErrorOccured)
			{
				Context.StateMachine.Fire(Trigger.InitializeFailed);
			}
			else
			{
				Context.StateMachine.Fire(Trigger.InitializeOK);	//Command executed successfully!
			}
		}
	}
}
