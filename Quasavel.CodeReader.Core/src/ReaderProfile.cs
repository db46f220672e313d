/*
 * A reader profile: a list of racks with their code and export settings plus two reading switches,
 * saved to and loaded from XML files. Load reads a file and upgrades older versions to 1.2,
 * inferring the target device from the file name where needed; it then resets the switches and
 * clears IsModified. Save always writes CurrentVersion. Change tracking hooks the profile, each
 * rack, the rack's settings objects and its export activities, so any edit sets IsModified, which
 * NameMod shows as a leading asterisk. Handlers are moved when the rack collection or its items
 * are swapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Core.Utils;
using Quasavel.CodeReader.Data.Utils;
using MicroMvvm;
using NLog;

namespace Quasavel.CodeReader.Core
{
    public class ReaderProfile : ObservableObject
    {
        #region Members

        private string _fullPath;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private ObservableCollection<ReaderProfileRack> _readerProfileRacksCollection;
        private bool _enableIdentifyingLabware;
        private bool _enableDecodingCodes;
        private bool _isModified;

        /// <summary>
        /// Every Save stamps this value into Version before writing; Load upgrades older values up
        /// to it.
        /// </summary>
        public static readonly string CurrentVersion = "1.2";

        #endregion

        #region Properties

        [System.Xml.Serialization.XmlAttribute]
        public string Version
        {
            get;
            set;
        }

        // Version of profile file, filled by xml deserialization
        [System.Xml.Serialization.XmlIgnore]
        public string VersionFromFile
        {
            // Load copies Version here before upgrading it, so this keeps the version as written,
            // e.g. "1.0" while Version becomes "1.2". XmlIgnore keeps it out of the file.
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        public string FullPath
        {
            get { return _fullPath; }
            set { SetField(ref _fullPath, value, () => FullPath); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnabled
        {
            // All on an empty collection returns true, so a profile with no racks counts as
            // enabled.
            get { return ReaderProfileRacksCollection.All(rack => rack.IsRackTypeValid); }
        }

        public string Name
        {
            get
            {
                // Derived from FullPath, e.g. a path ending in Idr96.idprofile gives "Idr96"; with
                // no path the name is "New Profile".
                return string.IsNullOrEmpty(_fullPath) ? "New Profile" : Path.GetFileNameWithoutExtension(_fullPath);
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string NameMod
        {
            get
            {
                // Same as Name but prefixed with "*" while modified, e.g. "*Idr96".
                string mod = IsModified ? "*" : "";
                return string.IsNullOrEmpty(_fullPath) ? mod + "New Profile" : mod + Path.GetFileNameWithoutExtension(_fullPath);
            }
        }

        public TargetDeviceType TargetDevice { get; set; }

        public ObservableCollection<ReaderProfileRack> ReaderProfileRacksCollection
        {
            get
            {
                return _readerProfileRacksCollection;
            }
            // Moves the collection-changed handlers from the old collection to the new one so only
            // the current list is tracked. The modification hooks, which the constructor sets on the
            // first collection, move with its racks.
            set
            {
                var oldCol = _readerProfileRacksCollection;
                var changed = SetField(ref _readerProfileRacksCollection, value, () => ReaderProfileRacksCollection);

                if (changed)
                {
                    // oldCol is null on the first assignment, made by SetDefaults in the
                    // constructor. There the modification handler is attached afterwards by
                    // ConnectForModifications, which is why the constructor calls it after
                    // SetDefaults.
                    if (oldCol != null)
                    {
                        oldCol.CollectionChanged -= ProfileRacks_OnCollectionChanged;
                        oldCol.CollectionChanged -= ReaderProfileRacksCollection_CollectionChanged;
                        oldCol.ToList().ForEach(DisconnectForModifications);
                        if (value != null)
                        {
                            value.CollectionChanged += ReaderProfileRacksCollection_CollectionChanged;
                            value.ToList().ForEach(ConnectForModifications);
                        }
                    }
                    if (_readerProfileRacksCollection != null)
                    {
                        _readerProfileRacksCollection.CollectionChanged += ProfileRacks_OnCollectionChanged;
                    }
                }
            }
        }

        private void ProfileRacks_OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    // Only Add, Remove and Reset are checked. Once a change leaves two or more
                    // racks, labware identification is switched on, e.g. when a second rack is
                    // added; it is never switched back off here.
                    if (_readerProfileRacksCollection.Count > 1)
                    {
                        this.EnableIdentifyingLabware = true;
                    }
                    break;
            }
        }

        public bool EnableIdentifyingLabware
        {
            get { return _enableIdentifyingLabware; }
            set { SetField(ref _enableIdentifyingLabware, value, () => EnableIdentifyingLabware); }
        }
        public bool EnableDecodingCodes
        {
            get { return _enableDecodingCodes; }
            set { SetField(ref _enableDecodingCodes, value, () => EnableDecodingCodes); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                // This flag is not saved to XML. Load, Save and SaveAs clear it after their own
                // property changes, so a freshly read or written profile shows as unmodified.
                SetField(ref _isModified, value, () => IsModified);
            }
        }

        #endregion

        #region Constructors

        public ReaderProfile()
        {
            // Name and NameMod are computed from FullPath and IsModified, so they are registered
            // as dependents of those properties.
            AddDependency(() => FullPath, () => Name);
            AddDependency(() => FullPath, () => NameMod);
            AddDependency(() => IsModified, () => NameMod);
            // SetDefaults must run first: it creates the rack collection that
            // ConnectForModifications subscribes to.
            SetDefaults();

            ConnectForModifications();
        }

        public ReaderProfile(TargetDeviceType targetDevice)
            : this()
        {
            // Only this constructor stamps CurrentVersion; the parameterless one leaves Version
            // null.
            Version = CurrentVersion;
            TargetDevice = targetDevice;
        }

        #endregion

        #region Public methods

        public ReaderProfile Clone()
        {
            var clone = CloneHelper.DeepClone(this);

            // Unpack members, our clone is already up-to-date
            clone.FullPath = this.FullPath;

            // Rack dependencies are rebuilt on the copy, the same step Load takes after reading a
            // file.
            clone.RestoreDependencies();

            return clone;
        }

        /// <summary>
        /// Replacing the collection goes through its setter, which moves handlers off the old
        /// racks. On a constructed profile, the new collection raises a change that marks the
        /// profile modified.
        /// </summary>
        public void SetDefaults()
        {
            EnableIdentifyingLabware = false;
            EnableDecodingCodes = true;
            ReaderProfileRacksCollection = new ObservableCollection<ReaderProfileRack>();
        }

        /// <summary>
        /// Asks each rack, in order, to restore its own dependencies; Load and Clone call this on
        /// freshly built objects.
        /// </summary>
        public void RestoreDependencies()
        {
            for (int i = 0; i < ReaderProfileRacksCollection.Count; i++)
            {
                var readerProfileRack = ReaderProfileRacksCollection[i];
                readerProfileRack.RestoreDependencies();
            }
        }

        /// <summary>
        /// Sets IsModified on any edit to the profile or nested settings. The collection present now
        /// is subscribed here; a collection assigned later is subscribed by the setter.
        /// </summary>
        void ConnectForModifications()
        {
            // Profile changes
            this.PropertyChanged += (o, args) =>
            {
                // Returning once modified keeps later edits from reassigning the flag. The names
                // below are string literals, so renaming any of these properties must be matched
                // here.
                if (IsModified) return;

                switch (args.PropertyName)
                {
                    case "EnableIdentifyingLabware":
                    case "EnableDecodingCodes":
                    case "ReaderProfileRacksCollection":
                        IsModified = true;
                        break;
                    default:
                        break;
                }
            };

            //Listen to collection changes
            //Listen to racks changes
            this.ReaderProfileRacksCollection.CollectionChanged += ReaderProfileRacksCollection_CollectionChanged;

            // Racks already in the collection are hooked here; racks added later are hooked by the
            // CollectionChanged handler.
            foreach (var rack in this.ReaderProfileRacksCollection)
            {
                ConnectForModifications(rack);
            }
        }

        /// <summary>
        /// Assumes the rack's three settings objects, ExportActivities and its collection are all
        /// non-null; a null one throws here.
        /// </summary>
        void ConnectForModifications(ReaderProfileRack rack)
        {
            rack.PropertyChanged += ReaderProfileRack_PropertyChanged;
            rack.BottomCodeSettings.PropertyChanged += ReaderProfileRack_PropertyChanged;
            rack.SideCodeSettings.PropertyChanged += ReaderProfileRack_PropertyChanged;
            rack.TubeCodeSettings.PropertyChanged += ReaderProfileRack_PropertyChanged;
            rack.ExportActivities.PropertyChanged += ReaderProfileRack_PropertyChanged;
            rack.ExportActivities.ActivitiesCollection.CollectionChanged += ExportActivitiesCollection_CollectionChanged;

            // Existing activities are hooked one by one; activities added later are hooked by
            // ExportActivitiesCollection_CollectionChanged.
            foreach (var item in rack.ExportActivities.ActivitiesCollection)
            {
                item.PropertyChanged += ReaderProfileRack_PropertyChanged;
            }
        }

        /// <summary>
        /// Mirror of the connect method, used when a rack is removed or replaced and when the whole
        /// collection is swapped, so a detached rack no longer marks this profile modified.
        /// </summary>
        void DisconnectForModifications(ReaderProfileRack rack)
        {
            rack.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            rack.BottomCodeSettings.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            rack.SideCodeSettings.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            rack.TubeCodeSettings.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            rack.ExportActivities.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            rack.ExportActivities.ActivitiesCollection.CollectionChanged -= ExportActivitiesCollection_CollectionChanged;


            foreach (var item in rack.ExportActivities.ActivitiesCollection)
            {
                item.PropertyChanged -= ReaderProfileRack_PropertyChanged;
            }
        }

        void ReaderProfileRack_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Shared by the rack, its settings objects and its export activities; only the first
            // edit after a load or save flips the flag.
            if (!IsModified)
            {
                IsModified = true;
            }
        }

        void ReaderProfileRacksCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Marks the profile modified for every action, including Move and Reset.
            if (!IsModified)
            {
                IsModified = true;
            }
            // Racks added, removed or replaced are hooked or unhooked; Reset (Clear) names no racks,
            // so the cleared racks stay hooked.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ReaderProfileRack item in e.NewItems)
                    {
                        ConnectForModifications(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ReaderProfileRack item in e.OldItems)
                    {
                        DisconnectForModifications(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (ReaderProfileRack item in e.OldItems)
                    {
                        DisconnectForModifications(item);
                    }
                    foreach (ReaderProfileRack item in e.NewItems)
                    {
                        ConnectForModifications(item);
                    }
                    break;
                default:
                    break;
            }
        }

        void ExportActivitiesCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsModified)
            {
                IsModified = true;
            }

            // Only Add and Remove rehook activities. For Replace or Reset the profile is marked
            // modified, but the affected activities' handlers are left as they were.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ExportActivity item in e.NewItems)
                    {
                        item.PropertyChanged += ReaderProfileRack_PropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ExportActivity item in e.OldItems)
                    {
                        item.PropertyChanged -= ReaderProfileRack_PropertyChanged;
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Returns one entry per rack in collection order, with null or duplicate values included,
        /// e.g. two racks give a two-item list; a rack with a null RackType throws.
        /// </summary>
        public List<string> GetEasyCodeLabwareIdentificationSettings()
        {
            return ReaderProfileRacksCollection.Select(readerProfileRack => readerProfileRack.RackType.EasyCodeLabwareSettings).ToList();
        }

        /// <summary>
        /// IsModified is cleared only after the write, so a write that throws leaves the profile
        /// marked modified.
        /// </summary>
        public void Save()
        {
            ReaderProfile.Save(this);
            this.IsModified = false;
        }

        public void SaveAs(string filePath)
        {
            // FullPath is set first, so the write goes to the new file and Name and NameMod follow
            // it.
            this.FullPath = filePath;
            ReaderProfile.Save(this);
            this.IsModified = false;
        }

        public static ReaderProfile Load(string readerProfilePath)
        {
            Log.Debug("> Load readerProfilePath={0}", readerProfilePath);

            var readerProfile = XmlSerializerHelper.DeserializeFromXmlFile<ReaderProfile>(readerProfilePath);
            readerProfile.VersionFromFile = readerProfile.Version;
            if (readerProfile.Version == "1.0" || readerProfile.Version == "1" || readerProfile.Version == "0" || string.IsNullOrWhiteSpace(readerProfile.Version))
            {
                // Tweak for update from version "1.0" (or "1"): Try to detect Target Device type from file name
                // Idc*.idprofile => IDCapper
                // Idr*.idprofile => IDReader
                // other => Use current Controller.TargetDevice
                var fileName = Path.GetFileName(readerProfilePath);
                // The check is on the file name including its extension and ignores case, e.g.
                // "idc96.idprofile" with Version "1" becomes IDCapper and, after the next step,
                // Version "1.2".
                if (fileName.StartsWith("IDC", StringComparison.OrdinalIgnoreCase))
                {
                    readerProfile.TargetDevice = TargetDeviceType.IDCapper;
                }
                else if (fileName.StartsWith("IDR", StringComparison.OrdinalIgnoreCase))
                {
                    readerProfile.TargetDevice = TargetDeviceType.IDReader;
                }
                else
                {
                    // Neither prefix matches, so the device comes from Controller.Instance rather
                    // than from the file.
                    readerProfile.TargetDevice = Controller.Instance.TargetDevice;
                }

                readerProfile.Version = "1.1";
            }


            // This runs after the block above, so versions upgraded to "1.1" there reach "1.2" in
            // the same call.
            if (readerProfile.Version == "1.1")
            {
                readerProfile.Version = "1.2";
            }

            readerProfile.FullPath = readerProfilePath;

            readerProfile.RestoreDependencies();

            // The two switches read from the file are overwritten: loaded profiles always start
            // with identifying off and decoding on.
            readerProfile.EnableIdentifyingLabware = false;
            readerProfile.EnableDecodingCodes = true;


            // Cleared last, because the setters above raise changes that the modification hooks
            // turn into IsModified = true.
            readerProfile.IsModified = false;

            Log.Debug("< Load");
            return readerProfile;
        }

        public static void Save(ReaderProfile readerProfile, string fileName)
        {
            // Writes to the given file without touching FullPath or IsModified. Version is stamped
            // first, so even an older loaded profile is written as CurrentVersion.
            Log.Debug("> Save fileName={0}", fileName);
            readerProfile.Version = ReaderProfile.CurrentVersion;
            XmlSerializerHelper.SerializeToXmlFile(readerProfile, fileName);
            Log.Debug("< Save");
        }

        public static void Save(ReaderProfile readerProfile)
        {
            // Writes to the profile's own FullPath, stamping Version first.
            Log.Debug("> Save readerProfile.FullPath={0}", readerProfile.FullPath);
            readerProfile.Version = ReaderProfile.CurrentVersion;
            XmlSerializerHelper.SerializeToXmlFile(readerProfile, readerProfile.FullPath);
            Log.Debug("< Save");
        }

        #endregion
    }
}
