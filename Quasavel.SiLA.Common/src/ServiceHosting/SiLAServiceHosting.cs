using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Quasavel.SiLA.Common.ServiceHosting
{
    /// <summary>
    /// Builds WCF hosts for device services and exposes every endpoint under one fixed contract
    /// name.
    /// </summary>
    public class SiLAServiceHosting
    {
        /// <summary> Gets the name of the contract. </summary>
        /// <value> The name of the contract. </value>
        protected string ContractName { get; private set; }

        /// <summary> Constructor. </summary>
        /// <param name="contractName"> Name of the contract. </param>
        public SiLAServiceHosting(string contractName)
        {
            ContractName = contractName;
        }

        /// <summary> Creates a base device host. </summary>
        /// <param name="baseUri">            URI of the base. </param>
        /// <param name="singletonInstance">  The singleton instance. </param>
        /// <param name="serviceType">        Type of the service. </param>
        /// <param name="maxMessageSizeKByte">Size of the maximum message in kBytes. This value also
        /// 								  	implicitly sets BufferSize and BufferPoolSize. </param>
        /// <returns> A <see cref="ServiceHost"/>. </returns>
        public ServiceHost CreateBaseSiLAServiceProviderHost(string baseUri, object singletonInstance, Type serviceType, int maxMessageSizeKByte)
        {
            var baseAddress = new Uri(baseUri);

            // The singleton instance constructor needs a service class marked with
            // InstanceContextMode.Single, or the host rejects it when it is opened.
            ServiceHost host = new ServiceHost(singletonInstance, baseAddress);

            // set maximum message size (to be accepted) and buffer sizes from the given kBytes
            var binding = new BasicHttpBinding { MaxBufferPoolSize = maxMessageSizeKByte * 1024, MaxBufferSize = maxMessageSizeKByte * 1024, MaxReceivedMessageSize = maxMessageSizeKByte * 1024 };

            var endpoint = host.AddServiceEndpoint(serviceType, binding, baseAddress);
            // Overrides the contract name published in the metadata, so clients see the fixed name
            // instead of the CLR interface name.
            endpoint.Contract.Name = ContractName;
            endpoint.Contract.Behaviors.Add(new OutParametersWsdlExportBehavior());
            // Publishes the service description over HTTP GET at the base address.
            host.Description.Behaviors.Add(new ServiceMetadataBehavior {HttpGetEnabled = true});

            // Removes the debug behavior, which also removes its help page on the base address.
            host.Description.Behaviors.Remove(typeof(ServiceDebugBehavior));

            // .NET takes contract behaviors from the contract type's attributes; Mono does not.
            foreach (IContractBehavior contractBehavior in serviceType.GetCustomAttributes(typeof(IContractBehavior), true))
            {
                if (!endpoint.Contract.Behaviors.Contains(contractBehavior.GetType())) endpoint.Contract.Behaviors.Add(contractBehavior);
            }

            return host;
        }
    }
}
