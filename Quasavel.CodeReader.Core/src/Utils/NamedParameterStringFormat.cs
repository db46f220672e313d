using System;
using System.Text;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// string.Format with names instead of numbers: "{RackCode}-{DateTime:yyyyMMdd}.csv". Each
    /// placeholder "{key[:fmt]}" is handed to a resolve delegate; "{{" and "}}" stand for braces.
    /// </summary>
    public static class NamedParameterStringFormat
    {
        /// <summary>
        /// Returns the value of the placeholder, or null when the key is unknown. A resolver that
        /// formats the value itself sets fmt to "".
        /// </summary>
        public delegate object ResolveExpressionDelegate(IFormatProvider formatProvider, String key, ref String fmt);

        /// <summary>
        /// Appends namedFormat to sb with every placeholder replaced by its resolved value,
        /// formatted with fmt and formatProvider. A placeholder whose key resolves to null is
        /// appended unchanged. An unclosed "{" or a single "}" throws FormatException.
        /// </summary>
        public static StringBuilder AppendNamedFormat(StringBuilder sb, IFormatProvider formatProvider, String namedFormat, ResolveExpressionDelegate resolveExpression)
        {
            int pos = 0;
            while (pos < namedFormat.Length)
            {
                char c = namedFormat[pos];
                if (c == '}')
                {
                    if (pos + 1 < namedFormat.Length && namedFormat[pos + 1] == '}')
                    {
                        sb.Append('}');
                        pos += 2;
                        continue;
                    }
                    throw new FormatException(string.Format("Unexpected '}}' at position {0} in '{1}'.", pos, namedFormat));
                }
                if (c != '{')
                {
                    sb.Append(c);
                    pos++;
                    continue;
                }
                if (pos + 1 < namedFormat.Length && namedFormat[pos + 1] == '{')
                {
                    sb.Append('{');
                    pos += 2;
                    continue;
                }
                int end = namedFormat.IndexOf('}', pos + 1);
                if (end < 0)
                {
                    throw new FormatException(string.Format("Missing '}}' for '{{' at position {0} in '{1}'.", pos, namedFormat));
                }
                String placeholder = namedFormat.Substring(pos + 1, end - pos - 1);
                int colon = placeholder.IndexOf(':');
                String key = (colon < 0) ? placeholder : placeholder.Substring(0, colon);
                String fmt = (colon < 0) ? "" : placeholder.Substring(colon + 1);

                object value = resolveExpression(formatProvider, key.Trim(), ref fmt);
                if (value == null)
                {
                    sb.Append(namedFormat, pos, end - pos + 1);
                }
                else if (String.IsNullOrEmpty(fmt))
                {
                    sb.AppendFormat(formatProvider, "{0}", value);
                }
                else
                {
                    sb.AppendFormat(formatProvider, "{0:" + fmt + "}", value);
                }
                pos = end + 1;
            }
            return sb;
        }
    }
}
