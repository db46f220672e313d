/*
 * Renders a Razor template file against the export document and writes the resulting text to the
 * export writer. The template path goes through ResolveNamedFormat, and a relative result is taken
 * under SettingsDir.SettingsFullPath. A model holding the document and new ExportRazorSettings is
 * passed to CodeReaderExportRazor.Run; the append flag is not consulted.
 */
using System;
using System.IO;
using Quasavel.CodeReader.ExportRazor;
using NLog;

namespace Quasavel.CodeReader.Core.Export
{
    public class RenderRazorTemplate : ExportToTextFile
    {
        /// <summary>
        ///     Razor template.
        /// </summary>
        public string TemplateFilePath { get; set; }

        protected override void Export(TextWriter writer, bool append)
        {
            Log.Debug("> Export");

            string templateFilePath = TemplateFilePath ?? "";
            templateFilePath = ResolveNamedFormat(templateFilePath);
            if (!Path.IsPathRooted(templateFilePath))
            {
                templateFilePath = Path.Combine(SettingsDir.SettingsFullPath, templateFilePath);
            }

            // The whole template is read and the whole output is built in memory before a single
            // write.
            string templateCode = File.ReadAllText(templateFilePath);
            CodeReaderExportRazor codeReaderExportRazor = new CodeReaderExportRazor(templateCode);

            ExportRazorModel exportRazorModel = new ExportRazorModel
            {
                Doc = ExportContext.Document,
                Settings = new ExportRazorSettings()
            };

            string text = codeReaderExportRazor.Run(exportRazorModel);
            writer.Write(text);

            Log.Debug("< Export");
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override string DisplayName
        {
            get { return String.Format("Export using Razor template to {0}", OutputFileName); }
        }
    }
}
