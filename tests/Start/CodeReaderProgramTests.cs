using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quasavel.CodeReader.Core.Communication;
using Xunit;

namespace Quasavel.Tests.Start
{
    /// <summary>
    /// The start program as the README runs it: its app.config enables the XML-RPC listener (12345), the
    /// discovery service (34569) and the SiLA hosts of SiLAServiceProviderConfig.xml; ENTER ends it.
    /// </summary>
    [Collection("Controller")]
    public class CodeReaderProgramTests
    {
        [Fact]
        public void Program_AnswersOnTheServicesItsConfigEnables_UntilEnter()
        {
            var start = new ProcessStartInfo("mono", "Quasavel.CodeReader.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                try
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Press ENTER"))
                    {
                    }

                    using (var client = new TcpClient("127.0.0.1", 12345))
                    {
                        var connection = new SimpleXmlRpcConnectionBase(client.GetStream(), client.Client.RemoteEndPoint);
                        connection.Write(new SimpleXmlRpcCommand("GetApplicationVersion"));
                        Assert.Equal(0, connection.ReadResponse().ErrorNumber);
                    }

                    using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        udp.Client.ReceiveTimeout = 5000;
                        byte[] query = Encoding.ASCII.GetBytes("QUASAVEL_BROADCAST bdc_headerid 2271560481");
                        udp.Send(query, query.Length, new IPEndPoint(IPAddress.Loopback, 34569));
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        Assert.Contains("bdc_modulename \"I.D. Reader\"", Encoding.ASCII.GetString(udp.Receive(ref from)));
                    }
                }
                finally
                {
                    process.StandardInput.WriteLine();
                    Assert.True(process.WaitForExit(30000));
                }
            }
        }
    }
}
