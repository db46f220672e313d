/*
 * Attaches an operation invoker to one WCF operation so that calls to a SiLA extension operation
 * are dispatched through it. It changes only the dispatch side and leaves binding, client and
 * validation unchanged.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension
{
    internal sealed class SiLAExtensionOperationBehavior : IOperationBehavior
    {
        private IOperationInvoker operationInvoker;

        public SiLAExtensionDescription ExtensionDescription { get; private set; }

        public SiLAExtensionOperationBehavior(SiLAExtensionDescription extensionDescription)
            : this(extensionDescription, new SiLAExtensionOperationInvoker(extensionDescription))
        {
        }

        /// <summary>
        /// Lets an invoker be supplied in place of the default SiLAExtensionOperationInvoker built
        /// from the description.
        /// </summary>
        internal SiLAExtensionOperationBehavior(SiLAExtensionDescription extensionDescription, IOperationInvoker operationInvoker)
        {
            ExtensionDescription = extensionDescription;
            this.operationInvoker = operationInvoker;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        /// <summary>
        /// Replaces the operation's invoker, so the service calls this invoker instead of a method
        /// on the service type.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = this.operationInvoker;
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }
}
