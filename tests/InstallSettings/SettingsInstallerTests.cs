/*
 * Builds a source and a destination tree under a unique temporary root, runs SettingsInstaller's
 * Prepare, sets an action on each reported conflict and calls Execute, then checks the files. A
 * profile conflicts when a file of the same name exists, while a rack type conflicts only when the
 * installed version is newer. A rack type's barcode file travels with it as a dependant. A failing
 * copy is collected in Errors and the other files are still copied.
 */
using System;
using System.IO;
using System.Linq;
using InstallSettings;
using Xunit;

namespace Quasavel.Tests.Install
{
    /// <summary>
    /// Runs SettingsInstaller as MainForm drives it: Prepare, an action per conflict, Execute.
    /// Needs MONO_IOMAP=all under Mono, as the installer builds its paths with backslashes.
    /// </summary>
    public class SettingsInstallerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own root, which Dispose removes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Only builds the path, since Write with null text writes nothing; the tests pass the
        /// result to Write with real text.
        /// </summary>
        private string Src(string rel) => Write(Path.Combine(_root, "src", rel), null);
        private string Dst(string rel) => Path.Combine(_root, "dst", rel);

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        /// <summary>
        /// Creates the folders on the way and returns the path so calls can nest; with null text it
        /// does nothing but return the path.
        /// </summary>
        private static string Write(string path, string text)
        {
            if (text == null) return path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private SettingsInstaller Prepare()
        {
            // Both roots are created even when a test writes nothing into one of them.
            Directory.CreateDirectory(Path.Combine(_root, "src"));
            Directory.CreateDirectory(Path.Combine(_root, "dst"));
            var installer = new SettingsInstaller
            {
                SourceRoot = new DirectoryItem(Path.Combine(_root, "src")),
                DestinationRoot = new DirectoryItem(Path.Combine(_root, "dst"))
            };
            installer.Prepare();
            return installer;
        }

        [Fact]
        public void NewFiles_AreCopied()
        {
            Write(Src("Settings/Profiles/New.idprofile"), "profile");
            Write(Src("Settings/RackTypes/R96.idrack"), "<RackType><Version>1.0</Version></RackType>");
            Write(Src("Output/a.txt"), "out");

            var installer = Prepare();
            Assert.Empty(installer.ConflictProfiles);
            Assert.Empty(installer.ConflictRackTypes);
            installer.Execute();

            Assert.Empty(installer.Errors);
            Assert.Equal("profile", File.ReadAllText(Dst("Settings/Profiles/New.idprofile")));
            Assert.Equal("out", File.ReadAllText(Dst("Output/a.txt")));
            Assert.True(File.Exists(Dst("Settings/RackTypes/R96.idrack")));
        }

        [Theory]
        [InlineData(InstallAction.DontCopy, "installed", null)]
        [InlineData(InstallAction.CopyAndReplace, "new", null)]
        [InlineData(InstallAction.CopyButKeepBothFiles, "installed", "new")]
        public void ExistingProfile_FollowsChosenAction(InstallAction action, string expected, string expectedCopy)
        {
            // A (1) already exists, so a kept second copy must go to A (2) and leave A (1)
            // untouched.
            Write(Src("Settings/Profiles/A.idprofile"), "new");
            Write(Dst("Settings/Profiles/A.idprofile"), "installed");
            Write(Dst("Settings/Profiles/A (1).idprofile"), "older copy");

            var installer = Prepare();
            installer.ConflictProfiles.Single().InstallAction = action;
            installer.Execute();

            Assert.Empty(installer.Errors);
            Assert.Equal(expected, File.ReadAllText(Dst("Settings/Profiles/A.idprofile")));
            Assert.Equal("older copy", File.ReadAllText(Dst("Settings/Profiles/A (1).idprofile")));
            Assert.Equal(expectedCopy, File.Exists(Dst("Settings/Profiles/A (2).idprofile"))
                ? File.ReadAllText(Dst("Settings/Profiles/A (2).idprofile")) : null);
        }

        /// <summary>
        /// Installed 2.0 is newer than the source's 1.0 and conflicts, so DontCopy keeps 2.0 and
        /// CopyAndReplace installs 1.0; installed 1.0 and 0.9 raise no conflict and both end at
        /// 1.0.
        /// </summary>
        [Theory]
        [InlineData("2.0", InstallAction.DontCopy, "2.0")]
        [InlineData("2.0", InstallAction.CopyAndReplace, "1.0")]
        [InlineData("1.0", null, "1.0")]
        [InlineData("0.9", null, "1.0")]
        public void RackType_OnlyANewerDestinationConflicts_AndItsBarcodeFileFollows(
            string installedVersion, InstallAction? action, string expectedVersion)
        {
            Write(Src("Settings/RackTypes/R96.idrack"), "<RackType><Version>1.0</Version></RackType>");
            // The .cfg holds only the version text, so the test can tell which copy ended up
            // installed.
            Write(Src("EasyCodeII/Settings/barcode/R96.cfg"), "1.0");
            Write(Dst("Settings/RackTypes/R96.idrack"), "<RackType><Version>" + installedVersion + "</Version></RackType>");
            Write(Dst("EasyCodeII/Settings/barcode/R96.cfg"), installedVersion);

            var installer = Prepare();
            // A conflict is expected exactly when the case supplies an action.
            Assert.Equal(action.HasValue, installer.ConflictRackTypes.Count == 1);
            if (action.HasValue)
            {
                Assert.Single(installer.ConflictRackTypes[0].Dependants);
                installer.ConflictRackTypes[0].InstallAction = action.Value;
            }
            installer.Execute();

            Assert.Equal(expectedVersion, SettingsInstaller.GetRackTypeVersion(Dst("Settings/RackTypes/R96.idrack")));
            // The barcode file must end at the same version as its rack type, whichever way the
            // conflict went.
            Assert.Equal(expectedVersion, File.ReadAllText(Dst("EasyCodeII/Settings/barcode/R96.cfg")));
        }

        [Fact]
        public void ConflictBoxClosedWithoutAChoice_CopiesNothing()
        {
            using (var box = new InstallActionInputBox())
            {
                // Closes the box as soon as it is shown, so no choice is ever made.
                box.Shown += (sender, e) => box.Close();
                box.ShowDialog();
                Assert.Equal(InstallAction.DontCopy, box.InstallAction);
            }
        }

        [Fact]
        public void FailingCopy_IsReportedAndTheRestIsCopied()
        {
            Write(Src("Output/a.txt"), "out");
            Write(Src("Settings/Profiles/New.idprofile"), "profile");
            // A file named Output stands where the Output folder must go, so copying a.txt fails.
            Write(Dst("Output"), "a file where the folder should be");

            var installer = Prepare();
            installer.Execute();

            // There must be exactly one error, for a.txt, while the profile still arrives.
            Assert.Equal("a.txt", Path.GetFileName(installer.Errors.Single().FileItem.SourcePath));
            Assert.Equal("profile", File.ReadAllText(Dst("Settings/Profiles/New.idprofile")));
        }
    }
}
