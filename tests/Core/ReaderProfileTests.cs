/*
 * Loads, migrates, saves and clones reader profiles written as small XML files into a temporary
 * folder. Each test instance creates that folder, and Dispose deletes it. WriteProfile builds a
 * profile with one Rack96 rack and labware identification turned on, plus an optional Version
 * attribute and a given target device, so the tests can see what loading changes.
 */
using System;
using System.IO;
using System.Threading;
using Quasavel.CodeReader.Core;
using Xunit;

namespace Quasavel.Tests.Core
{
    [Collection("Controller")]
    public class ReaderProfileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "QuasavelReaderProfileTests_" + Guid.NewGuid().ToString("N"));

        public ReaderProfileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string WriteProfile(string fileName, string version, string targetDevice)
        {
            string path = Path.Combine(_dir, fileName);
            // A null version leaves the Version attribute out entirely.
            File.WriteAllText(path, "<ReaderProfile" + (version == null ? "" : " Version=\"" + version + "\"") + ">" +
                "<TargetDevice>" + targetDevice + "</TargetDevice>" +
                "<ReaderProfileRacksCollection><ReaderProfileRack><RackTypeId>Rack96</RackTypeId></ReaderProfileRack></ReaderProfileRacksCollection>" +
                "<EnableIdentifyingLabware>true</EnableIdentifyingLabware></ReaderProfile>");
            return path;
        }

        /// <summary>
        /// In the rows, an IDC_ file at 1.0 becomes IDCapper. A lowercase idr_ file with no version
        /// and a file with neither prefix at version 1 both become IDReader. An IDC_ file at 1.1
        /// keeps Undefined.
        /// </summary>
        [Theory]
        [InlineData("IDC_old.idprofile", "1.0", TargetDeviceType.IDCapper)]
        [InlineData("idr_old.idprofile", null, TargetDeviceType.IDReader)]
        [InlineData("other.idprofile", "1", TargetDeviceType.IDReader)]
        [InlineData("IDC_kept.idprofile", "1.1", TargetDeviceType.Undefined)]
        public void LoadMigratesOldVersions(string fileName, string version, TargetDeviceType expectedDevice)
        {
            var profile = ReaderProfile.Load(WriteProfile(fileName, version, "Undefined"));

            // Every row ends at version 1.2 with labware identification turned off, even though
            // the file set it true, and the profile still counts as unmodified and enabled.
            Assert.Equal(version, profile.VersionFromFile);
            Assert.Equal("1.2", profile.Version);
            Assert.Equal(expectedDevice, profile.TargetDevice);
            Assert.False(profile.EnableIdentifyingLabware);
            Assert.False(profile.IsModified);
            Assert.True(profile.IsEnabled);
        }

        [Fact]
        public void SaveAsAndCloneKeepTheRacks()
        {
            var profile = ReaderProfile.Load(WriteProfile("IDR_a.idprofile", "1.0", "Undefined"));
            string copyPath = Path.Combine(_dir, "IDR_b.idprofile");
            profile.SaveAs(copyPath);

            var copy = ReaderProfile.Load(copyPath);
            var clone = copy.Clone();

            // SaveAs writes the current version, so the copy reads back as 1.2 with IDReader,
            // although its source was 1.0 with Undefined.
            Assert.Equal("1.2", copy.VersionFromFile);
            Assert.Equal(TargetDeviceType.IDReader, copy.TargetDevice);
            Assert.Equal(copyPath, clone.FullPath);
            // The clone keeps the file path but gets its own rack objects, and its rack shows the
            // view name Rack 96.
            Assert.NotSame(copy.ReaderProfileRacksCollection[0], clone.ReaderProfileRacksCollection[0]);
            Assert.Equal("Rack 96", clone.ReaderProfileRacksCollection[0].ViewName);
        }

        [Fact]
        public void ReaderModelLoadsAndFindsTheShippedProfile()
        {
            // The model is built while a plain SynchronizationContext is current on this thread.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var model = new ReaderModel(Controller.Instance);
            model.LoadProfiles();

            // FindProfile finds the default profile under an upper-case name and returns null for
            // an unknown name.
            Assert.NotNull(model.FindProfile("DEFAULT"));
            Assert.Null(model.FindProfile("missing"));
        }
    }
}
