using System;
using System.Text;

namespace Quasavel.CodeReader.Core.Utils
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and its inner exceptions, outermost first, joined by a
        /// space; empty messages are left out.
        /// </summary>
        public static string GetCombinedMessage(this Exception exception)
        {
            var sb = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (string.IsNullOrEmpty(e.Message))
                    continue;
                if (sb.Length > 0)
                    sb.Append(' ');
                sb.Append(e.Message);
            }
            return sb.ToString();
        }
    }
}
