/*
 * Pairs the document to export with its settings as one Razor template model.
 */
using Quasavel.CodeReader.Data;

namespace Quasavel.CodeReader.ExportRazor {
    public class ExportRazorModel {
        public CodeReaderDocument Doc { get; set; }
        public ExportRazorSettings Settings { get; set; }

    }
}
