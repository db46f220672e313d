/*
 * Starts the built program as a separate mono process, checks each service it opens, and ends it
 * through standard input. Output lines are read asynchronously until one contains "Press ENTER",
 * which marks startup as finished. The test then speaks XML-RPC over TCP, sends a discovery query
 * over UDP, and drives the SiLA host through SiLAHostRun. The finally block writes an empty line
 * to stdin and requires the process to exit within 30 seconds, so that a failed assertion still
 * stops the program.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quasavel.CodeReader.Core.Communication;
using Quasavel.Tests.Hosting;
using Xunit;

namespace Quasavel.Tests.Start
{
    /// <summary>
    /// The start program as the README runs it: its app.config names the simulation picture and enables the
    /// XML-RPC listener (12345), the discovery service (34569) and the SiLA hosts of SiLAServiceProviderConfig.xml
    /// (8088, shared with the hosting tests), whose reader plug-in drives the program's controller; ENTER ends it.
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
            // The relative path resolves against the working directory set above; the variable is
            // set only for the child process's environment.
            start.EnvironmentVariables[easycodeii_idreaderLib.COM_Class.CameraPictureVariable] = "Pictures/Rack96.txt";
            using (var process = Process.Start(start))
            {
                try
                {
                    var started = new ManualResetEventSlim();
                    // The handler is attached before BeginOutputReadLine starts reading, so that
                    // no line is missed.
                    process.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("Press ENTER")) started.Set(); };
                    process.BeginOutputReadLine();
                    Assert.True(started.Wait(60000));

                    using (var client = new TcpClient("127.0.0.1", 12345))
                    {
                        var connection = new SimpleXmlRpcConnectionBase(client.GetStream(), client.Client.RemoteEndPoint);
                        connection.Write(new SimpleXmlRpcCommand("GetApplicationVersion"));
                        Assert.Equal("1.0.0.0", connection.ReadResponse().Data[0]);
                        connection.Write(new SimpleXmlRpcCommand("RunProfile", "B0", "default", "Immediate", "", "false"));
                        // Data holds the response's lines, and the run's results include the line
                        // BeginGroup:Tubes.
                        Assert.Contains("BeginGroup:Tubes", connection.ReadResponse().Data);
                        // A simulation run analyses the picture that the program's config names.
                        connection.Write(new SimpleXmlRpcCommand("RunProfile", "B2", "default", "Simulation", "", "false"));
                        // Finding TB000096 shows that the results reach the last of the 96 tubes.
                        Assert.Contains(connection.ReadResponse().Data, d => d.Contains("CodeValue=TB000096;"));
                    }

                    using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        // Without a timeout, Receive would block indefinitely if no answer came;
                        // with 5 seconds the test fails instead.
                        udp.Client.ReceiveTimeout = 5000;
                        byte[] query = Encoding.ASCII.GetBytes("QUASAVEL_BROADCAST bdc_headerid 2271560481");
                        udp.Send(query, query.Length, new IPEndPoint(IPAddress.Loopback, 34569));
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        Assert.Contains("bdc_modulename \"I.D. Reader\"", Encoding.ASCII.GetString(udp.Receive(ref from)));
                    }

                    using (var sila = new SiLAHostRun("http://localhost:8088/IDReader", 18461))
                    {
                        Assert.Equal(2, SiLAHostRun.Code(sila.Reset(1)));
                        // Waiting for Reset's response to request 1 makes sure Reset has finished
                        // before Initialize is sent.
                        sila.Response(1);
                        Assert.Equal(2, SiLAHostRun.Code(sila.Call("Initialize", 2)));
                        Assert.Equal(3, sila.Response(2).Item2.returnCode);
                        Assert.Equal(2, SiLAHostRun.Code(sila.Call("IDR_RunProfile", 3, "", ("batchID", "B1"), ("profileName", "default"),
                            ("cameraTriggerMode", "Immediate"), ("barcodeGroupsAndMasks", ""), ("showErrorDialog", false))));
                        // Item3 is the response data, which carries RK000123, the rack code in the
                        // configured picture.
                        Assert.Contains("RK000123", sila.Response(3).Item3);
                    }
                }
                finally
                {
                    // Writing an empty line is the ENTER that ends the program.
                    process.StandardInput.WriteLine();
                    Assert.True(process.WaitForExit(30000));
                }
            }
        }
    }
}
