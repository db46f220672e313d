using System.ServiceProcess;

namespace SiLAServiceProviderService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main()
        {
            // Run blocks until the listed services stop and works only when the service control
            // manager launches the process.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new SiLAServiceProviderService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
