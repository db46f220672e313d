using Microsoft.CSharp;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using Quasavel.SiLA.Common;
using System.IO;

namespace Quasavel.SiLA.ServiceConsumer {
	/// <summary>
	/// Builds an in-memory client proxy from one service description and exposes its matching
	/// command methods and a connected instance.
	/// </summary>
	internal sealed class WsdlToAssemblyGenerator : IWsdlToAssemblyGenerator {
		private const string namespaceOfGeneratedAssembly = "Quasavel.SiLA.GeneratedProviderClient";
		private ServiceEndpoint serviceEndpoint;
		private OperationDescriptionCollection operations;
		private string serviceClientTypeNameBase;	// Name of the service to connect to, may have client attached
		public object ServiceInstance { get; private set; }

		public Dictionary<string, MethodInfo> ServiceMethods { get; private set; }

		public string SiLANamespace { get; private set; }

		/// <summary>
		/// Generates an assembly from wsdl and connects to it.
		/// </summary>
		/// <param name="wsdlBaseUri">The wsdl base URI.</param>
		public void GenerateAssemblyFromWsdl(Uri wsdlBaseUri) {
			MetadataSet metaDocs = ImportWsdl(wsdlBaseUri);
			GenerateAssemblyFromMetaData(metaDocs);
		}

		/// <summary>
		/// This generates the assembly from the wsdl  and prepares the serviceMethod dictionary for invokation.
		/// </summary>
		/// <param name="metaData">The meta data.</param>
		private void GenerateAssemblyFromMetaData(MetadataSet metaData) {
			// Order matters: the metadata step sets operations, serviceEndpoint and the type name
			// base that the later steps read.
			CodeCompileUnit codeCompileUnit = MetaDataToCodeCompileUnit(metaData);
			Assembly assembly = CompileAssembly(codeCompileUnit);
			Type serviceClientType = GetServiceClientType(assembly);
			SetServiceMethods(serviceClientType);
			SetServiceInstance(serviceClientType);
		}

		/// <summary>
		/// Gets the type of the service client from an assembly.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <returns></returns>
		private Type GetServiceClientType(Assembly assembly) {
			// Single throws if no type name, or more than one, contains the expected client name.
			return assembly.GetTypes().Single(type => type.Name.Contains(GetServiceTypeName()));
		}

		/// <summary>
		/// Gets the type of the service.
		/// </summary>
		/// <returns></returns>
		private string GetServiceTypeName() {
			string serviceName = serviceClientTypeNameBase.StartsWith("I") ? serviceClientTypeNameBase.Substring(1, serviceClientTypeNameBase.Length - 1) : serviceClientTypeNameBase;
			return serviceName + "Client";
		}

		/// <summary>
		/// Imports the ws dl into a MetadataSet
		/// </summary>
		/// <param name="wsdlBaseUri">The WSDL base URI.</param>
		/// <returns></returns>
		private MetadataSet ImportWsdl(Uri wsdlBaseUri) {
			// File URIs are read locally without a metadata exchange.
			if (wsdlBaseUri.IsFile) {
				return ImportWsdl(wsdlBaseUri.LocalPath);
			}

			MetadataExchangeClient client = new MetadataExchangeClient(wsdlBaseUri, MetadataExchangeClientMode.HttpGet);
			// Follows imports so a description split over several documents is fetched whole.
			client.ResolveMetadataReferences = true;
			MetadataSet metaDocs;
			try {
				metaDocs = client.GetMetadata();
			}
			catch (InvalidOperationException) {
				// Mono's client asks by SOAP instead of HTTP GET, and Mono serves "?wsdl" (split into
				// several documents), not "?singleWsdl": these are fetched one by one.
				metaDocs = new MetadataSet();
				ImportWsdl(new UriBuilder(wsdlBaseUri) { Query = "wsdl" }.Uri, metaDocs);
			}
			return metaDocs;
		}

