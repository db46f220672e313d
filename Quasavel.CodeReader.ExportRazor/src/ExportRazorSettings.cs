namespace Quasavel.CodeReader.ExportRazor {
    /// <summary>
    /// Export options handed to the template alongside the document; currently carries no values.
    /// </summary>
    public class ExportRazorSettings {

        /// <summary>
        /// Initialise new instance
        /// </summary>
        public ExportRazorSettings() {

        }
    }
}
