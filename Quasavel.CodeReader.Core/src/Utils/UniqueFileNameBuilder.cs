using System.IO;

namespace Quasavel.CodeReader.Core.Utils
{
    public static class UniqueFileNameBuilder
    {
        /// <summary>
        /// Returns the path itself when no such file exists, else the first free one of
        /// "name (1).ext", "name (2).ext", ... in the same folder.
        /// </summary>
        public static string NextAvailableFilename(string path)
        {
            if (!File.Exists(path))
                return path;
            string directory = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int number = 1; ; number++)
            {
                string candidate = Path.Combine(directory, string.Format("{0} ({1}){2}", name, number, extension));
                if (!File.Exists(candidate))
                    return candidate;
            }
        }
    }
}
