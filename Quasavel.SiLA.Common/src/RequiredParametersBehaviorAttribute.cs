/*
 * Sets MinOccurs to 1 on each parameter element of every request wrapper that WCF's WSDL export
 * generates for the decorated contract. Only ExportContract does work: for each operation's input
 * message it finds the wrapper's sequence in the schemas of the wrapper namespace, edits it and
 * reprocesses that schema.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Schema;

namespace Quasavel.SiLA.Common
{
    /// <summary>
    /// Contract behavior that publishes every operation parameter as required (minOccurs="1") in
    /// the service description, so clients always send them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public sealed class RequiredParametersBehaviorAttribute : Attribute, IContractBehavior, IWsdlExportExtension
    {
        /// <summary>
        /// The four contract behavior hooks are empty, so the attribute changes nothing in
        /// channels, clients or dispatch.
        /// </summary>
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
        }

        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
        }

        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            // The schema set is read once: each read of GeneratedXmlSchemas compiles it again.
            XmlSchemaSet schemas = exporter.GeneratedXmlSchemas;
            foreach (OperationDescription operation in context.Contract.Operations)
            {
                foreach (MessageDescription message in operation.Messages)
                {
                    // Response messages keep their generated MinOccurs; only request wrappers
                    // describe what the client sends.
                    if (message.Direction != MessageDirection.Input) continue;
                    // The wrapper element of the request holds one element per parameter.
                    foreach (XmlSchema schema in schemas.Schemas(message.Body.WrapperNamespace))
                    {
                        // A schema of that namespace without the wrapper gives null here, as does
                        // a wrapper whose type is not an inline complex type with a sequence; such
                        // schemas are skipped unchanged.
                        var wrapper = schema.Elements[new System.Xml.XmlQualifiedName(message.Body.WrapperName, message.Body.WrapperNamespace)] as XmlSchemaElement;
                        var complexType = wrapper == null ? null : wrapper.SchemaType as XmlSchemaComplexType;
                        var sequence = complexType == null ? null : complexType.Particle as XmlSchemaSequence;
                        if (sequence == null) continue;
                        foreach (XmlSchemaObject item in sequence.Items)
                        {
                            var parameterElement = item as XmlSchemaElement;
                            // Non-element particles of the sequence, such as an any, are left
                            // alone.
                            if (parameterElement != null) parameterElement.MinOccurs = 1;
                        }
                        // Reprocess recompiles the edited schema inside the set so the changed
                        // MinOccurs values take effect there.
                        schemas.Reprocess(schema);
                    }
                }
            }
        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
        }
    }
}
