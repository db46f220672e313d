/*
 * Answers a device identification request entirely in the synchronous step. When the state machine
 * asks whether execution is allowed, the command fills a DeviceIdentification from the endpoint
 * address and the driver configuration, stores it as the single output parameter, reports success
 * and allows the command.
 */
using Quasavel.SiLA.ServiceProvider.Helpers;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;
using System;
using System.ServiceModel;

namespace Quasavel.SiLA.ServiceProvider.Commands
{
	sealed class GetDeviceIdentificationCommand : SiLACommand, IGetDeviceIdentificationCommand
	{
		public DeviceIdentification DeviceDescription{ get; set; }

		public override string Name
		{
			get { return "GetDeviceIdentification"; }
		}

		protected override Stateless.StateMachine<State, Trigger>.TriggerWithParameters<ISiLACommand> CommandTrigger
		{
			get { return Context.TriggerGetDeviceIdentification; }
		}

		public GetDeviceIdentificationCommand(ISiLAStateMachineContext silaStateMachine, int requestId, string lockId)
			: base(silaStateMachine, requestId, lockId)
		{
			// The sync callback delegate is optional; when present, its method and target object
			// are kept so the base class can invoke it.
			if (Context.GetDeviceIdentificationSyncCallback != null)
			{
				this.SyncCallbackMethodInfo = Context.GetDeviceIdentificationSyncCallback.Method;
				this.CallbackMethodsObject = Context.GetDeviceIdentificationSyncCallback.Target;
			}
		}

		protected override bool SyncIsCommandExecutionAllowed(SyncCallbackSiLAContext silaContext)
		{
			// With no current WCF operation the address part is empty, so Wsdl becomes just
			// "?singleWsdl"; apart from the device class, the other fields are fixed values.
			DeviceDescription = new DeviceIdentification()
			{
				Wsdl = (OperationContext.Current != null ? OperationContext.Current.EndpointDispatcher.EndpointAddress.ToString() : "")+ "?singleWsdl",
				SiLAInterfaceVersion = "1.2",
				SiLADeviceClass = Context.DriverConfiguration.DeviceClass,
				SiLADeviceClassVersion = "0",
				DeviceManufacturer = "Not set",
				DeviceName = "Not set",
				DeviceSerialNumber = "Not set",
				DeviceFirmwareVersion = "Not set",
			};

			//initialize output parameters
			Parameters = new object[]{ DeviceDescription };

			SiLADataConverter.SetReturnCodeAndMessage(silaContext, SiLAReturnCode.SUCCESS); //always return success in non-error cases

			return true;
		}

		public override void ExecuteAsyncPart()
		{
			// This command has no async part, so any call here is an error and throws.
			throw new InvalidOperationException(String.Format("The command {0} has no async part to execute!", this.Name));
		}
	}
}
