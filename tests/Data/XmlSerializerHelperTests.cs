/*
 * Writes a small document through XmlSerializerHelper, once to a file and once to a string, and
 * reads it back each time. NewDocument holds one read code and one failed position, and
 * AssertSameDocument checks what must survive the round trip.
 */
using System.IO;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Data.Utils;
using Xunit;

namespace Quasavel.Tests.Data
{
    public class XmlSerializerHelperTests
    {
        private static CodeReaderDocument NewDocument()
        {
            var group = new CodeGroup { Name = CodeGroup.DefaultTubeCodeGroupName };
            group.CodeItems.Add(new Code { PositionNumber = 1, PositionText = "A1", CodeValue = "4711", CodeType = "DATAMATRIX" });
            // Position 2 has an error but no code value, so it must read back with a null
            // CodeValue.
            group.CodeItems.Add(new Code { PositionNumber = 2, PositionText = "A2", Error = 5, ErrorMessage = "No code" });
            var doc = new CodeReaderDocument { BatchID = "B-1", RackOrientation = PositionDirection.RightToLeft };
            doc.CodeIdentification = new CodeIdentification();
            doc.CodeIdentification.CodeGroups.Add(group);
            return doc;
        }

        private static void AssertSameDocument(CodeReaderDocument read)
        {
            Assert.Equal("B-1", read.BatchID);
            // The RightToLeft set in NewDocument comes back as BottomRight, the name the XML uses
            // for this direction.
            Assert.Equal(PositionDirection.BottomRight, read.RackOrientation);
            var codes = read.CodeIdentification.FindCodeGroup("Tubes").CodeItems;
            Assert.Equal(new[] { "4711", null }, new[] { codes[0].CodeValue, codes[1].CodeValue });
            Assert.Equal(5, codes[1].Error);
        }

        [Fact]
        public void DocumentWrittenToFileReadsBackWithDirectionNamedAsInDocuments()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                XmlSerializerHelper.SerializeToXmlFile(NewDocument(), path);

                // The raw file must spell the direction BottomRight.
                Assert.Contains("<RackOrientation>BottomRight</RackOrientation>", File.ReadAllText(path));
                AssertSameDocument(XmlSerializerHelper.DeserializeFromXmlFile<CodeReaderDocument>(path));
            }
            finally
            {
                // The file is deleted in finally, so a failed assertion leaves nothing in the temp
                // folder.
                File.Delete(path);
            }
        }

        [Fact]
        public void IndentedStringKeepsDeclarationAndReadsBack()
        {
            string xml = XmlSerializerHelper.SerializeToXmlString(NewDocument(), indent: true);

            // An indented string still starts with the XML declaration, and the same reader
            // accepts it.
            Assert.StartsWith("<?xml", xml);
            AssertSameDocument(XmlSerializerHelper.DeserializeFromXmlString<CodeReaderDocument>(xml));
        }
    }
}
