/*
 * Locates, loads, migrates and saves rack type package files, .idrack XML, in a RackTypes folder
 * under the settings directory. Load(Stream) deserializes a RackTypesPackage and then upgrades it
 * step by step to version 6, reading the raw XML where old element names must be carried over.
 * Load(string) and LoadCatalog build on it, the latter merging packages from every .idrack file in
 * the folder. Save stamps CurrentVersion before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Quasavel.CodeReader.Data.Utils;
using NLog;

namespace Quasavel.CodeReader.Core.Labware
{
    public class RackTypesPackageFile
    {
        public const string Extension = ".idrack";
        public const string DefaultFileName = "RackTypesPackage";

        private const string RackTypesDirName = "RackTypes";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cached package folder; null means it is computed, and created on disk if missing, at the
        /// next get. A value set here is used as is, without creating the folder.
        /// </summary>
        private static string _rackTypesPackageFullPath = null;

        /// <summary>
        ///     Path for rack types package files.
        ///     The directory is created if it does not exist.
        /// </summary>
        public static String RackTypesPackageFullPath
        {
            get
            {
                if (_rackTypesPackageFullPath == null)
                {
                    _rackTypesPackageFullPath = Path.Combine(SettingsDir.SettingsFullPath, RackTypesDirName);
                    if (!Directory.Exists(_rackTypesPackageFullPath))
                    {
                        Log.Info("Create reader settings directory: '{0}'", _rackTypesPackageFullPath);
                        Directory.CreateDirectory(_rackTypesPackageFullPath);
                    }
                }
                return _rackTypesPackageFullPath;
            }
            set { _rackTypesPackageFullPath = value; }
        }

        public static String NameToFileName(String settingsName)
        {
            String fullPathName;
            if (!Path.IsPathRooted(settingsName))
            {
                // Example: "Lab" becomes <package folder>\Lab.idrack; a rooted path is returned
                // unchanged, with no extension added.
                fullPathName = Path.Combine(RackTypesPackageFullPath, settingsName) + Extension;
            }
            else
            {
                fullPathName = settingsName;
            }
            return fullPathName;
        }

        public static String GetDefaultPathName()
        {
            return Path.Combine(RackTypesPackageFullPath, DefaultFileName) + Extension;
        }



        /// <summary>
        /// Returns true only when the old element exists and its text parses as a bool; otherwise
        /// the setter is not called and the property keeps its deserialized value.
        /// </summary>
        private static bool MigrateBoolValue(XElement xObject, string oldElementName, Action<bool> propertySetter)
        {
            XElement oldElement = xObject.Element(oldElementName);
            if (oldElement != null)
            {
                bool newValue;
                bool success = bool.TryParse(oldElement.Value, out newValue);
                if (success)
                {
                    propertySetter(newValue);
                    return true;
                }
            }
            return false;
        }

        public static RackTypesPackage Load(Stream stream)
        {
            XDocument xDoc = XDocument.Load(stream);
            // Deserializing first fills the current properties; the XDocument is kept so migration
            // can still read elements the current type does not map.
            RackTypesPackage result = XmlSerializerHelper.Deserialize<RackTypesPackage>(xDoc);


            // Version 0 also covers a file without a Version attribute, since the int keeps its
            // default. The old flags HasRackCode and HasOrientationCode are copied to HasSideCode
            // and HasBottomCode, matching rack types by their Id element.
            if (result.Version == 0 || result.Version == 1)
            {
                var xRackTypes = xDoc.XPathSelectElements("/RackTypesPackage/RackTypeCollection/RackType");
                foreach (XElement xRackType in xRackTypes)
                {
                    string rackTypeId = xRackType.Element("Id").Value;
                    var rackType = result.RackTypeCollection.Find(r => r.Id == rackTypeId);

                    MigrateBoolValue(xRackType, "HasRackCode", newValue => rackType.HasSideCode = newValue);
                    MigrateBoolValue(xRackType, "HasOrientationCode", newValue => rackType.HasBottomCode = newValue);
                }
                result.Version = 2;
            }

            // The version checks are sequential ifs, so one call upgrades fully: a version 1 file
            // goes to 2, then 3, then 6.
            if (result.Version == 2)
            {
                result.Version = 3;
                foreach (var rackType in result.RackTypeCollection)
                {
                    if (string.IsNullOrEmpty(rackType.Version))
                    {
                        rackType.Version = "";
                    }
                    // A TargetDevice with numeric value 0 is replaced by Undefined.
                    if ((int)rackType.TargetDevice == 0)
                    {
                        rackType.TargetDevice = TargetDeviceType.Undefined;
                    }
                }
            }

            // Versions 3 to 5 need no data changes and are only renumbered; a version above 6 is
            // returned as read.
            if (result.Version == 3 || result.Version == 4 || result.Version == 5)
            {
                result.Version = 6;
            }

            return result;
        }

        public static RackTypesPackage Load(string fileName)
        {
            Log.Debug("> Load fileName={0}", fileName);
            RackTypesPackage rackTypesPackage;
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                rackTypesPackage = Load(fileStream);
            }
            return rackTypesPackage;
        }

        public static void Save(RackTypesPackage rackTypesPackage, string fileName)
        {
            Log.Debug("> Save fileName={0}", fileName);

            // Changes the caller's package object: its Version is set to 6 before serializing.
            rackTypesPackage.Version = RackTypesPackage.CurrentVersion;

            XmlSerializerHelper.SerializeToXmlFile(rackTypesPackage, fileName, null);

            Log.Debug("< Save");
        }

        public static RackTypeCatalog LoadCatalog(TargetDeviceType targetDevice)
        {
            RackTypeCatalog result = new RackTypeCatalog();
            // load all rack types we find
            IEnumerable<string> fileNames = Directory.EnumerateFiles(RackTypesPackageFullPath, "*" + Extension);
            // Every .idrack file in the package folder is loaded and migrated; only rack types for
            // the requested device are kept, duplicates across files are not removed, and an
            // exception from any file ends the load with no catalog returned.
            foreach (string fileName in fileNames)
            {
                RackTypesPackage settings = Load(fileName);
                result.RackTypeCollection.AddRange(settings.RackTypeCollection.Where(p => p.TargetDevice == targetDevice));
            }
            return result;
        }
    }
}
