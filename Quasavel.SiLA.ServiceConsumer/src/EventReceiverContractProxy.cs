using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;

namespace Quasavel.SiLA.ServiceConsumer {
	/// <summary>
	/// Presents an event receiver as the event receiver contract generated for the device's
	/// namespace, which is what the generated EventReceiverWrapper takes. Return values are copied
	/// between the common and the generated SiLAReturnValue by member name.
	/// </summary>
	internal sealed class EventReceiverContractProxy : RealProxy {
		private readonly ISiLAEventReceiver eventReceiver;
		private readonly Type generatedReturnValueType;

		public EventReceiverContractProxy(Type generatedContractType, Type generatedReturnValueType, ISiLAEventReceiver eventReceiver)
			: base(generatedContractType) {
			this.eventReceiver = eventReceiver;
			this.generatedReturnValueType = generatedReturnValueType;
		}

		public override IMessage Invoke(IMessage message) {
			var call = (IMethodCallMessage)message;
			object[] args = call.Args.Select(arg => arg != null && arg.GetType() == generatedReturnValueType ? SiLAReturnValue.CreateFrom(arg) : arg).ToArray();
			object returnValue = typeof(ISiLAEventReceiver).GetMethod(call.MethodName).Invoke(eventReceiver, args);
			object generatedReturnValue = generatedReturnValueType.GetMethod("CreateFrom").Invoke(null, new[] { returnValue });
			return new ReturnMessage(generatedReturnValue, args, args.Length, call.LogicalCallContext, call);
		}
	}
}
