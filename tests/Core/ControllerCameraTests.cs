/*
 * Drives the shared controller through camera runs. The constructor points the camera picture
 * variable at Rack96.txt. StartRun loads the default profile, waits for any analysis still going
 * from an earlier test, and then runs the profile on a background task, so the test thread can
 * push the trigger or cancel while the run blocks. The tests that open the camera close it at
 * their end, so the next test opens it afresh. The Controller collection keeps these tests from
 * running in parallel with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Data;
using Xunit;

namespace Quasavel.Tests.Core
{
    [Collection("Controller")]
    public class ControllerCameraTests
    {
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        public ControllerCameraTests()
        {
            // xUnit builds a new instance for each test, so the picture is set again before every
            // test, and camera runs then read the codes listed in this file.
            Environment.SetEnvironmentVariable(easycodeii_idreaderLib.COM_Class.CameraPictureVariable, Path.Combine(BinDir, "Pictures", "Rack96.txt"));
        }

        private static Task<CodeReaderDocument> StartRun(PictureSource source)
        {
            var controller = Controller.Instance;
            var profile = ReaderProfile.Load(Path.Combine(BinDir, "Settings", "Profiles", "default.idprofile"));
            // A trigger pushed by an earlier test analyses its picture on its own; a run waits for its end.
            SpinWait.SpinUntil(() => controller.Status != ControllerStatus.AnalysePicture && controller.Status != ControllerStatus.TakePicture, 10000);
            // RunProfile blocks until the run ends, so it runs on a pool thread; the task's result
            // is the controller's Document, read right after RunProfile returns.
            return Task.Run(() =>
            {
                controller.RunProfile(profile, new AnalysePictureParameter { PictureSource = source }, false);
                return controller.Document;
            });
        }

        [Fact]
        public void ControllerStartsWithTheShippedSettings()
        {
            var controller = Controller.Instance;
            // The target device, the trigger button, the Rack96 rack type and the export context
            // are all expected to come from the settings the tests start with.
            Assert.Equal(TargetDeviceType.IDReader, controller.TargetDevice);
            Assert.True(controller.CameraHasTriggerButton);
            Assert.NotNull(Controller.RackTypeCatalog.FindWithRackTypeId("Rack96", false));
            Assert.NotNull(controller.ExportContext);
        }

        [Fact]
        public void ImmediateCameraRunReadsThePicture()
        {
            // Result blocks until the run ends; an immediate source takes the picture without
            // waiting for a trigger push.
            var doc = StartRun(PictureSource.CameraImmediate).Result;

            Assert.Equal(0, doc.ErrorInfo.ErrorNumber);
            Assert.Equal("RK000123", doc.CodeIdentification.RackCode.CodeValue);
            // Closing leaves the shared controller with no open camera for the next test.
            Controller.Instance.CloseCamera();
        }

        [Fact]
        public void TriggerButtonRunWaitsForThePush()
        {
            var controller = Controller.Instance;
            // With PictureSource.Present the run arms the trigger button and waits for a push
            // before it takes the picture.
            var run = StartRun(PictureSource.Present);
            Assert.True(SpinWait.SpinUntil(() => controller.IsCameraTriggerButtonActive, 5000));
            // After 300 ms the run must still be unfinished, which shows that it waits for the
            // push and does not take the picture at once.
            Assert.False(run.Wait(300));

            // Pushing the trigger lets the waiting run take its picture and finish.
            controller.TakePictureAsync(true);

            Assert.Equal("RK000123", run.Result.CodeIdentification.RackCode.CodeValue);
            controller.CloseCamera();
        }

        [Fact]
        public void CancelTakePictureStopsAWaitingRun()
        {
            var controller = Controller.Instance;
            var run = StartRun(PictureSource.CameraTriggerButton);
            Assert.True(SpinWait.SpinUntil(() => controller.IsCameraTriggerButtonActive, 5000));

            // Cancelling while the run waits for the trigger ends the run with error 831 and no
            // read.
            controller.CancelTakePicture();

            Assert.Equal(831, run.Result.ErrorInfo.ErrorNumber);
            controller.CloseCamera();
        }

        [Fact]
        public void OpenAndCloseReportCameraStatus()
        {
            var controller = Controller.Instance;
            // No run supplies a profile here, so the controller gets one before the camera is
            // opened.
            controller.ReaderProfile = ReaderProfile.Load(Path.Combine(BinDir, "Settings", "Profiles", "default.idprofile"));
            var statuses = new List<CameraStatus>();
            // The handler records each camera status in the order it is raised.
            EventHandler<CameraStatusChangedEventArgs> handler = (s, e) => statuses.Add(e.CameraStatus);
            controller.CameraStatusChanged += handler;
            try
            {
                controller.OpenCamera();
                Assert.True(controller.IsCameraTriggerButtonActive);
                // The push and its awaited completion return 0 without adding camera statuses,
                // because the expected list below holds only the open and close transitions.
                controller.TakePictureAsync(true);
                Assert.Equal(0, controller.TakePictureAwaitCompletion());
                controller.CloseCamera();
                // The pushed trigger starts an analysis of its own; let it end before the next test.
                Assert.True(SpinWait.SpinUntil(() => controller.Status == ControllerStatus.Idle, 5000));
            }
            finally
            {
                // The handler is removed in finally, so a failing assertion does not leave the
                // shared controller adding to this test's list.
                controller.CameraStatusChanged -= handler;
            }
            Assert.Equal(new[] { CameraStatus.Connecting, CameraStatus.Connected, CameraStatus.Disconnecting, CameraStatus.Disconnected }, statuses.ToArray());
        }
    }
}
