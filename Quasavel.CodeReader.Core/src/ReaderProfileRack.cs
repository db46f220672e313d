using System.Xml.Serialization;
using MicroMvvm;
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Core.Labware;

namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// One rack of a reader profile: which rack type it is, how its orientation is found, which
    /// codes are read and what is exported. The rack type itself is not stored; it is looked up in
    /// the rack type catalog by RackTypeId.
    /// </summary>
    public class ReaderProfileRack : ObservableObject
    {
        private string _rackTypeId;
        private RackType _rackType;
        private NamedObject _rackOrientationMethod;
        private NamedObject _rackOrientationRecoveryMethod;
        private bool _rackOrientationRecoveryEnabled;
        private RackCodeSource _rackCodeSource;
        private bool _rackCodeErrorRecoveryUserInput;

        public ReaderProfileRack()
        {
            RackOrientationMethod = new NamedObject { Id = (int)LabwareOrientationMethod.Disabled };
            RackOrientationRecoveryMethod = new NamedObject { Id = (int)LabwareOrientationMethod.Disabled };
            SideCodeSettings = new SideCodeSettings();
            BottomCodeSettings = new BottomCodeSettings();
            TubeCodeSettings = new TubeCodeSettings { CodeDetectionEnabled = true };
            ExportActivities = new ExportActivities();
            AddDependency(() => RackTypeId, () => ViewName);
        }

        public string RackTypeId
        {
            get { return _rackTypeId; }
            set { SetField(ref _rackTypeId, value, () => RackTypeId); }
        }

        /// <summary>
        /// Set by RestoreDependencies from the catalog; null when the catalog has no such id.
        /// Setting it also sets RackTypeId.
        /// </summary>
        [XmlIgnore]
        public RackType RackType
        {
            get { return _rackType; }
            set
            {
                _rackType = value;
                RackTypeId = (value == null) ? null : value.Id;
                RaisePropertyChanged("IsRackTypeValid");
            }
        }

        [XmlIgnore]
        public bool IsRackTypeValid
        {
            get { return _rackType != null; }
        }

        /// <summary>
        /// Name shown for the rack: the rack type's name, or its id while the type is unknown.
        /// </summary>
        [XmlIgnore]
        public string ViewName
        {
            get { return (_rackType != null) ? _rackType.Name : _rackTypeId; }
        }

        /// <summary>
        /// Id holds a LabwareOrientationMethod value.
        /// </summary>
        public NamedObject RackOrientationMethod
        {
            get { return _rackOrientationMethod; }
            set { SetField(ref _rackOrientationMethod, value, () => RackOrientationMethod); }
        }

        public NamedObject RackOrientationRecoveryMethod
        {
            get { return _rackOrientationRecoveryMethod; }
            set { SetField(ref _rackOrientationRecoveryMethod, value, () => RackOrientationRecoveryMethod); }
        }

        public bool RackOrientationRecoveryEnabled
        {
            get { return _rackOrientationRecoveryEnabled; }
            set { SetField(ref _rackOrientationRecoveryEnabled, value, () => RackOrientationRecoveryEnabled); }
        }

        public RackCodeSource RackCodeSource
        {
            get { return _rackCodeSource; }
            set { SetField(ref _rackCodeSource, value, () => RackCodeSource); }
        }

        public bool RackCodeErrorRecoveryUserInput
        {
            get { return _rackCodeErrorRecoveryUserInput; }
            set { SetField(ref _rackCodeErrorRecoveryUserInput, value, () => RackCodeErrorRecoveryUserInput); }
        }

        public SideCodeSettings SideCodeSettings { get; set; }

        public BottomCodeSettings BottomCodeSettings { get; set; }

        public TubeCodeSettings TubeCodeSettings { get; set; }

        public ExportActivities ExportActivities { get; set; }

        /// <summary>
        /// Looks the rack type up again after loading or cloning.
        /// </summary>
        public void RestoreDependencies()
        {
            _rackType = Controller.RackTypeCatalog.FindWithRackTypeId(_rackTypeId, false);
        }
    }
}
