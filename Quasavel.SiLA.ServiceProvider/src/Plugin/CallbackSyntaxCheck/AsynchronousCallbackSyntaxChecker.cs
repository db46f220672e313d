using System;
using System.Reflection;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;

namespace Quasavel.SiLA.ServiceProvider.Plugin.CallbackSyntaxCheck
{
    /// <summary>
    /// Rules of asynchronous callbacks: they take an <see cref="AsyncCallbackSiLAContext"/> first,
    /// and IgnoreLockId (a rule of the synchronous part) is not set on them.
    /// </summary>
    internal sealed class AsynchronousCallbackSyntaxChecker : ICallbackTypeSpecificCallbackSyntaxChecker
    {
        public Type FirstParameterType
        {
            get { return typeof(AsyncCallbackSiLAContext); }
        }

        public CallbackType CallbackType
        {
            get { return CallbackType.asynchronous; }
        }

        public void CheckCallbackAttributeConformity(IPluginLoader pluginLoader, MethodInfo actualMethod)
        {
            foreach (SiLACommandCallbackAttribute attribute in actualMethod.GetCustomAttributes(typeof(SiLACommandCallbackAttribute), true))
            {
                if (attribute.IgnoreLockId)
                {
                    pluginLoader.HandleError(string.Format("Wrong attribute usage at method {0}.{1}: IgnoreLockId applies to synchronous callbacks only.", actualMethod.ReflectedType.FullName, actualMethod.Name));
                }
            }
        }
    }
}
