using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// Name, version and folder of the running application (the entry assembly, or this assembly
    /// when there is none).
    /// </summary>
    public static class ApplicationInfo
    {
        private static FileVersionInfo _versionInfo;

        private static Assembly MainAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(ApplicationInfo).Assembly; }
        }

        public static FileVersionInfo VersionInfo
        {
            get { return _versionInfo ?? (_versionInfo = FileVersionInfo.GetVersionInfo(MainAssembly.Location)); }
        }

        public static string ProductName
        {
            get { return VersionInfo.ProductName; }
        }

        public static string ProductVersion
        {
            get { return VersionInfo.ProductVersion; }
        }

        /// <summary>
        /// The folder the application was started from; Settings and Output lie beneath it.
        /// </summary>
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
