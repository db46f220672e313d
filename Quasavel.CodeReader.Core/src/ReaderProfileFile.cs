/*
 * Locates reader profile files: a Profiles folder inside the settings folder, created on first
 * use, holding files with the .idprofile extension. Bare profile names are turned into paths in
 * that folder, and only the folder's top level is enumerated for profile files.
 */
using System.Collections.Generic;
using System.IO;
using NLog;

namespace Quasavel.CodeReader.Core
{
    public class ReaderProfileFile
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public const string Extension = ".idprofile";
        public const string DefaultName = "default";

        private const string ProfilesDirName = "Profiles";
        private static string _profilesFullPath = null;

        #region Properties
        public static string ProfilesFullPath
        {
            get
            {
                // Cached on first read from SettingsDir.SettingsFullPath, so a later change to
                // that path does not move this folder; a value set through the setter is used
                // as-is.
                if (_profilesFullPath == null)
                {
                    _profilesFullPath = System.IO.Path.Combine(SettingsDir.SettingsFullPath, ProfilesDirName);
                    if (!System.IO.Directory.Exists(_profilesFullPath))
                    {
                        Log.Info("Create reader settings directory: '{0}'", _profilesFullPath);
                        System.IO.Directory.CreateDirectory(_profilesFullPath);
                    }
                }
                return _profilesFullPath;
            }
            set
            {
                _profilesFullPath = value;
            }
        }
        #endregion

        #region static Methods

        public static string NameToPath(string settingsName)
        {
            string file;
            // A rooted path is returned unchanged, even without the extension. A relative one gets
            // the folder and extension, e.g. "default" becomes "default.idprofile" inside
            // ProfilesFullPath.
            if (!Path.IsPathRooted(settingsName))
            {
                // Relative path -> append settings folder
                file = Path.Combine(ProfilesFullPath, settingsName) + Extension;
            }
            else
            {
                // Absolute path
                file = settingsName;
            }

            return file;
        }

        public static string GetDefaultSettingsFileName()
        {
            return System.IO.Path.Combine(ProfilesFullPath, DefaultName) + Extension;
        }

        public static IEnumerable<string> EnumerateReaderProfileFileNames()
        {
            // Subfolders are not searched, and files are returned lazily as paths under
            // ProfilesFullPath.
            return Directory.EnumerateFiles(ReaderProfileFile.ProfilesFullPath,
                            "*" + Extension, SearchOption.TopDirectoryOnly);
        }

        #endregion

    }
}
