/*
 * Builds a WCF ServiceHost for one configured device. CreateHost compiles the mandatory command
 * contract and service class into a dynamic assembly for the device's SiLA namespace and hosts an
 * instance of the generated service type. It then loads the plugins and wires a state machine
 * context to the driver configuration and an event receiver proxy. Finally it adds plugin-defined
 * operations to the host's endpoints and attaches a StateMachineInstanceSelectorBehavior that
 * carries that context. The base host must be created first, because its endpoint descriptions are
 * passed to the extender.
 */
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLA.ServiceProvider.Provider;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.Common.ServiceHosting;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Reflection;

namespace Quasavel.SiLAServiceProvider.ServiceHosting
{
	public sealed class SiLAServiceProviderHosting : SiLAServiceHosting
	{
		public SiLAServiceProviderHosting(string contractName)
			: base(contractName) { }

		public ServiceHost CreateHost(SiLADeviceInstanceConfiguration deviceConfig, string strHost, int iMaxMessageSizeKByte)
		{
			// The address is plain HTTP, built from the host, the configured port and the URL
			// name, in that order.
			string strAddress = string.Format("http://{0}:{1}/{2}", strHost, deviceConfig.Port, deviceConfig.UrlName);

			IDictionary<Type, Type> silaNamespaceTypes = GenerateDynamicAssembly(deviceConfig.SiLANamespace);
			// Generated types are looked up by their compiled-in counterparts as keys, so both the
			// hosted object and its contract come from the dynamic assembly.
			object mandatoryCommandsServiceObject = Activator.CreateInstance(silaNamespaceTypes[typeof(SiLAServiceProviderMandatoryCommands)]);
			ServiceHost siLAServiceHost = CreateBaseSiLAServiceProviderHost(strAddress, mandatoryCommandsServiceObject, silaNamespaceTypes[typeof(ISiLAServiceProviderMandatoryCommands)], iMaxMessageSizeKByte);

			IPluginLoader pluginLoader = CreatePluginLoader(deviceConfig);

			DriverConfiguration driverConfiguration = new DriverConfiguration(pluginLoader.DeviceClass, deviceConfig.DeviceId, deviceConfig.DeviceAddress);
			ISiLAEventReceiverProxy eventReceiverProxy = new EventReceiverProxyWrapper(silaNamespaceTypes[typeof(ISiLAEventReceiver)], silaNamespaceTypes[typeof(SiLAReturnValue)]);
			ISiLAStateMachineContext stateMachineContext = new SiLAStateMachineContext(driverConfiguration, eventReceiverProxy);
			DynamicServiceExtender dynamicServiceExtender = new DynamicServiceExtender(silaNamespaceTypes, stateMachineContext);
			dynamicServiceExtender.GenerateExtensionMethods(pluginLoader, siLAServiceHost.Description.Endpoints);
			siLAServiceHost.Description.Behaviors.Add(new StateMachineInstanceSelectorBehavior(stateMachineContext));

			return siLAServiceHost;
		}

		IDictionary<Type, Type> GenerateDynamicAssembly(string silaNamespace) {
			DynamicAssemblyGeneratorConfiguration config = new DynamicAssemblyGeneratorConfiguration();
			config.TypesToGenerate.Add(typeof(ISiLAServiceProviderMandatoryCommands), Quasavel.SiLA.ServiceProvider.Resources.ISiLAServiceProviderMandatoryCommands);
			config.TypesToGenerate.Add(typeof(SiLAServiceProviderMandatoryCommands), Quasavel.SiLA.ServiceProvider.Resources.SiLAServiceProviderMandatoryCommands);
			string executingAssemblyLocation = GetType().Assembly.Location;
			config.ReferencedAssemblies.Add(executingAssemblyLocation);
			// The resource source is rewritten from the library's namespace to
			// CSharpTargetNamespace, and the running assembly is referenced so the generated code
			// can use its types.
			config.CodeToReplace.Add("namespace Quasavel.SiLA.ServiceProvider", "namespace " + config.CSharpTargetNamespace);
			IDynamicAssemblyGenerator dynamicAssemblyGenerator = new DynamicAssemblyGenerator(config);
			return dynamicAssemblyGenerator.GenerateTypes(silaNamespace); 
		}

		IPluginLoader CreatePluginLoader(SiLADeviceInstanceConfiguration deviceInstanceConfiguration)
		{
			//load and instanciate from internal assembly
			IPluginLoader pluginLoader = new PluginLoader();
			// Plugins are loaded from the configured DLL path; CreateHost reads DeviceClass from
			// the loader afterwards, so loading must finish before the driver configuration is
			// built.
			pluginLoader.LoadPlugins(deviceInstanceConfiguration.PluginDllPath);
			return pluginLoader;
		}
	}
}
