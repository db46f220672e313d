/*
 * Writes the whole ExportContext.Document as XML to the resolved file path through
 * XmlSerializerHelper.SerializeToXmlFile. Append mode is not supported: a warning is logged and
 * the document is still written by the same call.
 */
using System;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Data.Utils;
using NLog;

namespace Quasavel.CodeReader.Core.Export
{
    public class ExportXml : ExportToFile
    {
        public ExportXml()
        {
        }

        public override string DisplayName
        {
            get { return String.Format("Export XML file to {0}", OutputFileName); }
        }

        public override void Initialize(ExportContext exportContext)
        {
            base.Initialize(exportContext);
        }

        protected override void Export(String fullFilePath, bool append)
        {
            if (append)
            {
                Log.Warn("Ignore file append mode!");
            }
            XmlSerializerHelper.SerializeToXmlFile(this.ExportContext.Document, fullFilePath, null);
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
