/*
 * Text-file export adding a Format string and a display name built from OutputFileName.
 */
namespace Quasavel.CodeReader.Core.Export
{
    public class ExportTxt : ExportToTextFile
    {

        public string Format { get; set; }

        public override string DisplayName
        {
            get { return string.Format("Export text file to {0}", OutputFileName); }
        }
    }
}
