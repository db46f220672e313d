using System;
using System.IO;
using System.Threading;
using Quasavel.CodeReader.Core;
using Xunit;
using static Quasavel.Tests.Hosting.SiLAHostRun;

namespace Quasavel.Tests.Hosting
{
    [Collection("Controller")]
    public class ReaderPluginCommandsTests
    {
        /// <summary>
        /// Quasavel.TELLEZA.Sila.Drivers's commands over SOAP reach the Controller and the reader stand-in; each response event
        /// carries the result, the reading commands the codes of the camera's picture.
        /// </summary>
        [Fact]
        public void PluginCommands_ResponseEventsCarryResults()
        {
            Environment.SetEnvironmentVariable("EasyCodeII_CameraPicture", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pictures", "Rack96.txt"));
            // This is a unique temporary path for IDR_StoreImage, and the file is deleted once the
            // host is disposed.
            string image = Path.Combine(Path.GetTempPath(), "sila-" + Guid.NewGuid().ToString("N") + ".png");
            using (var sila = new SiLAHostRun(18420))
            {
                Assert.Equal(2, Code(sila.Reset(1)));
                // Reset's response event is taken off the queue without a check, so later waits do
                // not have to skip it.
                sila.Response(1);
                Assert.Equal(2, Code(sila.Call("Initialize", 2)));
                Assert.Equal(3, sila.Response(2).Item2.returnCode);

                string parameters = "<ParameterSet><Parameter name=\"Profile\" parameterType=\"String\"><String>default</String></Parameter>"
                    + "<Parameter name=\"CameraTriggerMode\" parameterType=\"String\"><String>Immediate</String></Parameter>"
                    + "<Parameter name=\"CodeMask\" parameterType=\"String\"><String>Side=RK.*</String></Parameter></ParameterSet>";
                // The set holds a profile, a trigger mode and a code mask, and GetParameters must
                // then show the mask.
                Assert.Equal(3, Run(sila, 3, "SetParameters", ("paramsXML", parameters)).Item2.returnCode);
                Assert.Contains("Side=RK.*", Run(sila, 4, "GetParameters").Item3);
                // Code masks alone: the profile and the trigger mode stay.
                Assert.Equal(3, Run(sila, 12, "SetParameters", ("paramsXML", "<ParameterSet><Parameter name=\"CodeMask\" parameterType=\"String\">"
                    + "<String>Tubes=TB.*</String></Parameter></ParameterSet>")).Item2.returnCode);
                Assert.Contains("Tubes=TB.*", Run(sila, 13, "GetParameters").Item3);
                // ReadCode must report RK000123 from the picture, and ReadMultipleCodes must
                // include TB000096 among the tube codes.
                Assert.Contains("RK000123", Run(sila, 5, "ReadCode").Item3);
                Assert.Contains("TB000096", Run(sila, 6, "ReadMultipleCodes").Item3);
                Assert.Equal(3, Run(sila, 7, "IDR_ReadCamera").Item2.returnCode);
                ReaderIdle();                                               // the picture taken is analysed in background
                // Even with an empty barcodeGroupsAndMasks, IDR_RunProfile must report both a rack
                // code and a tube code in its response data.
                var run = Run(sila, 8, "IDR_RunProfile", ("batchID", "B1"), ("profileName", "default"), ("cameraTriggerMode", "Immediate"),
                    ("barcodeGroupsAndMasks", ""), ("showErrorDialog", false));
                Assert.Contains("RK000123", run.Item3);
                Assert.Contains("TB000001", run.Item3);
                Assert.Equal(3, Run(sila, 9, "IDR_StoreImage", ("pictureSource", "Present"), ("filePath", image), ("pictureFormat", "Png"),
                    ("scale", 0), ("showErrorDialog", false)).Item2.returnCode);
                // The store command is checked both by its return code and by the file it must
                // have written.
                Assert.True(File.Exists(image));
                Assert.Equal(3, Run(sila, 10, "Delay", ("duration", "PT0.1S")).Item2.returnCode);
                Assert.Equal(2, Code(sila.Reset(11)));                      // the plug-in's Reset closes the camera
                Assert.Equal(3, sila.Response(11).Item2.returnCode);
                ReaderIdle();
            }
            File.Delete(image);
        }

        /// <summary>
        /// Returns the response event as (request id, return value, response data); the reading
        /// commands' codes appear in Item3.
        /// </summary>
        private static Tuple<int, Quasavel.SiLA.Common.SiLAReturnValue, string> Run(SiLAHostRun sila, int requestId, string command, params (string, object)[] parts)
        {
            // An empty lock id is sent, since the device is not locked in this test.
            Assert.Equal(2, Code(sila.Call(command, requestId, "", parts)));
            var response = sila.Response(requestId);
            // The device is back in idle only after its response event was sent.
            Assert.True(SpinWait.SpinUntil(() => Value(sila.Call("GetStatus", ("requestId", requestId)), "state") == "idle", 5000));
            return response;
        }

        private static void ReaderIdle()
        {
            // Waits up to 10 s for the Controller singleton to report Idle, for work that goes on
            // after a response event has been sent.
            Assert.True(SpinWait.SpinUntil(() => Controller.Instance.Status == ControllerStatus.Idle, 10000));
        }
    }
}
