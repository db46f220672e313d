/*
 * Shared base for the plugin callback checkers: subclasses implement CheckCallbacksSyntax, and
 * every problem goes to the plugin loader's HandleError rather than being returned. It pairs sync
 * callbacks with async callbacks by method name, flags duplicate names on either side and sync
 * methods with no async partner, and compares the parameter lists of matched pairs. Parameter
 * checks compare the count first, then the name and type at each position of the shorter list.
 */
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.Common;
using System.Collections.Generic;
using System.Reflection;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
	/// <summary>
	/// Abstract helper class providing common services to all command set specific syntax checkers.
	/// </summary>
	abstract class CommandSetSpecificCallbackSyntaxChecker : ICommandSetSpecificCallbackSyntaxChecker
	{
		public abstract void CheckCallbacksSyntax(IEnumerable<MethodInfo> methodInfos);

		/// <summary>
		/// Set once by the constructor and used as the error sink for every check.
		/// </summary>
		protected IPluginLoader PluginLoader
		{
			get;
			private set;
		}

		/// <summary>
		/// Constructor which provides basic initialization.
		/// </summary>
		/// <param name="pluginLoader">The plugin loader which is used to handle errors or get common information.</param>
		public CommandSetSpecificCallbackSyntaxChecker(IPluginLoader pluginLoader)
		{
			PluginLoader = pluginLoader;
		}

		/// <summary>
		/// Async methods are indexed first, so duplicate async names are reported before any sync
		/// check; each sync method is then looked up by its exact name. Passing true to the pair
		/// check skips parameter 0, so the first parameter of each pair is not compared.
		/// </summary>
		public void CheckAsyncSyncCallbackMethodsPairsSyntax(IEnumerable<MethodInfo> asyncCallbackMethods, IEnumerable<MethodInfo> syncCallbackMethods)
		{
			Dictionary<string, MethodInfo> asyncCallbacks = MapAsyncCallbackMethodsToTheirName(asyncCallbackMethods);
			List<string> foundSyncCallbacks = new List<string>();

			foreach (MethodInfo syncMethodInfo in syncCallbackMethods)
			{
				//ensures that there exist no duplicates within the sync method list
				if (foundSyncCallbacks.Contains(syncMethodInfo.Name))
				{
					// A repeated sync name is reported but not added again; if HandleError
					// returns, the loop still looks up that name's async partner.
					PluginLoader.HandleError(string.Format("Wrong method declaration: {0}.{1}. There does already exist a synchronous callback method, which maps to {2}.", syncMethodInfo.ReflectedType.FullName, syncMethodInfo.Name, syncMethodInfo.Name));
				}
				else
				{
					foundSyncCallbacks.Add(syncMethodInfo.Name);
				}

				//ensures that there exist a correpsonding async callback method 
				MethodInfo asyncMethodInfo;
				// Example: sync methods A and B with only async A give one missing-partner error
				// for B, and A's parameters are compared from index 1.
				if (!asyncCallbacks.TryGetValue(syncMethodInfo.Name, out asyncMethodInfo))
				{
					PluginLoader.HandleError(string.Format("Wrong method declaration: {0}.{1}. There does no corresponding asynchronous callback method exist.", syncMethodInfo.ReflectedType.FullName, syncMethodInfo.Name, syncMethodInfo.Name));
				}
				else
				{
					CheckMethodParametersConformity(asyncMethodInfo, syncMethodInfo, true);
				}
			}
		}

		Dictionary<string, MethodInfo> MapAsyncCallbackMethodsToTheirName(IEnumerable<MethodInfo> asyncCallbackMethods)
		{
			Dictionary<string, MethodInfo> asyncCallbacks = new Dictionary<string, MethodInfo>();

			foreach (MethodInfo asyncMethodInfo in asyncCallbackMethods)
			{
				// The first method with a given name takes the dictionary slot; later ones with
				// the same name, such as overloads, are reported and left out of pairing.
				if (asyncCallbacks.ContainsKey(asyncMethodInfo.Name))
				{
					PluginLoader.HandleError(string.Format("Wrong method declaration: {0}.{1}. Method name does already exist.", asyncMethodInfo.ReflectedType.FullName, asyncMethodInfo.Name));
				}
				else
				{
					asyncCallbacks.Add(asyncMethodInfo.Name, asyncMethodInfo);
				}
			}

			return asyncCallbacks;
		}

		/// <summary>
		/// The expected method is the reference. A count mismatch is reported, but the loop still
		/// compares the common prefix. Example: 3 expected and 2 actual parameters with
		/// ignoreFirstParameter give one count error, then only index 1 is checked.
		/// </summary>
		protected void CheckMethodParametersConformity(MethodInfo expectedMethod, MethodInfo actualMethod, bool ignoreFirstParameter = false)
		{

			ParameterInfo[] expectedMethodParameters = expectedMethod.GetParameters();
			ParameterInfo[] actualMethodParameters = actualMethod.GetParameters();

			int iStartWithParameter = 0; //per default we start testing all parameters
			if (ignoreFirstParameter)
			{
				iStartWithParameter = 1; //if first parameter shall be ignored skip it
			}

			if (expectedMethodParameters.Length != actualMethodParameters.Length)
			{
				string addErrorText = "The number of parameters is different (" + actualMethodParameters.Length + " vs. " + expectedMethodParameters.Length + ")";
				LogErrorOnParameterConformity(expectedMethod, actualMethod, addErrorText);
			}

			for (int i = iStartWithParameter; i < expectedMethodParameters.Length && i < actualMethodParameters.Length; i++)
			{
				ParameterInfo expectedParameterInfo = expectedMethodParameters[i];
				ParameterInfo actualParameterInfo = actualMethodParameters[i];
				// Name is checked before type, so a parameter that differs in both yields only the
				// name error.
				if (expectedParameterInfo.Name != actualParameterInfo.Name)
				{
					string addErrorText = "Please take the same name for parameter " + i + " ('" + actualParameterInfo.Name + "' vs. '" + expectedParameterInfo.Name + "')";
					LogErrorOnParameterConformity(expectedMethod, actualMethod, addErrorText);
				}
				else if (expectedParameterInfo.ParameterType != actualParameterInfo.ParameterType)
				{
					string addErrorText = "Please take the same type for parameter " + i + " ('" + actualParameterInfo.ParameterType.Name + "' vs. '" + expectedParameterInfo.ParameterType.Name + "')";
					LogErrorOnParameterConformity(expectedMethod, actualMethod, addErrorText);
				}
			}
		}

		/// <summary>
		/// Builds one message naming the checked method, the reference method and the hint, then
		/// hands it to HandleError.
		/// </summary>
		void LogErrorOnParameterConformity(MethodInfo expectedMethod, MethodInfo actualMethod, string hintForSolution)
		{
			string errorText = "Error at method " + actualMethod.ReflectedType.FullName + "." + actualMethod.Name + ". ";
			errorText = errorText + "The parameters are not equal to the method " + expectedMethod.ReflectedType.FullName + "." + expectedMethod.Name + ". ";
			errorText = errorText + hintForSolution;
			PluginLoader.HandleError(errorText);
		}
	}
}
