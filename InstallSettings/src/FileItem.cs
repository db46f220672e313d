/*
 * Describes one source file under a source root and works out its destination path, a
 * case-insensitive lookup key, and whether a file already sits at the destination, all in the
 * constructor. Its install action is kept locally until a parent is set; after that, the parent's
 * action is used, so a group of dependent files follows one decision.
 */
using System;
using System.IO;

namespace InstallSettings
{
    public class FileItem
    {
        private InstallAction _installAction;
        private FileInfo _sourceFileInfo;

        public DirectoryItem SourceRoot
        {
            get; private set;
        }

        public DirectoryItem DestinationRoot
        {
            get; private set;
        }

        public string RelativeFilePath
        {
            get; private set;
        }

        public bool ExistsInDestination
        {
            get; private set;
        }

        public string Key
        {
            get; private set;
        }

        public string DestinationPath
        {
            get; private set;
        }

        public string SourcePath
        {
            get; private set;
        }

        public FileInfo SourceFileInfo
        {
            // Built on first access and then reused for later reads.
            get { return _sourceFileInfo ?? (_sourceFileInfo = new FileInfo(SourcePath)); }
        }

        public FileItemWithDependencies Parent
        {
            get; set;
        }

        /// <summary>
        /// Once Parent is set, reads return the parent's action and writes throw, so a dependant
        /// can never differ from the file it belongs to.
        /// </summary>
        public virtual InstallAction InstallAction
        {
            get
            {
                if (Parent == null)
                {
                    return _installAction;
                }

                return Parent.InstallAction;
            }

            set
            {
                if (Parent != null)
                {
                    throw new InvalidOperationException("Property InstallAction should be set by parent if parent is specified.");
                }

                _installAction = value;
            }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(RelativeFilePath);
            }
        }

        public FileItem(DirectoryItem sourceRoot, DirectoryItem destinationRoot, string sourceFilePath)
        {
            SourceRoot = sourceRoot;
            DestinationRoot = destinationRoot;
            SourcePath = sourceFilePath;
            // Expects sourceFilePath to start with the root plus backslash; e.g. root "C:\Src" and
            // path "C:\Src\Settings\a.idrack" give "Settings\a.idrack".
            RelativeFilePath = sourceFilePath.Substring(SourceRoot.DirWithBackslash.Length);
            Key = CreateKey(sourceFilePath);
            DestinationPath = Path.Combine(destinationRoot.DirWithBackslash, RelativeFilePath);
            // Checked only once, here, so the flag does not follow later changes on disk.
            ExistsInDestination = File.Exists(DestinationPath);
        }

        /// <summary>
        /// Lower-cased so keys match the way Windows paths ignore case, which keeps the same file
        /// from being added twice under different casing; '/' counts as '\', so a path listed by
        /// Mono with either separator gives one key.
        /// </summary>
        public static string CreateKey(string fileItemPath)
        {
            return fileItemPath.Replace('/', '\\').ToLowerInvariant();
        }
    }
}