		/// <summary>
		/// Reads the wsdl document at the URI, the wsdl documents it imports and the schemas they import into a MetadataSet.
		/// </summary>
		/// <param name="wsdlUri">The URI of the wsdl document.</param>
		/// <param name="metaDocs">The meta docs.</param>
		private void ImportWsdl(Uri wsdlUri, MetadataSet metaDocs) {
			using (WebClient webClient = new WebClient()) {
				var serviceDescription = System.Web.Services.Description.ServiceDescription.Read(new StringReader(webClient.DownloadString(wsdlUri)));
				metaDocs.MetadataSections.Add(MetadataSection.CreateFromServiceDescription(serviceDescription));
				foreach (Import import in serviceDescription.Imports) {
					ImportWsdl(new Uri(import.Location), metaDocs);
				}
				foreach (XmlSchemaImport schemaImport in serviceDescription.Types.Schemas.Cast<XmlSchema>().SelectMany(schema => schema.Includes.OfType<XmlSchemaImport>())) {
					// The XML Schema namespace needs no document; the location is cleared so the importer does not fetch it again.
					if (schemaImport.Namespace != XmlSchema.Namespace) {
						metaDocs.MetadataSections.Add(MetadataSection.CreateFromSchema(XmlSchema.Read(new StringReader(webClient.DownloadString(schemaImport.SchemaLocation)), null)));
					}
					schemaImport.SchemaLocation = null;
				}
			}
		}

		/// <summary>
		/// Imports the ws dl into a MetadataSet
		/// </summary>
		/// <param name="wsdlFilePath">The path to wsdl file.</param>
		/// <returns></returns>
		private MetadataSet ImportWsdl(string wsdlFilePath) {
			System.Web.Services.Description.ServiceDescription serviceDescription;

			using (XmlReader reader = XmlReader.Create(wsdlFilePath)) {
				// Reads one document only; its imports are not resolved.
				serviceDescription = System.Web.Services.Description.ServiceDescription.Read(reader);
			}

			MetadataSection section = MetadataSection.CreateFromServiceDescription(serviceDescription);
			MetadataSet metaDocs = new MetadataSet();
			metaDocs.MetadataSections.Add(section);

			return metaDocs;
		}

		/// <summary>
		/// Converts MetaDataSet into CodeCompileUnit.
		/// </summary>
		/// <param name="metaDocs">The meta docs.</param>
		/// <returns></returns>
		private CodeCompileUnit MetaDataToCodeCompileUnit(MetadataSet metaDocs) {
			WsdlImporter wsdlImporter = new WsdlImporter(metaDocs);

			var contracts = wsdlImporter.ImportAllContracts();
			// Exactly one contract and one endpoint are accepted; anything else throws from
			// Single.
			var contract = contracts.Single();
			SiLANamespace = contract.Namespace;
			operations = contract.Operations;
			serviceClientTypeNameBase = contract.Name;

			ServiceEndpointCollection endpoints = wsdlImporter.ImportAllEndpoints();
			serviceEndpoint = endpoints.Single();

			ServiceContractGenerator serviceContractGenerator = new ServiceContractGenerator();
			// "*" maps every XML namespace into the single CLR namespace of the generated code.
			serviceContractGenerator.NamespaceMappings.Add("*", namespaceOfGeneratedAssembly);
			serviceContractGenerator.GenerateServiceContractType(contract);

			if (serviceContractGenerator.Errors.Count != 0) {
				throw new InvalidOperationException("Errors: " + String.Join(Environment.NewLine, serviceContractGenerator.Errors.Select(error => error.Message)));
			}

			AddOutParameters(serviceContractGenerator.TargetCompileUnit, wsdlImporter.XmlSchemas);
			return serviceContractGenerator.TargetCompileUnit;
		}

