using System.Text;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// Replaces characters that Windows does not allow in file names or paths. The same set is
    /// used on every platform, so a name valid here is valid everywhere.
    /// </summary>
    public static class FileNameValidator
    {
        private const string IllegalInPath = "\"<>|?*";
        private const string IllegalInFileName = IllegalInPath + ":/\\";

        public static string ReplaceIllegalCharsInFileName(string fileName, string replacement)
        {
            return Replace(fileName, IllegalInFileName, replacement);
        }

        /// <summary>
        /// Keeps the separators and the drive colon, so "C:\Out\a|b" gives "C:\Out\a_b" with "_".
        /// </summary>
        public static string ReplaceIllegalCharsInPath(string path, string replacement)
        {
            return Replace(path, IllegalInPath, replacement);
        }

        private static string Replace(string value, string illegal, string replacement)
        {
            if (value == null)
                return null;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c < 32 || illegal.IndexOf(c) >= 0)
                    sb.Append(replacement);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
