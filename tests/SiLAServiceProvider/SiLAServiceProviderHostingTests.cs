/*
 * Runs a device host end to end over HTTP, with a plug-in taken from this test assembly. The
 * configuration's PluginDllPath points at this assembly, so FakeDevicePlugin's callbacks become
 * the device's commands. The test opens the host and calls it through a WCF channel typed by
 * IFakeDeviceClient, while a SiLAHostRun instance collects the asynchronous responses. The static
 * FakeDevicePlugin.Measured is how the test sees that Fake_Measure ran. WaitForState polls
 * GetStatus, because Reset and Initialize only accept the command and change the state later.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceHosting;
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLAServiceProvider.ServiceHosting;
using Quasavel.Tests.Hosting;
using Xunit;

namespace Quasavel.Tests.SiLAServiceProvider
{
    /// <summary> A plug-in with one device command; the host loads it from this test assembly. </summary>
    [SiLAServiceProviderPluginClass]
    public class FakeDevicePlugin
    {
        [SiLACommandCallback(CommandSet.required, CallbackType.synchronous)]
        public void GetDeviceIdentification(SyncCallbackSiLAContext silaContext, DeviceIdentification deviceDescription)
        {
            // GetStatus's answer is expected to carry this 14 as its device class.
            deviceDescription.SiLADeviceClass = 14;
        }

        [SiLACommandCallback(CommandSet.custom, CallbackType.asynchronous)]
        public void Fake_Measure(AsyncCallbackSiLAContext silaContext, string sampleName, int repeats)
        {
            // With sampleName "sample" and repeats 3, this stores "sample3", which the test
            // compares after the response event.
            Measured = sampleName + repeats;
        }

        /// <summary>
        /// Static so that the test can read the result without holding the plug-in instance.
        /// </summary>
        public static string Measured;
    }

    /// <summary>
    /// Each operation's Action and the contract's name must match what the host publishes, or WCF
    /// cannot dispatch the calls.
    /// </summary>
    [ServiceContract(Namespace = "http://sila.coop", Name = "FakeDevice")]
    public interface IFakeDeviceClient
    {
        [OperationContract(Action = "http://sila.coop/GetStatus")]
        SiLAReturnValue GetStatus(int requestId, out string deviceId, out State state, out CommandDescription[] subStates, out bool locked, out string PMSId, out DateTime currentTime);

        [OperationContract(Action = "http://sila.coop/Reset")]
        SiLAReturnValue Reset(int requestId, string lockId, string deviceId, string eventReceiverURI, string PMSId, string errorHandlingTimeout, bool simulationMode);

        [OperationContract(Action = "http://sila.coop/Initialize")]
        SiLAReturnValue Initialize(int requestId, string lockId);

        [OperationContract(Action = "http://sila.coop/Fake_Measure")]
        SiLAReturnValue Fake_Measure(int requestId, string lockId, string sampleName, int repeats);
    }

    public class SiLAServiceProviderHostingTests
    {
        [Fact]
        public void HostAnswersMandatoryAndPluginCommandsOverHttp()
        {
            int port = FreePort(), receiverPort = FreePort();
            var deviceConfig = new SiLADeviceInstanceConfiguration
            {
                SiLANamespace = "http://sila.coop",
                PluginDllPath = typeof(FakeDevicePlugin).Assembly.Location,
                DeviceId = "fake1",
                Port = port,
                UrlName = "FakeDevice",
                DeviceAddress = "loopback"
            };
            ServiceHost host = new SiLAServiceProviderHosting(deviceConfig.UrlName).CreateHost(deviceConfig, "localhost", 1024);
            // The receiver listens on its own free port; its ReceiverUrl goes to Reset as the
            // event receiver, and Response(5) later waits for the response event to request 5.
            var receiver = new SiLAHostRun("http://localhost:" + port + "/FakeDevice", receiverPort);
            host.Open();
            try
            {
                // The published schema has the plug-in command, its parameters marked required.
                string schema = new System.Net.WebClient().DownloadString("http://localhost:" + port + "/FakeDevice?xsd=xsd0");
                // Checks that repeats is published as a required xs:int, matching the plug-in
                // method's int parameter.
                Assert.Contains("minOccurs=\"1\" name=\"repeats\" type=\"xs:int\"", schema);
                var factory = new ChannelFactory<IFakeDeviceClient>(new BasicHttpBinding(), "http://localhost:" + port + "/FakeDevice");
                IFakeDeviceClient client = factory.CreateChannel();
                string deviceId, pmsId;
                State state;
                CommandDescription[] subStates;
                bool locked;
                DateTime currentTime;

                SiLAReturnValue status = client.GetStatus(1, out deviceId, out state, out subStates, out locked, out pmsId, out currentTime);
                Assert.Equal(SiLAReturnCodes.Success, status.returnCode);
                Assert.Equal(State.startup, state);
                Assert.Equal("fake1", deviceId);
                Assert.Equal(14, status.deviceClass);

                // The device command is refused before Reset and Initialize, and accepted after.
                Assert.Equal(SiLAReturnCodes.CommandNotAllowedInThisState, client.Fake_Measure(2, "", "s", 1).returnCode);
                Assert.Equal(SiLAReturnCodes.AsynchronousCommandAccepted, client.Reset(3, "", "fake1", receiver.ReceiverUrl, "", "PT1S", false).returnCode);
                // Reset only accepts the command; the move to standby happens afterwards, so the
                // test polls before sending Initialize, which standby requires.
                WaitForState(client, State.standby);
                Assert.Equal(SiLAReturnCodes.AsynchronousCommandAccepted, client.Initialize(4, "").returnCode);
                WaitForState(client, State.idle);
                Assert.Equal(SiLAReturnCodes.AsynchronousCommandAccepted, client.Fake_Measure(5, "", "sample", 3).returnCode);
                // The call itself only answers that the command was accepted; its end arrives as a
                // response event at the receiver, whose Item2 holds the return value.
                Assert.Equal(SiLAReturnCodes.AsynchronousCommandHasFinished, receiver.Response(5).Item2.returnCode);
                Assert.Equal("sample3", FakeDevicePlugin.Measured);
                // Confirms that the device is back in idle once the plug-in command has finished.
                WaitForState(client, State.idle);
                ((IClientChannel)client).Close();
            }
            finally
            {
                // Runs even when an assertion fails, so that the host and the receiver release
                // their ports for the other tests.
                host.Close();
                receiver.Dispose();
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the OS pick a free port; the listener is stopped at once so that the
            // host can bind to that port.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitForState(IFakeDeviceClient client, State expected)
        {
            string deviceId, pmsId;
            // Starting from startup makes the loop poll at least once, unless startup is itself
            // the expected state.
            State state = State.startup;
            CommandDescription[] subStates;
            bool locked;
            DateTime currentTime;
            // At most 100 polls of 50 ms each, about 5 seconds, before the final assert fails on
            // the last state seen.
            for (int i = 0; i < 100 && state != expected; i++)
            {
                Thread.Sleep(50);
                client.GetStatus(10, out deviceId, out state, out subStates, out locked, out pmsId, out currentTime);
            }
            Assert.Equal(expected, state);
        }
    }
}
