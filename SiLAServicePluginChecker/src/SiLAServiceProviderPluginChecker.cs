/*
 * Loads the plugin DLL named by the first command-line argument through a PluginLoader and turns
 * the outcome into the process exit code, logging start and finish around the check. A normal load
 * returns 0, SiLAPluginWrongAttributeUsageException returns -1, and any other exception is logged
 * and returns -2.
 */
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLA.ServiceProvider.ServiceHosting.DynamicServiceExtension;
using Quasavel.SiLAServiceProvider.Exceptions;
using System;

namespace SiLAServicePluginChecker
{
    internal sealed class SiLAServiceProviderPluginChecker
    {
        private const int ReturnValueWrongAttributeUsage = -1;
        private const int ReturnValueUnknownException = -2;
        private static int Main(string[] args)
        {
            SiLAServiceProviderLogger.LogInfo("Started SiLAServicePluginChecker");

            int returnValue = CheckPlugin(args);

            SiLAServiceProviderLogger.LogInfo("Finished SiLAServicePluginChecker");

            return returnValue;
        }

        private static int CheckPlugin(string[] args)
        {
            IPluginLoader pluginLoader = new PluginLoader();
            int returnValue = 0;

            try
            {
                // An empty args array throws IndexOutOfRangeException here, which the general
                // catch turns into -2.
                string pathPluginDll = args[0];
                SiLAServiceProviderLogger.LogInfo("Path plugin DLL: " + pathPluginDll);
                pluginLoader.LoadPlugins(pathPluginDll);
            }
            catch (SiLAPluginWrongAttributeUsageException)
            {
                // This handler comes before the general one so that this exception gets its own
                // code, and it logs nothing.
                returnValue = ReturnValueWrongAttributeUsage;
            }
            catch (Exception ex)
            {
                SiLAServiceProviderLogger.LogError(ex.ToString());
                returnValue = ReturnValueUnknownException;
            }
            return returnValue;
        }
    }
}
