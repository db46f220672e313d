/*
 * Acts as a SiLA client in tests. Call builds a SOAP 1.1 envelope in the sila.coop namespace,
 * posts it with WebClient and returns the matching Response element, while a WCF ServiceHost on a
 * second port plays the event receiver and queues every response event. Response then takes events
 * from that queue until it finds the wanted request id. The port constructor also hosts the reader
 * plug-in in process, the URL constructor only talks to a host elsewhere, and Dispose closes
 * whichever hosts were opened.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml.Linq;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.Common.ServiceContracts;
using Quasavel.SiLA.Common.ServiceHosting;
using Quasavel.SiLAServiceProvider.ServiceHosting;
using Xunit;

namespace Quasavel.Tests.Hosting
{
    /// <summary>
    /// A SiLA client on the wire: posts SOAP 1.1 requests to a host and receives its events as the
    /// event receiver named in Reset.
    /// </summary>
    internal sealed class SiLAHostRun : ISiLAEventReceiver, IDisposable
    {
        /// <summary>
        /// This is the namespace both of the command elements sent and of the Response elements
        /// searched for in answers.
        /// </summary>
        private static readonly XNamespace Sila = "http://sila.coop";
        /// <summary>
        /// ResponseEvent fills this on WCF threads and Response drains it on the test thread, so it
        /// needs a thread-safe blocking collection.
        /// </summary>
        private readonly BlockingCollection<Tuple<int, SiLAReturnValue, string>> responses = new BlockingCollection<Tuple<int, SiLAReturnValue, string>>();
        /// <summary>
        /// host stays null when the URL constructor is used on its own.
        /// </summary>
        private readonly ServiceHost host, receiverHost;
        private readonly string url;
        public readonly string ReceiverUrl;

        /// <summary>Hosts Quasavel.TELLEZA.Sila.Drivers's plug-in as SiLAServiceProviderExecuter does, on the given loopback port (receiver on port + 1).</summary>
        public SiLAHostRun(int port) : this("http://localhost:" + port + "/IDReader", port + 1)
        {
            // Only these fields are set, and the plug-in path is the assembly that holds
            // RenbeTorPlugin.
            var config = new SiLADeviceInstanceConfiguration
            {
                SiLANamespace = "http://sila.coop", PluginDllPath = typeof(Quasavel.TELLEZA.Sila.Drivers.RenbeTorPlugin).Assembly.Location,
                DeviceId = "IDReader", Port = port, UrlName = "IDReader", DeviceAddress = "localhost"
            };
            // The chained constructor has already opened the receiver host, so events from the
            // first command sent to this host have a listener.
            host = new SiLAServiceProviderHosting(config.UrlName).CreateHost(config, "localhost", 1024);
            host.Open();
        }

        /// <summary>A client of a host running elsewhere.</summary>
        public SiLAHostRun(string url, int receiverPort)
        {
            this.url = url;
            ReceiverUrl = "http://localhost:" + receiverPort + "/events";
            // The service instance is a wrapper around this object, so incoming event calls land
            // in the event methods below.
            receiverHost = new ServiceHost(new EventReceiverWrapper(this), new Uri(ReceiverUrl));
            receiverHost.AddServiceEndpoint(typeof(ISiLAEventReceiver), new BasicHttpBinding(), "");
            receiverHost.Open();
        }

        public XElement Call(string command, params (string Name, object Value)[] parts)
        {
            // Each part becomes a child element holding its value as text, e.g. ("requestId", 4)
            // gives <requestId>4</requestId> inside <Reset>.
            var envelope = new XElement(XName.Get("Envelope", "http://schemas.xmlsoap.org/soap/envelope/"),
                new XElement(XName.Get("Body", "http://schemas.xmlsoap.org/soap/envelope/"),
                    new XElement(Sila + command, parts.Select(p => new XElement(Sila + p.Name, p.Value)))));
            using (var client = new WebClient())
            {
                client.Headers["Content-Type"] = "text/xml; charset=utf-8";
                client.Headers["SOAPAction"] = "\"http://sila.coop/" + command + "\"";
                // Single throws unless the answer holds exactly one element named the command plus
                // "Response"; an HTTP error status surfaces as a WebException from UploadString.
                return XDocument.Parse(client.UploadString(url, envelope.ToString())).Descendants(Sila + command + "Response").Single();
            }
        }

        public XElement Call(string command, int requestId, string lockId = "", params (string Name, object Value)[] parts)
        {
            // requestId and lockId always come first, ahead of any extra parts.
            return Call(command, new[] { ("requestId", (object)requestId), ("lockId", lockId) }.Concat(parts).ToArray());
        }

        public XElement Reset(int requestId)
        {
            // Names ReceiverUrl as the event receiver, so all later response events for this
            // device reach this object.
            return Call("Reset", requestId, "", ("deviceId", "IDReader"), ("eventReceiverURI", ReceiverUrl), ("PMSId", "PMS"),
                ("errorHandlingTimeout", "PT10S"), ("simulationMode", false));
        }

        public static string Value(XElement response, string name)
        {
            // Matches on local name only and takes the first match anywhere in the tree, so the
            // element's namespace plays no part.
            return response.Descendants().First(e => e.Name.LocalName == name).Value;
        }

        public static int Code(XElement response)
        {
            return int.Parse(Value(response, "returnCode"));
        }

        /// <summary>The response event of the given request (waits up to 30 s).</summary>
        public Tuple<int, SiLAReturnValue, string> Response(int requestId)
        {
            Tuple<int, SiLAReturnValue, string> response;
            // Each TryTake waits up to 30 s for the next event, and an event with another id is
            // dropped before waiting again, so the total wait can pass 30 s while other events
            // keep arriving.
            while (responses.TryTake(out response, 30000))
            {
                if (response.Item1 == requestId) return response;
            }
            throw new TimeoutException("No response event for request " + requestId);
        }

        public SiLAReturnValue ResponseEvent(int requestId, SiLAReturnValue returnValue, string responseData)
        {
            // The event is queued and acknowledged with Success; the other event kinds are
            // acknowledged but not stored.
            responses.Add(Tuple.Create(requestId, returnValue, responseData));
            return new SiLAReturnValue { returnCode = SiLAReturnCodes.Success };
        }

        public SiLAReturnValue DataEvent(int requestId, string dataValue) => new SiLAReturnValue { returnCode = SiLAReturnCodes.Success };

        public SiLAReturnValue ErrorEvent(int requestId, SiLAReturnValue returnValue, ref string continuationTask) => new SiLAReturnValue { returnCode = SiLAReturnCodes.Success };

        public SiLAReturnValue StatusEvent(string deviceId, SiLAReturnValue returnValue, string eventDescription) => new SiLAReturnValue { returnCode = SiLAReturnCodes.Success };

        public void Dispose()
        {
            // host is null when the URL constructor was used, hence the null-conditional close.
            host?.Close();
            receiverHost.Close();
        }
    }
}
