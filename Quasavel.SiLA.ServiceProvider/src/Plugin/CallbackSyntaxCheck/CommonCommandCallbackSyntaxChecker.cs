/*
 * Checks plugin callbacks for the common command set against a specification interface. Each
 * method must exist on that interface under the same name, and if it does, all its parameters,
 * including the first, must match the interface method's.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.Common;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
	sealed class CommonCommandCallbackSyntaxChecker : CommandSetSpecificCallbackSyntaxChecker
	{
		Type specificationInterface;

		public CommonCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, Type specificationInterface)
			: base(pluginLoader)
		{
			this.specificationInterface = specificationInterface;
		}

		public override void CheckCallbacksSyntax(IEnumerable<MethodInfo> methodInfos)
		{
			string actualMethodName;
			MethodInfo expectedMethod;
			foreach (MethodInfo actualMethod in methodInfos)
			{
				actualMethodName = actualMethod.Name;
				// The lookup is by name only, so the parameter comparison below is what catches
				// signature differences.
				expectedMethod = specificationInterface.GetMethod(actualMethodName);
				if (expectedMethod == null)
				{
					PluginLoader.HandleError(string.Format("The method {0} is not allowed according to the specification {1}.", actualMethodName, specificationInterface.Name));
					continue;
				}
				CheckMethodParametersConformity(expectedMethod, actualMethod);
			}
		}
	}
}
