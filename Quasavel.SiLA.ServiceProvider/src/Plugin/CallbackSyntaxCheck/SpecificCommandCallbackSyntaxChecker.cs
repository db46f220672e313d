/*
 * Checks plugin callbacks for device-specific commands, where there is no specification interface
 * to compare against. Each method is checked for three things: its name must not clash with a
 * mandatory or non-mandatory common command, its first parameter must have the type the injected
 * callback-type checker requires, and that checker's attribute rules must hold.
 */
using System;
using System.Collections.Generic;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.ServiceProvider.Provider;
using System.Reflection;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
	sealed class SpecificCommandCallbackSyntaxChecker : CommandSetSpecificCallbackSyntaxChecker
	{
		/// <summary>
		/// Supplies both the expected first parameter type and the attribute rules, so one class
		/// serves each callback type.
		/// </summary>
		ICallbackTypeSpecificCallbackSyntaxChecker SyntaxChecker
		{
			get;
			set;
		}

		public SpecificCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, ICallbackTypeSpecificCallbackSyntaxChecker callbackTypeSpecificCallbackSyntaxChecker)
			: base(pluginLoader)
		{
			this.SyntaxChecker = callbackTypeSpecificCallbackSyntaxChecker;
		}

		public override void CheckCallbacksSyntax(IEnumerable<MethodInfo> methodInfos)
		{
			foreach (MethodInfo actualMethod in methodInfos)
			{
				CheckCallbackNameIsNotReserved(actualMethod);
				CheckCallbackFirstParameterType(actualMethod);
				SyntaxChecker.CheckCallbackAttributeConformity(PluginLoader, actualMethod);
			}
		}

		void CheckCallbackNameIsNotReserved(MethodInfo actualMethod)
		{
			// The two reserved sets are checked independently, so a name found in both gets two
			// errors.
			if (typeof(ISiLAServiceProviderMandatoryCommands).GetMethod(actualMethod.Name) != null)
			{
				PluginLoader.HandleError("The name " + actualMethod.Name + " is already reserved by the Mandatory Common Command Set. Please use another name.");
			}
			if (typeof(NonMandatoryCommonCommandSyncCallbackSpecification).GetMethod(actualMethod.Name) != null)
			{
				PluginLoader.HandleError("The name " + actualMethod.Name + " is already reserved by the non-Mandatory Common Command Set. Please use another name.");
			}
		}

		void CheckCallbackFirstParameterType(MethodInfo methodInfo)
		{
			ParameterInfo[] methodInfoParameters = methodInfo.GetParameters();
			// A method with no parameters yields null here, which fails the comparison unless
			// FirstParameterType is itself null.
			Type methodInfoParameterType = methodInfoParameters.Length > 0 ? methodInfoParameters[0].ParameterType : null;
			Type expectedParameterType = SyntaxChecker.FirstParameterType;
			if (methodInfoParameterType != expectedParameterType)
			{
				string error = "Error at method " + methodInfo.ReflectedType.FullName + "." + methodInfo.Name + ".";
				error = error + "The first parameter of a method with attribute parameter " + SyntaxChecker.CallbackType.ToString();
				error = error + " needs to be of type " + expectedParameterType.Name + ".";
				PluginLoader.HandleError(error);
			}
		}
	}
}
