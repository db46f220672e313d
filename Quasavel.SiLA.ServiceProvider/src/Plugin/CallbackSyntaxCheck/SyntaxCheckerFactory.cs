/*
 * Creates the callback syntax checkers used when plugins are checked: one per callback kind,
 * synchronous or asynchronous, and one per command set, common or device-specific. The command-set
 * checkers take the plugin loader, and the specific one also takes a callback-kind checker to
 * delegate to.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
    internal sealed class SyntaxCheckerFactory : ISyntaxCheckerFactory
    {
        /// <summary>
        /// The synchronous checker receives the asynchronous callbacks so it can check sync
        /// callbacks against them.
        /// </summary>
        public ICallbackTypeSpecificCallbackSyntaxChecker CreateSynchronousCallbackSyntaxChecker(IEnumerable<MethodInfo> asyncCallbacks)
        {
            return new SynchronousCallbackSyntaxChecker(asyncCallbacks);
        }

        public ICallbackTypeSpecificCallbackSyntaxChecker CreateAsynchronousCallbackSyntaxChecker()
        {
            return new AsynchronousCallbackSyntaxChecker();
        }

        public ICommandSetSpecificCallbackSyntaxChecker CreateCommonCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, Type specificationInterface)
        {
            return new CommonCommandCallbackSyntaxChecker(pluginLoader, specificationInterface);
        }

        public ICommandSetSpecificCallbackSyntaxChecker CreateSpecificCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, ICallbackTypeSpecificCallbackSyntaxChecker callbackTypeSpecificCallbackSyntaxChecker)
        {
            return new SpecificCommandCallbackSyntaxChecker(pluginLoader, callbackTypeSpecificCallbackSyntaxChecker);
        }
    }
}
