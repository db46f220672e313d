/*
 * Creates the Windows service class in process and calls its protected OnStart and OnStop by
 * reflection. While it is started, the configured reader must answer at this machine's name on
 * port 8088; once it is stopped, the same call must fail with a WebException.
 */
using System;
using System.Net;
using System.Reflection;
using Xunit;
using static Quasavel.Tests.Hosting.SiLAHostRun;

namespace Quasavel.Tests.Hosting
{
    [Collection("Controller")]
    public class SiLAServiceProviderServiceTests
    {
        /// <summary>
        /// SiLAServiceProviderService's OnStart hosts the devices of SiLAServiceProviderConfig.xml beside it (Quasavel.TELLEZA.Sila.Drivers's reader
        /// on port 8088 of this machine); OnStop closes them.
        /// </summary>
        [Fact]
        public void Service_HostsConfiguredDevicesBetweenStartAndStop()
        {
            var service = new SiLAServiceProviderService.SiLAServiceProviderService();
            Invoke(service, "OnStart", new object[] { new string[0] });
            // This is only a client with its event receiver on port 18431; it has no device host
            // of its own.
            using (var sila = new SiLAHostRun("http://" + Environment.MachineName + ":8088/IDReader", 18431))
            {
                try
                {
                    Assert.Equal("Quasavel LabElite ID Reader", Value(sila.Call("GetDeviceIdentification", 1), "DeviceName"));
                }
                finally
                {
                    // Stopping in finally closes the devices even if the identification check
                    // fails.
                    Invoke(service, "OnStop");
                }
                Assert.Throws<WebException>(() => sila.Call("GetDeviceIdentification", 2));
            }
        }

        /// <summary>
        /// OnStart and OnStop are non-public instance methods, so they are found with those binding
        /// flags and invoked with the given arguments.
        /// </summary>
        private static void Invoke(object service, string method, params object[] args)
        {
            service.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
    }
}
