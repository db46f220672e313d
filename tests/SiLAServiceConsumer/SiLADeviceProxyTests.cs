/*
 * Tests SiLADeviceProxy, the consumer side, against a real in-process host and against a fake.
 * DeviceHostFixture hosts this test assembly as the plug-in on port 18761, once for the test
 * class. Each test connects its own proxy with an event receiver on its own port, resets and
 * initializes the device, then runs synchronous, mandatory and plug-in commands. FakeDevice stands
 * in for both the provider proxy and the event receiver, so the concurrency test decides when each
 * response event arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceHosting;
using Quasavel.SiLA.ServiceConsumer;
using Quasavel.SiLA.ServiceProvider;
using Quasavel.SiLAServiceProvider.ServiceHosting;
using Xunit;

namespace Quasavel.Tests.SiLAServiceConsumer
{
    /// <summary>
    /// A device plug-in for the in-process host: it answers ReadMultipleCodes with a response event
    /// (the host loads every plug-in class of this assembly, so FakeDevicePlugin names the device class).
    /// </summary>
    [SiLAServiceProviderPluginClass]
    public class ConsumerTestPlugin
    {
        /// <summary>
        /// Supplies a ParameterSet holding code 4711 as response event data, and the test looks for
        /// that text in the received data.
        /// </summary>
        [SiLACommandCallback(CommandSet.optional, CallbackType.asynchronous)]
        public void ReadMultipleCodes(AsyncCallbackSiLAContext silaContext)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<ParameterSet><Parameter name=\"codeListXML\"><String>4711</String></Parameter></ParameterSet>");
            silaContext.ResponseEventData = doc;
        }

        /// <summary>
        /// The callback is empty; the test only checks that the command is accepted with 2 and that
        /// its response event carries 3.
        /// </summary>
        [SiLACommandCallback(CommandSet.optional, CallbackType.asynchronous)]
        public void GetConfiguration(AsyncCallbackSiLAContext silaContext, int configLevel, string password)
        {
        }
    }

    /// <summary>
    /// A device that starts every command (2) and a receiver whose response events the test raises.
    /// </summary>
    public sealed class FakeDevice : ISiLAServiceProviderProxy, IEventReceiver
    {
        public string SiLANamespace => "http://sila.coop";
        public IDictionary<string, MethodInfo> Commands => null;
        public void ParseWsdl(Uri wsdlBaseUri) { }
        /// <summary>
        /// Every command is answered with 2, whatever its name or parameters.
        /// </summary>
        public SiLAReturnValue ExecuteCommand(string commandName, params object[] parameters) => new SiLAReturnValue { returnCode = 2 };
        public SiLAReturnValue ExecuteCommand(string commandName, IDictionary<string, object> namedParameters) => new SiLAReturnValue { returnCode = 2 };
        public string Host { set { } }
        public int Port { set { } }
        public Uri EventReceiverUri => new Uri("http://localhost/");
        public bool IsStarted { get; private set; }
        public event Action<int, string> DataEventHandler;
        public event Action<int, SiLAReturnValue, string> ErrorEventHandler;
        public event Action<int, SiLAReturnValue, string> ResponseEventHandler;
        public event Action<string, SiLAReturnValue, string> StatusEventHandler;
        public void Start(string silaNamespace) => IsStarted = true;
        public void Stop() => IsStarted = false;
        public void Dispose() { }
        /// <summary>
        /// Raises a response event with code 3 and empty data for the given id, on the caller's
        /// thread.
        /// </summary>
        public void Respond(int requestId) => ResponseEventHandler(requestId, new SiLAReturnValue { returnCode = 3 }, "");
    }

    public sealed class DeviceHostFixture : IDisposable
    {
        /// <summary>
        /// The tests' event receivers use ports 18762 to 18764, so none of them collides with the
        /// host.
        /// </summary>
        public const int Port = 18761;
        public readonly ServiceHost Host;

        public DeviceHostFixture()
        {
            var config = new SiLADeviceInstanceConfiguration
            {
                SiLANamespace = "http://sila.coop", PluginDllPath = typeof(ConsumerTestPlugin).Assembly.Location,
                DeviceId = "Reader1", Port = Port, UrlName = "ConsumerTestReader", DeviceAddress = "local",
            };
            // Hosts the assembly of ConsumerTestPlugin, and the device is then reached at
            // /ConsumerTestReader.
            Host = new SiLAServiceProviderHosting(config.UrlName).CreateHost(config, "localhost", 1024);
            Host.Open();
        }

        public void Dispose() => Host.Close();
    }

    public class SiLADeviceProxyTests : IClassFixture<DeviceHostFixture>
    {
        private static SiLADeviceProxy Connect(int eventPort)
        {
            // This DeviceId is what GetStatus reports back, as the first test checks.
            var proxy = new SiLADeviceProxy { DeviceId = "Consumer1" };
            // The proxy's event receiver is placed on localhost at a port that differs for each
            // test.
            proxy.EventReceiver.Host = "localhost";
            proxy.EventReceiver.Port = eventPort;
            proxy.Connect(new Uri("http://localhost:" + DeviceHostFixture.Port + "/ConsumerTestReader"));
            return proxy;
        }

        private static void ResetAndInitialize(SiLADeviceProxy proxy)
        {
            // Execute with a timeout returns Reset's immediate code 2, and by the time it returns,
            // the response event's 3 is in AsyncReturnValue.
            var reset = new ResetCommand();
            Assert.Equal(2, proxy.Execute(reset, TimeSpan.FromSeconds(30)).returnCode);
            Assert.Equal(3, reset.AsyncReturnValue.returnCode);
            var initialize = new InitializeCommand();
            // Initialize's immediate code is not checked; only its response event must carry 3.
            proxy.Execute(initialize, TimeSpan.FromSeconds(30));
            Assert.Equal(3, initialize.AsyncReturnValue.returnCode);
        }

        [Fact]
        public void SyncCommands_ReadStatusAndIdentification()
        {
            using (var proxy = Connect(18762))
            {
                ResetAndInitialize(proxy);
                var status = new GetStatusCommand();
                // GetStatus is synchronous, so its code 1 arrives with the answer itself.
                Assert.Equal(1, proxy.Execute(status).returnCode);
                Assert.Equal(new object[] { "Consumer1", State.idle }, new object[] { status.DeviceId, status.State });
                var identification = new GetDeviceIdentificationCommand();
                proxy.Execute(identification);
                // Every plug-in class of this test assembly is loaded; each names device class 14.
                Assert.Equal(14, identification.DeviceDescription.SiLADeviceClass);
            }
        }

        [Fact]
        public void PluginCommand_ReceivesItsResponseEvent()
        {
            using (var proxy = Connect(18763))
            {
                ResetAndInitialize(proxy);
                // The plug-in command is looked up by name in the proxy's Commands.
                var read = new SiLACommand(proxy.Commands["ReadMultipleCodes"]);
                Assert.Equal(2, proxy.ExecuteAsync(read).returnCode);
                // ExecuteAsync returns at once with 2, and WaitForExecutionFinished blocks until
                // the response event arrives, for up to 30 s.
                Assert.Equal(3, proxy.WaitForExecutionFinished(read, TimeSpan.FromSeconds(30)).returnCode);
                // ReceivedDataRaw may hold null entries, hence the null check before Contains.
                Assert.Contains(read.ReceivedDataRaw, data => data != null && data.Contains("4711"));

                // The configuration commands run in idle too.
                Assert.True(SpinWait.SpinUntil(() => { var status = new GetStatusCommand(); proxy.Execute(status); return status.State == State.idle; }, 5000));
                // This command's response event must carry 3 as well.
                var configuration = new GetConfigurationCommand(1, "");
                Assert.Equal(2, proxy.Execute(configuration, TimeSpan.FromSeconds(30)).returnCode);
                Assert.Equal(3, configuration.AsyncReturnValue.returnCode);
            }
        }

        [Fact]
        public void ConcurrentWaits_EachWakesForItsOwnResponse()
        {
            var device = new FakeDevice();
            // The non-public constructor takes the fake twice, once as the provider proxy and once
            // as the event receiver.
            var proxy = (SiLADeviceProxy)Activator.CreateInstance(typeof(SiLADeviceProxy), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { device, device }, null);
            proxy.Connect(new Uri("http://localhost/"));
            // The round runs five times, which gives an interleaving that wakes the wrong waiter
            // several chances to show.
            for (int i = 0; i < 5; i++)
            {
                var first = new SiLACommand("First");
                var second = new SiLACommand("Second");
                proxy.ExecuteAsync(first);
                proxy.ExecuteAsync(second);
                // The second command's waiter starts first and the first command's waiter 100 ms
                // later, so when the first event comes, a waiter for another request is already
                // blocked; each waiter must still return only its own result.
                var secondWait = Task.Run(() => proxy.WaitForExecutionFinished(second, TimeSpan.FromSeconds(5)));
                Thread.Sleep(100);                                          // the other command's waiter waits first
                var firstWait = Task.Run(() => proxy.WaitForExecutionFinished(first, TimeSpan.FromSeconds(5)));
                Thread.Sleep(100);
                // Each event is raised only after both waiters are blocked, and firstWait must
                // finish while secondWait is still waiting.
                device.Respond(first.RequestId);
                Assert.Equal(3, firstWait.Result.returnCode);
                device.Respond(second.RequestId);
                Assert.Equal(3, secondWait.Result.returnCode);
            }
        }

        [Fact]
        public void DisconnectAndDispose_EndTheConnection()
        {
            var proxy = Connect(18764);
            // After Disconnect, Execute throws InvalidOperationException; after Dispose, even
            // Connect throws ObjectDisposedException.
            proxy.Disconnect();
            Assert.Throws<InvalidOperationException>(() => proxy.Execute(new GetStatusCommand()));
            proxy.Dispose();
            Assert.Throws<ObjectDisposedException>(() => proxy.Connect(new Uri("http://localhost:" + DeviceHostFixture.Port + "/ConsumerTestReader")));
        }
    }
}