		/// <summary>
		/// Mono's importer and generator keep only the return value of an output message: the other
		/// elements of the response wrapper are added here as output parts and out parameters.
		/// </summary>
		/// <param name="codeCompileUnit">The generated code.</param>
		/// <param name="schemas">The imported schemas.</param>
		private void AddOutParameters(CodeCompileUnit codeCompileUnit, XmlSchemaSet schemas) {
			schemas.Compile();
			var dataContractImporter = new XsdDataContractImporter(codeCompileUnit);
			dataContractImporter.Options = new ImportOptions();
			dataContractImporter.Options.Namespaces.Add("*", namespaceOfGeneratedAssembly + ".OutParameters");
			var methods = codeCompileUnit.Namespaces.Cast<CodeNamespace>().SelectMany(ns => ns.Types.Cast<CodeTypeDeclaration>()).SelectMany(type => type.Members.OfType<CodeMemberMethod>()).ToList();
			foreach (OperationDescription operation in operations) {
				MessageBodyDescription output = operation.Messages.Single(msg => msg.Direction == MessageDirection.Output).Body;
				var response = schemas.GlobalElements[new XmlQualifiedName(operation.Name + "Response", SiLANamespace)] as XmlSchemaElement;
				if (output.Parts.Count != 0 || response == null) {
					continue;
				}
				foreach (XmlSchemaElement element in ((XmlSchemaSequence)((XmlSchemaComplexType)response.ElementSchemaType).Particle).Items.Cast<XmlSchemaElement>().Skip(1)) {
					output.Parts.Add(new MessagePartDescription(element.Name, SiLANamespace));
					CodeTypeReference type = element.SchemaTypeName.Namespace == XmlSchema.Namespace ? new CodeTypeReference(element.ElementSchemaType.Datatype.ValueType) : GetTypeReference(dataContractImporter, schemas, element.SchemaTypeName);
					foreach (CodeMemberMethod method in methods.Where(method => method.Name == operation.Name)) {
						method.Parameters.Add(new CodeParameterDeclarationExpression(type, element.Name) { Direction = FieldDirection.Out });
						var call = method.Statements.OfType<CodeMethodReturnStatement>().Select(statement => statement.Expression).OfType<CodeMethodInvokeExpression>().SingleOrDefault();
						if (call != null) {
							call.Parameters.Add(new CodeDirectionExpression(FieldDirection.Out, new CodeArgumentReferenceExpression(element.Name)));
						}
					}
				}
			}
		}

		private static CodeTypeReference GetTypeReference(XsdDataContractImporter dataContractImporter, XmlSchemaSet schemas, XmlQualifiedName typeName) {
			dataContractImporter.Import(schemas, typeName);
			return dataContractImporter.GetCodeTypeReference(typeName);
		}

		/// <summary>
		/// Compiles the assembly from code compile unit.
		/// </summary>
		/// <param name="codeCompileUnit">The code compile unit.</param>
		/// <returns></returns>
		private Assembly CompileAssembly(CodeCompileUnit codeCompileUnit) {
			CSharpCodeProvider codeProvider = new CSharpCodeProvider();

			using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture)) {
				codeProvider.GenerateCodeFromCompileUnit(codeCompileUnit, stringWriter, new CodeGeneratorOptions());
			}

			CompilerParameters compilerParameters = new CompilerParameters();
			compilerParameters.GenerateExecutable = false;
			compilerParameters.GenerateInMemory = true;
			compilerParameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Xml.dll", "System.Runtime.Serialization.dll", "System.ServiceModel.dll" });
			// Any level-4 warning in the generated code aborts compilation.
			compilerParameters.TreatWarningsAsErrors = true;
			compilerParameters.WarningLevel = 4;

			CompilerResults compilerResults = codeProvider.CompileAssemblyFromDom(compilerParameters, codeCompileUnit);
			if (compilerResults.Errors.HasErrors) {
				throw new InvalidOperationException(String.Format("Code compilation has errors: {0}", String.Join(Environment.NewLine, compilerResults.Errors.Cast<CompilerError>())));
			}

