/*
 * Checks synchronous callbacks of a command set: it supplies their first parameter type and
 * callback kind, and reports through the plug-in loader's HandleError any synchronous callback
 * whose name no asynchronous callback in the list given at construction shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
    /// <summary>
    /// Rules of synchronous callbacks: they take a <see cref="SyncCallbackSiLAContext"/> first and
    /// belong to a command that an asynchronous callback of the same name defines.
    /// </summary>
    internal sealed class SynchronousCallbackSyntaxChecker : ICallbackTypeSpecificCallbackSyntaxChecker
    {
        /// <summary>
        /// The asynchronous callbacks of the same command set; PluginLoader passes the custom ones.
        /// </summary>
        private IEnumerable<MethodInfo> asyncCallbacks;

        public SynchronousCallbackSyntaxChecker(IEnumerable<MethodInfo> asyncCallbacks)
        {
            this.asyncCallbacks = asyncCallbacks;
        }

        public Type FirstParameterType
        {
            get { return typeof(SyncCallbackSiLAContext); }
        }

        public CallbackType CallbackType
        {
            get { return CallbackType.synchronous; }
        }

        public void CheckCallbackAttributeConformity(IPluginLoader pluginLoader, MethodInfo actualMethod)
        {
            // Matching is by name only: a synchronous Measure passes when any asynchronous Measure
            // exists, whatever its parameters.
            if (!asyncCallbacks.Any(asyncCallback => asyncCallback.Name == actualMethod.Name))
            {
                pluginLoader.HandleError(string.Format("Wrong attribute usage at method {0}.{1}: a synchronous callback needs an asynchronous callback of the same name.", actualMethod.ReflectedType.FullName, actualMethod.Name));
            }
        }
    }
}
