/*
 * Wraps a non-empty directory path and keeps a second form that always ends in a backslash, so
 * callers can join or strip relative paths by plain string concatenation and substring.
 */
using System;

namespace InstallSettings
{
    public class DirectoryItem
    {
        private string _dir;

        public DirectoryItem(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            if (directory.Length == 0)
            {
                throw new ArgumentException("Directory was empty");                
            }

            // Goes through the private setter so DirWithBackslash is set at once; e.g. "C:\Data"
            // gives "C:\Data\", while "C:\Data\" is kept as it is.
            Dir = directory;
        }

        public string Dir
        {
            get
            {
                return _dir;
            }
            private set
            {
                _dir = value;
                DirWithBackslash = _dir;

                if (!_dir.EndsWith("\\"))
                {
                    DirWithBackslash += "\\";
                }
            }
        }

        public string DirWithBackslash
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return string.Format("Dir: {0}", Dir);
        }
    }
}
