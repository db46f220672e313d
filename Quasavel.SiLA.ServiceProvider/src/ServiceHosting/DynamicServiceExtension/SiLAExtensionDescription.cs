using System;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.StateMachine;

namespace Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension
{
    /// <summary>
    /// Everything one plug-in command operation needs to run: its callbacks, the object they
    /// belong to, the state machine of the host and the return value type of the contract.
    /// </summary>
    internal sealed class SiLAExtensionDescription
    {
        public string CommandName { get; private set; }

        public object CallbackMethodsObject { get; private set; }

        /// <summary>
        /// May be null: a plug-in command needs its asynchronous callback only.
        /// </summary>
        public MethodInfo SyncCallbackMethodInfo { get; private set; }

        public MethodInfo AsyncCallbackMethodInfo { get; private set; }

        /// <summary>
        /// The command's own parameters: those of the asynchronous callback after its context.
        /// </summary>
        public ParameterInfo[] Parameters { get; private set; }

        public ISiLAStateMachineContext StateMachineContext { get; private set; }

        public Type SiLAReturnValueType { get; private set; }

        public SiLAExtensionDescription(object callbackMethodsObject, MethodInfo syncCallbackMethodInfo, MethodInfo asyncCallbackMethodInfo, ISiLAStateMachineContext stateMachineContext, Type silaReturnValueType)
        {
            CommandName = asyncCallbackMethodInfo.Name;
            CallbackMethodsObject = callbackMethodsObject;
            SyncCallbackMethodInfo = syncCallbackMethodInfo;
            AsyncCallbackMethodInfo = asyncCallbackMethodInfo;
            var callbackParameters = asyncCallbackMethodInfo.GetParameters();
            Parameters = new ParameterInfo[callbackParameters.Length - 1];
            Array.Copy(callbackParameters, 1, Parameters, 0, Parameters.Length);
            StateMachineContext = stateMachineContext;
            SiLAReturnValueType = silaReturnValueType;
        }
    }
}
