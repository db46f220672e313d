/*
 * Abort command: takes its callbacks from the context's Abort callbacks when set and ends the
 * asynchronous part by firing AbortOK or AbortFailed.
 */
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class AbortCommand : SiLACommand, IAbortCommand
	{
		public override string Name
		{
			get { return "Abort"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerAbort; }
		}

		public AbortCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
			: base(silaStateMachine, requestId, lockId)
		{
			// Same callback choice as Initialize: a plugin async callback brings its own target.
			this.CallbackMethodsObject = Context;
			// With both callbacks set, the asynchronous callback's target is the one kept; with
			// neither, the context stays the target.
			if (Context.AbortSyncCallback != null)
			{
				this.SyncCallbackMethodInfo = Context.AbortSyncCallback.Method;
				this.CallbackMethodsObject = Context.AbortSyncCallback.Target;
			}
			if (Context.AbortAsyncCallback != null)
			{
				this.AsyncCallbackMethodInfo = Context.AbortAsyncCallback.Method;
				this.CallbackMethodsObject = Context.AbortAsyncCallback.Target;
			}
		}

		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			// An unrecoverable error in the asynchronous part moves the state machine along
			// AbortFailed instead of AbortOK.
			Context.StateMachine.Fire(IsAsyncPartExecutionUnrecoverableErrorOccured ? Trigger.AbortFailed : Trigger.AbortOK);
		}
	}
}
