using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Xml.Schema;

using Quasavel.SiLA.Common.ServiceHosting;
using Quasavel.SiLAServiceProvider.ServiceHosting;
using Quasavel.SiLA.ServiceProvider;

namespace SiLAServiceProviderService
{
    public class SiLAServiceProviderService : ServiceBase
    {
        private IEnumerable<ServiceHost> serviceHosts = null;

        private System.ComponentModel.IContainer components;

        public SiLAServiceProviderService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Failures are only logged, so the service still reports started; serviceHosts then stays
        /// null and OnStop closes nothing.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                this.serviceHosts = this.CreateHosts();
            }
            catch (Exception ex)
            {
                SiLAServiceProviderLogger.LogError(ex);
            }
        }

        protected override void OnStop()
        {
            this.CloseHosts();
        }


        /// <summary>
        /// Creates "WCF" hosts to which clients can connect.
        /// </summary>
        private List<ServiceHost> CreateHosts()
        {
            // Taken from the executable's folder because a service's current directory is not its
            // install folder.
            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            SiLAServiceProviderConfiguration config = LoadConfigurationFile(assemblyPath);

            // Each PluginDllPath is treated as relative to that folder and rewritten in place on
            // the config object, e.g. "Plugins\A.dll" becomes "<folder>\Plugins\A.dll".
            List<ServiceHost> serviceHosts = new List<ServiceHost>();

            // re-load the plugin assemblies (install paths can change)
            try
            {
                foreach (SiLADeviceInstanceConfiguration deviceConfig in config.DeviceInstances)
                {
                    // convert the plugin path to an absolute path for reloading
                    deviceConfig.PluginDllPath = assemblyPath + @"\" + deviceConfig.PluginDllPath;

                    SiLAServiceProviderHosting serviceProvider = new SiLAServiceProviderHosting(deviceConfig.UrlName);

                    // create the service host
                    ServiceHost serviceHost = serviceProvider.CreateHost(deviceConfig, Environment.MachineName, 1024);
                    // Added before being opened, so a host whose Open throws is aborted below too.
                    serviceHosts.Add(serviceHost);
                    serviceHost.Open();

                    SiLAServiceProviderLogger.LogInfo("Hosting services");
                    // Only the first base address is logged, so CreateHost must supply at least one.
                    SiLAServiceProviderLogger.LogInfo(serviceHost.BaseAddresses[0].AbsoluteUri + "?singleWsdl");
                }
            }
            catch
            {
                // A device that fails ends the start: the hosts created so far are aborted, so
                // none keeps its port open while OnStop knows of none.
                serviceHosts.ForEach(serviceHost => serviceHost.Abort());
                throw;
            }

            return serviceHosts;
        }

        private SiLAServiceProviderConfiguration LoadConfigurationFile(string assemblyPath)
        {
            string configFile = string.Format(@"{0}\SiLAServiceProviderConfig.xml", assemblyPath);
            SiLAServiceProviderConfiguration config = null;
            try
            {
                // load the configuration (which contains the devices to be hosted)
                config = SiLAServiceProviderConfiguration.LoadFromFile(configFile);
            }
            catch (XmlSchemaValidationException ex)
            {
                // Only schema validation errors are wrapped with the file path; other load errors
                // propagate unchanged.
                throw new InvalidOperationException("There was an error while loading the config file " + configFile + ".", ex);
            }

            return config;
        }

        /// <summary>
        /// Closes the service hosts. If null, this function simply returns 
        /// without throwing an exception (useful for clean up code where you are 
        /// cleaning up regardless of whether the host is null or not).
        /// </summary>
        private void CloseHosts()
        {
            if (this.serviceHosts == null)
            {
                return;
            }

            foreach (ServiceHost serviceHost in this.serviceHosts)
            {
                if (serviceHost == null)
                {
                    continue;
                }

                serviceHost.Close();
            }

            // Cleared so a second call returns at once.
            this.serviceHosts = null;

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Quasavel SiLA Service Provider Service";
        }

    }
}
