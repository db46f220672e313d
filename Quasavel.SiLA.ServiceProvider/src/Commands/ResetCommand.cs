/*
 * Reset command: carries the device id, event receiver, PMS id, error handling timeout and
 * simulation flag of the call, writes the settings into the shared context in its synchronous
 * check, and ends by firing ResetOK or ResetFailed. Its callbacks come from the context's Reset
 * callbacks when set.
 */
using System.Collections.Generic;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class ResetCommand : SiLACommand, IResetCommand
	{
		private string deviceId;
		private string errorHandlingTimeout;

		/// <summary>
		/// These three are readable from outside; deviceId feeds the check, and
		/// errorHandlingTimeout appears only in the parameter list.
		/// </summary>
		public string EventReceiverUri { get; private set; }

		public string PmsId { get; private set; }

		public bool SimulationMode { get; private set; }

		public override string Name
		{
			get { return "Reset"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerReset; }
		}

		public ResetCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId, string deviceId, string eventReceiverUri, string pmsId, string errorHandlingTimeout, bool simulationMode)
			: base(silaStateMachine, requestId, lockId)
		{
			this.deviceId = deviceId;
			this.errorHandlingTimeout = errorHandlingTimeout;
			EventReceiverUri = eventReceiverUri;
			PmsId = pmsId;
			SimulationMode = simulationMode;

			// Context is the default callback target; a sync callback's target replaces it and an
			// async callback's target replaces that, so with both set the async target is the one
			// kept.
			this.CallbackMethodsObject = Context;
			if (Context.ResetSyncCallback != null)
			{
				this.SyncCallbackMethodInfo = Context.ResetSyncCallback.Method;
				this.CallbackMethodsObject = Context.ResetSyncCallback.Target;
			}
			if (Context.ResetAsyncCallback != null)
			{
				this.AsyncCallbackMethodInfo = Context.ResetAsyncCallback.Method;
				this.CallbackMethodsObject = Context.ResetAsyncCallback.Target;
			}
		}

		/// <summary>
		/// The reset takes over the client's settings before the callbacks run, so the response
		/// event already goes to the new event receiver.
		/// </summary>
		protected override bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
		{
			// DeviceId has an internal setter in DriverConfiguration so that a Reset can assign
			// it.
			Context.DriverConfiguration.DeviceId = deviceId;
			Context.StateMachineInfo.PmsId = PmsId;
			Context.StateMachineInfo.IsSimulationMode = SimulationMode;
			Context.EventReceiverProxy.EventReceiverUri = EventReceiverUri;
			return true;
		}

		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			Context.StateMachine.Fire(IsAsyncPartExecutionUnrecoverableErrorOccured ? Trigger.ResetFailed : Trigger.ResetOK);
		}

		protected override IDictionary<string, object> GetParametersNameValue()
		{
			return new Dictionary<string, object>
			{
				{ "deviceId", deviceId }, { "eventReceiverURI", EventReceiverUri }, { "PMSId", PmsId },
				{ "errorHandlingTimeout", errorHandlingTimeout }, { "simulationMode", SimulationMode }
			};
		}
	}
}
