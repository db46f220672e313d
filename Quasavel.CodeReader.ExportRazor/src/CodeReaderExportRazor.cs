/*
 * Renders a Razor template against an ExportRazorModel and returns the resulting text. The
 * template is fixed at construction, so each Run call reuses it with a new model.
 */
#region Using...
using NLog;
using RazorEngine;
#endregion

namespace Quasavel.CodeReader.ExportRazor {
    public class CodeReaderExportRazor {
        static private readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// initialise new instance
        /// </summary>
        public CodeReaderExportRazor(string razorTemplate) {
            this.RazorTemplate = razorTemplate;
        }

        /// <summary>
        /// Execute export
        /// </summary>
        public string Run (ExportRazorModel model) {
            Log.Debug("> Run");

            // The model is passed to the template as its Model, so the template can read Doc and
            // Settings.
            string result = Razor.Parse(this.RazorTemplate, model);

            Log.Debug("< Run result='{0}'", result);

            return result;
        }

        protected string RazorTemplate { get; set; }


    }
}