			return compilerResults.CompiledAssembly;
		}

		/// <summary>
		/// Sets the service methods dictionary.
		/// </summary>
		/// <param name="serviceClientType">Type of the service client.</param>
		private void SetServiceMethods(Type serviceClientType) {
			MethodInfo[] methodInfos = serviceClientType.GetMethods();

			ServiceMethods = new Dictionary<string, MethodInfo>();
			foreach (MethodInfo methodInfo in methodInfos) {
				if (MatchesAnOperation(methodInfo)) {
					// The indexer is used, so of several matching overloads with one name, the
					// last one wins.
					ServiceMethods[methodInfo.Name] = methodInfo;
				}
			}

		}

		/// <summary>
		/// Determines whether a MethodInfo matches a regular SiLA command.
		/// </summary>
		/// <param name="methodInfo">The method information.</param>
		/// <returns>
		///   <c>true</c> if it matches; otherwise, <c>false</c>.
		/// </returns>
		private bool MatchesAnOperation(MethodInfo methodInfo) {
			// An operation matches only by the same name and then the same message shape.
			var ops = operations.Where(op => op.Name == methodInfo.Name);
			foreach (var op in ops) {
				if (MatchesParameters(op.Messages, methodInfo)) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Matches the parameters.
		/// </summary>
		/// <param name="messageDescriptionCollection">The message description collection.</param>
		/// <param name="methodInfo">The method information.</param>
		/// <returns>
		///   <c>true</c> if they match; otherwise, <c>false</c>.
		/// </returns>
		private bool MatchesParameters(MessageDescriptionCollection messageDescriptionCollection, MethodInfo methodInfo) {
			ParameterInfo[] methodParams = methodInfo.GetParameters();
			// Out parameters belong to the output message, so they are excluded from the input
			// count.
			var methodInputParams = methodParams.Where(param => !param.IsOut);
			// Single throws for an operation without exactly one input message.
			MessagePartDescriptionCollection inputParts = messageDescriptionCollection.Single(msg => msg.Direction == MessageDirection.Input).Body.Parts;
			if (methodInputParams.Count() != inputParts.Count) {
				return false;
			}

			var methodInputNames = methodInputParams.Select(param => param.Name);
			var inputPartNames = inputParts.Select(param => param.Name);
			// Names must match in the same order, not only as a set.
			if (!methodInputNames.SequenceEqual(inputPartNames)) {
				return false;
			}

			var outputParams = messageDescriptionCollection.Single(msg => msg.Direction == MessageDirection.Output).Body.Parts;
			var methodOutputParams = methodParams.Where(param => param.IsOut);
			if (methodOutputParams.Count() != outputParams.Count) {
				return false;
			}

			var outputPartNames = outputParams.Select(param => param.Name);
			if (!methodOutputParams.Select(param => param.Name).SequenceEqual(outputPartNames)) {
				return false;
			}

			// To check if the service returns an instance of SiLAReturnValue we get the returnvalue part of the method description
			MessagePartDescription returnValue = messageDescriptionCollection.Single(msg => msg.Direction == MessageDirection.Output).Body.ReturnValue;
			// Operations without a return part are not treated as commands.
			if (returnValue == null) {
				return false;
			}

			// We can not use the namespace-qualified name because it changed depending on the origin/destination code-base
			Type returnType = methodInfo.ReturnType;
			// Compared by simple type name only.
			if (!returnType.Name.Equals(typeof(SiLAReturnValue).Name)) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// Sets the service instance.
		/// </summary>
		/// <param name="serviceClientType">Type of the service client.</param>
		private void SetServiceInstance(Type serviceClientType) {
			// Relies on the generated client having a (Binding, EndpointAddress) constructor.
			ServiceInstance = Activator.CreateInstance(serviceClientType, new object[] { serviceEndpoint.Binding, serviceEndpoint.Address });
		}
	}
}
