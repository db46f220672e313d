using System.Collections;
using System.Text;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// Formats parameter arrays for the debug log.
    /// </summary>
    public static class LogUtils
    {
        /// <summary>
        /// One line, e.g. "['a', 'b']"; null gives "null".
        /// </summary>
        public static string FormatArrayForLog(IEnumerable array)
        {
            if (array == null)
                return "null";
            var sb = new StringBuilder("[");
            string separator = "";
            foreach (object item in array)
            {
                sb.Append(separator).Append('\'').Append(item).Append('\'');
                separator = ", ";
            }
            return sb.Append(']').ToString();
        }

        /// <summary>
        /// One item a line, each preceded by its index, e.g. "\n  [0] a\n  [1] b".
        /// </summary>
        public static string FormatArrayForLogLines(IEnumerable array)
        {
            if (array == null)
                return "null";
            var sb = new StringBuilder();
            int index = 0;
            foreach (object item in array)
            {
                sb.AppendLine().AppendFormat("  [{0}] {1}", index++, item);
            }
            return sb.ToString();
        }
    }
}
