using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ch.InfoteamSoftware.Sila.CsBaseTypes;
using ch.infoteamsoftware.sila.serviceprovider.webservice;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Data.Utils;
using Quasavel.CodeReader.SilaProvider.Stub;
using Xunit;

namespace Quasavel.Tests.SilaProviderStub
{
    /// <summary>
    /// The native host's calls of CodeReaderSingleton, on the reader's stand-in camera picture.
    /// The reader's Controller is one per process: tests using it share the "Controller" collection.
    /// </summary>
    [Collection("Controller")]
    public class CodeReaderSingletonTests
    {
        /// <summary>
        /// The message start expected from each successful command, always checked together with
        /// return code 3.
        /// </summary>
        private const string Succeeded = "Command completed successfully.";
        private readonly CodeReaderSingleton _reader = CodeReaderSingleton.Instance();

        /// <summary>Puts a copy of the stand-in picture with the given rack code in front of the camera.</summary>
        private static void CameraSees(string rackCode)
        {
            // The file name carries the rack code, so pictures for different codes do not
            // overwrite each other.
            string picture = Path.Combine(Path.GetTempPath(), "SilaProviderStubTests-" + rackCode + ".txt");
            // Replacing RK000123, the rack code in the source picture, with for example RK500001
            // gives the code that the tests later find in stored images and results.
            File.WriteAllText(picture, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pictures", "Rack96.txt")).Replace("RK000123", rackCode));
            // An environment variable is process-wide, so this picture stays in front of the
            // camera for later tests until the next CameraSees call.
            Environment.SetEnvironmentVariable(easycodeii_idreaderLib.COM_Class.CameraPictureVariable, picture);
        }

        private static void AssertResponse(CsCmndResponse response, int returnCode, string messageStart)
        {
            Assert.Equal(returnCode, response.ReturnCode);
            // Message is a char array, so it is turned into a string before the prefix check.
            Assert.StartsWith(messageStart, new string(response.Message));
            // Success is asserted true for every response checked here, including those with
            // return codes 1000 and 1001.
            Assert.True(response.Success);
        }

        private static string ParameterSet(string parameters)
        {
            return "<ParameterSet>" + parameters + "</ParameterSet>";
        }

        private static string Param(string name, string value)
        {
            // For example, Param("Profile", "default") gives <Parameter
            // Name="Profile">default</Parameter>.
            return string.Format("<Parameter Name=\"{0}\">{1}</Parameter>", name, value);
        }

        /// <summary>
        /// Runs a command that takes a camera picture with the trigger armed: the reader then analyses that
        /// picture on its own; waits until that analysis ended, so it does not run into the next test's.
        /// </summary>
        private static CsCmndResponse WithOwnAnalysis(Func<CsCmndResponse> command)
        {
            var ended = new ManualResetEventSlim();
            bool analysing = false;
            EventHandler<StatusChangedEventArgs> handler = (s, e) =>
            {
                // analysing latches once AnalysePicture is seen, so an Idle reported before the
                // analysis starts does not end the wait; only an Idle after it does.
                analysing |= e.ControllerStatus == ControllerStatus.AnalysePicture;
                if (analysing && e.ControllerStatus == ControllerStatus.Idle)
                    ended.Set();
            };
            Controller.Instance.StatusChanged += handler;
            try
            {
                CsCmndResponse response = command();
                // The wait's result is not checked: if no analysis ends within 10 seconds, the
                // response is returned anyway.
                ended.Wait(TimeSpan.FromSeconds(10));
                return response;
            }
            finally
            {
                // The handler is removed in finally so that it stops firing on the shared
                // controller once the command returns, even if the command throws.
                Controller.Instance.StatusChanged -= handler;
            }
        }

        [Fact]
        public void Initialize_ChecksTheReadersStartError()
        {
            AssertResponse(_reader.Initialize(), 3, Succeeded);
        }

        [Fact]
        public void Delay_CountsSecondsPerRequest_UntilDropped()
        {
            // Request 7 with 2 first answers false; after DropDelayParameters(7) its count
            // restarts, so the next call is false again and the one after it true.
            Assert.False(_reader.Delay(7, 2));
            _reader.DropDelayParameters(7);
            Assert.False(_reader.Delay(7, 2));
            Assert.True(_reader.Delay(7, 2));
        }

        [Fact]
        public void SetParameters_AreReturnedByGetParameters()
        {
            // Two CodeMask entries are sent, and both must come back in order, so the parameter
            // list keeps duplicate names instead of replacing one with the other.
            AssertResponse(_reader.SetParameters(ParameterSet(Param("Profile", "default") + Param("StoreImage.PictureFormat", "bmp")
                + Param("StoreImage.PicturePercentage", "50") + Param("CameraTriggerMode", "TriggerButton")
                + Param("CodeMask", "Tubes=^TB") + Param("CodeMask", "Side=^RK"))), 3, Succeeded);

            string xml = null;
            AssertResponse(_reader.GetParameters(ref xml), 3, Succeeded);
            var parameters = XmlSerializerHelper.DeserializeFromXmlString<ParameterSet>(xml).ParameterList;
            // Each parameter is compared as Name=Value; a CodeMask value itself contains "=", as
            // in CodeMask=Tubes=^TB.
            Assert.Equal(new[] { "Profile=default", "StoreImage.PictureFormat=bmp", "StoreImage.PicturePercentage=50",
                "CameraTriggerMode=TriggerButton", "CodeMask=Tubes=^TB", "CodeMask=Side=^RK" },
                parameters.ConvertAll(p => p.Name + "=" + p.Value));
        }

        [Theory]
        [InlineData("Profile", "NoSuchProfile", "Failed to load profile with name ")]
        [InlineData("CameraTriggerMode", "Sideways", "Value 'Sideways' is not a valid CameraTriggerMode")]
        public void SetParameters_RejectsBadValues(string name, string value, string messageStart)
        {
            // Each bad value answers 1000 with a message naming the problem.
            AssertResponse(_reader.SetParameters(ParameterSet(Param(name, value))), 1000, messageStart);
        }

        [Fact]
        public void ReadCamera_TakesThePictureInFrontOfTheCamera()
        {
            CameraSees("RK500001");
            // In Immediate mode ReadCamera takes the picture and the reader then analyses it by
            // itself, which WithOwnAnalysis waits out.
            _reader.SetParameters(ParameterSet(Param("CameraTriggerMode", "Immediate")));
            AssertResponse(WithOwnAnalysis(_reader.ReadCamera), 3, Succeeded);

            string stored = Path.Combine(Path.GetTempPath(), "SilaProviderStubTests-ReadCamera.txt");
            AssertResponse(_reader.StoreImage(stored), 3, Succeeded);
            Assert.Contains("Side;1;RK500001;", File.ReadAllText(stored));

            _reader.SetParameters(ParameterSet(Param("CameraTriggerMode", "TriggerButton")));
            // With TriggerButton set, ReadCamera is refused with 1000.
            AssertResponse(_reader.ReadCamera(), 1000, "Unexpected CameraTriggerMode");
        }

        [Fact]
        public void ReadCode_ResultsAreReadBackInEachForm()
        {
            CameraSees("RK500002");
            // The tubes mask ^TB00000[1-5]$ matches only TB000001 to TB000005, so of the 96 tubes
            // only the first five pass it, and the sixth gets status 105.
            _reader.SetParameters(ParameterSet(Param("Profile", "default") + Param("CameraTriggerMode", "Immediate")
                + Param("CodeMask", "Tubes=^TB00000[1-5]$")));
            AssertResponse(_reader.ReadCode(), 3, Succeeded);

            string rackCode = null;
            AssertResponse(_reader.GetRackCodeResult(ref rackCode), 3, Succeeded);
            Assert.Equal("RK500002", rackCode);

            int rackStatus = -1;
            int[] positions = null, statuses = null;
            string[] names = null, codes = null;
            rackCode = null;
            AssertResponse(_reader.GetCodeResult(ref rackStatus, ref rackCode, ref positions, ref names, ref statuses, ref codes), 3, Succeeded);
            Assert.Equal(0, rackStatus);
            Assert.Equal("RK500002", rackCode);
            Assert.Equal(96, codes.Length);
            // Array index 4 is position 5, named A5, with status 0 and code TB000005, so positions
            // count from 1 while the arrays count from 0.
            Assert.Equal(new object[] { 5, "A5", 0, "TB000005" }, new object[] { positions[4], names[4], statuses[4], codes[4] });
            Assert.Equal(105, statuses[5]); // TB000006 does not match the tubes' code mask

            string xml = null;
            AssertResponse(_reader.GetCodeResult(ref xml), 3, Succeeded);
            // The XML form carries the same result as code groups; item 2 of the Tubes group is
            // the third tube, TB000003.
            var document = XmlSerializerHelper.DeserializeFromXmlString<CodeReaderDocument>(xml);
            Assert.Equal("TB000003", document.CodeIdentification.FindCodeGroup("Tubes").CodeItems[2].CodeValue);
        }

        [Fact]
        public void IDR_RunProfile_ReturnsTheResultsAsXml()
        {
            CameraSees("RK500003");
            string general = null, rack = null, tubes = null, labware = null;
            // One call sets the profile, trigger mode and masks; "Side=^RK;" ends with the ';'
            // whose absence the rejection theory below tests.
            AssertResponse(_reader.IDR_RunProfile("Batch-7", "default", "Immediate", "Side=^RK;", false,
                ref general, ref rack, ref tubes, ref labware), 3, Succeeded);

            var generalResult = XmlSerializerHelper.DeserializeFromXmlString<GeneralResult>(general);
            Assert.Equal("Batch-7", generalResult.BatchID);
            Assert.Equal(0, generalResult.ErrorInfo.ErrorNumber);
            Assert.Equal("RK500003", XmlSerializerHelper.DeserializeFromXmlString<RackCodeResult>(rack).SideCode.CodeItems[0].CodeValue);
            Assert.Equal(96, XmlSerializerHelper.DeserializeFromXmlString<TubeCodeResult>(tubes).TubeCode.CodeItems.Count);
            // The absent labware result comes back as an empty string, not as null.
            Assert.Equal("", labware);
        }

        /// <summary>
        /// The third row differs from the accepted call above only by the missing ';' after the
        /// mask.
        /// </summary>
        [Theory]
        [InlineData("NoSuchProfile", "Immediate", "", "Failed to load profile with name 'NoSuchProfile'.")]
        [InlineData("default", "Sideways", "", "Value 'Sideways' is not a valid CameraTriggerMode")]
        [InlineData("default", "Immediate", "Side=^RK", "Barcodemask was mising or not terminated with ';'.")]
        public void IDR_RunProfile_RejectsBadArguments(string profile, string triggerMode, string masks, string message)
        {
            string general = null, rack = null, tubes = null, labware = null;
            AssertResponse(_reader.IDR_RunProfile("Batch-8", profile, triggerMode, masks, false,
                ref general, ref rack, ref tubes, ref labware), 1000, message);
            // A rejected run still sets general, to "" rather than leaving it null.
            Assert.Equal("", general);
        }

        [Fact]
        public void IDR_StoreImage_StoresACameraOrThePresentPicture()
        {
            CameraSees("RK500004");
            string fromCamera = Path.Combine(Path.GetTempPath(), "SilaProviderStubTests-Camera.txt");
            // Source "Camera" takes a new picture, which the reader then analyses by itself, hence
            // WithOwnAnalysis.
            AssertResponse(WithOwnAnalysis(() => _reader.IDR_StoreImage("Camera", fromCamera, "bmp", 50, false)), 3, Succeeded);
            Assert.Contains("Side;1;RK500004;", File.ReadAllText(fromCamera));

            // The camera now shows RK500005, but "Present" stores the picture already taken, which
            // still has RK500004.
            CameraSees("RK500005");
            string present = Path.Combine(Path.GetTempPath(), "SilaProviderStubTests-Present.txt");
            AssertResponse(_reader.IDR_StoreImage("Present", present, "bmp", 50, false), 3, Succeeded);
            Assert.Contains("Side;1;RK500004;", File.ReadAllText(present));

            // Any source other than the accepted ones, here "Film", answers 1000.
            AssertResponse(_reader.IDR_StoreImage("Film", present, "bmp", 50, false), 1000, "Argument 'Film' is not a valid PictureSource.");
        }

        [Fact]
        public async Task AbortTakePicture_EndsAReadCameraWaitingForTheTrigger()
        {
            // DelayedOne makes ReadCamera wait for a trigger, so ReadCamera runs on a task while
            // the test waits for the camera to report Connected before aborting.
            _reader.SetParameters(ParameterSet(Param("CameraTriggerMode", "DelayedOne")));
            var opened = new ManualResetEventSlim();
            EventHandler<CameraStatusChangedEventArgs> handler = (s, e) => { if (e.CameraStatus == CameraStatus.Connected) opened.Set(); };
            Controller.Instance.CameraStatusChanged += handler;
            Task<CsCmndResponse> readCamera = Task.Run(() => _reader.ReadCamera());
            Assert.True(opened.Wait(TimeSpan.FromSeconds(10)));
            Controller.Instance.CameraStatusChanged -= handler;

            // WhenAny returns the delay task if the aborted ReadCamera has not ended within 10
            // seconds, and Assert.Same then fails.
            AssertResponse(_reader.AbortTakePicture(), 3, Succeeded);
            Assert.Same(readCamera, await Task.WhenAny(readCamera, Task.Delay(TimeSpan.FromSeconds(10))));
            // The aborted ReadCamera answers 0 rather than the 3 of a completed read.
            Assert.Equal(0, (await readCamera).ReturnCode);

            // After AbortAnalyser the controller reports AnalyseCanceling, and a following
            // ReadCode must still succeed and leave it Idle.
            _reader.AbortAnalyser();
            Assert.Equal(ControllerStatus.AnalyseCanceling, Controller.Instance.Status);
            CameraSees("RK500006");
            _reader.SetParameters(ParameterSet(Param("Profile", "default") + Param("CameraTriggerMode", "Immediate")));
            AssertResponse(_reader.ReadCode(), 3, Succeeded);
            Assert.Equal(ControllerStatus.Idle, Controller.Instance.Status);
        }

        [Fact]
        public void SendErrorEvent_AbortsWithTheTaskTheClientChose()
        {
            var eventSender = new EventSenderWrapper { SelectedTaskType = "ABORT" };
            // With ABORT as the task the client chose, SendErrorEvent answers 1001.
            AssertResponse(_reader.SendErrorEvent(eventSender), 1001, "command 'SendDataEvent' succesful finished");
        }
    }
}
