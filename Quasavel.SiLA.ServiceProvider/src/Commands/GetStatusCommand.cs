using Quasavel.SiLA.ServiceProvider.Helpers;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;
using System;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class GetStatusCommand : SiLACommand, IGetStatusCommand
	{
		public string DeviceId{ get; private set; }
		public State State{ get; private set; }
		public CommandDescription[] SubStates{ get; private set; }
		public bool Locked{ get; private set; }
		public string PmsId{ get; private set; }
		public DateTime CurrentTime{ get; private set; }

		public override string Name
		{
			get { return "GetStatus"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerGetStatus; }
		}

		public GetStatusCommand(ISiLAStateMachineContext silaStateMachine, int requestId)
			: base(silaStateMachine, requestId, null)
		{ }

		/// <summary>
		/// No state guard here: status is gathered and SUCCESS returned in every state reaching
		/// this check.
		/// </summary>
		protected override bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
		{
			DeviceId = Context.DriverConfiguration.DeviceId;
			State = GetSilaState();
			SubStates = null;	//no sub-state support
			Locked = Context.IsLocked();
			PmsId = Context.StateMachineInfo.PmsId;
			// Local time, not UTC.
			CurrentTime = DateTime.Now;

			SiLADataConverter.SetReturnCodeAndMessage(silaContext, SiLAReturnCode.SUCCESS); //always return success in non-error cases

			return true ;
		}

		/// <summary>
		/// The internal states LOCKED_DURABLY, LOCKED_UPDATABLY, EXECUTING_SIMULATION and
		/// ERROR_HANDLING are not part of the published state set, so they are folded into STANDBY
		/// (both locks), ERROR or ERRORHANDLING before reporting; Pausing, Unpausing and Aborting
		/// report busy; every other state is passed through unchanged.
		/// </summary>
		private State GetSilaState()
		{
			//we have to map the internal states to spec defined states
			if (Context.StateMachine.State == State.LOCKED_DURABLY
					|| Context.StateMachine.State == State.LOCKED_UPDATABLY)
				return State.STANDBY;
			else if (Context.StateMachine.State == State.EXECUTING_SIMULATION)
				return State.ERROR;
			else if (Context.StateMachine.State == State.ERROR_HANDLING)
				return State.ERRORHANDLING;
			else if (Context.StateMachine.State == State.Pausing
					|| Context.StateMachine.State == State.Unpausing
					|| Context.StateMachine.State == State.Aborting)
				return State.busy;	//a command is still running
			else
				return Context.StateMachine.State;
		}

		/// <summary>
		/// Status is answered wholly in the synchronous part; reaching this is a usage error.
		/// </summary>
		public override void ExecuteAsyncPart()
		{
			throw new InvalidOperationException(String.Format("The command {0} has no async part to execute!", this.Name));
		}
	}
}
