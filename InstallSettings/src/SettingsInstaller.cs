/*
 * Copies a settings tree from a source root into a destination root in two phases. Prepare scans
 * the source and builds one FileItem per file, keyed case-insensitively. It marks as conflicts the
 * rack types whose version is lower than the destination copy, together with their barcode files,
 * and the profiles that already exist at the destination. The caller then sets InstallAction on
 * the items, with dependants following their rack type, and calls Execute, which copies by action,
 * reports byte progress through an event and gathers copy failures in Errors. Prepare has to run
 * first, because Execute reads the dictionary Prepare builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace InstallSettings
{
    public class SettingsInstaller
    {
        /// <summary>
        /// Joined to the root's backslash-terminated form, so these use Windows backslash
        /// separators.
        /// </summary>
        private const string RackTypesRelativeDir = "Settings\\RackTypes";
        private const string ProfilesRelativeDir = "Settings\\Profiles";
        private const string BarcodeSettingsRelativeDir = "EasyCodeII\\Settings\\barcode";
        private const string ProfilesExt = ".idprofile";
        private const string RackTypeExt = ".idrack";

        private DirectoryItem _sourceRoot;
        private DirectoryItem _destinationRoot;
        /// <summary>
        /// Keyed by FileItem.CreateKey of the source path; rack types, their barcode files and
        /// profiles are added first, so the final pass over all files skips them.
        /// </summary>
        private Dictionary<string, FileItem> _allSettingFiles;
        /// <summary>
        /// Rebuilt, like the profile list, on each Prepare and null before the first one.
        /// </summary>
        private List<FileItemWithDependencies> _conflictRackTypes;
        private List<FileItem> _conflictProfiles;
        /// <summary>
        /// Starts non-null so Errors can be read before any Execute; each Execute replaces it, so
        /// earlier failures are dropped.
        /// </summary>
        private List<ErrorInfo> _errors = new List<ErrorInfo>();

        public Dictionary<string, FileItem> AllSettingFiles
        {
            get { return _allSettingFiles; }
        }

        public List<FileItemWithDependencies> ConflictRackTypes
        {
            get
            {
                return _conflictRackTypes;
            }
        }

        public List<FileItem> ConflictProfiles
        {
            get
            {
                return _conflictProfiles;
            }
        }

        public DirectoryItem SourceRoot
        {
            get
            {
                return _sourceRoot;
            }
            set
            {
                _sourceRoot = value;
            }
        }

        public DirectoryItem DestinationRoot
        {
            get
            {
                return _destinationRoot;
            }
            set
            {
                _destinationRoot = value;
            }
        }

        /// <summary>
        /// Throws if either root is unset; each call discards the results of the previous one.
        /// </summary>
        public void Prepare()
        {
            if (SourceRoot == null)
            {
                throw new InvalidOperationException("Source root was not specified");
            }

            if (DestinationRoot == null)
            {
                throw new InvalidOperationException("Destination root was not specified");
            }

            _allSettingFiles = new Dictionary<string, FileItem>();

            _conflictRackTypes = new List<FileItemWithDependencies>();
            _conflictProfiles = new List<FileItem>();

            // Covers every subfolder, including the rack type, profile and barcode folders, so the
            // same files turn up again here and are told apart by key.
            var allSourceFiles = Directory.GetFiles(_sourceRoot.Dir, "*", SearchOption.AllDirectories);
            var barcodeSettingsPath = _sourceRoot.DirWithBackslash + BarcodeSettingsRelativeDir;
            var rackTypesDir = _sourceRoot.DirWithBackslash + RackTypesRelativeDir;
            var profilesDir = _sourceRoot.DirWithBackslash + ProfilesRelativeDir;

            // Directory_GetFiles gives an empty list for a missing folder instead of throwing;
            // only the folder's top level is searched.
            var rackTypesSourceFiles = Directory_GetFiles(
                rackTypesDir,
                "*" + RackTypeExt,
                SearchOption.TopDirectoryOnly);

            var profilesFiles = Directory_GetFiles(
                profilesDir,
                "*" + ProfilesExt,
                SearchOption.TopDirectoryOnly);

            foreach (var rackTypesSourceFilePath in rackTypesSourceFiles)
            {
                var sourceRackTypeInfo = new FileItemWithDependencies(_sourceRoot, _destinationRoot, rackTypesSourceFilePath);
                _allSettingFiles.Add(sourceRackTypeInfo.Key, sourceRackTypeInfo);

                // if rack type file exists in destination we should check version
                // (because we want to copy only if there is conflict and not just because file exist in destination folder)
                if (sourceRackTypeInfo.ExistsInDestination)
                {
                    var sourceRackTypeVersion = GetRackTypeVersion(sourceRackTypeInfo.SourcePath);
                    var destinationRackTypeVersion = GetRackTypeVersion(sourceRackTypeInfo.DestinationPath);

                    // A missing file, unreadable XML or absent Version element gives null, and the
                    // rack type is then not marked.
                    if (sourceRackTypeVersion != null &&
                        destinationRackTypeVersion != null)
                    {
                        var isSourceRackTypeObsolete = false;

                        // System.Version orders each part as a number: source "1.2" and
                        // destination "1.10" make the source obsolete; equal versions do not, and
                        // a string Version rejects lands in the catch.
                        try
                        {
                            var sourceVersion = new Version(sourceRackTypeVersion);
                            var destinationVersion = new Version(destinationRackTypeVersion);
                            isSourceRackTypeObsolete = sourceVersion < destinationVersion;
                        }
                        catch (Exception)
                        {
                            isSourceRackTypeObsolete = false;
                        }

                        // Obsolete source rack types should be replaced with higher version destination rack types
                        if (isSourceRackTypeObsolete)
                        {
                            _conflictRackTypes.Add(sourceRackTypeInfo);

                            // add barcode setting file which is associated with this rack type
                            var relatedBarcodeFiles = Directory_GetFiles(
                                barcodeSettingsPath,
                                sourceRackTypeInfo.FileNameWithoutExtension + ".*",
                                SearchOption.TopDirectoryOnly);

                            foreach (var relatedBarcodeFile in relatedBarcodeFiles)
                            {
                                // "name.*" also matches the files of a rack type named like
                                // "name.2"; each file belongs to the longest rack type name it starts with.
                                var barcodeFileName = Path.GetFileName(relatedBarcodeFile);
                                // E.g. rack types "rack" and "rack.2" with barcode "rack.2.bmp":
                                // while "rack" is handled, "rack.2" is longer and matches
                                // "rack.2." without regard to case, so the file is left out of
                                // "rack"; if "rack.2" is not marked, the final pass adds it on its
                                // own.
                                if (rackTypesSourceFiles.Select(Path.GetFileNameWithoutExtension).Any(other =>
                                    other.Length > sourceRackTypeInfo.FileNameWithoutExtension.Length
                                    && barcodeFileName.StartsWith(other + ".", StringComparison.OrdinalIgnoreCase)))
                                {
                                    continue;
                                }
                                var barcodeFileInfo = new FileItem(_sourceRoot, _destinationRoot, relatedBarcodeFile);
                                _allSettingFiles.Add(barcodeFileInfo.Key, barcodeFileInfo);
                                // Setting the parent here ties the barcode file's install action
                                // to this rack type.
                                sourceRackTypeInfo.AddDependant(barcodeFileInfo);
                            }
                        }
                    }
                }
            }

            // Profiles get no version check, so any existing destination copy counts as a
            // conflict.
            foreach (var profilesFilePath in profilesFiles)
            {
                var sourceProfilesInfo = new FileItem(_sourceRoot, _destinationRoot, profilesFilePath);
                _allSettingFiles.Add(sourceProfilesInfo.Key, sourceProfilesInfo);

                // It is not possible to evaluate profiles version which version file should we copy,
                // so only add conflicts if there is only simple file conflict (destination file exists).
                if (sourceProfilesInfo.ExistsInDestination)
                {
                    _conflictProfiles.Add(sourceProfilesInfo);
                }
            }

            // Everything not yet added, including barcode files of unmarked rack types, becomes a
            // standalone item; the key check keeps Add from throwing on duplicates.
            foreach (var sourceFilePath in allSourceFiles)
            {
                var fileKey = FileItem.CreateKey(sourceFilePath);

                if (!_allSettingFiles.ContainsKey(fileKey))
                {
                    var info = new FileItem(_sourceRoot, _destinationRoot, sourceFilePath);
                    _allSettingFiles.Add(info.Key, info);
                }
            }
        }

        /// <summary>
        /// Returns the path unchanged if no file is there; otherwise it inserts " (n)" before the
        /// extension, counting n up from 1 until the name is free. E.g. with "a.idrack" and "a
        /// (1).idrack" present, the result is "a (2).idrack". Only files are checked, not folders
        /// of the same name.
        /// </summary>
        public static string GetUniqueNumberedFilePath(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return filePath;
            }

            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            var ext = Path.GetExtension(filePath);
            var directory = Path.GetDirectoryName(filePath);

            var i = 1;
            string candidateFilePath;

            while (true)
            {
                var candidateFileName = fileNameWithoutExtension + " (" + i + ")" + ext;
                // GetDirectoryName gives null for a root path, and then the bare name is used.
                candidateFilePath = (directory != null) ? Path.Combine(directory, candidateFileName) : candidateFileName;

                if (!File.Exists(candidateFilePath))
                {
                    break;
                }

                i++;
            }

            return candidateFilePath;
        }

        /// <summary>
        /// Raised before each copy with the bytes done so far, then once more after the loop with
        /// the final count and an empty path.
        /// </summary>
        public event EventHandler<ExecuteEventArgs> ExecuteProgress;

        public List<ErrorInfo> Errors
        {
            get
            {
                return _errors;
            }
        }

        /// <summary>
        /// Reads the dictionary from Prepare and each item's InstallAction as set by the caller.
        /// Copies go one by one in dictionary order, and a failed copy is recorded by File_Copy, so
        /// the loop goes on to the next item.
        /// </summary>
        public void Execute()
        {
            _errors = new List<ErrorInfo>();

            // A snapshot of the items, so the same set is used both for the total and for the copy
            // loop.
            var allSettingFilesList = _allSettingFiles.Values.ToList();

            // Sums source sizes of items not set to DontCopy; e.g. files of 100 and 200 bytes plus
            // a DontCopy file of 50 give 300.
            var totalBytes = allSettingFilesList.Aggregate(0L, (sum, item) =>
            {
                if (item.InstallAction != InstallAction.DontCopy)
                {
                    sum += item.SourceFileInfo.Length;
                }

                return sum;
            });

            long processedBytes = 0;

            foreach (var item in allSettingFilesList)
            {
                switch (item.InstallAction)
                {
                    case InstallAction.CopyAndReplace:

                        // Reported before the copy, so the first event shows 0 processed bytes.
                        OnExecuteProgress(new ExecuteEventArgs(totalBytes, processedBytes, item.DestinationPath));
                        File_Copy(item, item.SourcePath, item.DestinationPath, true);
                        // Added after the call whatever its result, so progress moves past a file
                        // that failed too.
                        processedBytes += item.SourceFileInfo.Length;                        
                        break;

                    case InstallAction.CopyButKeepBothFiles:

                        // A numbered free name leaves the existing destination file untouched;
                        // overwrite is false because the new name was free when checked.
                        var uniqueDestinationFilePath = GetUniqueNumberedFilePath(item.DestinationPath);
                        OnExecuteProgress(new ExecuteEventArgs(totalBytes, processedBytes, uniqueDestinationFilePath));
                        File_Copy(item, item.SourcePath, uniqueDestinationFilePath, false);
                        processedBytes += item.SourceFileInfo.Length;
                        break;

                    case InstallAction.DontCopy:
                        continue;

                    default:
                        continue;
                }
            }

            OnExecuteProgress(new ExecuteEventArgs(totalBytes, processedBytes, string.Empty));
        }

        /// <summary>
        /// Creates any missing destination folders and then copies. Any exception from these steps
        /// is stored with the item in Errors and turned into false, so the caller's loop is not
        /// broken.
        /// </summary>
        private bool File_Copy(FileItem fileItem, string sourcePath, string destinationPath, bool overwrite)
        {
            try
            {
                // make sure destination folder exists
                var destinationFolder = Path.GetDirectoryName(destinationPath);

                if (destinationFolder != null && !Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }

                // copy
                File.Copy(sourcePath, destinationPath, overwrite);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorInfo(fileItem, ex));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives an empty array when the folder does not exist, where Directory.GetFiles would
        /// throw.
        /// </summary>
        private static string[] Directory_GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            if (!Directory.Exists(path))
            {
                return new string[0];
            }

            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        protected virtual void OnExecuteProgress(ExecuteEventArgs e)
        {
            // Taken into a local so a handler removed between the null check and the call cannot
            // leave a null delegate to invoke.
            var handler = ExecuteProgress;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Loads the whole file as XML, skipping DTDs and with no external resolver, and returns
        /// the text of the first Version element at any depth. It returns null when there is no
        /// such element or when opening or parsing fails for any reason.
        /// </summary>
        public static string GetRackTypeVersion(string rackTypePath)
        {
            string versionString = null;

            try
            {
                XElement rackTypeDoc;
                var readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null,
                    IgnoreWhitespace = true
                };

                using (var reader = XmlReader.Create(rackTypePath, readerSettings))
                {
                    rackTypeDoc = XElement.Load(reader);
                }

                var versionElement = rackTypeDoc.Descendants("Version").FirstOrDefault();

                if (versionElement != null)
                {
                    // Value joins all text inside the element, so nested child elements would
                    // merge into one string.
                    versionString = versionElement.Value;
                }
            }
            catch (Exception)
            {
                return null;
            }

            return versionString;
        }
    }
}
