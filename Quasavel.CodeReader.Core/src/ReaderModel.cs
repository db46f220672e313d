/*
 * SettingsDir resolves the settings folder under the application path, creating it on first use
 * and caching the result. ReaderModel is the bindable model over a Controller: it mirrors the
 * controller's camera status events into CameraStatus, from which IsCameraConnected and
 * IsCameraBusy are derived. It also copies the trigger-button flag once and holds the profiles
 * found for the controller's target device. LoadProfiles must run before FindProfile, since
 * ReaderProfiles is null until then.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MicroMvvm;
using NLog;

namespace Quasavel.CodeReader.Core
{
    public static class SettingsDir
    {
        #region Members
        private const string SettingsDirName = "Settings";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static string _settingsFullPath = null;

        #endregion

        #region Properties
        /// <summary>
        /// Computed on first read and cached. A value assigned through the setter is returned as-is
        /// and its folder is not created; assigning null makes the next read compute it again.
        /// </summary>
        public static string SettingsFullPath
        {
            get
            {
                if (_settingsFullPath == null)
                {
                    string settingsFullPath = System.IO.Path.Combine(Utils.ApplicationInfo.ApplicationPath, SettingsDirName);
                    if (!System.IO.Directory.Exists(settingsFullPath))
                    {
                        Log.Info("Create settings directory: '{0}'", settingsFullPath);
                        System.IO.Directory.CreateDirectory(settingsFullPath);
                    }
                    _settingsFullPath = settingsFullPath;
                }
                return _settingsFullPath;
            }
            set
            {
                _settingsFullPath = value;
            }
        }
        #endregion
    }

    public class ReaderModel : ObservableObject
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// FromCurrentSynchronizationContext throws InvalidOperationException when the constructing
        /// thread has no synchronization context, so the model must be built on such a thread.
        /// </summary>
        private readonly TaskScheduler _uiTaskScheduler;
        private Controller _controller;
        private CameraStatus _cameraStatus;
        private bool _cameraHasTriggerButton;
        private ObservableCollection<ReaderProfile> _readerProfiles;

        public static ReaderModel Current { get; set; }

        #region Properties

        public Controller Controller
        {
            get { return _controller; }
            private set
            {
                // Subscribes only when SetField reports a new value, so assigning the same
                // controller again adds no second handler.
                if (SetField(ref _controller, value, () => Controller))
                {
                    Controller.CameraStatusChanged += ControllerCameraStatusChanged;
                }
            }
        }

        public ObservableCollection<ReaderProfile> ReaderProfiles
        {
            get { return _readerProfiles; }
            private set { SetField(ref _readerProfiles, value, () => ReaderProfiles); }
        }

        public CameraStatus CameraStatus
        {
            get { return _cameraStatus; }
            private set { SetField(ref _cameraStatus, value, () => CameraStatus); }
        }

        public bool CameraHasTriggerButton
        {
            get { return _cameraHasTriggerButton; }
            set { SetField(ref _cameraHasTriggerButton, value, () => CameraHasTriggerButton); }
        }

        public bool IsCameraConnected
        {
            get { return _cameraStatus == CameraStatus.Connected; }
        }

        public bool IsCameraBusy
        {
            // Only Connecting and Disconnecting count as busy.
            get { return _cameraStatus == CameraStatus.Connecting || _cameraStatus == CameraStatus.Disconnecting; }
        }

        #endregion

        public ReaderModel(Controller controller)
        {
            //Def
            _cameraStatus = CameraStatus.Disconnected;

            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // The backing field is set first, without notification. Assigning Controller then
            // hooks CameraStatusChanged, so later status events reach SetCameraStatus.
            this.Controller = controller;

            CameraHasTriggerButton = controller.CameraHasTriggerButton;

            //Update dependent props
            AddDependency(() => CameraStatus, () => IsCameraBusy);
            // IsCameraBusy and IsCameraConnected have no setters and read _cameraStatus, so they
            // are registered as dependents of CameraStatus.
            AddDependency(() => CameraStatus, () => IsCameraConnected);
        }

        private void ControllerCameraStatusChanged(object sender, CameraStatusChangedEventArgs e)
        {
            Log.Debug("> ControllerCameraStatusChanged");
            SetCameraStatus(e.CameraStatus);
            Log.Debug("< ControllerCameraStatusChanged");
        }

        private void SetCameraStatus(CameraStatus cameraStatus)
        {
            Log.Debug("> SetCameraStatus '{0}'", cameraStatus);
            this.CameraStatus = cameraStatus;
            Log.Debug("< SetCameraStatus");
        }


        /// <summary>
        /// Reads every profile file in the profiles folder and keeps those whose TargetDevice
        /// matches the controller's, e.g. IDReader profiles are skipped on an IDCapper. The list is
        /// built separately and assigned once, so listeners see a single change; if any Load
        /// throws, ReaderProfiles keeps its previous value.
        /// </summary>
        public void LoadProfiles()
        {
            Log.Debug("> LoadProfiles");
            var profilesCol = new ObservableCollection<ReaderProfile>();
            foreach (var readerProfileFileName in ReaderProfileFile.EnumerateReaderProfileFileNames())
            {
                var profile = ReaderProfile.Load(ReaderProfileFile.NameToPath(readerProfileFileName));
                if (profile.TargetDevice == this.Controller.TargetDevice)
                {
                    profilesCol.Add(profile);
                }
            }
            ReaderProfiles = profilesCol;
            Log.Debug("< LoadProfiles");
        }

        /// <summary>
        /// Returns the first profile whose Name (the file name without extension) equals
        /// profileName, ignoring case under the current culture, e.g. "idr96" finds
        /// Idr96.idprofile. Returns null when nothing matches or profileName is null.
        /// </summary>
        public ReaderProfile FindProfile(string profileName)
        {
            ReaderProfile res = null;
            foreach (var profile in ReaderProfiles)
            {
                if (profile.Name.Equals(profileName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    res = profile;
                    break;
                }
            }

            return res;
        }
    }
}
