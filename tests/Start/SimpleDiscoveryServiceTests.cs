/*
 * Checks that a discovery service answers a UDP query sent to its configured port with its
 * address, module name and module number. The query comes from a loopback socket on an ephemeral
 * port. The service is stopped in finally, so its port is freed even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quasavel.CodeReader.Core.Communication;
using Xunit;

namespace Quasavel.Tests.Start
{
    public class SimpleDiscoveryServiceTests
    {
        [Fact]
        public void Query_GetsTheReplyWithAddressModuleNameAndSerialNumber()
        {
            var settings = new SimpleDiscoveryServiceSettings { IpPort = 34571, ModuleName = "I.D. Reader" };
            // The "4711" given here comes back as bdc_modulenumber.
            var service = new SimpleDiscoveryService("4711", settings);
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // With a five-second timeout, Receive throws a SocketException instead of
                    // blocking forever when no reply arrives.
                    client.Client.ReceiveTimeout = 5000;
                    byte[] query = Encoding.ASCII.GetBytes("QUASAVEL_BROADCAST bdc_headerid 2271560481");
                    client.Send(query, query.Length, new IPEndPoint(IPAddress.Loopback, 34571));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    string reply = Encoding.ASCII.GetString(client.Receive(ref from));

                    Assert.Contains("bdc_ipaddress \"127.0.0.1\"", reply);
                    Assert.Contains("bdc_modulename \"I.D. Reader\"", reply);
                    Assert.Contains("bdc_modulenumber 4711 ", reply);

                    // An earlier parameter whose name ends with the header id's name is not the header id.
                    query = Encoding.ASCII.GetBytes("QUASAVEL_BROADCAST old_bdc_headerid 1 bdc_headerid 2271560481");
                    client.Send(query, query.Length, new IPEndPoint(IPAddress.Loopback, 34571));
                    // The reply to this second query must carry bdc_counter 2.
                    Assert.Contains("bdc_counter 2 ", Encoding.ASCII.GetString(client.Receive(ref from)));
                }
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
