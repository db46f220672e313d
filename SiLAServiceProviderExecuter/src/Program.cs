namespace SiLAServiceProviderExecuter
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.ServiceModel;
    using System.Xml.Schema;

    using Quasavel.SiLA.Common.ServiceHosting;
    using Quasavel.SiLA.ServiceProvider;
    using Quasavel.SiLAServiceProvider.ServiceHosting;

    /// <summary>
    /// Server to run a SiLA Service Provider to simulate running a SiLA compliant device.
    /// </summary>
    internal sealed class Program
    {
        /// <summary>
        /// Defines the entry point for the console application.
        /// </summary>
        private static void Main(string[] args)
        {
            SiLAServiceProviderLogger.LogInfo("Start SiLAServiceProviderExecuter " + typeof(Program).Assembly.GetName().Version);
            List<ServiceHost> serviceHosts = null;
            
            // Errors are logged rather than rethrown so the console stays open until ENTER,
            // letting the operator read the error.
            try
            {
                serviceHosts = CreateHosts();
            }
            catch (Exception ex)
            {
                SiLAServiceProviderLogger.LogError(ex);
            }
            finally
            {
                // When we have setup an use the services, wait until user presses ENTER
                SiLAServiceProviderLogger.LogInfo("Press ENTER to end program.");
                Console.ReadLine();

                // serviceHosts is still null here when CreateHosts threw, so CloseHosts must
                // tolerate null; CreateHosts has aborted the hosts of a failed start.
                CloseHosts(serviceHosts);
            }
        }

        /// <summary>
        /// Creates List of <see cref="ServiceHost"/>'s from the <see cref="SiLAServiceProviderConfiguration"/>.
        /// </summary>
        /// <returns>List of <see cref="ServiceHost"/>'s.</returns>
        private static List<ServiceHost> CreateHosts()
        {
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            SiLAServiceProviderConfiguration serviceProvidersConfig = LoadConfigurationFile(assemblyPath);

            var ret = new List<ServiceHost>();

            // A failure on any device ends the start: the hosts created so far, the failed one
            // included, are aborted, and later devices are never hosted.
            try
            {
                foreach (SiLADeviceInstanceConfiguration deviceConfig in serviceProvidersConfig.DeviceInstances)
                {
                    // Rewrites the configured relative path in place to sit under the executable's
                    // directory, e.g. "Plugins\Dev.dll" becomes "<exeDir>\Plugins\Dev.dll".
                    deviceConfig.PluginDllPath = assemblyPath + "\\" + deviceConfig.PluginDllPath;
                
                    var hosting = new SiLAServiceProviderHosting(deviceConfig.UrlName);
                    var host = hosting.CreateHost(deviceConfig, Environment.MachineName, 1024);
                
                    // The host is added to the list before Open, so a failed Open is aborted too.
                    ret.Add(host);
                    host.Open();

                    SiLAServiceProviderLogger.LogInfo("Hosting services");
                    // Only the first base address is logged; "?singleWsdl" requests the WCF service
                    // description as one document.
                    SiLAServiceProviderLogger.LogInfo(host.BaseAddresses[0].AbsoluteUri + "?singleWsdl");                
                }
            }
            catch
            {
                ret.ForEach(host => host.Abort());
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Loads the <see cref="SiLAServiceProviderConfiguration"/> from the given file.
        /// </summary>
        /// <param name="assemblyPath">
        /// The folder of the executable, which holds the configuration file.
        /// </param>
        /// <returns>the <see cref="SiLAServiceProviderConfiguration"/>.</returns>
        private static SiLAServiceProviderConfiguration LoadConfigurationFile(string assemblyPath)
        {
            // The configuration file name is fixed and is read from the executable's directory,
            // not the working directory.
            string path = string.Format("{0}\\SiLAServiceProviderConfig.xml", assemblyPath);
            SiLAServiceProviderConfiguration ret = null;

            try
            {
                ret = SiLAServiceProviderConfiguration.LoadFromFile(path);
            }
            catch (XmlSchemaValidationException ex)
            {
                throw new InvalidOperationException(
                    "There was an error while loading the config file " + path + ".", ex);
            }

            return ret;
        }

        /// <summary>
        /// Closes the given <see cref="ServiceHost"/>s.
        /// </summary>
        /// <param name="serviceHosts">
        /// List with <see cref="ServiceHost"/> need to be closed.
        /// </param>
        private static void CloseHosts(List<ServiceHost> serviceHosts)
        {
            if (serviceHosts == null)
            {
                return;
            }

            foreach (ServiceHost serviceHost in serviceHosts)
            {
                // Closes hosts in the order they were created.
                if (serviceHost != null)
                {
                    serviceHost.Close();
                }
            }
        }
    }
}
