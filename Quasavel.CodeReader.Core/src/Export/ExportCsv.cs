/*
 * Writes the tube codes of the export document as delimited text, one row per item of the "Tubes"
 * code group. Export picks the delimiter, updates the quoting table, turns each ColumnInfo into a
 * selector delegate, writes an optional header, then runs every selector against one reused
 * CodeDataItem whose CurrentTubeCode moves through the group. MakeCsvField quotes fields using the
 * shared _specialCharsToQuote table, so that table must be updated before any field is made.
 */
using System;
using System.Collections.Generic;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Core.Properties;
using NLog;

namespace Quasavel.CodeReader.Core.Export
{
    public class ExportCsv : ExportToTextFile
    {

        /// <summary>
        /// Slot 0 is overwritten on every export with the delimiter's last non-whitespace
        /// character, or its last character when all are white space (a tab), so the quoting check
        /// follows the delimiter in use. The other three characters always force quoting.
        /// </summary>
        private readonly char[] _specialCharsToQuote = new[] { ',', '"', '\r', '\n' };

        /// <summary>
        /// Defaults: header row on, quoting only when needed, delimiter taken from the writer's
        /// culture.
        /// </summary>
        public ExportCsv()
        {
            WriteHeader = true;
            QuoteAllFields = false;
            DelimiterSelection = DelimiterSelection.ListSeparatorFromCulture;
        }

        public bool WriteHeader { get; set; }

        public bool QuoteAllFields { get; set; }

        public List<ColumnInfo> ColumnInfoCollection { get; set; }

        public string UserDefinedDelimiter { get; set; }

        public DelimiterSelection DelimiterSelection { get; set; }

        public override string DisplayName
        {
            get
            {
                return string.Format(Strings.ExportCsv_DisplayName, OutputFileName);
            }
        }

        public override void Initialize(ExportContext exportContext)
        {
            base.Initialize(exportContext);
        }

