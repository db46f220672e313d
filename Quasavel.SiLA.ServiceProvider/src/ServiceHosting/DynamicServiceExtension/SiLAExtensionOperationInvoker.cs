/*
 * Turns one WCF call of a plug-in command into a NonMandatoryCommand: the first two inputs become
 * requestId and lockId, the rest become the command's arguments, the host's state machine context
 * handles the command, and the transformer reshapes its result into the contract's generated
 * SiLAReturnValue type.
 */
using System;
using System.ServiceModel.Dispatcher;
using Quasavel.SiLA.ServiceProvider.Commands;
using Quasavel.SiLA.ServiceProvider.Utils;

namespace Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension
{
    /// <summary>
    /// Runs a plug-in command operation: its inputs are requestId, lockId and then the command's
    /// parameters; the answer is the contract's SiLAReturnValue.
    /// </summary>
    internal sealed class SiLAExtensionOperationInvoker : IOperationInvoker
    {
        private SiLAExtensionDescription extensionDescription;
        private SiLAReturnValueTransformer returnValueTransformer;

        public SiLAExtensionOperationInvoker(SiLAExtensionDescription extensionDescription)
        {
            this.extensionDescription = extensionDescription;
            returnValueTransformer = new SiLAReturnValueTransformer(extensionDescription.SiLAReturnValueType);
        }

        public bool IsSynchronous
        {
            get { return true; }
        }

        public object[] AllocateInputs()
        {
            // Two slots come before the command's parameters because the message parts requestId
            // and lockId are added first; a command with 3 parameters gets 5 inputs.
            return new object[extensionDescription.Parameters.Length + 2];
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            // Leaving out requestId and lockId: with 5 inputs the command gets inputs[2] to
            // inputs[4].
            var parameters = new object[inputs.Length - 2];
            Array.Copy(inputs, 2, parameters, 0, parameters.Length);

            var command = new NonMandatoryCommand(extensionDescription.StateMachineContext, (int)inputs[0], (string)inputs[1],
                                                  extensionDescription.CallbackMethodsObject, extensionDescription.SyncCallbackMethodInfo,
                                                  extensionDescription.AsyncCallbackMethodInfo, parameters);
            var result = extensionDescription.StateMachineContext.HandleCommand(command);

            // The operation has no out or ref parts, so only the return value goes back.
            outputs = new object[0];
            return returnValueTransformer.Transform(result);
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            throw new NotSupportedException();
        }
    }
}
