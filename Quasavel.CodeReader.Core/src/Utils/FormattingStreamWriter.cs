using System;
using System.IO;
using System.Text;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// A StreamWriter that formats numbers and dates with the given format provider instead of the
    /// thread's culture.
    /// </summary>
    public class FormattingStreamWriter : StreamWriter
    {
        private readonly IFormatProvider _formatProvider;

        public FormattingStreamWriter(Stream stream, Encoding encoding, IFormatProvider formatProvider)
            : base(stream, encoding)
        {
            _formatProvider = formatProvider;
        }

        public override IFormatProvider FormatProvider
        {
            get { return _formatProvider ?? base.FormatProvider; }
        }
    }
}
