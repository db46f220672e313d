/*
 * Forwards SiLA events (data, error, response, status) to a remote event receiver over a WCF
 * channel. The channel is built by reflection from a contract type supplied by the caller.
 * Assigning a different EventReceiverUri builds a SOAP 1.1 over HTTP channel for that address.
 * Each event method transforms its SiLAReturnValue with the transformer, calls the contract method
 * of the same name on the channel and converts the reply with SiLAReturnValue.CreateFrom.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.ServiceProvider.Utils;

namespace Quasavel.SiLA.ServiceProvider
{
    internal sealed class EventReceiverProxyWrapper : ISiLAEventReceiverProxy
    {
        /// <summary>
        /// Typed as object because the channel implements the contract type known only at run time.
        /// </summary>
        private object eventReceiverProxy;
        private ICommunicationObject eventReceiverChannelFactory;
        private Type silaEventReceiverContractType;
        private Type silaReturnValueType;
        private ISiLAReturnValueTransformer silaReturnValueTransformer;

        private string eventReceiverUri;
        public string EventReceiverUri 
        {
            get
            {
                return eventReceiverUri;
            }
            set
            {
                // Assigning the current URI again does nothing; a null current URI always leads to
                // a rebuild.
                if (eventReceiverUriNeedsToBeChanged(value))
                {
                    eventReceiverUri = value;
                    CreateEventReceiverProxy();
                }
            }
        }

        public EventReceiverProxyWrapper(Type silaEventReceiverContractType, Type silaReturnValueType)
        {
            Init(silaEventReceiverContractType, silaReturnValueType);
            silaReturnValueTransformer = new SiLAReturnValueTransformer(silaReturnValueType);
        }

        // Test constructor
        internal EventReceiverProxyWrapper(Type silaEventReceiverContractType, Type silaReturnValueType, ISiLAReturnValueTransformer silaReturnValueTransformer)
        {
            Init(silaEventReceiverContractType, silaReturnValueType);
            this.silaReturnValueTransformer = silaReturnValueTransformer;
        }

        private void Init(Type silaEventReceiverContractType, Type silaReturnValueType)
        {
            // Only the simple type names are compared, so a same-named contract or return value
            // type from another assembly or namespace is accepted.
            if (silaEventReceiverContractType.Name != typeof(ISiLAEventReceiver).Name)
            {
                throw new ArgumentException("Wrong type", "silaEventReceiverContractType");
            }

            if (silaReturnValueType.Name != typeof(SiLAReturnValue).Name)
            {
                throw new ArgumentException("Wrong type", "silaReturnValueType");
            }

            this.silaEventReceiverContractType = silaEventReceiverContractType;
            this.silaReturnValueType = silaReturnValueType;
        }

        private bool eventReceiverUriNeedsToBeChanged(string newEventReceiverUri)
        {
            // Uses case-sensitive string equality.
            return eventReceiverUri == null || !eventReceiverUri.Equals(newEventReceiverUri);
        }

        private void CreateEventReceiverProxy()
        {
            try
            {
                CreateClient(CreateBinding(), new EndpointAddress(EventReceiverUri));
            }
            catch (Exception ex)
            {
                // Failures are logged; no proxy is left, so no event goes to the previous receiver,
                // and the URI is forgotten, so setting it again tries again.
                SiLAServiceProviderLogger.LogError(ex);
                eventReceiverProxy = null;
                eventReceiverUri = null;
            }
        }

        private CustomBinding CreateBinding()
        {
            // Replies and buffers are limited to 1048576 bytes; a larger message is refused by the
            // transport.
            return new CustomBinding
            {
                Elements = 
                {   
                    new TextMessageEncodingBindingElement(MessageVersion.Soap11, System.Text.Encoding.UTF8),
                    new HttpTransportBindingElement()
                    {
                        DecompressionEnabled = false,
                        MaxReceivedMessageSize = 1048576,   // 1MB
                        MaxBufferSize          = 1048576,   // 1MB
                        MaxBufferPoolSize      = 1048576,   // 1MB
                    }

                }
            };
        }

        /// <summary>
        /// Builds ChannelFactory&lt;T&gt; for the contract type and calls its parameterless
        /// CreateChannel overload, chosen by the empty type array. If creating the channel throws,
        /// the previous factory is not aborted.
        /// </summary>
        public void CreateClient(Binding binding, EndpointAddress address)
        {
            var genericType = typeof(ChannelFactory<>).MakeGenericType(this.silaEventReceiverContractType);
            var channelFactory = Activator.CreateInstance(genericType, new object[] { binding, address});
            var method = channelFactory.GetType().GetMethod("CreateChannel", new Type[] { });
            eventReceiverProxy = method.Invoke(channelFactory, null);
            // The factory of the previous receiver is closed with its channel.
            if (eventReceiverChannelFactory != null)
            {
                eventReceiverChannelFactory.Abort();
            }
            eventReceiverChannelFactory = (ICommunicationObject)channelFactory;
        }

        public SiLAReturnValue DataEvent(int requestId, string dataValue)
        {
            // The wrapper's method name is used to find the contract method, so each wrapper
            // method must be named exactly like its contract operation.
            return ExecuteMethod(MethodInfo.GetCurrentMethod(), requestId, dataValue);
        }

        public SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask)
        {
            // Each outgoing return value is converted to the runtime return value type by the
            // transformer before the call.
            var transformedReturnValue = this.silaReturnValueTransformer.Transform(returnValue);
            // The receiver's reply writes its continuation task into the parameter array, from
            // where it is handed back to the caller.
            var parameters = new object[] { requestId, transformedReturnValue, continuationTask };
            var result = ExecuteMethod(MethodInfo.GetCurrentMethod(), parameters);
            continuationTask = (string)parameters[2];
            return result;
        }

        public SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData)
        {
            var transformedReturnValue = this.silaReturnValueTransformer.Transform(returnValue);
            return ExecuteMethod(MethodInfo.GetCurrentMethod(), requestId, transformedReturnValue, responseData);
        }

        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription)
        {
            var transformedReturnValue = this.silaReturnValueTransformer.Transform(returnValue);
            return ExecuteMethod(MethodInfo.GetCurrentMethod(), deviceId, transformedReturnValue, eventDescription);
        }

        private SiLAReturnValue ExecuteMethod(MethodBase currentMethod, params object[] parameters)
        {
            // Looked up on the contract type: a channel's own runtime type (a remoting proxy under
            // Mono) does not show the contract's methods.
            var methodInfo = this.silaEventReceiverContractType.GetMethod(currentMethod.Name);
            var returnValue = methodInfo.Invoke(eventReceiverProxy, parameters);

            return SiLAReturnValue.CreateFrom(returnValue);
        }
    }
}
