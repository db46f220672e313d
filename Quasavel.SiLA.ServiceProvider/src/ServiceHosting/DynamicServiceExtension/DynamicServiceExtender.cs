using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel.Description;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;
using Quasavel.SiLA.ServiceProvider.StateMachine;

namespace Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension
{
    /// <summary>
    /// Joins a loaded plug-in to a host: its mandatory command callbacks go to the state machine
    /// context, and each of its other commands becomes one more operation of the host's contract.
    /// </summary>
    public sealed class DynamicServiceExtender
    {
        private IDictionary<Type, Type> silaNamespaceTypes;
        private ISiLAStateMachineContext stateMachineContext;

        /// <param name="silaNamespaceTypes">The generated types of the host's contract namespace.</param>
        /// <param name="stateMachineContext">The state machine the commands run on.</param>
        public DynamicServiceExtender(IDictionary<Type, Type> silaNamespaceTypes, ISiLAStateMachineContext stateMachineContext)
        {
            this.silaNamespaceTypes = silaNamespaceTypes;
            this.stateMachineContext = stateMachineContext;
        }

        /// <summary>
        /// Creates one instance of each plug-in class and adds its commands to the contracts of the
        /// given endpoints.
        /// </summary>
        public void GenerateExtensionMethods(IPluginLoader pluginLoader, ServiceEndpointCollection endpoints)
        {
            foreach (Type pluginType in pluginLoader.ExtensionMethodTypes)
            {
                object plugin = Activator.CreateInstance(pluginType);
                MethodInfo[] methods = pluginType.GetMethods();

                SetMandatoryCommandCallbacks(pluginLoader, plugin, methods);

                foreach (CommandSet commandSet in new[] { CommandSet.optional, CommandSet.custom })
                {
                    var syncCallbacks = pluginLoader.GetCallbacks(methods, commandSet, CallbackType.synchronous).ToList();
                    // A command is named by its asynchronous callback; the synchronous one of the
                    // same name is optional.
                    foreach (MethodInfo asyncCallback in pluginLoader.GetCallbacks(methods, commandSet, CallbackType.asynchronous))
                    {
                        var syncCallback = syncCallbacks.FirstOrDefault(m => m.Name == asyncCallback.Name);
                        var extensionDescription = new SiLAExtensionDescription(plugin, syncCallback, asyncCallback, stateMachineContext, silaNamespaceTypes[typeof(SiLAReturnValue)]);
                        foreach (ServiceEndpoint endpoint in endpoints)
                        {
                            endpoint.Contract.Operations.Add(CreateOperation(endpoint.Contract, extensionDescription));
                        }
                    }
                }
            }
        }

        private void SetMandatoryCommandCallbacks(IPluginLoader pluginLoader, object plugin, MethodInfo[] methods)
        {
            foreach (MethodInfo method in pluginLoader.GetCallbacks(methods, CommandSet.required, CallbackType.synchronous))
            {
                switch (method.Name)
                {
                    case MandatoryCommonCommandName.Abort:
                        stateMachineContext.AbortSyncCallback = CreateCallback<Action<SyncCallbackSiLAContext>>(plugin, method);
                        break;
                    case MandatoryCommonCommandName.GetDeviceIdentification:
                        stateMachineContext.GetDeviceIdentificationSyncCallback = CreateCallback<Action<SyncCallbackSiLAContext, DeviceIdentification>>(plugin, method);
                        break;
                    case MandatoryCommonCommandName.Initialize:
                        stateMachineContext.InitializeSyncCallback = CreateCallback<Action<SyncCallbackSiLAContext>>(plugin, method);
                        break;
                    case MandatoryCommonCommandName.Reset:
                        stateMachineContext.ResetSyncCallback = CreateCallback<Action<SyncCallbackSiLAContext>>(plugin, method);
                        break;
                }
            }

            foreach (MethodInfo method in pluginLoader.GetCallbacks(methods, CommandSet.required, CallbackType.asynchronous))
            {
                switch (method.Name)
                {
                    case MandatoryCommonCommandName.Abort:
                        stateMachineContext.AbortAsyncCallback = CreateCallback<Action<AsyncCallbackSiLAContext>>(plugin, method);
                        break;
                    case MandatoryCommonCommandName.Initialize:
                        stateMachineContext.InitializeAsyncCallback = CreateCallback<Action<AsyncCallbackSiLAContext>>(plugin, method);
                        break;
                    case MandatoryCommonCommandName.Reset:
                        stateMachineContext.ResetAsyncCallback = CreateCallback<Action<AsyncCallbackSiLAContext>>(plugin, method);
                        break;
                }
            }
        }

        private static T CreateCallback<T>(object plugin, MethodInfo method) where T : class
        {
            return Delegate.CreateDelegate(typeof(T), plugin, method) as T;
        }

        /// <summary>
        /// The operation takes requestId, lockId and the command's parameters and answers a
        /// SiLAReturnValue, with the same action form as the mandatory commands.
        /// </summary>
        private static OperationDescription CreateOperation(ContractDescription contract, SiLAExtensionDescription extensionDescription)
        {
            string name = extensionDescription.CommandName;
            string action = contract.Namespace + "/" + name;
            var operation = new OperationDescription(name, contract);

            var input = new MessageDescription(action, MessageDirection.Input);
            input.Body.WrapperName = name;
            input.Body.WrapperNamespace = contract.Namespace;
            AddPart(input, ParameterName.RequestId, typeof(int));
            AddPart(input, ParameterName.LockId, typeof(string));
            foreach (ParameterInfo parameter in extensionDescription.Parameters)
            {
                AddPart(input, parameter.Name, parameter.ParameterType);
            }

            var output = new MessageDescription(action + "Response", MessageDirection.Output);
            output.Body.WrapperName = name + "Response";
            output.Body.WrapperNamespace = contract.Namespace;
            output.Body.ReturnValue = new MessagePartDescription(name + "Result", contract.Namespace) { Type = extensionDescription.SiLAReturnValueType };

            // Mono's WCF tells the request from the reply by its internal IsRequest flag, which only
            // its own contract reader sets; .NET has no such property.
            PropertyInfo isRequest = typeof(MessageDescription).GetProperty("IsRequest", BindingFlags.Instance | BindingFlags.NonPublic);
            if (isRequest != null)
            {
                isRequest.SetValue(input, true, null);
            }

            operation.Messages.Add(input);
            operation.Messages.Add(output);

            // Mono's WCF builds a default invoker and the message formatter from SyncMethod (one
            // method parameter per message part) before the operation behaviors run; this stand-in
            // is never called, SiLAExtensionOperationBehavior puts the real invoker in its place.
            var parameterTypes = new List<Type> { typeof(int), typeof(string) };
            parameterTypes.AddRange(extensionDescription.Parameters.Select(parameter => parameter.ParameterType));
            var syncMethod = new DynamicMethod(name, extensionDescription.SiLAReturnValueType, parameterTypes.ToArray(), typeof(DynamicServiceExtender).Module);
            ILGenerator il = syncMethod.GetILGenerator();
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);
            operation.SyncMethod = syncMethod;
            operation.Behaviors.Add(new DataContractSerializerOperationBehavior(operation));
            operation.Behaviors.Add(new SiLAExtensionOperationBehavior(extensionDescription));
            return operation;
        }

        private static void AddPart(MessageDescription message, string name, Type type)
        {
            message.Body.Parts.Add(new MessagePartDescription(name, message.Body.WrapperNamespace) { Type = type, Index = message.Body.Parts.Count });
        }
    }
}
