/*
 * Locks the device for a client: the synchronous check records the client's PMS id and event
 * receiver address, and the asynchronous part stores the lock id, directly or through the
 * context's lock timeout timer, then fires LockDeviceOK.
 */
using System.Collections.Generic;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class LockDeviceCommand : SiLACommand, ILockDeviceCommand
	{
		private string lockTimeout;
		private string eventReceiverUri;
		private string pmsId;

		public override string Name
		{
			get { return "LockDevice"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerLockDevice; }
		}

		public LockDeviceCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId, string lockTimeout, string eventReceiverUri, string pmsId)
			: base(silaStateMachine, requestId, lockId)
		{
			this.lockTimeout = lockTimeout;
			this.eventReceiverUri = eventReceiverUri;
			this.pmsId = pmsId;
		}

		protected override bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
		{
			// Returns true in every case; its work is storing the two settings on the shared
			// context.
			Context.StateMachineInfo.PmsId = pmsId;
			Context.EventReceiverProxy.EventReceiverUri = eventReceiverUri;
			return true;
		}

		/// <summary>
		/// The lock (with its ISO 8601 timeout) holds from before the response is sent; a zero or
		/// empty timeout locks without expiry.
		/// </summary>
		protected override void AsyncBeforeSendResponse(AsyncCallbackSiLAContext silaContext)
		{
			// E.g. "PT30S" gives 30000 ms and starts the timer with the lock id; null, empty or a
			// zero duration gives 0 and sets LockId without a timer.
			double timeoutMilliseconds = string.IsNullOrEmpty(lockTimeout) ? 0 : Duration.FromISO8601(lockTimeout).DurationTime.TotalMilliseconds;
			if (timeoutMilliseconds > 0)
			{
				Context.LockTimeoutTimerStart(LockId, timeoutMilliseconds);
			}
			else
			{
				Context.StateMachineInfo.LockId = LockId;
			}
			Context.StateMachine.Fire(Trigger.LockDeviceOK);
		}

		protected override IDictionary<string, object> GetParametersNameValue()
		{
			return new Dictionary<string, object> { { "lockTimeout", lockTimeout }, { "eventReceiverURI", eventReceiverUri }, { "PMSId", pmsId } };
		}
	}
}
