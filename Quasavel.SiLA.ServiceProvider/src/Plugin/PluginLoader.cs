/*
 * Loads one plug-in assembly, keeps its classes marked SiLAServiceProviderPluginClass, and for
 * each class checks the optional and custom callbacks with checkers from a SyntaxCheckerFactory
 * and reads the device class by calling its GetDeviceIdentification callback. Checkers report a
 * broken rule through HandleError, which logs and throws, so loading stops at the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.Utils;
using Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLA.ServiceProvider.StateMachine;
using Quasavel.SiLAServiceProvider.Exceptions;

namespace Quasavel.SiLA.ServiceProvider
{
    /// <summary>
    /// Loads a plug-in DLL, finds its [SiLAServiceProviderPluginClass] classes and checks their
    /// [SiLACommandCallback] methods; a broken rule throws
    /// <see cref="SiLAPluginWrongAttributeUsageException"/>.
    /// </summary>
    public sealed class PluginLoader : IPluginLoader
    {
        /// <summary>
        /// Replaced, not extended, by each LoadPlugins call; empty until the first one.
        /// </summary>
        private List<Type> extensionMethodTypes = new List<Type>();

        /// <summary>
        /// The device class the plug-in's GetDeviceIdentification callback reports (0 without one).
        /// </summary>
        public int DeviceClass { get; private set; }

        public IEnumerable<Type> ExtensionMethodTypes
        {
            get { return extensionMethodTypes; }
        }

        public IEnumerable<MethodInfo> GetCallbacks(MethodInfo[] methodInfos, CommandSet commandSet, CallbackType callbackType)
        {
            // Inherited attributes count, and a method with several callback attributes is
            // returned when any one matches both the set and the kind.
            return methodInfos.Where(methodInfo => methodInfo.GetCustomAttributes(typeof(SiLACommandCallbackAttribute), true)
                                                             .Cast<SiLACommandCallbackAttribute>()
                                                             .Any(attribute => attribute.CommandSet == commandSet && attribute.CallbackType == callbackType));
        }

        /// <summary>
        /// Loads the plug-in DLL at the given path; the assemblies it needs are looked for beside it.
        /// </summary>
        public void LoadPlugins(string pathPluginDll)
        {
            Assembly assembly = Assembly.LoadFrom(pathPluginDll);
            // Only attributes declared on the type itself count (inherit false); a subclass needs
            // its own attribute.
            extensionMethodTypes = assembly.GetTypes()
                                           .Where(type => type.GetCustomAttributes(typeof(SiLAServiceProviderPluginClassAttribute), false).Length > 0)
                                           .ToList();
            // HandleError throws, so a plug-in without plug-in classes never reaches the checks.
            if (extensionMethodTypes.Count == 0)
            {
                HandleError("The plug-in " + pathPluginDll + " has no class with the attribute SiLAServiceProviderPluginClass.");
            }

            foreach (Type type in extensionMethodTypes)
            {
                MethodInfo[] methods = type.GetMethods();
                CheckCallbacksSyntax(methods);
                // Each class with a GetDeviceIdentification callback overwrites DeviceClass, so
                // with several such classes the last in GetTypes order wins.
                ReadDeviceClass(type, methods);
            }
        }

        public void HandleError(string errorMessage)
        {
            SiLAServiceProviderLogger.LogError(errorMessage);
            throw new SiLAPluginWrongAttributeUsageException(errorMessage);
        }

        /// <summary>
        /// Required callbacks are not checked here; only the optional and custom sets are.
        /// </summary>
        private void CheckCallbacksSyntax(MethodInfo[] methods)
        {
            ISyntaxCheckerFactory syntaxCheckerFactory = new SyntaxCheckerFactory();

            // Optional common commands must follow their specification.
            var optionalSync = GetCallbacks(methods, CommandSet.optional, CallbackType.synchronous).ToList();
            var optionalAsync = GetCallbacks(methods, CommandSet.optional, CallbackType.asynchronous).ToList();
            // Optional sync and async callbacks are each checked against their own non-mandatory
            // specification, then both lists go to the pair check.
            syntaxCheckerFactory.CreateCommonCommandCallbackSyntaxChecker(this, typeof(NonMandatoryCommonCommandSyncCallbackSpecification)).CheckCallbacksSyntax(optionalSync);
            var commonAsyncChecker = syntaxCheckerFactory.CreateCommonCommandCallbackSyntaxChecker(this, typeof(NonMandatoryCommonCommandAsyncCallbackSpecification));
            commonAsyncChecker.CheckCallbacksSyntax(optionalAsync);
            commonAsyncChecker.CheckAsyncSyncCallbackMethodsPairsSyntax(optionalAsync, optionalSync);

            // Device-specific commands need free names and the context type of their callback kind.
            var customSync = GetCallbacks(methods, CommandSet.custom, CallbackType.synchronous).ToList();
            var customAsync = GetCallbacks(methods, CommandSet.custom, CallbackType.asynchronous).ToList();
            // The synchronous checker receives the custom async list so it can match each
            // synchronous callback by name.
            syntaxCheckerFactory.CreateSpecificCommandCallbackSyntaxChecker(this, syntaxCheckerFactory.CreateSynchronousCallbackSyntaxChecker(customAsync)).CheckCallbacksSyntax(customSync);
            var specificAsyncChecker = syntaxCheckerFactory.CreateSpecificCommandCallbackSyntaxChecker(this, syntaxCheckerFactory.CreateAsynchronousCallbackSyntaxChecker());
            specificAsyncChecker.CheckCallbacksSyntax(customAsync);
            specificAsyncChecker.CheckAsyncSyncCallbackMethodsPairsSyntax(customAsync, customSync);
        }

        private void ReadDeviceClass(Type type, MethodInfo[] methods)
        {
            // Only a required synchronous callback with that name counts; without one DeviceClass
            // keeps its value, 0 unless an earlier class set it.
            MethodInfo getDeviceIdentification = GetCallbacks(methods, CommandSet.required, CallbackType.synchronous)
                .FirstOrDefault(method => method.Name == MandatoryCommonCommandName.GetDeviceIdentification);
            if (getDeviceIdentification == null)
            {
                return;
            }

            var deviceIdentification = new DeviceIdentification();
            // The callback runs on a new instance made with the class's parameterless constructor,
            // with a context built for this call alone: request id 1, a configuration with class 0
            // and no id or address, and a new StateMachineInfo.
            var silaContext = new SyncCallbackSiLAContext(1, null, new DriverConfiguration(0, null, null), new StateMachineInfo());
            getDeviceIdentification.Invoke(Activator.CreateInstance(type), new object[] { silaContext, deviceIdentification });
            DeviceClass = deviceIdentification.SiLADeviceClass;
        }
    }
}
