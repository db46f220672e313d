using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Quasavel.SiLA.Common;
using Quasavel.SiLA.ServiceConsumer;

namespace SiLAClientExample
{
    /// <summary>
    /// Connects to a running SiLA device host, resets and initializes the reader, reads its status
    /// and identification, chooses a profile and reads the codes, printing each answer.
    /// Arguments: the device URL (e.g. http://hostname:8088/IDReader for the SiLAServiceProviderExecuter host) and
    /// optionally a profile name (default "default") and the event receiver's port (default 49781).
    /// </summary>
    static class Program
    {
        static void Print(string command, SiLAReturnValue value)
        {
            Console.WriteLine("{0}: {1}", command, value == null ? "-" : string.Format("ReturnCode={0} Message='{1}' Duration={2}", value.returnCode, value.message, value.duration));
        }

        static void Run(SiLADeviceProxy device, SiLACommand command)
        {
            Print(command.Name, device.Execute(command, TimeSpan.FromMinutes(2)));
            Print(command.Name + " response event", command.AsyncReturnValue);
            // Response data is a ParameterSet: each parameter is printed with its (unescaped) text.
            foreach (string data in command.ReceivedDataRaw.Where(data => !string.IsNullOrEmpty(data)))
            {
                var document = new XmlDocument();
                document.LoadXml(data);
                foreach (XmlNode parameter in document.DocumentElement.SelectNodes("Parameter"))
                {
                    Console.WriteLine("  {0}: {1}", parameter.Attributes["name"].Value, parameter.InnerText);
                }
            }
            // The device is back in idle only after its response event: the next command waits for that.
            SpinWait.SpinUntil(() =>
            {
                var status = new GetStatusCommand();
                device.Execute(status);
                return status.State == State.idle;
            }, TimeSpan.FromSeconds(10));
        }

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: SiLAClientExample.exe <device URL> [profile] [event receiver port]");
                return 1;
            }

            using (var device = new SiLADeviceProxy { DeviceId = "SiLAClientExample" })
            {
                device.EventReceiver.Host = "localhost";
                device.EventReceiver.Port = args.Length > 2 ? int.Parse(args[2]) : 49781;
                device.Connect(new Uri(args[0]));
                Console.WriteLine("Connected, events at {0}; commands: {1}", device.EventReceiverUri, string.Join(", ", device.Commands.Keys));

                Run(device, new ResetCommand());
                Run(device, new InitializeCommand());

                var status = new GetStatusCommand();
                Print("GetStatus", device.Execute(status));
                Console.WriteLine("  device '{0}', state {1}, locked {2}, time {3}", status.DeviceId, status.State, status.Locked, status.CurrentTime);

                var identification = new GetDeviceIdentificationCommand();
                Print("GetDeviceIdentification", device.Execute(identification));
                DeviceIdentification description = identification.DeviceDescription;
                Console.WriteLine("  {0} by {1}, class {2}, firmware {3}", description.DeviceName, description.DeviceManufacturer, description.SiLADeviceClass, description.DeviceFirmwareVersion);

                var setParameters = new SiLACommand(device.Commands["SetParameters"]);
                setParameters.Parameters["paramsXML"] = "<ParameterSet><Parameter name=\"Profile\">" + (args.Length > 1 ? args[1] : "default") + "</Parameter>"
                    + "<Parameter name=\"CameraTriggerMode\">Immediate</Parameter></ParameterSet>";
                Run(device, setParameters);

                Run(device, new SiLACommand(device.Commands["ReadMultipleCodes"]));
                device.Disconnect();
            }
            return 0;
        }
    }
}
