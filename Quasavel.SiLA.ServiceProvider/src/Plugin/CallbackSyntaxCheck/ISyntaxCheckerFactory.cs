using System.Collections.Generic;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
    /// <summary>
    /// Builds checkers per callback type and per command set, so signature checks can be combined.
    /// </summary>
    interface ISyntaxCheckerFactory
    {
        /// <summary>
        /// The synchronous checker is given the asynchronous callbacks because the two are checked
        /// as pairs.
        /// </summary>
        ICallbackTypeSpecificCallbackSyntaxChecker CreateSynchronousCallbackSyntaxChecker(IEnumerable<MethodInfo> asyncCallbacks);

        ICallbackTypeSpecificCallbackSyntaxChecker CreateAsynchronousCallbackSyntaxChecker();

        /// <summary>
        /// create a CommonCommandCallbackSyntaxChecker for a specific callbackTypeSpecificCallbackSyntaxChecker
        /// </summary>
        ICommandSetSpecificCallbackSyntaxChecker CreateCommonCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, System.Type specificationInterface);

        /// <summary>
        /// create a CommonCommandCallbackSyntaxChecker for a specific callbackTypeSpecificCallbackSyntaxChecker
        /// </summary>
        ICommandSetSpecificCallbackSyntaxChecker CreateSpecificCommandCallbackSyntaxChecker(IPluginLoader pluginLoader, 
                                                                                            ICallbackTypeSpecificCallbackSyntaxChecker callbackTypeSpecificCallbackSyntaxChecker);
    }

    /// <summary>
    /// Runs the signature checks for a single command set, such as the common commands or
    /// device-specific ones.
    /// </summary>
    internal interface ICommandSetSpecificCallbackSyntaxChecker
    {
        /// <summary>
        /// checks callbacks for synatx injuries
        /// </summary>

        void CheckCallbacksSyntax(IEnumerable<MethodInfo> methodInfos);

        /// <summary>
        /// checks pairs of callbacks for "synchonous / asynchronous" signature - simply spoken: the minimum requirement for all multitasking qualities
        /// </summary>
        void CheckAsyncSyncCallbackMethodsPairsSyntax(IEnumerable<MethodInfo> asyncCallbackMethods, IEnumerable<MethodInfo> syncCallbackMethods);
    }

    internal interface ICallbackTypeSpecificCallbackSyntaxChecker
    {
        /// <summary>
        /// The type every callback of this kind must take first, for example a sync or async
        /// callback context.
        /// </summary>
        System.Type FirstParameterType { get; }

        CallbackType CallbackType { get; }
        /// <summary>
        /// check if all attributes used at this method meet the requirements
        /// </summary>
        void CheckCallbackAttributeConformity(IPluginLoader pluginLoader, MethodInfo actualMethod);
    }
}
