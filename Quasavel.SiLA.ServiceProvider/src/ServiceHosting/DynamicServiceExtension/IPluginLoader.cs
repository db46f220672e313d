using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension
{
	/// <summary>
	/// Discovers plugin assemblies and picks out callback methods by command set and callback type.
	/// </summary>
	public interface IPluginLoader
	{
		int DeviceClass { get; }

		/// <summary>
		///   A list containing the types of all SiLAFramework extensions found in loaded plugin DLLs.
		/// </summary>
		IEnumerable<Type> ExtensionMethodTypes { get; }

		/// <summary>
		/// get the callbacks matching the command
		/// </summary>
		/// <param name="methodInfos">all available methods</param>
		/// <param name="commandSet">the requested command set</param>
		/// <param name="callbackType">the requested callback type</param>
		/// <returns></returns>
		IEnumerable<MethodInfo> GetCallbacks(MethodInfo[] methodInfos, CommandSet commandSet, CallbackType callbackType);

		/// <summary>
		///   Loads all plugins dlls from the specified folder.
		/// </summary>
		/// <param name="pathPluginDll"></param>
		void LoadPlugins(string pathPluginDll);


        /// <summary>
        /// Handles errors raised by the plugin
        /// </summary>
        /// <param name="errorMessage"></param>
        void HandleError(string errorMessage);
    }
}
