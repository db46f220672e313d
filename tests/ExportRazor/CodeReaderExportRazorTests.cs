/*
 * Renders a Razor template string over a model holding a two-code document and compares the
 * resulting text exactly.
 */
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.ExportRazor;
using Xunit;

namespace Quasavel.Tests.ExportRazor
{
    public class CodeReaderExportRazorTests
    {
        private static ExportRazorModel NewModel()
        {
            var group = new CodeGroup { Name = CodeGroup.DefaultTubeCodeGroupName };
            group.CodeItems.Add(new Code { PositionText = "A1", CodeValue = "4711" });
            group.CodeItems.Add(new Code { PositionText = "A2", Error = 5 });
            var doc = new CodeReaderDocument { BatchID = "B-7", CodeIdentification = new CodeIdentification() };
            doc.CodeIdentification.CodeGroups.Add(group);
            return new ExportRazorModel { Doc = doc, Settings = new ExportRazorSettings() };
        }

        [Fact]
        public void TemplateRendersDocumentAndItsCodes()
        {
            const string template =
                "Batch @Model.Doc.BatchID\n" +
                "@foreach (var code in Model.Doc.CodeIdentification.FindCodeGroup(\"Tubes\").CodeItems) {\n" +
                "if (code.Error == 0) {<text>@code.PositionText;@code.CodeValue\n</text>} else {<text>@code.PositionText;ERROR @code.Error\n</text>}\n" +
                "}";

            // The text blocks write their content literally, so each code yields its position, a
            // semicolon, and then either its value or ERROR with the error number. A2 has error 5
            // and no value, so it gives A2;ERROR 5.
            string text = new CodeReaderExportRazor(template).Run(NewModel());

            Assert.Equal("Batch B-7\nA1;4711\nA2;ERROR 5\n", text);
        }
    }
}
