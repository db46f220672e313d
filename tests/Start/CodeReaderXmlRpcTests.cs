/*
 * Exercises the XML-RPC command listener end to end over a loopback TCP connection. The Listener
 * fixture points the camera-picture environment variable at the rack picture, installs a
 * synchronization context if the thread has none, sets a reader model with loaded profiles, then
 * creates and starts the listener type by reflection; its Dispose stops it. Each test sends one
 * command through Call and checks the error number and answer data. One fixture instance is shared
 * by the class's tests, and the Controller collection runs them one after another with other tests
 * in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Core.Communication;
using Quasavel.CodeReader.Core.Utils;
using Xunit;

namespace Quasavel.Tests.Start
{
    /// <summary>
    /// The start's XML-RPC jobs: the listener, started on its own port as the controller starts it, serves
    /// the controller and the reader model with the shipped profiles; the camera sees Pictures/Rack96.txt.
    /// </summary>
    [Collection("Controller")]
    public class CodeReaderXmlRpcTests : IClassFixture<CodeReaderXmlRpcTests.Listener>
    {
        private const int Port = 12361;

        public class Listener : IDisposable
        {
            /// <summary>
            /// Held as object because the listener type is reached by reflection, so Start and Stop
            /// are also invoked by name.
            /// </summary>
            private readonly object _listener;

            public Listener()
            {
                // Set before the model and listener exist, so the camera reads the rack text
                // picture; the StoreImage test relies on finding RK000123 in what gets stored.
                Environment.SetEnvironmentVariable(easycodeii_idreaderLib.COM_Class.CameraPictureVariable,
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pictures", "Rack96.txt"));
                // Only fills an empty context, leaving any existing one in place.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                }
                // A new model over the Controller singleton replaces ReaderModel.Current, and its
                // profiles are loaded so that "default" can be run.
                ReaderModel.Current = new ReaderModel(Controller.Instance);
                ReaderModel.Current.LoadProfiles();

                var type = typeof(SimpleXmlRpc).Assembly.GetType("Quasavel.CodeReader.Core.Communication.SimpleXmlRpcListener");
                // The listener constructor takes the port that Call connects to.
                _listener = Activator.CreateInstance(type, Port);
                type.GetMethod("Start").Invoke(_listener, null);
            }

            public void Dispose()
            {
                _listener.GetType().GetMethod("Stop").Invoke(_listener, null);
            }
        }

        /// <summary>
        /// Opens a new connection for each command and disposes it after one response, so no state
        /// rides on a connection between calls; data items go out in the order given.
        /// </summary>
        private static SimpleXmlRpcResponse Call(string commandName, params string[] data)
        {
            using (var client = new TcpClient("127.0.0.1", Port))
            {
                var connection = new SimpleXmlRpcConnectionBase(client.GetStream(), client.Client.RemoteEndPoint);
                connection.Write(new SimpleXmlRpcCommand(commandName, data));
                return connection.ReadResponse();
            }
        }

        [Fact]
        public void GetApplicationVersion_AnswersTheProductVersion()
        {
            var response = Call("GetApplicationVersion");

            Assert.Equal(0, response.ErrorNumber);
            Assert.Equal(ApplicationInfo.ProductVersion, response.Data[0]);
        }

        [Fact]
        public void RunProfile_AnswersTheRackAndTubeCodesRead()
        {
            // Positional arguments: batch name, profile name, "Immediate", an empty string and
            // "false".
            var response = Call("RunProfile", "batch 1", "default", "Immediate", "", "false");

            Assert.Equal(0, response.ErrorNumber);
            Assert.Equal("batch 1", response.Data[0]);
            // The answer's first item echoes the batch name. Code entries are semicolon-separated
            // key=value pairs, and the entry for position 1 holds the rack code.
            Assert.Contains(response.Data, d => d.StartsWith("PositionNumber=1;") && d.Contains("CodeValue=RK000123;"));
            Assert.Contains("BeginGroup:Tubes", response.Data);
            Assert.Contains(response.Data, d => d.Contains("CodeValue=TB000096;"));
        }

        [Fact]
        public void RunProfileRead_ThenRunProfileExportWithItsBatchToken()
        {
            var read = Call("RunProfileRead", "batch 2", "default", "Immediate", "", "false");
            Assert.Equal(0, read.ErrorNumber);

            // The read's second data item is handed back as the batch token for the export.
            var export = Call("RunProfileExport", read.Data[1]);

            Assert.Equal(0, export.ErrorNumber);
        }

        /// <summary>
        /// Each row pairs an error number with a request: 803 for an unknown command, 805 for an
        /// unknown profile, and 807 for export with token "0".
        /// </summary>
        [Theory]
        [InlineData(803, "NoSuchCommand")]
        [InlineData(805, "RunProfile", "batch", "no such profile", "Immediate", "", "false")]
        [InlineData(807, "RunProfileExport", "0")]
        public void ErrorAnswers(int errorNumber, string commandName, params string[] data)
        {
            Assert.Equal(errorNumber, Call(commandName, data).ErrorNumber);
        }

        [Fact]
        public void StoreImage_StoresTheCameraPictureWithOverwriteAsGiven()
        {
            string folder = Path.Combine(Path.GetTempPath(), "StoreImageTest");
            Directory.CreateDirectory(folder);
            // Clears any leftover file so the first store, with overwrite "false", has nothing in
            // its way. File.Delete does not throw when the file is absent.
            File.Delete(Path.Combine(folder, "rack.png"));

            Assert.Equal(0, Call("StoreImage", "camera", folder, "rack.png", "50", "false").ErrorNumber);
            Assert.Contains("RK000123", File.ReadAllText(Path.Combine(folder, "rack.png")));
            // The same store with overwrite "false" now meets the existing file and answers 805.
            // With "true" it answers 0.
            Assert.Equal(805, Call("StoreImage", "present", folder, "rack.png", "50", "false").ErrorNumber);
            Assert.Equal(0, Call("StoreImage", "present", folder, "rack.png", "50", "true").ErrorNumber);
        }

        [Fact]
        public void AttachIDCapper_ThenDetachIDCapper()
        {
            // AttachedDevice.Default is process-wide state. Attach sets it with port 5000, and
            // detach by the same address clears it.
            Assert.Equal(0, Call("AttachIDCapper", "127.0.0.2", "5000", "capper").ErrorNumber);
            Assert.True(AttachedDevice.Default.IsAttached);
            Assert.Equal(5000, AttachedDevice.Default.Port);

            Assert.Equal(0, Call("DetachIDCapper", "127.0.0.2").ErrorNumber);
            Assert.False(AttachedDevice.Default.IsAttached);
        }
    }
}
