/*
 * Checks how a CSV export names its output file and what it does when that file already exists or
 * its folder does not. Each test gets its own temporary folder. Csv builds an export of the rack
 * and tube codes into that folder and initializes it with a document whose rack code, tube code
 * and creation time are fixed, so placeholders resolve to known text. ServiceContainer is shared,
 * so Dispose clears any file-exists service a test registered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Core.Utils;
using Quasavel.CodeReader.Data;
using Xunit;

namespace Quasavel.Tests.Exports
{
    /// <summary>
    /// Output file names and what an export does when its file exists or its folder does not.
    /// </summary>
    [Collection("Controller")]
    public class ExportFileRuleTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "quasavel-filerules-" + Guid.NewGuid().ToString("N"));

        public ExportFileRuleTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            // Registering null removes the Answer a test added, so later exports run with no
            // file-exists service.
            ServiceContainer.Instance.AddService<IFileExistsAction>(null);
            Directory.Delete(_dir, true);
        }

        private static CodeReaderDocument Doc()
        {
            var tubes = new CodeGroup { Name = "Tubes" };
            tubes.CodeItems.Add(new Code { PositionNumber = 1, CodeValue = "T1" });
            var doc = new CodeReaderDocument { CodeIdentification = new CodeIdentification { RackCode = new Code { CodeValue = "R42" } } };
            doc.CodeIdentification.CodeGroups.Add(tubes);
            // A fixed creation time makes {Date}, {Time} and {DateTime} give known text.
            doc.DocumentProperties.DateCreated = new DateTime(2024, 3, 2, 13, 4, 5);
            return doc;
        }

        /// <summary>A CSV export of rack and tube codes, header "Rack,Code", into the test folder.</summary>
        private ExportCsv Csv(string fileName, FileExistsAction onFileExists = FileExistsAction.Replace, string dir = null)
        {
            var csv = new ExportCsv
            {
                OutputDirectoryName = dir ?? _dir, OutputFileName = fileName, ActionOnFileExists = onFileExists, DelimiterSelection = DelimiterSelection.Comma,
                ColumnInfoCollection = new List<ColumnInfo>
                {
                    new ColumnInfo { ColumnName = "Rack", ValueSelector = "RackCode" },
                    new ColumnInfo { ColumnName = "Code", ValueSelector = "TubeCode" },
                },
            };
            // The context carries the document that the placeholders and column selectors read.
            // IsAllowedToShowErrorDialog true makes a missing service end in a cancel and not an
            // exception, as the last user-intervention test shows.
            csv.Initialize(new ExportContext { Document = Doc(), Activities = new ExportActivities(), IsAllowedToShowErrorDialog = true });
            return csv;
        }

        /// <summary>
        /// Colons are dropped from the resolved name. The DateTime format's HH:mm gives 1304, and
        /// an unset variable stays as written without its colon, so
        /// {env:QUASAVEL_EXPORT_TEST_UNSET}.csv becomes {envQUASAVEL_EXPORT_TEST_UNSET}.csv.
        /// </summary>
        [Theory]
        [InlineData("{RackCode}.csv", "R42.csv")]
        [InlineData("{Date}_{Time}.csv", "20240302_130405.csv")]
        [InlineData("{DateTime:yyyy-MM-dd HH:mm}.csv", "2024-03-02 1304.csv")]
        [InlineData("{env:QUASAVEL_EXPORT_TEST}.csv", "from-env.csv")]
        [InlineData("{env:QUASAVEL_EXPORT_TEST_UNSET}.csv", "{envQUASAVEL_EXPORT_TEST_UNSET}.csv")]
        public void PlaceholdersInTheFileNameAreResolved(string fileName, string expected)
        {
            // The variable is set before each row; the unset row relies on its own, different
            // variable staying unset.
            Environment.SetEnvironmentVariable("QUASAVEL_EXPORT_TEST", "from-env");
            Assert.Equal(Path.Combine(_dir, expected), Csv(fileName).ResolveFilePath());
        }

        /// <summary>
        /// The list separator of de-DE is a semicolon, so that row reads R42;T1.
        /// </summary>
        [Theory]
        [InlineData(DelimiterSelection.Comma, null, null, "R42,T1")]
        [InlineData(DelimiterSelection.Tab, null, null, "R42\tT1")]
        [InlineData(DelimiterSelection.UserDefined, " | ", null, "R42 | T1")]
        [InlineData(DelimiterSelection.ListSeparatorFromCulture, null, "de-DE", "R42;T1")]
        public void CsvFieldsAreSeparatedByTheSelectedDelimiter(DelimiterSelection selection, string userDefined, string culture, string row)
        {
            var csv = Csv("d.csv");
            csv.DelimiterSelection = selection;
            csv.UserDefinedDelimiter = userDefined;
            csv.FormatProviderName = culture;

            csv.Export();

            // The first line is the header, so index 1 is the single tube row.
            Assert.Equal(row, File.ReadAllLines(Path.Combine(_dir, "d.csv"))[1]);
        }

        [Fact]
        public void RelativeNamesLieUnderTheOutputFolder()
        {
            // A relative folder and the {OutputDir} placeholder both resolve under
            // Controller.OutputDir.
            Assert.Equal(Path.Combine(Controller.OutputDir, "sub", "R42.csv"), Csv("{RackCode}.csv", dir: "sub").ResolveFilePath());
            Assert.Equal(Path.Combine(Controller.OutputDir, "R42.csv"), Csv("{RackCode}.csv", dir: "{OutputDir}").ResolveFilePath());
        }

        /// <summary>
        /// Each test first writes old and a newline to a.csv. Replace rewrites the file with the
        /// header and the row, and Append adds only the row. Cancel leaves the file and marks the
        /// export canceled, while NewFileWithUniqueNumber writes a (1).csv instead.
        /// </summary>
        [Theory]
        [InlineData(FileExistsAction.Replace, "a.csv", "Rack,Code\nR42,T1\n", false)]
        [InlineData(FileExistsAction.Append, "a.csv", "old\nR42,T1\n", false)]
        [InlineData(FileExistsAction.Cancel, "a.csv", "old\n", true)]
        [InlineData(FileExistsAction.NewFileWithUniqueNumber, "a (1).csv", "Rack,Code\nR42,T1\n", false)]
        public void AnExistingFileIsHandledByTheFileExistsAction(FileExistsAction action, string written, string content, bool canceled)
        {
            File.WriteAllText(Path.Combine(_dir, "a.csv"), "old\n");
            var csv = Csv("a.csv", action);

            csv.Export();

            Assert.Equal(canceled, csv.IsCanceled);
            // Line endings are turned into a plain newline, so the expected text holds whatever
            // ending the platform writes.
            Assert.Equal(content, File.ReadAllText(Path.Combine(_dir, written)).Replace("\r\n", "\n"));
        }

        /// <summary>
        /// Returns a preset reply in place of a user's answer when a UserIntervention export asks
        /// the registered service.
        /// </summary>
        private class Answer : IFileExistsAction
        {
            public FileExistsUserAction Reply;
            public FileExistsUserAction UserIntervention(string filePath) { return Reply; }
        }

        /// <summary>
        /// Both the Action and the FilePath of the reply are used: the Replace row writes to b.csv,
        /// the path given in the reply, and not to a.csv.
        /// </summary>
        [Theory]
        [InlineData(FileExistsAction.Append, "a.csv", "old\nR42,T1\n", false)]
        [InlineData(FileExistsAction.Replace, "b.csv", "Rack,Code\nR42,T1\n", false)]
        [InlineData(FileExistsAction.Cancel, "a.csv", "old\n", true)]
        public void UserInterventionAsksTheRegisteredService(FileExistsAction answer, string written, string content, bool canceled)
        {
            File.WriteAllText(Path.Combine(_dir, "a.csv"), "old\n");
            var reply = new FileExistsUserAction { Action = answer, FilePath = Path.Combine(_dir, written) };
            ServiceContainer.Instance.AddService<IFileExistsAction>(new Answer { Reply = reply });
            var csv = Csv("a.csv", FileExistsAction.UserIntervention);

            csv.Export();

            Assert.Equal(canceled, csv.IsCanceled);
            Assert.Equal(content, File.ReadAllText(Path.Combine(_dir, written)).Replace("\r\n", "\n"));
        }

        [Fact]
        public void UserInterventionWithoutServiceCancelsAndWithoutDialogsThrows()
        {
            File.WriteAllText(Path.Combine(_dir, "a.csv"), "old\n");
            var csv = Csv("a.csv", FileExistsAction.UserIntervention);

            // With no service registered and dialogs allowed, the export cancels with the reason
            // File exists.
            csv.Export();
            Assert.Equal("File exists", csv.CanceledReason);

            csv.ExportContext.IsAllowedToShowErrorDialog = false;
            // With dialogs disallowed the export throws instead. Assert.Throws needs exactly
            // System.Exception, and a.csv is left unchanged.
            Assert.Throws<Exception>(() => csv.Export());
            Assert.Equal("old\n", File.ReadAllText(Path.Combine(_dir, "a.csv")));
        }

        [Theory]
        [InlineData(DirectoryNotExistsAction.Create, false)]
        [InlineData(DirectoryNotExistsAction.Cancel, true)]
        public void AMissingFolderIsHandledByTheDirectoryAction(DirectoryNotExistsAction action, bool canceled)
        {
            // Two folder levels are missing, so Create must build the whole path.
            string dir = Path.Combine(_dir, "new", "deeper");
            var csv = Csv("a.csv", dir: dir);
            csv.ActionOnDirectoryNotExists = action;

            csv.Export();

            Assert.Equal(canceled, csv.IsCanceled);
            Assert.Equal(!canceled, File.Exists(Path.Combine(dir, "a.csv")));
        }
    }
}
