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

        private void Run(ExportActivity activity)
        {
            var profile = ReaderProfile.Load(ReaderProfileFile.NameToPath("default"));
            profile.ReaderProfileRacksCollection[0].ExportActivities.ActivitiesCollection.Add(activity);
            profile.SaveAs(Path.Combine(_dir, "exports.idprofile"));
            var parameter = new AnalysePictureParameter { PictureSource = PictureSource.File, PictureFileName = Picture };
            Controller.Instance.RunProfile(ReaderProfile.Load(profile.FullPath), parameter, true);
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
            Assert.True(File.Exists(Path.Combine(Controller.OutputDir, "CodeReaderResult.xml")));
        }

        [Fact]
        public void RazorTemplateIsRenderedOverTheDocument()
        {
            File.WriteAllText(Path.Combine(_dir, "codes.cshtml"), "Rack @Model.Doc.CodeIdentification.RackCode.CodeValue: @Model.Doc.CodeIdentification.FindCodeGroup(\"Tubes\").CodeItems.Count tubes");

            Run(new RenderRazorTemplate { OutputDirectoryName = _dir, OutputFileName = "codes.txt", TemplateFilePath = Path.Combine(_dir, "codes.cshtml") });

            Assert.Equal("Rack RK000123: 96 tubes", Output("codes.txt"));
        }

        [Fact]
        public void PictureExportSavesTheCameraPicture()
        {
            Run(new ExportPicture { OutputDirectoryName = _dir, OutputFileName = "{RackCode}.png", PictureFileFormat = PictureFileFormat.Png });

            Assert.Equal(File.ReadAllText(Picture), Output("RK000123.png"));
        }

        [Fact]
        public void StartProcessRunsTheCommandWithResolvedArgumentsAndWaits()
        {
            Run(new StartProcess { Command = "/bin/sh", Arguments = "-c \"echo {RackCode} > started.txt\"", InitialDirectory = _dir, WaitUntilProcessTerminates = true });

            Assert.Equal("RK000123\n", Output("started.txt"));
        }

        [Fact]
        public void TxtExportCreatesItsFile()
        {
            Run(new ExportTxt { OutputDirectoryName = _dir, OutputFileName = "{RackCode}-{Date}.txt", Format = "{RackCode}" });

            Assert.Single(Directory.GetFiles(_dir, "RK000123-????????.txt"));
        }
    }
}
