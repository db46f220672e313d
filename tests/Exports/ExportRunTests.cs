/*
 * Runs each export kind the way the program does. Run adds the activities to the first rack of the
 * default profile, saves the profile to the test's temporary folder, loads it back and runs it on
 * Rack96.txt. The reload puts every activity through the profile file, so only settings that
 * survive saving reach the export. The returned list holds the loaded activities the run actually
 * used, and the tests then read the files the exports wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Data.Utils;
using Xunit;

namespace Quasavel.Tests.Exports
{
    /// <summary>
    /// Each export kind as the program runs it: listed in a saved reader profile, run on the stand-in
    /// reader's picture with reportResults.
    /// </summary>
    [Collection("Controller")]
    public class ExportRunTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "quasavel-exports-" + Guid.NewGuid().ToString("N"));
        private static readonly string Picture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pictures", "Rack96.txt");

        public ExportRunTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>Returns the activities as the run saw them (loaded from the saved profile).</summary>
        private IList<ExportActivity> Run(params ExportActivity[] activities) { return Run(true, activities); }

        private IList<ExportActivity> Run(bool reportResults, params ExportActivity[] activities)
        {
            // The default profile is loaded fresh for each run.
            var profile = ReaderProfile.Load(ReaderProfileFile.NameToPath("default"));
            foreach (var activity in activities)
                profile.ReaderProfileRacksCollection[0].ExportActivities.ActivitiesCollection.Add(activity);
            profile.SaveAs(Path.Combine(_dir, "exports.idprofile"));
            // After SaveAs, FullPath is the saved file, so this loads the copy that holds the
            // added activities.
            profile = ReaderProfile.Load(profile.FullPath);
            var parameter = new AnalysePictureParameter { PictureSource = PictureSource.File, PictureFileName = Picture };
            Controller.Instance.RunProfile(profile, parameter, reportResults);
            // These are the reloaded objects, so state set during the run, such as CanceledReason,
            // can be checked on them.
            return profile.ReaderProfileRacksCollection[0].ExportActivities.ActivitiesCollection;
        }

        private string Output(string name) { return File.ReadAllText(Path.Combine(_dir, name)); }

        [Fact]
        public void CsvExportWritesHeaderAndOneRowPerTube()
        {
            Run(new ExportCsv
            {
                OutputDirectoryName = _dir, OutputFileName = "{RackCode}.csv", DelimiterSelection = DelimiterSelection.UserDefined, UserDefinedDelimiter = ";",
                ColumnInfoCollection = new List<ColumnInfo>
                {
                    new ColumnInfo { ColumnName = "Rack", ValueSelector = "RackCode" },
                    new ColumnInfo { ColumnName = "Pos", ValueSelector = "TubePositionNumber", ValueFormat = "000" },
                    new ColumnInfo { ColumnName = "Code", ValueSelector = "TubeCode" },
                },
            });

            // {RackCode} makes the file name RK000123.csv. The 97 lines are the header plus one
            // row for each of the 96 tubes, and the format 000 pads position 1 to 001.
            string[] lines = File.ReadAllLines(Path.Combine(_dir, "RK000123.csv"));
            Assert.Equal(97, lines.Length);
            Assert.Equal("Rack;Pos;Code", lines[0]);
            Assert.Equal("RK000123;001;TB000001", lines[1]);
            Assert.Equal("RK000123;096;TB000096", lines[96]);
        }

        [Fact]
        public void XmlExportWritesTheDocument()
        {
            Run(new ExportXml { OutputDirectoryName = _dir, OutputFileName = "{RackCode}.xml" });

            var doc = XmlSerializerHelper.DeserializeFromXmlFile<CodeReaderDocument>(Path.Combine(_dir, "RK000123.xml"));
            Assert.Equal("RK000123", doc.CodeIdentification.RackCode.CodeValue);
            Assert.Equal("TB000096", doc.CodeIdentification.FindCodeGroup("Tubes").CodeItems.Last().CodeValue);
            // Besides the export, the run writes the controller's own result file under
            // Controller.OutputDir, named by CreateOutputFileName, and also CodeReaderResult.xml.
            Assert.True(File.Exists(Path.Combine(Controller.OutputDir, Controller.CreateOutputFileName(Controller.Instance.Document))));
            Assert.True(File.Exists(Path.Combine(Controller.OutputDir, "CodeReaderResult.xml")));
        }

        [Fact]
        public void ARunWithoutReportResultsExportsOnlyWhenReportResultsIsCalled()
        {
            // With reportResults false the run exports nothing, and ReportResults later exports
            // for the document of that run.
            Run(false, new ExportXml { OutputDirectoryName = _dir, OutputFileName = "doc.xml" });
            Assert.False(File.Exists(Path.Combine(_dir, "doc.xml")));

            Controller.Instance.ReportResults();

            Assert.True(File.Exists(Path.Combine(_dir, "doc.xml")));
        }

        [Fact]
        public void RazorTemplateFromTheSettingsFolderIsRenderedOverTheDocument()
        {
            // The template gets a name unique to this test and goes into the settings folder,
            // where a bare TemplateFilePath is looked up.
            string template = Path.GetFileName(_dir) + ".cshtml";
            File.WriteAllText(Path.Combine(SettingsDir.SettingsFullPath, template), "Rack @Model.Doc.CodeIdentification.RackCode.CodeValue: @Model.Doc.CodeIdentification.FindCodeGroup(\"Tubes\").CodeItems.Count tubes");
            try
            {
                Run(new RenderRazorTemplate { OutputDirectoryName = _dir, OutputFileName = "codes.txt", TemplateFilePath = template });
            }
            finally
            {
                // The template is removed in finally, so a failing run leaves no template in the
                // shared settings folder.
                File.Delete(Path.Combine(SettingsDir.SettingsFullPath, template));
            }

            Assert.Equal("Rack RK000123: 96 tubes", Output("codes.txt"));
        }

        [Fact]
        public void AFailingExportIsMarkedAndTheNextStillRuns()
        {
            // The first activity points at a template that does not exist. It is marked with a
            // reason starting with Error:, and the XML export after it still writes doc.xml.
            var activities = Run(new RenderRazorTemplate { OutputDirectoryName = _dir, OutputFileName = "codes.txt", TemplateFilePath = Path.Combine(_dir, "missing.cshtml") },
                                 new ExportXml { OutputDirectoryName = _dir, OutputFileName = "doc.xml" });

            Assert.StartsWith("Error: ", activities[0].CanceledReason);
            Assert.True(File.Exists(Path.Combine(_dir, "doc.xml")));
        }

        [Fact]
        public void PictureExportSavesTheCameraPicture()
        {
            Run(new ExportPicture { OutputDirectoryName = _dir, OutputFileName = "{RackCode}.png", PictureFileFormat = PictureFileFormat.Png });

            // The saved picture holds exactly the text of the picture file the run read, even
            // though Png is the chosen format.
            Assert.Equal(File.ReadAllText(Picture), Output("RK000123.png"));
        }

        [Fact]
        public void StartProcessRunsTheCommandWithResolvedArgumentsAndWaits()
        {
            // {RackCode} in the arguments is resolved before the shell runs. InitialDirectory puts
            // the relative started.txt in the test folder, and waiting means the file exists when
            // Run returns; echo adds the final newline.
            Run(new StartProcess { Command = "/bin/sh", Arguments = "-c \"echo {RackCode} > started.txt\"", InitialDirectory = _dir, WaitUntilProcessTerminates = true });

            Assert.Equal("RK000123\n", Output("started.txt"));
        }

        [Fact]
        public void TxtExportCreatesItsFile()
        {
            Run(new ExportTxt { OutputDirectoryName = _dir, OutputFileName = "{RackCode}-{Date}.txt", Format = "{RackCode}" });

            // {Date} gives eight characters here, which the eight question marks in the pattern
            // match.
            Assert.Single(Directory.GetFiles(_dir, "RK000123-????????.txt"));
        }
    }
}
