/*
 * Runs the default profile on picture files through the shared controller and checks the document
 * it leaves behind. RunOnPicture loads a fresh profile each time, lets a test change it before the
 * run, reads from a file in the Pictures folder with reportResults false, and returns
 * Controller.Instance.Document. Each test therefore sees the result of its own last run.
 */
using System;
using System.IO;
using System.Linq;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Data;
using Xunit;

namespace Quasavel.Tests.Core
{
    [Collection("Controller")]
    public class ControllerRunTests
    {
        private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        private static CodeReaderDocument RunOnPicture(string pictureFile, Action<ReaderProfile> change = null)
        {
            var controller = Controller.Instance;
            var profile = ReaderProfile.Load(Path.Combine(BinDir, "Settings", "Profiles", "default.idprofile"));
            // The change applies to the loaded profile object only and is never saved, so the next
            // call loads the unchanged file again.
            change?.Invoke(profile);
            var parameter = new AnalysePictureParameter { PictureSource = PictureSource.File, PictureFileName = Path.Combine(BinDir, "Pictures", pictureFile) };
            controller.RunProfile(profile, parameter, false);
            return controller.Document;
        }

        [Fact]
        public void RunProfileReadsTheCodesOfThePicture()
        {
            var doc = RunOnPicture("Rack96.txt");

            Assert.Equal(0, doc.ErrorInfo.ErrorNumber);
            Assert.Equal("RK000123", doc.CodeIdentification.RackCode.CodeValue);
            var tubes = doc.CodeIdentification.FindCodeGroup("Tubes").CodeItems;
            // The Tubes group holds all 96 positions in order: index 0 is position 1, and index 14
            // holds the code TB000015.
            Assert.Equal(96, tubes.Count);
            Assert.Equal("TB000001", tubes[0].CodeValue);
            Assert.Equal("TB000015", tubes[14].CodeValue);
        }

        [Fact]
        public void RunProfileIdentifiesTheLabwareFirst()
        {
            // With labware identification on, the run first takes the rack type and its direction
            // from the picture, here Rack96 turned LeftToRight.
            var doc = RunOnPicture("Rack96.txt", profile => profile.EnableIdentifyingLabware = true);

            Assert.Equal(0, doc.ErrorInfo.ErrorNumber);
            Assert.Equal("Rack96", doc.LabwareIdentification.SuccessResult.LabwareIdentificationSettings);
            Assert.True(doc.LabwareIdentification.SuccessResult.LabwareTypeIdentified);
            Assert.Equal(PositionDirection.LeftToRight, doc.RackOrientation);
            Assert.Equal("RK000123", doc.CodeIdentification.RackCode.CodeValue);
        }

        [Fact]
        public void RunProfileWithADisabledProfileReportsInANewDocument()
        {
            // The first run leaves a full document behind. The second run has no rack type and
            // must replace that document with a new one that holds only error 830, which is why
            // CodeIdentification is null.
            RunOnPicture("Rack96.txt");
            var doc = RunOnPicture("Rack96.txt", profile => profile.ReaderProfileRacksCollection[0].RackType = null);

            Assert.Equal(830, doc.ErrorInfo.ErrorNumber);
            Assert.Equal("Profile is not valid.", doc.ErrorInfo.ErrorMessage);
            Assert.Null(doc.CodeIdentification);
        }

        [Fact]
        public void RunProfileReportsAFailedRead()
        {
            var doc = RunOnPicture("Rack96_FailedRead.txt");

            var tubes = doc.CodeIdentification.FindCodeGroup("Tubes").CodeItems;
            // Position 5 in this picture cannot be read: its code carries a nonzero error and an
            // empty value, and the document reports error 106 for the whole run.
            Assert.NotEqual(0, tubes.Single(t => t.PositionNumber == 5).Error);
            Assert.Equal("", tubes.Single(t => t.PositionNumber == 5).CodeValue);
            Assert.Equal(106, doc.ErrorInfo.ErrorNumber);
            Assert.Equal("No code detected", doc.ErrorInfo.ErrorMessage);
        }
    }
}
