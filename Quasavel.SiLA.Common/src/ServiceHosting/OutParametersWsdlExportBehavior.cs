/*
 * Appends each out parameter of an operation as an element after the return value in that
 * operation's generated response wrapper, then imports any schema namespaces those additions
 * brought in. One XsdDataContractExporter works over the generated schema set, so out parameter
 * types are exported into the same set the WSDL is written from, and each edited schema is
 * reprocessed.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Schema;

namespace Quasavel.SiLA.Common.ServiceHosting
{
    /// <summary>
    /// Mono's WSDL export writes only the return value into a response element; this adds the
    /// out parameters after it, so clients see operations such as GetStatus whole.
    /// </summary>
    internal sealed class OutParametersWsdlExportBehavior : IContractBehavior, IWsdlExportExtension
    {
        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context)
        {
            // The schema set is read once: each read of GeneratedXmlSchemas compiles it again.
            XmlSchemaSet schemas = exporter.GeneratedXmlSchemas;
            var dataContractExporter = new XsdDataContractExporter(schemas);
            foreach (OperationDescription operation in context.Contract.Operations)
            {
                // Single throws unless there is exactly one output message, and the next two lines
                // likewise need exactly one schema for the contract namespace and one element such
                // as "GetStatusResponse".
                MessageBodyDescription output = operation.Messages.Single(message => message.Direction == MessageDirection.Output).Body;
                XmlSchema schema = schemas.Schemas(context.Contract.Namespace).Cast<XmlSchema>().Single();
                XmlSchemaElement response = schema.Items.OfType<XmlSchemaElement>().Single(element => element.Name == operation.Name + "Response");
                var sequence = (XmlSchemaSequence)((XmlSchemaComplexType)response.SchemaType).Particle;
                // E.g. GetStatus with a return value and two out parameters, exported with only
                // its return element, has 1 item against 2 parts and gets both parts appended; a
                // sequence with 3 items is skipped.
                if (output.ReturnValue == null || sequence.Items.Count > output.Parts.Count)
                {
                    continue;
                }
                var outElements = output.Parts.Select(part =>
                {
                    dataContractExporter.Export(part.Type);
                    // Every added element is optional; only reference types are nillable.
                    return new XmlSchemaElement { Name = part.Name, SchemaTypeName = dataContractExporter.GetSchemaTypeName(part.Type), MinOccurs = 0, IsNillable = !part.Type.IsValueType };
                }).ToList();
                outElements.ForEach(element => sequence.Items.Add(element));
                schemas.Reprocess(schema);
            }
            // Schemas added for the out parameters (e.g. arrays) are imported like the others.
            XmlSchema imports = context.WsdlPortType.ServiceDescription.Types.Schemas.Cast<XmlSchema>().Single();
            // ToList fixes the schemas lacking an import before any import is added to the single
            // schema of the WSDL types section.
            foreach (XmlSchema added in schemas.Schemas().Cast<XmlSchema>().Where(added => !imports.Includes.OfType<XmlSchemaImport>().Any(import => import.Namespace == added.TargetNamespace)).ToList())
            {
                imports.Includes.Add(new XmlSchemaImport { Namespace = added.TargetNamespace });
            }
        }

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context) { }
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime) { }
        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint) { }
    }
}