        protected override void Export(System.IO.TextWriter writer, bool append)
        {
            IFormatProvider format = writer.FormatProvider;
            string delimiter;
            switch (DelimiterSelection)
            {
                case DelimiterSelection.ListSeparatorFromCulture:
                    // Uses the list separator of the writer's FormatProvider, which must be a
                    // CultureInfo for this cast to succeed.
                    delimiter = ((System.Globalization.CultureInfo)format).TextInfo.ListSeparator;
                    break;
                case DelimiterSelection.UserDefined:
                    // A null user delimiter becomes empty, so fields are written with nothing
                    // between them.
                    delimiter = UserDefinedDelimiter ?? "";
                    break;
                case DelimiterSelection.Comma:
                    delimiter = ",";
                    break;
                case DelimiterSelection.Tab:
                    delimiter = "\t";
                    break;
                // Any other selection value falls back to a comma.
                default:
                    delimiter = ",";
                    break;
            }

            // determine special chars to quote
            _specialCharsToQuote[0] = delimiter.Length > 0 ? delimiter[delimiter.Length - 1] : '\0';
            // Example: with delimiter "; " slot 0 is first set to the space, then the loop
            // overwrites it with ';' and skips the space. An empty delimiter leaves '\0', so only
            // comma, double quote and line breaks cause quoting.
            for (int i = 0; i < delimiter.Length; i++)
            {
                char c = delimiter[i];
                if (!char.IsWhiteSpace(c))
                {
                    _specialCharsToQuote[0] = c;
                }
            }

            // Without columns nothing is written, not even a header, though the quoting table has
            // already been updated.
            if (ColumnInfoCollection == null) return;

            List<SelectorInfo> selectorInfos = new List<SelectorInfo>();
            // One SelectorInfo is added per column in the same order, so index i in the row loop
            // matches column i of the header.
            foreach (ColumnInfo columnInfo in ColumnInfoCollection)
            {
                // Each lambda captures its own selectorInfo, so the column's ValueFormat is
                // applied when the row is written.
                SelectorInfo selectorInfo = new SelectorInfo
                {
                    ValueFormat = columnInfo.ValueFormat,
                };
                switch (columnInfo.ValueSelector)
                {
                    case ColumnInfo.ValueSelectorName_Date:
                        // Every row gets the document's creation date, formatted with the column's
                        // ValueFormat and the writer's format provider.
                        selectorInfo.FieldSelector = m => m.ScanDateTime.ToString(selectorInfo.ValueFormat, format);
                        break;
                    case ColumnInfo.ValueSelectorName_RackCode:
                        // A document without a rack code yields an empty field instead of null.
                        selectorInfo.FieldSelector =
                            m => m.RackCode != null ? m.RackCode.CodeValue : "";
                        break;
                    case ColumnInfo.ValueSelectorName_TubePositionText:
                        selectorInfo.FieldSelector =
                            m => m.CurrentTubeCode.PositionText;
                        break;
                    case ColumnInfo.ValueSelectorName_TubePositionNumber:
                        selectorInfo.FieldSelector =
                            m => m.CurrentTubeCode.PositionNumber.ToString(selectorInfo.ValueFormat, format);
                        break;
                    case ColumnInfo.ValueSelectorName_TubeCode:
                        selectorInfo.FieldSelector =
                            m => m.CurrentTubeCode.CodeValue;
                        break;
                    case ColumnInfo.ValueSelectorName_TubeError:
                        selectorInfo.FieldSelector =
                            m => m.CurrentTubeCode.Error.ToString(selectorInfo.ValueFormat, format);
                        break;
                    case ColumnInfo.ValueSelectorName_TubeErrorMessage:
                        selectorInfo.FieldSelector =
                            m => m.CurrentTubeCode.ErrorMessage;
                        break;
                    // The SelectorInfo is still added with no FieldSelector, which keeps the
                    // columns aligned and makes this column empty in every row.
                    default:
                        Log.Warn("Ignore Unknown value selector '{0}'", columnInfo.ValueSelector);
                        break;
                }
                selectorInfos.Add(selectorInfo);
            }


            // write header
            if (!append && WriteHeader)
            {
                // The header is written only when starting a new file rather than appending and
                // only if WriteHeader is set; names go through MakeCsvField so they are quoted
                // like data.
                for (int i = 0; i < this.ColumnInfoCollection.Count; i++)
                {
                    ColumnInfo columnInfo = ColumnInfoCollection[i];
                    if (i > 0) { writer.Write(delimiter); }
                    writer.Write(MakeCsvField(columnInfo.ColumnName));
                }
                writer.WriteLine();
            }

            // One item is reused for every row: date and rack code are fixed for the document, and
            // only CurrentTubeCode changes per row.
            CodeDataItem code = new CodeDataItem
            {
                ScanDateTime = ExportContext.Document.DocumentProperties.DateCreated,
                RackCode = null,
            };
            // Without code identification, or without a "Tubes" group, no data rows follow the
            // header.
            if (ExportContext.Document.CodeIdentification != null)
            {
                code.RackCode = ExportContext.Document.CodeIdentification.RackCode;
                CodeGroup tubeGroup = ExportContext.Document.CodeIdentification.FindCodeGroup("Tubes");
                if (tubeGroup != null)
                {
                    for (int j = 0; j < tubeGroup.CodeItems.Count; j++)
                    {
                        code.CurrentTubeCode = tubeGroup.CodeItems[j];
                        for (int i = 0; i < selectorInfos.Count; i++)
                        {
                            var selectorInfo = selectorInfos[i];

                            // A null result, from a missing selector or a null value, stays null
                            // through MakeCsvField, and writing it adds nothing, leaving an empty
                            // field.
                            string val = selectorInfo.FieldSelector != null ? (string)selectorInfo.FieldSelector(code) : null;
                            val = MakeCsvField(val);

                            if (i > 0)
                            {
                                writer.Write(delimiter);
                            }
                            writer.Write(val);
                        }
                        writer.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Example with delimiter ';': "1,5" is quoted because the comma stays in the table, and
        /// a"b becomes "a""b". With QuoteAllFields every non-null value is quoted; null is returned
        /// unchanged.
        /// </summary>
        private string MakeCsvField(string value)
        {
            if (value == null) return null;

            // if a field's value contains the delimiter, a double-quote or a line break, it will need to be surrounded by double-quotes.
            if (this.QuoteAllFields ||
                value.IndexOfAny(_specialCharsToQuote) > -1)
            {
                // Any double-quote characters in a field must be escaped with another double-quote.
                value = String.Format("\"{0}\"", value.Replace("\"", "\"\""));
            }
            return value;
        }

        /// <summary>
        /// Resets file handling and formatting: create missing directories, replace existing files,
        /// default character set, culture list separator and current-culture formatting.
        /// WriteHeader and QuoteAllFields keep their values.
        /// </summary>
        public void SetDefaults()
        {
            this.ActionOnDirectoryNotExists = DirectoryNotExistsAction.Create;
            this.ActionOnFileExists = FileExistsAction.Replace;
            this.CharacterSet = "Default";
            this.DelimiterSelection = DelimiterSelection.ListSeparatorFromCulture;
            this.FormatProviderName = ExportToTextFile.FormatProviderNameCurrentCulture;
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
