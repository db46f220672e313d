using Quasavel.SiLA.ServiceProvider.Helpers;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;
using System.Reflection;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	/// <summary>
	/// Wraps a plugin-defined command; its name comes from the async callback, so that callback
	/// must be set before Name is read.
	/// </summary>
	sealed class NonMandatoryCommand : SiLACommand, INonMandatoryCommand
	{
		public override string Name
		{
			get { return AsyncCallbackMethodInfo.Name; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerExecuteCommand; }
		}

		public NonMandatoryCommand(ISiLAStateMachineContext stateMachine, int requestId, string lockId, object callbackMethodsObject, MethodInfo syncCallbackMethodInfo, MethodInfo asyncCallbackMethodInfo, object[] parameters)
			: base(stateMachine, requestId, lockId)
		{
			this.CallbackMethodsObject = callbackMethodsObject;
			this.SyncCallbackMethodInfo = syncCallbackMethodInfo;
			this.AsyncCallbackMethodInfo = asyncCallbackMethodInfo;
			this.Parameters = parameters;
		}

		protected override bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
		{
			//GetConfiguration and SetConfiguration are non-mandatory commands but shall also be possible in State STANDBY
			if (IsGetOrSetConfigurationCommand())
			{
				// GetConfiguration and SetConfiguration run in STANDBY and IDLE; any other state
				// rejects them with INVALID_LOCKIDENTIFIER.
				if (!this.Context.StateMachine.IsInState(State.STANDBY) && !this.Context.StateMachine.IsInState(State.IDLE))
				{
					SiLADataConverter.SetReturnCodeAndMessage(silaContext, SiLAReturnCode.INVALID_LOCKIDENTIFIER);

					return false;
				}
			}
			else if (!this.Context.StateMachine.IsInState(State.IDLE))		//All other non-mandatory commands are possible in State IDLE
			{
				SiLADataConverter.SetReturnCodeAndMessage(silaContext, SiLAReturnCode.INVALID_LOCKIDENTIFIER);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Matches by method name only, so a plugin callback named exactly like either enum member
		/// gets the STANDBY and IDLE rule.
		/// </summary>
		private bool IsGetOrSetConfigurationCommand()
		{
			return Name == NonMandatoryCommonCommandMethodName.GetConfiguration.ToString()
				|| Name == NonMandatoryCommonCommandMethodName.SetConfiguration.ToString();
		}

		protected override void AsyncAfterSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			// The trigger fires after the response is sent, so the state moves back only once the
			// client has its answer; a failure in the async part drives the failure transition
			// instead.
			if (IsAsyncPartExecutionUnrecoverableErrorOccured)
			{
				Context.StateMachine.Fire(Trigger.CommandExecutionFailed);
			}
			else
			{
				Context.StateMachine.Fire(Trigger.CommandExecutionOK);
			}
		}
	}
}
