using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

using NLog;

using Quasavel.CodeReader.Core.Communication;
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Core.Labware;
using Quasavel.CodeReader.Core.Utils;
using Quasavel.CodeReader.Data;
using Quasavel.CodeReader.Data.Utils;
using Quasavel.CodeReader.ExportRazor;
using Quasavel.SiLA.Common.ServiceHosting;
using Quasavel.SiLAServiceProvider.ServiceHosting;



namespace Quasavel.CodeReader.Core
{
    public class Controller
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses the thread-safe ExecutionAndPublication
        /// mode, so the private constructor runs once even when several threads read Instance first
        /// at the same time. An exception from the constructor, such as a failed rack catalog load,
        /// is cached and rethrown on every later read of Instance.
        /// </summary>
        private static readonly Lazy<Controller> LazySingleton = new Lazy<Controller>(() => new Controller());
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static and shared by every reader of RackTypeCatalog. LoadRackCatalog fills it only
        /// while it is null, so once loaded it keeps the catalog for the device type of that first
        /// load until the setter replaces it.
        /// </summary>
        private static RackTypeCatalog _rackTypeCatalog = null;
        /// <summary>
        /// Null means OutputDir has not been read or set yet. The getter then builds the default
        /// folder and creates it on disk.
        /// </summary>
        private static string _outputDirectory = null;

        /// <summary>
        /// Stays null when the SiLA service is disabled in the app settings or when CreateHosts
        /// threw, which is why Shutdown checks it before closing.
        /// </summary>
        private List<ServiceHost> _cobjServiceHosts;
        private ILog _appLog;
        private readonly EasyCodeApp _app;
        private ReaderProfile _readerProfile;
        private CodeReaderDocument _codeReaderDoc;
        /// <summary>
        /// Error number of the latest picture, 0 for success. LoadPicture and
        /// App_TakePictureFinishedEventHandler write it just before they set _takePictureEndEvent,
        /// so a thread released by that handle reads the value that belongs to the same picture.
        /// </summary>
        private int _takePictureError;
        /// <summary>
        /// Cooperative cancel flag: long steps poll IsCanceled and throw CanceledException.
        /// SetCanceled, CancelTakePicture and AbortAnalyser set it, and RunProfile clears it both
        /// at the start and at the end of a run.
        /// </summary>
        private bool _canceled;
        /// <summary>
        /// Created by StartPulseBlueLED to blink the trigger LED during analysis and stays null on
        /// devices without a trigger button. AbortAnalyser switches the LED off only when a
        /// generator exists.
        /// </summary>
        private PulseGenerator _pulseGenerator;
        /// <summary>
        /// Changed only through SetStatus, so StatusChanged fires once per real change.
        /// EnableCameraTrigger and AnalyseNewPicture read it to avoid arming the trigger or
        /// starting a second analysis while one is running.
        /// </summary>
        private ControllerStatus _status;
        /// <summary>
        /// True only while CameraTakePictureAsyncAbort runs in DisableCameraTriggerIfEnabled. A
        /// finished event raised by that abort still releases waiters, but it neither reports
        /// status, raises TakePictureAsyncFinished nor starts an analysis.
        /// </summary>
        private bool _ignoreCameraTakePictureAsyncFinishedEvent;
        /// <summary>
        /// One stopwatch spans the picture step across threads. TakePictureAsync or LoadPicture
        /// restarts it, and the finished handler stops it and reports its Elapsed in the
        /// TakePicture status.
        /// </summary>
        private Stopwatch _stopwatchTakePicture = new Stopwatch();

        #region Constructor

        const int PollPeriodTakePictureLoopMilliseconds = 800;
      
        /// <summary>
        /// Private, so the only instance comes from Instance. The target device is read before
        /// anything else that depends on it: CameraHasTriggerButton, the rack catalog and the
        /// discovery module name all use TargetDevice. Library event handlers are attached before
        /// any camera call can raise them.
        /// </summary>
        private Controller()
        {
            Log.Debug("> Controller");

            _appLog = LogServiceLocator.GetInstance();
            Parameter = new AnalysePictureParameter();
            // Assigning through the property raises ReaderProfileChanged, but no handler can be
            // attached yet because the instance is not handed out until this constructor finishes.
            this.ReaderProfile = new ReaderProfile();

            // --- Determine target device, e.g. Easy Reader or Cap Handler ----------------------------

            bool targetDeviceOk = false;
            string fileName = Path.Combine(SettingsDir.SettingsFullPath, "TargetDevice.xml");

            try
            {
                // Any failure here, such as a missing file, malformed XML or an unknown enum name,
                // is logged and falls through to the default below instead of stopping
                // construction.
                var targetDeviceXml = XElement.Load(fileName);

                // Descendants searches the whole tree, so the element may sit at any depth.
                // Exactly one match is required; zero or several are treated as not configured.
                var selectedTargetDeviceType = targetDeviceXml.Descendants("TargetDeviceType").ToList();

                if (selectedTargetDeviceType.Count == 1)
                {
                    // Enum.Parse matches member names case-sensitively and also accepts a numeric
                    // string. Any other text throws ArgumentException, which the catch below turns
                    // into the default.
                    this.TargetDevice = (TargetDeviceType)Enum.Parse(typeof(TargetDeviceType),
                        selectedTargetDeviceType[0].Value);
                    targetDeviceOk = true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to read TargetDevice from configuration file '{0}'. Error {1}", fileName, e.ToString());
            }

            if (!targetDeviceOk)
            {
                this.TargetDevice = TargetDeviceType.IDReader;
                this.CameraHasTriggerButton = true;

                Log.Warn("TargetDevice: Failed to read TargetDevice configuration file '{0}'. Use default 'IDR'", fileName);
            }

            // Only the IDReader has a trigger button. This line decides the value for every device
            // type, including the default path above.
            this.CameraHasTriggerButton = (this.TargetDevice == TargetDeviceType.IDReader);

            // -----------------------------------------------------------------------------------------

            _app = EasyCodeApp.Instance;

            // Register events fired by the Barcode Reader Library
            _app.AnalyseLabwareIdentificationFinished += App_AnalyseLabwareIdentificationFinishedEventHandler;
            // These handlers are attached once for the life of the process.
            // CameraTakePictureAsyncFinished is the one that drives the picture wait handle and
            // the automatic analysis.
            _app.CameraTakePictureAsyncFinished += App_TakePictureFinishedEventHandler;
            _app.AnalyseCodeFinished += App_AnalyseCodeFinishedEventHandler;

            // Log application and file version
            Log.Info("Assemblyversion: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());            
            Log.Info("Fileversion: {0}", ApplicationInfo.VersionInfo.FileVersion);
            Log.Info("Productversion: {0}", ApplicationInfo.VersionInfo.ProductVersion);
            Log.Info("Productname: {0}", ApplicationInfo.VersionInfo.ProductName);

            // Show EasyCode pictures folder
            Log.Info("EasyCodeApp Pictures Folder: {0}", _app.ApplicationGetDatabasePictureDir());

            _pulseGenerator = null;

            // Load rack type catalog from rackTypesPackage
            LoadRackCatalog(this.TargetDevice);

            // Initialize export
            this.ExportContext = new ExportContext();

            // SetStatus notifies only on a change; before this line _status holds the enum's
            // default value.
            SetStatus(ControllerStatus.Idle);

            // Start SiLA Service Provider hosts

            string enableService = ConfigurationManager.AppSettings["SilaService.Enabled"] ?? "false";
            // Only the text "true", in any letter case, turns the service on, and a missing key
            // reads as "false". The discovery service and the XML-RPC listener below follow the
            // same rule.
            if ("true".Equals(enableService, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // A start failure is logged and swallowed so the controller still comes up.
                    // _cobjServiceHosts then stays null and Shutdown has nothing to close.
                    _cobjServiceHosts = CreateHosts();
                    _appLog.Info(Properties.Strings.LogEntry_Sila_Started);
                }
                catch (Exception e)
                {
                    _appLog.Error(Properties.Strings.LogEntry_Starting_SiLA_provider_failed + e.Message);
                }
            }

            // Start Simple Discovery Service
            enableService = ConfigurationManager.AppSettings["SimpleDiscoveryService.Enabled"] ?? "false";
            if ("true".Equals(enableService, StringComparison.OrdinalIgnoreCase))
            {
                var settings = new SimpleDiscoveryServiceSettings();
                settings.InitFromConfig();

                // Values from the config file take priority. Only when ModuleName is not
                // configured is it chosen from TargetDevice, and a device type other than the two
                // listed leaves it null.
                if (settings.ModuleName == null)
                {
                    switch (this.TargetDevice)
                    {
                        case TargetDeviceType.IDReader:
                            settings.ModuleName = DiscoveryService_ModuleName_IDReader;
                            break;
                        case TargetDeviceType.IDCapper:
                            settings.ModuleName = DiscoveryService_ModuleName_IDCapper;
                            break;
                    }
                }
                if (settings.ModuleDescription == null)
                {
                    // Example: with ModuleName "I.D. Reader" on a machine named PC01, the
                    // description becomes "I.D. Reader on PC01".
                    settings.ModuleDescription = settings.ModuleName + " on " + Environment.MachineName;
                }

                SimpleDiscoveryService.StartStaticInstance(null, settings); // default port
                // Start failures are reported through static properties rather than an exception,
                // so the outcome is checked and logged but never stops construction.
                if (SimpleDiscoveryService.IsStaticInstanceRunning)               
                {                
                    _appLog.Info(Properties.Strings.LogEntry_DiscoveryService_Started);              
                }
                else
                {
                    _appLog.Error(Properties.Strings.LogEntry_Starting_Discovery_Service_failed, SimpleDiscoveryService.StaticInstanceStartError);
                }
            }

            // Start Simple XmlRpc Listener
            enableService = ConfigurationManager.AppSettings["SimpleXmlRpcListener.Enabled"] ?? "false";
            if ("true".Equals(enableService, StringComparison.OrdinalIgnoreCase))
            {
                SimpleXmlRpcListener.StartInstance(); // default port
                // Same pattern as the discovery service: the start outcome is read from a static
                // flag and only logged.
                if (SimpleXmlRpcListener.IsStaticInstanceStarted)           
                {                
                    _appLog.Info(Properties.Strings.LogEntry_SimpleXmlRpc_Started);
                }
                else
                {
                    _appLog.Error(Properties.Strings.LogEntry_Starting_SimpleXmlRpc_failed, SimpleXmlRpcListener.StaticInstanceStartError);
                }
            }

            Log.Debug("< Controller");
        }

        internal const string DiscoveryService_ModuleName_IDReader = "I.D. Reader";
        internal const string DiscoveryService_ModuleName_IDCapper = "I.D. Capper";

        /// <summary>
        /// Static RackTypesCatalog loaded first time from App.CommonAppDataPath = "C:\ProgramData\Quasavel\CodeReader\Config\RackTypesPackage.xml" 
        /// (environment variable "ALLUSERSPROFILE" = "C:\ProgramData")
        /// https://msdn.microsoft.com/en-us/library/aa972808(v=vs.110).aspx
        /// </summary>
        private static void LoadRackCatalog(TargetDeviceType targetDevice)
        {
            // The null check makes loading happen once per process. Later calls with another
            // targetDevice keep the catalog that is already loaded.
            if (Controller._rackTypeCatalog == null)
            {
                // This name serves only the error message; LoadCatalog reads the catalog itself
                // for the given device type.
                string fileName = RackTypesPackageFile.GetDefaultPathName();

                try
                {
                    Controller._rackTypeCatalog = RackTypesPackageFile.LoadCatalog(targetDevice);
                }
                catch (Exception e)
                {
                    // Wrapping keeps the load failure as InnerException. When this runs inside the
                    // constructor, it makes Instance fail.
                    throw new ApplicationException(string.Format("Failed to load rack types catalog from {0}", fileName), e);
                }
            }
        }

        /// <summary>
        /// Composite format that takes the document's DateCreated as argument 0: year-month-day, a
        /// space, then 24-hour hours, minutes and seconds without separators. It is static and
        /// writable, so a change applies to every later output file name.
        /// </summary>
        public static string OutputFileNameFormat = "CodeReaderResult {0:yyyy-MM-dd HHmmss}.xml";

        /// <summary>
        /// Replaces _codeReaderDoc with a new document stamped with the library version and program
        /// path, the application name and version, the creation time, the batch description from
        /// Parameter and the profile name. With throwOnStartupError true, a library start error is
        /// thrown; otherwise it is only recorded in ErrorInfo together with its text.
        /// </summary>
        private void InitializeDocument(bool throwOnStartupError)
        {
            Log.Debug("> InitializeDocument");

            _codeReaderDoc = new CodeReaderDocument();
            // Produces Version: "x"; Path: "y"; with the library's version and program path in
            // place of x and y.
            _codeReaderDoc.DocumentProperties.Decoder = string.Format("Version: \"{0}\"; Path: \"{1}\";", _app.ApplicationGetVersion(), _app.ApplicationGetProgramPath());
            _codeReaderDoc.DocumentProperties.Application = string.Format("{0} {1}", ApplicationInfo.ProductName, ApplicationInfo.ProductVersion);
            _codeReaderDoc.DocumentProperties.DateCreated = DateTime.Now;
            _codeReaderDoc.BatchID = this.Parameter.Description;
            _codeReaderDoc.ProfileName = this.ReaderProfile.Name;

            if (throwOnStartupError)
            {
                this.CheckStartError();
            }
            else
            {
                _codeReaderDoc.ErrorInfo.ErrorNumber = this.StartError;
                // Error 0 means the library started normally, so no message is looked up.
                if (_codeReaderDoc.ErrorInfo.ErrorNumber != 0)
                {
                    _codeReaderDoc.ErrorInfo.ErrorMessage = this.GetErrorMessage(_codeReaderDoc.ErrorInfo.ErrorNumber);
                }
            }
            Log.Debug("< InitializeDocument");
        }

        public void CheckStartError()
        {
            // StartError is read once and cached, so this always tests the error from the
            // library's start, however often it is called.
            _app.Check(this.StartError);
        }

        private int? _startError = null;
        public int StartError
        {
            get
            {
                // Lazy cache: the library is asked once, on the first read, and the same number is
                // returned for the life of the controller.
                if (!_startError.HasValue)
                {
                    _startError = _app.ApplicationGetStartError();
                }
                return _startError.Value;
            }
        }


        public string GetErrorMessage(int errorNumber)
        {
            return _app.ApplicationGetErrorText(errorNumber);
        }

        public void Check(int errorNumber)
        {
            _app.Check(errorNumber);
        }

        #endregion

        #region Status

        public ControllerStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Writes the field before raising StatusChanged, so handlers that read Status see the new
        /// value. Setting the current value again raises nothing.
        /// </summary>
        private void SetStatus(ControllerStatus controllerStatus)
        {
            if (_status != controllerStatus)
            {
                _status = controllerStatus;
                Log.Debug("Status={0}", controllerStatus);
                this.InvokeStatusChanged(new StatusChangedEventArgs() { ControllerStatus = controllerStatus });
            }
        }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        private void InvokeStatusChanged(StatusChangedEventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed by another thread
            // between the null check and the call cannot cause a call through null. Every Invoke
            // method in this class uses the same pattern.
            var evt = this.StatusChanged;
            if (evt != null)
            {
                evt(this, args);
            }
        }

        public bool IsCameraTriggerButtonActive
        {
            // Reads the library's flag live, so it reflects arming by EnableCameraTrigger and
            // clearing by DisableCameraTriggerIfEnabled or by a finished picture.
            get { return _app.IsCameraTriggerEnabled; }
        }

        /// <summary>
        /// Shuts down in this order: close the service hosts, cancel and close an open camera, stop
        /// analysis, then uninitialize the library. Every error is swallowed. The inner try lets
        /// camera and library shutdown run even when closing hosts fails, but a failure in any
        /// later step skips the steps after it.
        /// </summary>
        public void Shutdown()
        {
            Log.Debug("> Shutdown");

            try
            {
                if (_cobjServiceHosts != null)
                {
                    try
                    {
                        CloseHosts(_cobjServiceHosts);
                    }
                    catch
                    {
                    }
                }

                if (_app.CameraIsOpen())
                {
                    // Canceling first sets the cancel flag and releases any thread waiting in
                    // TakePictureAwaitCompletion before the camera goes away.
                    this.CancelTakePicture();
                    this.CloseCamera();
                }

                // Leaves the status at AnalyseCanceling and the cancel flag set, since nothing
                // after this resets them.
                this.AbortAnalyser();
                _app.EasyStepUninitialize();
            }
            catch
            {
            }

            Log.Debug("< Shutdown");
        }

        #endregion

        #region Methods

        public static Controller Instance
        {
            // The first read constructs the controller, which starts the configured services and
            // loads the rack catalog. The static RackTypeCatalog getter also reads it.
            get { return LazySingleton.Value; }
        }

        public bool IsCanceled
        {
            get { return _canceled; }
        }

        /// <summary>
        /// Setting true also sets _takePictureEndEvent, so a thread blocked in
        /// TakePictureAwaitCompletion wakes up and then sees IsCanceled. Setting false leaves the
        /// event as it is; TakePictureAsync resets it before the next picture.
        /// </summary>
        public void SetCanceled(bool canceled)
        {
            Log.Debug("> SetCanceled canceled={0}", canceled);
            _canceled = canceled;
            if (canceled)
            {
                // Allow waiting thread to exit
                _takePictureEndEvent.Set();
            }
            Log.Debug("< SetCanceled");
        }

        /// <summary>
        /// Set by the constructor from the settings file. It selects LED handling, the trigger
        /// button, the discovery module name and the rack catalog.
        /// </summary>
        public TargetDeviceType TargetDevice { get; set; }

        /// <summary>
        /// Export Context.
        /// The Context is passed to all export activities and stores all
        /// groups, whether they are created in this or in prior export activities.
        /// </summary>
        public ExportContext ExportContext { get; private set; }

        /// <summary>
        /// Folder for Code Reader output files (Codereader Result as .xml and .dcx). 
        /// </summary>
        public static string OutputDir
        {
            get
            {
                // The default folder is Output beneath ApplicationInfo.ApplicationPath and is
                // created on first read when it is missing. A value assigned through the setter is
                // returned as it is and is not created here.
                if (_outputDirectory == null)
                {
                    _outputDirectory = System.IO.Path.Combine(ApplicationInfo.ApplicationPath, "Output");
                    if (!System.IO.Directory.Exists(_outputDirectory))
                    {
                        Log.Info("Create Output Directory: '{0}'", _outputDirectory);
                        System.IO.Directory.CreateDirectory(_outputDirectory);
                    }
                }

                return _outputDirectory;
            }
            set
            {
                // Assigning null makes the next read rebuild and create the default folder.
                _outputDirectory = value;
            }
        }

        #region ReaderProfileChanged event

        public event EventHandler<ReaderProfileChangedEventArgs> ReaderProfileChanged;

        private void InvokeReaderProfileChanged(ReaderProfileChangedEventArgs args)
        {
            var evt = this.ReaderProfileChanged;
            if (evt != null)
            {
                evt(this, args);
            }
        }
        #endregion

        public ReaderProfile ReaderProfile
        {
            get
            {
                return _readerProfile;
            }
            
            set
            {
                // ReaderProfileChanged is raised only when a different value is assigned.
                // RunProfile_Initialize assigns through here, so a profile passed to RunProfile
                // notifies listeners.
                if (_readerProfile != value)
                {
                    _readerProfile = value;
                    this.InvokeReaderProfileChanged(new ReaderProfileChangedEventArgs(_readerProfile));
                }
            }
        }

        /// <summary>
        /// The rack type catalog is available during controller initialization.
        /// </summary>
        public static RackTypeCatalog RackTypeCatalog
        {
            get
            {
                // If the catalog was never loaded or was set to null, it is loaded for the current
                // device. Reading this before the controller exists builds the controller first,
                // and its constructor already loads the catalog.
                if (_rackTypeCatalog == null)
                {
                    LoadRackCatalog(Controller.Instance.TargetDevice);
                }

                return _rackTypeCatalog;
            }

            set
            {
                _rackTypeCatalog = value;
            }
        }

        public CodeReaderDocument Document
        {
            get { return _codeReaderDoc; }
        }

        public AnalysePictureParameter Parameter
        {
            get;
            private set;
        }

        public bool IsAllowedToShowErrorDialog
        {
            // Dialogs are allowed unless the current Parameter explicitly sets ShowErrorDialog to
            // false; a null Parameter and a null flag both count as allowed. This gates the rack
            // code edit, the AskOperator orientation prompt and the export context's dialog flag.
            get
            {
                if (this.Parameter == null)
                {
                    return true;
                }

                return this.Parameter.ShowErrorDialog ?? true;
            }
        }

        #region Take Picture

        /// <summary>
        /// Set when taking or loading a picture has finished or when the operation was canceled.
        /// </summary>  
        ManualResetEvent _takePictureEndEvent = new ManualResetEvent(false);

        /// <summary>
        /// Starts as Disconnected. Only OpenCamera and CloseCamera move it through Connecting,
        /// Connected, Disconnecting and back.
        /// </summary>
        private CameraStatus _cameraStatus = CameraStatus.Disconnected;
        public CameraStatus CameraStatus
        {
            get
            {
                return _cameraStatus;
            }

            private set
            {
                // CameraStatusChanged fires only when the status actually changes.
                if (_cameraStatus != value)
                {
                    _cameraStatus = value;
                    this.InvokeCameraStatusChanged(new CameraStatusChangedEventArgs(value));
                }
            }
        }

        public bool IsCameraConnected
        {
            get
            {
                // True only in Connected; Connecting and Disconnecting count as not connected.
                return (_cameraStatus == CameraStatus.Connected);
            }
        }

        public event EventHandler<CameraStatusChangedEventArgs> CameraStatusChanged;
        
        private void InvokeCameraStatusChanged(CameraStatusChangedEventArgs args)
        {
            var evt = this.CameraStatusChanged;
            if (evt != null)
            {
                evt(this, args);
            }
        }

        /// <summary>
        /// LoadPicture sets this to true and TakePictureAsync sets it to false. RunProfile uses it
        /// to skip the blue LED pulse and the re-arming of the trigger button when the picture came
        /// from a file.
        /// </summary>
        public bool SimulateWithPicture { get; set; }

        public string SimulationPictureFilePath { get; set; }

        
        /// <summary>
        /// Loads the picture synchronously, then signals the same wait handle and error field that
        /// a camera picture uses, so TakePictureAwaitCompletion and HasPicture behave the same for
        /// both sources. An armed trigger is disabled first so a background picture cannot arrive
        /// later and replace the loaded one.
        /// </summary>
        public void LoadPicture(string picturePath)
        {
            try
            {
                _stopwatchTakePicture.Restart();
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture));

                this.DisableCameraTriggerIfEnabled();

                SimulateWithPicture = true;                
                _app.CameraLoadPicture(picturePath);
                _takePictureError = 0;
                // Error 0 is stored before the handle is set, so a released waiter reads success
                // for this load.
                _takePictureEndEvent.Set();

                _stopwatchTakePicture.Stop();
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture, _stopwatchTakePicture.Elapsed, Core.ProcessingStatus.Completed, ""));
            }
            catch (Exception e)
            {
                // The wait handle is set only for library errors, which carry an error number; any
                // other exception leaves the handle untouched. In both cases TakePicture is
                // reported Failed with the exception message and the exception is rethrown.
                Log.Error("Failed to read picture. Catch {0}", e.ToString());
                // The library sets the error always before calling the callback on_take_picture_async_finished.
                EasyCodeException ex = e as EasyCodeException;
                if (ex != null)
                {
                    _takePictureError = ex.ErrorNumber;
                    _takePictureEndEvent.Set();
                }

                _stopwatchTakePicture.Stop();
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture, _stopwatchTakePicture.Elapsed, Core.ProcessingStatus.Failed, e.Message));
                throw;
            }
        }

        /// <summary>
        /// Decided in the constructor from TargetDevice. When it is false, EnableCameraTrigger
        /// throws and trigger LED calls are skipped.
        /// </summary>
        public bool CameraHasTriggerButton
        { 
            get;
            private set;
        }
        
        /// <summary>
        /// When true, App_TakePictureFinishedEventHandler starts a background RunProfile on the new
        /// picture. EnableCameraTrigger sets it, and RunProfile_Picture clears it before taking its
        /// own picture.
        /// </summary>
        public bool StartAnalysingPictureAfterTakePictureAsyncFinished
        {
            get;
            private set;
        }

        public bool CameraIsOpen()
        {
            return _app.CameraIsOpen();
        }

        /// <summary>
        /// Throws at once if the library failed to start. A disabled profile returns without
        /// touching the camera or CameraStatus. On any failure the camera is closed, errors from
        /// that close are ignored, the status falls back to Disconnected and the exception that
        /// caused the failure is rethrown.
        /// </summary>
        public void OpenCamera(bool enableTriggerButton = true)
        {
            Log.Debug("> OpenCamera");

            this.CheckStartError();           

            if (!_readerProfile.IsEnabled)
            {
                // If reader profile is bypassed do not configure device
                return;
            }

            CameraStatus = CameraStatus.Connecting;

            try
            {
                this.DisableCameraTriggerIfEnabled();

                string cameraSettings = "default";
                // The first rack of the profile chooses the camera settings. With no racks, or a
                // rack type without settings, the library receives "default".
                if (_readerProfile.ReaderProfileRacksCollection.Count > 0)
                {
                    cameraSettings = _readerProfile.ReaderProfileRacksCollection[0].RackType.EasyCodeCodeCameraSettings ?? "default";
                }

                _app.CameraOpen(cameraSettings);

                if (this.TargetDevice == TargetDeviceType.IDReader)
                {
                    // Only the IDReader has a ready LED.
                    _app.CameraSetReadyLed(true);
                }

                // With enableTriggerButton true, the trigger is armed through
                // TakePictureAsync(false). That reaches EnableCameraTrigger and sets
                // StartAnalysingPictureAfterTakePictureAsyncFinished, so a later button push
                // starts an analysis by itself. RunProfile_Picture passes false to prevent this.
                if (this.CameraHasTriggerButton)
                {
                    if (enableTriggerButton)
                    {
                        _app.CameraSetTriggerLed(false);

                        // It is not allowed outside StartAnalysingPictureAfterTakePictureAsyncFinished, because the device would open the door!
                        TakePictureAsync(false);
                    }
                }

                // Connected is set only after arming, so a failure while arming still ends in the
                // catch with the camera closed.
                CameraStatus = CameraStatus.Connected;
            }
            catch (Exception)
            {
                try
                {
                    _app.CameraClose();
                }
                catch (Exception)
                {
                }

                CameraStatus = CameraStatus.Disconnected;
                throw;
            }

            Log.Debug("< OpenCamera");
        }

        /// <summary>
        /// Switches the LEDs off before closing the camera. The finally leaves CameraStatus at
        /// Disconnected even when a call fails, and that exception still reaches the caller.
        /// </summary>
        public void CloseCamera()
        {
            Log.Debug("> CloseCamera");

            CameraStatus = CameraStatus.Disconnecting;
            try
            {
                if (this.CameraHasTriggerButton)
                {
                    _app.CameraSetTriggerLed(false);
                }

                if (this.TargetDevice == TargetDeviceType.IDReader)
                {
                    _app.CameraSetReadyLed(false);
                }

                _app.CameraClose();
            }
            finally
            {
                CameraStatus = CameraStatus.Disconnected;
            }

            Log.Debug("< CloseCamera");
        }

        /// <summary>
        /// Take one picture or activates the trigger button.
        /// </summary>
        /// <param name="immediate">If true it triggers a picture taking immediatly.
        ///     Otherwise the flag CameraTriggerButtonEnabled is not reset
        ///     and the taking of the picture is waiting for a 
        ///     trigger button push.</param>
        /// <param name="writeErrorInDoc">If true and an error occurs the document DocumentProperties.ErrorInfo is assigned and the error is rethrown.</param>
        public void TakePictureAsync(bool immediate, bool writeErrorInDoc = true)
        {
            Log.Debug("> TakePictureAsync immediate={0}", immediate);

            // The IDCapper has no trigger button, so it allows only immediate pictures with no
            // trigger armed. Example: immediate false, or immediate true while
            // IsCameraTriggerEnabled, both throw. The throw is outside the try, so no
            // ProcessingStatus is raised and the document is left unchanged.
            if ((this.TargetDevice == TargetDeviceType.IDCapper) &&
                (!immediate || _app.IsCameraTriggerEnabled))
            {
                throw new NotSupportedException("Trigger Button");
            }

            try
            {
                _stopwatchTakePicture.Restart();
                // The TakePicture task starts here. The finished handler reports its completion
                // and stops the stopwatch.
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture));

                // Marks the run as a camera run, so RunProfile later pulses the LED and re-arms
                // the trigger.
                this.SimulateWithPicture = false;
                
                if (this.CameraHasTriggerButton)
                {
                    // The LED is lit while waiting for a push and off for an immediate picture.
                    _app.CameraSetTriggerLed(!immediate);
                }

                // Reset before the picture starts so the handle cannot still be set from an
                // earlier picture, load or cancel. The finished handler sets it again.
                _takePictureEndEvent.Reset();

                try
                {
                    if (immediate)
                    {
                        // When the trigger is already armed, a simulated push completes the
                        // pending wait instead of starting a second picture.
                        if (_app.IsCameraTriggerEnabled)
                        {
                            // aborts wait
                            _app.CameraTakePictureAsyncTriggerPush();
                        }
                        else
                        {
                            _app.CameraTakePictureAsync();
                        }
                    }
                    else
                    {
                        // Not immediate: this only arms the trigger button. The picture is taken
                        // later, when the button is pushed, and the finished event follows then.
                        this.EnableCameraTrigger(false);
                    }
                }
                catch (EasyCodeException e)
                {
                    // For the two listed picture errors, the trigger LED is switched off. Every
                    // library error is rethrown to the outer catch.
                    if (e.ErrorNumber == ErrorNumber.EasyCode_GrabCameraPictureError)
                    {
                        if (this.CameraHasTriggerButton)
                        {                            
                            _app.CameraSetTriggerLed(false);
                        }
                    }
                    else
                    if (e.ErrorNumber == ErrorNumber.EasyCode_ExternalCameraTriggerNotActivated)
                    {
                        if (this.CameraHasTriggerButton)
                        {
                            _app.CameraSetTriggerLed(false);
                        }
                    }
                     throw;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to read picture. Catch {0}", e.ToString());

                // Only the first error of a run is kept: the document is written only when it
                // exists, writeErrorInDoc is true and no error number is set yet. Library errors
                // keep their number and message; anything else becomes IDReader_Profile_Error with
                // the exception message. RunProfile passes false when re-arming, so that attempt
                // never overwrites a run's result.
                if (writeErrorInDoc && _codeReaderDoc != null && (_codeReaderDoc.ErrorInfo.ErrorNumber == 0))
                {
                    _codeReaderDoc.ErrorInfo = new ErrorInfo()
                    {
                        ErrorMessage = e.Message,
                    };

                    EasyCodeException ex = e as EasyCodeException;

                    if (ex != null)
                    {
                        _codeReaderDoc.ErrorInfo.ErrorNumber = ex.ErrorNumber;
                        _codeReaderDoc.ErrorInfo.ErrorMessage = ex.Message;
                    }
                    else
                    {
                        _codeReaderDoc.ErrorInfo.ErrorNumber = ErrorNumber.IDReader_Profile_Error;
                        _codeReaderDoc.ErrorInfo.ErrorMessage = e.Message;
                    }
                }
                throw;
            }

            Log.Debug("< TakePictureAsync");
        }

        /// <summary>
        /// Blocks with no timeout until a picture finishes, a load completes or SetCanceled(true)
        /// is called. After a cancel, the returned error may belong to an earlier picture, so
        /// callers check IsCanceled after this returns, as RunProfile_Picture does.
        /// </summary>
        public int TakePictureAwaitCompletion()
        {
            Log.Debug("> TakePictureAwaitCompletion");
            _takePictureEndEvent.WaitOne();
            int error = _takePictureError;
            Log.Debug("< TakePictureAwaitCompletion");
            return (error);
        }

        public void CancelTakePicture()
        {
            Log.Debug("> CancelTakePicture");

            try
            {
                // Set first so any waiter is released even if disabling the trigger throws; errors
                // here are only logged.
                this.SetCanceled(true); 

                this.DisableCameraTriggerIfEnabled();
            }
            catch (Exception e)
            {
                Log.Error("CancelTakePicture: {0}", e.ToString());
            }

            Log.Debug("< CancelTakePicture");
        }

        public bool CameraSettingsHasTriggerEnabled(string cameraSettings)
        {
            return true;
        }

        /// <summary>
        /// Enables the camera trigger button, so that a picture is taken when the button is pushed.
        /// After the picture has been taken the analysis is started.
        /// </summary>
        /// <param name="openCamera">Open camera if it is not already open.</param>
        public void EnableCameraTrigger(bool openCamera)
        {
            Log.Debug("> EnableCameraTrigger");

            // Devices without a trigger button cannot arm one.
            if (!this.CameraHasTriggerButton)
            {
                throw new NotSupportedException("Camera Trigger");
            }

            // Calling this method will corrupt worker thread when controller is not listening TakePictureAsyncFinished events
            // and will cause that worker thread fails to perform other tasks.
            if (_status != ControllerStatus.AnalysePicture)
            {
                // While no analysis runs, this either opens the camera, whose OpenCamera(true)
                // arms the trigger itself, or arms the trigger directly below.
                if (openCamera && (!_app.CameraIsOpen()))
                {
                    OpenCamera(true); // this will call EnableCameraTrigger(false)
                }
                else
                {
                    // Arming always sets this flag, so the next finished picture starts an
                    // analysis through AnalyseNewPicture.
                    StartAnalysingPictureAfterTakePictureAsyncFinished = true;
                    // Enabling only when not yet enabled keeps an already pending trigger wait
                    // intact.
                    if (!_app.IsCameraTriggerEnabled)
                    {
                        _app.CameraTakePictureAsyncTriggerEnable();
                    }
                    _app.CameraSetTriggerLed(true);

                }
            }
            else
            {
                // During AnalysePicture nothing is armed and the call only logs. RunProfile
                // re-arms after it sets Idle.
                Log.Warn("EnableCameraTrigger set on wrong Status={0}", _status);
            }

            Log.Debug("< EnableCameraTrigger");
        }

        /// <summary>
        /// Stop and discard, perhaps already, background taken pictures.
        /// </summary>
        public void DisableCameraTriggerIfEnabled()
        {
            Log.Debug("> DisableCameraTriggerIfEnabled");

            // Camera can only have a Trigger Button
            if (this.CameraHasTriggerButton
                && _app.CameraIsOpen()
                && _app.IsCameraTriggerEnabled)
            {
                try
                {
                    // The abort runs only when a trigger button exists, the camera is open and a
                    // trigger wait is pending. The ignore flag is raised around it so a finished
                    // event caused by the abort only releases waiters. The finally lowers the flag
                    // even if the abort throws, and the LED is switched off only when the abort
                    // returned normally.
                    _ignoreCameraTakePictureAsyncFinishedEvent = true;
                    _app.CameraTakePictureAsyncAbort();
                }
                finally
                {
                    _ignoreCameraTakePictureAsyncFinishedEvent = false;
                }

                _app.CameraSetTriggerLed(false);
            }

            Log.Debug("< DisableCameraTriggerIfEnabled");
        }


        /// <param name="error">0 = Success, otherwise error</param>
        private void App_TakePictureFinishedEventHandler(int error)
        {
            // Runs on the library's callback. The LED step is guarded so a failure there cannot
            // skip the signaling, and the error is stored before the handle is set so waiters read
            // the new value.
            Log.Debug("EventHandler App_TakePictureFinishedEventHandler errorCode={0}", error);
            try
            {
                if (this.CameraHasTriggerButton)
                {
                    _app.CameraSetTriggerLed(false);
                }
            }
            catch (Exception e)
            {
                Log.Error("App_TakePictureFinishedEventHandler: {0}", e.ToString());
            }

            _takePictureError = error;
            _takePictureEndEvent.Set();

            _stopwatchTakePicture.Stop();

            // Get out of event handler during profile run.
            if (this._ignoreCameraTakePictureAsyncFinishedEvent)
            {
                Log.Debug("_ignoreCameraTakePictureAsyncFinishedEvent=true");
                return;
            }

            // Example: error 0 gives Completed with a null message; a nonzero error gives Failed
            // with the library's text for that number.
            ProcessingStatus status = (error == 0) ? Core.ProcessingStatus.Completed : Core.ProcessingStatus.Failed;
            string message = (error != 0) ? GetErrorMessage(error) : null;
            this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture, _stopwatchTakePicture.Elapsed, status, message));
            // Reset after reporting, so the next picture's time starts from zero.
            _stopwatchTakePicture.Reset();

            // TakePictureAsyncFinished subscribers run synchronously before any automatic analysis
            // starts.
            InvokeTakePictureAsyncFinished(error);
            // Invokations can perform actions and at the end the Trigger Button is activated!

            if (StartAnalysingPictureAfterTakePictureAsyncFinished)
            {
                this.AnalyseNewPicture(error);
            }

        }

        /// <summary>
        /// Triggers a new picture and starts the code reading in background.
        /// </summary>
        private void AnalyseNewPicture(int errorCode)
        {
            // Returns at once when canceled. An analysis starts only for a successful picture
            // while the controller is Idle, so a picture that finishes during a RunProfile does
            // not start a second run.
            Log.Debug("> AnalyseNewPicture errorCode={0}", errorCode);

            if (this.IsCanceled)
            {
                return;
            }

            if ((errorCode == 0) && (this.Status == ControllerStatus.Idle))
            {
                // Status is switched synchronously before the task is queued, so another finished
                // event that arrives meanwhile sees a non-Idle status and starts nothing.
                SetStatus(ControllerStatus.AnalysePicture);

                AnalysePictureParameter parameter = new AnalysePictureParameter();
                // RunProfile_Picture treats LastCameraPicture as neither a file nor a camera
                // source, so the run skips the picture step and analyses the picture the library
                // already holds.
                parameter.PictureSource = PictureSource.LastCameraPicture;

                // LongRunning asks the default scheduler for a dedicated thread. A null profile
                // keeps the current one, and reportResults true saves and exports the result. The
                // new parameter replaces Parameter, so its default values, such as the
                // description, apply to this run.
                Task.Factory.StartNew(() =>
                    {
                        // Run profile on last picture from camera
                        RunProfile(null, parameter, true);
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            Log.Debug("< AnalyseNewPicture");
        }
        
        /// <summary>
        /// Does not block: WaitOne(0) only tests the handle. The error is read first and is only
        /// meaningful when this returns true.
        /// </summary>
        public bool HasPicture(out int error)
        {
            error = _takePictureError;
            return _takePictureEndEvent.WaitOne(0);
        }

        public delegate void TakePictureAsyncFinishedEventHandler(int errorCode);

        public event TakePictureAsyncFinishedEventHandler TakePictureAsyncFinished;

        private void InvokeTakePictureAsyncFinished(int errorCode)
        {
            Log.Debug("> InvokeTakePictureAsyncFinished( errorCode='{0}')", errorCode);

            TakePictureAsyncFinishedEventHandler handler = this.TakePictureAsyncFinished;
            if (handler != null)
            {
                handler(errorCode);
            }
            Log.Debug("< InvokeTakePictureAsyncFinished()");
        }

        #endregion

        #region RunProfile

        /// <summary>
        /// Run Reader Profile: Trigger Picture, Identify Rack and Decode RackId and Container Identification
        /// 
        /// The 12 combinations of picture source and rack orientation detection methods
        /// This method shall perform the following actions:
        ///  
        /// Picture    Camera with Trigger Button       Trigger Button or by other events 
        ///  Source +  Camera without Trigger Button    Trigger Button or by other events
        ///            File
        ///           
        /// Rack       LR-Tags                          Rack is fixed
        /// Orientation
        /// Method     Picture has LR annotation        Picture has no LR annotation and 
        ///                                               Rackid shall be treated as barcode.
        ///                                               [Hide side code collaps expander.]
        ///                                               Eg A1 on side
        ///           
        /// </summary>
        private void RunProfile_Initialize(ReaderProfile readerProfile, AnalysePictureParameter analyseParameter)
        {           
            // Clears a cancel flag left by an earlier run or by AbortAnalyser; the wait handle is
            // not touched here.
            this.SetCanceled(false);

            // An empty document for this run first, so a profile error below is recorded in it and
            // not in the previous run's document (or in none on the first run).
            _codeReaderDoc = new CodeReaderDocument();

            // A null profile keeps the current one, as the automatic trigger run does.
            if (readerProfile != null)
            {
                this.ReaderProfile = readerProfile;
            }


            // Both checks throw InvalidOperationException, which RunProfile records as
            // IDReader_Profile_Error with this message.
            if (this.ReaderProfile == null)
            {
                throw new InvalidOperationException("Profile is not set.");
            }

            if (!this.ReaderProfile.IsEnabled)
            {
                throw new InvalidOperationException("Profile is not valid.");
            }

            // A null parameter keeps the previous run's Parameter, including its picture source
            // and file name.
            if (analyseParameter != null)
            {
                Parameter = analyseParameter;
            }

            // Builds the document this run fills and throws if the library failed to start.
            this.InitializeDocument(true);
        }

        private void RunProfile_Picture()
        {
            // File source: the parameter's file name is preferred, otherwise
            // SimulationPictureFilePath is used. Camera sources open the camera without arming
            // automatic analysis, take the picture and wait for it, checking for cancel after each
            // blocking step. Any other source does no picture work.
            if (this.Parameter.PictureSource == PictureSource.File)
            {
                if (this.Parameter.PictureFileName != null)
                {
                    LoadPicture(this.Parameter.PictureFileName);
                }
                else
                {
                    LoadPicture(this.SimulationPictureFilePath);
                }
            }
            else
                if ((this.Parameter.PictureSource == PictureSource.CameraImmediate)
                    || (this.Parameter.PictureSource == PictureSource.CameraTriggerButton))
                {
                    // Cleared so the finished event of this picture does not start a second
                    // analysis.
                    this.StartAnalysingPictureAfterTakePictureAsyncFinished = false;
                    bool immediate = this.Parameter.PictureSource == PictureSource.CameraImmediate;
                    OpenCamera(false);
                    if (this.IsCanceled)
                        throw new CanceledException();
                    TakePictureAsync(immediate);
                    if (this.IsCanceled)
                        throw new CanceledException();
                    int error = TakePictureAwaitCompletion();
                    if (this.IsCanceled)
                        throw new CanceledException();
                    // Turns a nonzero picture error into an exception, which RunProfile records in
                    // the document.
                    this.Check(error);
                }

            if (this.IsCanceled)
                throw new CanceledException();
        }


        //2nd method: Leave reportResults at false, as 
        //  it is expected there exist an 3rd method 
        //  to do that.

        public void RunProfile(ReaderProfile readerProfile, AnalysePictureParameter analyseParameter, bool reportResults)
        {
            // Never lets an exception out of the analysis. A cancel becomes
            // IDReader_Profile_RunCanceled, a library error keeps its own number, and anything
            // else becomes IDReader_Profile_Error. The status moves through TakePicture and
            // AnalysePicture and back to Idle in the finally, which also re-arms the trigger on
            // camera runs.
            Log.Debug("> RunProfile");

            try
            {
                RunProfile_Initialize(readerProfile, analyseParameter);

                SetStatus(ControllerStatus.TakePicture);
                RunProfile_Picture();

                SetStatus(ControllerStatus.AnalysePicture);

                RunProfile_AnalysePicture();
            }
            catch (CanceledException e)
            {
                Log.Error("Catch {0}", e.ToString());
                _codeReaderDoc.ErrorInfo.ErrorNumber = ErrorNumber.IDReader_Profile_RunCanceled;
                _codeReaderDoc.ErrorInfo.ErrorMessage = Properties.Strings.Error_IDReader_Profile_RunCanceled;
            }
            catch (EasyCodeException e)
            {
                Log.Error("Catch {0}", e.ToString());
                _codeReaderDoc.ErrorInfo.ErrorNumber = e.ErrorNumber;
                _codeReaderDoc.ErrorInfo.ErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                _codeReaderDoc.ErrorInfo.ErrorNumber = ErrorNumber.IDReader_Profile_Error;
                _codeReaderDoc.ErrorInfo.ErrorMessage = e.Message;
            }
            
            // Writes a summary to the application log. DecodeDuration is the sum of the
            // identification, orientation and decoding seconds that RunProfile_AnalysePicture
            // adds.
            switch( this.Document.ErrorInfo.ErrorNumber )
            {
                case ErrorNumber.Succeeded:
                    _appLog.Info(string.Format("Picture decoded in {0:F1} seconds.", Document.DocumentProperties.DecodeDuration));
                break;
                case ErrorNumber.IDReader_Profile_RunCanceled:
                    _appLog.Error(string.Format("Picture decoding canceled."));
                break;
                default:
                    _appLog.Error(string.Format("Picture decoded with error {0}: {1}", 
                        Document.ErrorInfo.ErrorNumber, Document.ErrorInfo.ErrorMessage));
                break;
            }

            // Reports the stages the run never reached as Failed with zero time, based on the last
            // task reported complete. Example: if the picture fails after TakePicture completed,
            // Orientation and DecodeCode are reported failed. ReportResult can only be the last
            // task here when it comes from an earlier run, which means this run completed nothing,
            // so all three stages are reported failed. Other tasks, such as a completed
            // DecodeCode, need nothing more.
            switch(_lastCompletedProcessingTask)
            {
                case ProcessingTask.TakePicture:
                    // Decode Rack and Code failed, because picture was not decoded.
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.Orientation, TimeSpan.Zero, 
                        Core.ProcessingStatus.Failed, _codeReaderDoc.ErrorInfo.ErrorMessage));
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, TimeSpan.Zero, 
                        Core.ProcessingStatus.Failed, Properties.Strings.Error_IDReader_Profile_RunCanceled ));
                break;
                case ProcessingTask.Orientation:
                    // Decode Code failed, because rack orientation was not decoded.
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, TimeSpan.Zero,
                        Core.ProcessingStatus.Failed, Properties.Strings.Error_IDReader_Profile_RunCanceled));
                break;
                case ProcessingTask.ReportResult:
                    InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.TakePicture, TimeSpan.Zero,
                        Core.ProcessingStatus.Failed, _codeReaderDoc.ErrorInfo.ErrorMessage));
                    InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.Orientation, TimeSpan.Zero,
                        Core.ProcessingStatus.Failed, _codeReaderDoc.ErrorInfo.ErrorMessage));
                    InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, TimeSpan.Zero,
                        Core.ProcessingStatus.Failed, Properties.Strings.Error_IDReader_Profile_RunCanceled));
                break;
            }

            try
            {
                // To be backward compatible the caller can suppress report results.
                try
                {
                    // Exceptions from reporting are logged or ignored here and never reach the
                    // caller.
                    if (reportResults)
                    {
                        this.ReportResultsInternal();
                    }
                }
                catch (CanceledException)
                {
                    // Exception thrown if IsCanceled-flag is set during export
                }
                catch (Exception e)
                {
                    Log.Error("Catch {0}", e.ToString());
                }
            }
            finally
            {
                // Idle must be set before re-arming, because EnableCameraTrigger refuses to arm
                // while the status is AnalysePicture. The cancel flag is cleared so the next run
                // and the armed trigger are not seen as canceled.
                this.SetStatus(ControllerStatus.Idle);
                this.SetCanceled(false);

                // Try to switch on trigger button again
                try
                {
                    if (!this.SimulateWithPicture)
                    {
                        // The pulse is stopped and the LED switched off before the trigger is
                        // armed again. Passing false keeps a re-arming error out of this run's
                        // document.
                        this.StopPulseBlueLED();
                        if (this.CameraHasTriggerButton)
                        {
                            // isImmediate = false
                            // This is not allowed outside ControllerStatus.TakePicture,
                            // because the device would open the door!
                            TakePictureAsync(false, false);                          
                        }
                    }
                }
                catch
                {
                    // Leave open
                }
            }

            Log.Debug("< RunProfile");
        }

        /// <summary>
        /// 3rd Method. Expecting the RunProfile method was called 
        ///   and the preconditions above were met. Reports or Exports
        ///   any decoded results as delivered by the previous call, 
        ///   if it wasn't supressed.
        /// </summary>

        public void ReportResults()
        {
            // Unlike RunProfile, this logs exceptions from saving or exporting and rethrows them
            // to the caller. It reports the document and the rack of the latest run.
            Log.Debug("> ReportResults");

            try
            {
                this.ReportResultsInternal();
            }
            catch (Exception e)
            {
                Log.Error("Catch {0}", e.ToString());
                throw;
            }

            Log.Debug("< ReportResults");
        }

        private void RunProfile_AnalysePicture()
        {
            // The blue LED pulses only on camera runs. Optional labware identification picks the
            // rack, a rack pass reads side and bottom codes, EvaluateRackOrientation fixes the
            // orientation, and a tube pass reads the tube codes. Each stage adds its time to
            // DecodeDuration and reports its status.
            if (!this.SimulateWithPicture)
            {
                this.StartPulseBlueLED();
            }
            Stopwatch swIdentifyLabware = new Stopwatch();
            Stopwatch swOrientation = new Stopwatch();
            Stopwatch swDecoderCode = new Stopwatch();

            // ReaderProfile contains Racks Collection
            if (!_readerProfile.EnableIdentifyingLabware &&
                _readerProfile.EnableDecodingCodes &&
                (_readerProfile.ReaderProfileRacksCollection.Count != 1))
            {
                // Without labware identification the rack cannot be chosen, so decoding then needs
                // exactly one rack. A profile with zero or two racks fails here, and RunProfile
                // records IDReader_Profile_Error.
                throw new ApplicationException(string.Format("Invalid Profile '{0}'. Profile should contain exactly one rack type!",
                    _readerProfile.FullPath));
            }

            // This array is passed to BarcodeReading to improve the barcode location algorithm.
            string[] labwareIdentificationData = null;

            // Reset before identification so a failed identification leaves no orientation or rack
            // from an earlier run.
            Document.RackOrientation = PositionDirection.None;
            this.CurrentReaderProfileRack = null;
            if (_readerProfile.EnableIdentifyingLabware)
            {
                swIdentifyLabware.Start();
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.IdentifyLabware));

                // One settings name per rack, in collection order, so an index found in this list
                // is also the rack's index.
                var rackLabwareSettings = _readerProfile.ReaderProfileRacksCollection.Select(p => p.RackType.EasyCodeLabwareSettings).ToList();

                // Returns labwareIdentificationSettings of successul labware identification result
                LabwareIdentificationResult labwareIdentificationResult =
                    this.IdentifyLabwareWithSettingsList(rackLabwareSettings, this.Parameter.Description, false);

                swIdentifyLabware.Stop();
                Document.DocumentProperties.DecodeDuration += swIdentifyLabware.Elapsed.TotalSeconds;

                // When no settings identified the labware, the run ends here without decoding, and
                // IdentifyLabware is reported Failed with an empty message.
                if (labwareIdentificationResult == null)
                {
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.IdentifyLabware,
                        swIdentifyLabware.Elapsed, Core.ProcessingStatus.Failed, ""));
                    return;
                }

                labwareIdentificationData = labwareIdentificationResult.ArrayCodeReadingLabwareData;
                // String equality compares by value, so when two racks share the same settings
                // name, the first of them is chosen.
                int index = rackLabwareSettings.FindIndex(p => p == labwareIdentificationResult.LabwareIdentificationSettings);
                this.CurrentReaderProfileRack = _readerProfile.ReaderProfileRacksCollection[index];

                // The rack location is also determined by the orientation flags!
                // The number of barcodes position depends on Tube on Rack Location

                Document.RackOrientation = EasyCodeParameterList.FindTubesPositionDirection(labwareIdentificationData);

                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.IdentifyLabware, swIdentifyLabware.Elapsed, Core.ProcessingStatus.Completed, ""));
            }
            else
            {
                // Without identification, the first rack of the profile is used.
                this.CurrentReaderProfileRack = _readerProfile.ReaderProfileRacksCollection[0];
            }

            if (this.IsCanceled) throw new CanceledException();

            // RackTypeId is recorded even when code decoding is switched off.
            Document.RackTypeId = this.CurrentReaderProfileRack.RackTypeId;

            if (this._readerProfile.EnableDecodingCodes)
            {

                // The orientation method ids are cast to the enum, and EvaluateRackOrientation's
                // range checks rely on their numeric order.
                Labware.LabwareOrientationMethod rackOrientationMethod = (Labware.LabwareOrientationMethod)this.CurrentReaderProfileRack.RackOrientationMethod.Id;
                Labware.LabwareOrientationMethod rackOrientationRecoveryMethod = (Labware.LabwareOrientationMethod)this.CurrentReaderProfileRack.RackOrientationRecoveryMethod.Id;
                bool decodeSideCode = false;

                // The side code is decoded when its settings enable it, when the primary
                // orientation method reads the side code, or when recovery is enabled and the
                // recovery method reads it. Example: detection off, primary FixOrientationTopLeft,
                // and recovery enabled with SideCodeA1BottomRight gives true.
                if (this.CurrentRackType.HasSideCode)
                {
                    // Manual Settings
                    decodeSideCode = this.CurrentReaderProfileRack.SideCodeSettings.CodeDetectionEnabled;

                    // Check explicit Settings
                    if (!decodeSideCode)
                    {
                        // Side code read always, if rackOrientationMethod requires the side code
                        decodeSideCode =
                            (rackOrientationMethod == Labware.LabwareOrientationMethod.SideCodeA1TopLeft) ||
                            (rackOrientationMethod == Labware.LabwareOrientationMethod.SideCodeA1BottomRight);
                    }

                    if (!decodeSideCode)
                    {
                        if (this.CurrentReaderProfileRack.RackOrientationRecoveryEnabled)
                        {
                            decodeSideCode =
                                    (rackOrientationRecoveryMethod == Labware.LabwareOrientationMethod.SideCodeA1TopLeft) ||
                                    (rackOrientationRecoveryMethod == Labware.LabwareOrientationMethod.SideCodeA1BottomRight);
                        }
                        else
                        {
                            // If no recovery is used for rack orientation, detection of code will be disabled.
                        }
                    }
                }

                bool decodeBottomCode = false;
                // The bottom code follows the same three-way rule, with BottomCode as the only
                // orientation method that needs it.
                if (this.CurrentRackType.HasBottomCode)
                {
                    // Manual Settings
                    decodeBottomCode = this.CurrentReaderProfileRack.BottomCodeSettings.CodeDetectionEnabled;

                    if (!decodeBottomCode)
                    {
                        // Check explicit Settings
                        decodeBottomCode = (rackOrientationMethod == Labware.LabwareOrientationMethod.BottomCode);
                    }

                    if (!decodeBottomCode)
                    {
                        if (this.CurrentReaderProfileRack.RackOrientationRecoveryEnabled)
                        {
                            decodeBottomCode = (rackOrientationRecoveryMethod == Labware.LabwareOrientationMethod.BottomCode);
                        }
                        else
                        {
                            // If no recovery is used for rack orientation, detection of code will be disabled.
                        }
                    }
                }

                // Side and bottom code must be processed in a single code reading task,
                // because codeReadingSettings contains a rack template point to detect the
                // bottom code (EasyCodeReaderX_XRack_BottomRight_Code_Symbology.xml)

                BarcodeReadingParameter rackReadingParameter = new BarcodeReadingParameter();
                // The rack pass keeps Tubes off and switches the side and bottom groups by
                // decodeSideCode and decodeBottomCode. The tube pass turns Tubes on and the rack
                // groups off, so each pass reads only its own codes.
                rackReadingParameter.AddGroup("Tubes", false);

                BarcodeReadingParameter tubeReadingParameter = new BarcodeReadingParameter();
                tubeReadingParameter.AddGroup("Tubes", true);

                if (this.CurrentRackType.HasSideCode)
                    tubeReadingParameter.AddGroup("Side", false);
                if (this.CurrentRackType.HasBottomCode)
                {
                    tubeReadingParameter.AddGroup("BottomBR", false);
                    tubeReadingParameter.AddGroup("BottomTL", false);

                    rackReadingParameter.AddGroup("BottomTL", decodeBottomCode);
                    rackReadingParameter.AddGroup("BottomBR", decodeBottomCode);
                }

                if (this.CurrentRackType.HasSideCode)
                {
                    tubeReadingParameter.AddGroup("Side", false);
                    rackReadingParameter.AddGroup("Side", decodeSideCode);
                }

                bool codeMaskedUsedAlready = false;
                // Code masks from the caller's parameter take precedence. When any exist, they go
                // to both passes and every profile mask below is skipped.
                if ((this.Parameter.BarcodeReadingParameter != null) && (this.Parameter.BarcodeReadingParameter.CodeMasks.Count != 0))
                {
                    codeMaskedUsedAlready = true;
                    rackReadingParameter.CodeMasks.AddRange(this.Parameter.BarcodeReadingParameter.CodeMasks);
                    tubeReadingParameter.CodeMasks.AddRange(this.Parameter.BarcodeReadingParameter.CodeMasks);
                }

                // Only Side Code Mask
                if (!codeMaskedUsedAlready)
                {
                    if (this.CurrentRackType.HasSideCode)
                    {
                        if (!string.IsNullOrEmpty(this.CurrentReaderProfileRack.SideCodeSettings.CodeMask))
                        {
                            // The side mask goes to both passes, although only the rack pass has
                            // the side group switched on.
                            rackReadingParameter.AddCodeMask("Side", this.CurrentReaderProfileRack.SideCodeSettings.CodeMask);
                            tubeReadingParameter.AddCodeMask("Side", this.CurrentReaderProfileRack.SideCodeSettings.CodeMask);
                        }
                    }
                }


                // Set barcodeType for session 'Side' if code detection is enabled
                if (decodeSideCode)
                {
                    if ((this.CurrentReaderProfileRack.SideCodeSettings.CodeTypes != null)
                        && (this.CurrentReaderProfileRack.SideCodeSettings.CodeTypes.Count > 0))
                    {
                        // disrupt off set type
                        rackReadingParameter.Parameter.Add("[Side].1DBarCode.Type=off");
                        // After every 1D type is switched off, each configured type is switched on
                        // again, so only the listed types are decoded. A type that
                        // BarcodeTypes.MapToEasyCode maps to X adds the line
                        // [Side].1DBarCode.Type.X=on.
                        foreach (string codeType in this.CurrentReaderProfileRack.SideCodeSettings.CodeTypes)
                        {
                            string barcodeTypeNaturalMode = BarcodeTypes.MapToEasyCode(codeType);
                            rackReadingParameter.Parameter.Add(string.Format("[Side].1DBarCode.Type.{0}=on", barcodeTypeNaturalMode));
                        }
                    }

                    // The checksum mode for the side code goes to the rack pass only; any other
                    // BarcodeChecksumMode value adds nothing.
                    switch (this.CurrentReaderProfileRack.SideCodeSettings.BarcodeChecksum)
                    {
                        case BarcodeChecksumMode.Required:
                            {
                                rackReadingParameter.Parameter.Add("[Side].1DBarCode.CheckSum=Required");
                            }
                            break;
                        case BarcodeChecksumMode.None:
                            {
                                rackReadingParameter.Parameter.Add("[Side].1DBarCode.CheckSum=None");
                            }
                            break;
                        case BarcodeChecksumMode.Optional:
                            rackReadingParameter.Parameter.Add("[Side].1DBarCode.CheckSum=Optional");
                            break;
                    }
                }


                // Only Bottom Code Mask
                if (!codeMaskedUsedAlready)
                {
                    if (this.CurrentRackType.HasBottomCode)
                    {
                        if (!string.IsNullOrEmpty(this.CurrentReaderProfileRack.BottomCodeSettings.CodeMask))
                        {
                            // The bottom mask is attached to the BottomTL group only.
                            rackReadingParameter.AddCodeMask("BottomTL", this.CurrentReaderProfileRack.BottomCodeSettings.CodeMask);
                        }
                    }
                }

                // Only Tubes Code Mask
                if (!codeMaskedUsedAlready)
                {
                    if (!string.IsNullOrEmpty(this.CurrentReaderProfileRack.TubeCodeSettings.CodeMask))
                    {
                        // The tube mask applies to the tube pass only.
                        tubeReadingParameter.AddCodeMask("Tubes", this.CurrentReaderProfileRack.TubeCodeSettings.CodeMask);
                    }
                }


                swOrientation.Start();
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.Orientation));

                // Stays Failed unless an orientation is found. The finally reports whatever value
                // it holds when the block ends, including after early returns and exceptions.
                ProcessingStatus status = Core.ProcessingStatus.Failed;
                try
                {
                    CodeIdentification rackCodeIdentification = null;

                    // The rack pass runs only when side or bottom codes are needed. Otherwise
                    // Document.CodeIdentification stays null until the tube pass fills it.
                    if (decodeSideCode || decodeBottomCode)
                    {
                        rackCodeIdentification = this.ReadCode(this.CurrentReaderProfileRack.RackType.EasyCodeCodeSettings, rackReadingParameter,
                        this.Parameter.Description, labwareIdentificationData);

                        // If side code is decoded, but it returned error wrongly expected then 
                        //   set error number and message explicitly. A rack code is expected anyway,
                        //   but has no error, if side code is decoded.
                        if (rackCodeIdentification != null)
                        {
                            var groupSide = rackCodeIdentification.FindCodeGroup("Side");
                            if (groupSide != null)
                            {
                                var decodedSideCodeWithError = groupSide.CodeItems.Where(p => p.Error == ErrorNumber.EasyCode_Barcode_NoCodeDetected);
                                foreach (Data.Code c in decodedSideCodeWithError)
                                {
                                    c.Error = ErrorNumber.IDReader_Barcode_ExpectedCodeNotDetected;
                                    c.ErrorMessage = Properties.Strings.Error_IDReader_Barcode_ExpectedCodeNotDetected;
                                }
                            }
                        }

                        Document.CodeIdentification = rackCodeIdentification;
                    }

                    if (this.IsCanceled) throw new CanceledException();

                    bool recoveryUsed = false;
                    PositionDirection recoveryMethod = PositionDirection.None;

                    // On success EvaluateRackOrientation writes the orientation into
                    // recoveryMethod and reports whether the recovery method produced it.
                    if (!this.EvaluateRackOrientation(ref recoveryMethod, out recoveryUsed))
                    {
                        // If no orientation is determined 
                        //   there is no need to continue reading the rack.
                        Document.RackOrientation = PositionDirection.None;
                        // The status is still Failed here, so the finally reports Orientation and
                        // DecodeCode as failed and the tube pass never runs.
                        Document.ErrorInfo.ErrorNumber = ErrorNumber.IDReader_RackOrientation_Undefined;
                        Document.ErrorInfo.ErrorMessage = Properties.Strings.Error_IDReader_RackOrientation_Undefined;
                        Log.Debug("< RunProfile_AnalysePicture");
                        return;
                    }

                    Document.RackOrientation = recoveryMethod;
                    Document.RackOrientationRecoveryUsed = recoveryUsed;

                    // swOrientation is still running at this point, so Elapsed reads the time so
                    // far.
                    Document.DocumentProperties.DecodeDuration += swOrientation.Elapsed.TotalSeconds;

                    status = (recoveryUsed) ? Core.ProcessingStatus.CompletedWithOrientationRecovery : Core.ProcessingStatus.Completed;

                    // A code counts as the rack code only when its detection is switched on in the
                    // profile, not when it was read just to find the orientation. In that case the
                    // rack pass has run, so CodeIdentification is set.
                    bool decodeSideCodeAsRackCode = (this.CurrentRackType.HasSideCode) && (this.CurrentReaderProfileRack.SideCodeSettings.CodeDetectionEnabled);
                    bool decodeBottomCodeAsRackCode = (this.CurrentRackType.HasBottomCode) && (this.CurrentReaderProfileRack.BottomCodeSettings.CodeDetectionEnabled);

                    Code codeSideCode = decodeSideCodeAsRackCode ?
                      Document.CodeIdentification.FindCodeGroup("Side").CodeItems.FirstOrDefault<Code>() : null;

                    Code codeBottomCode = null;
                    if (decodeBottomCodeAsRackCode)
                    {
                        // Choosing the bottom rack code: if both areas are read without error,
                        // that is an error. Otherwise the order is an error-free TL, then an
                        // error-free BR, then a TL whose error IsBarcodeDecoded accepts, then a BR
                        // likewise, then TL in any state, and last BR, which may be null.
                        Code codeBottomTLCode = Document.CodeIdentification.FindCodeGroup("BottomTL").CodeItems.FirstOrDefault<Code>();
                        Code codeBottomBRCode = Document.CodeIdentification.FindCodeGroup("BottomBR").CodeItems.FirstOrDefault<Code>();
                        // Error: Both detection areas on racks bottom successfully decoded
                        if ((codeBottomTLCode != null) && (codeBottomBRCode != null) &&
                            (codeBottomTLCode.Error == 0) && (codeBottomBRCode.Error == 0))
                        {
                            // The orientation status is already Completed here, so the finally
                            // reports orientation as successful, while the tube pass is skipped
                            // and the document carries this error.
                            this.Document.ErrorInfo.ErrorNumber = ErrorNumber.IDReader_BothBottomCodesDetected;
                            this.Document.ErrorInfo.ErrorMessage = Properties.Strings.Error_IDReader_BothBottomCodesDetected;
                            return;
                        }
                        else
                            if ((codeBottomTLCode != null) && (codeBottomTLCode.Error == 0))
                            {
                                codeBottomCode = codeBottomTLCode;
                            }
                            else
                                if ((codeBottomBRCode != null) && (codeBottomBRCode.Error == 0))
                                {
                                    codeBottomCode = codeBottomBRCode;
                                }
                                else
                                    if ((codeBottomTLCode != null) && (ErrorNumber.IsBarcodeDecoded(codeBottomTLCode.Error)))
                                    {
                                        codeBottomCode = codeBottomTLCode;
                                    }
                                    else
                                        if ((codeBottomBRCode != null) && (ErrorNumber.IsBarcodeDecoded(codeBottomBRCode.Error)))
                                        {
                                            codeBottomCode = codeBottomBRCode;
                                        }
                                        else
                                            if (codeBottomTLCode != null)
                                            {
                                                codeBottomCode = codeBottomTLCode;
                                            }
                                            else
                                            {
                                                codeBottomCode = codeBottomBRCode;
                                            }
                    }

                    if (decodeBottomCodeAsRackCode)
                    {
                        if (decodeSideCodeAsRackCode)
                        {
                            // With both codes enabled, RackCodeSource decides; any value other
                            // than BottomCode uses the side code.
                            switch (this.CurrentReaderProfileRack.RackCodeSource)
                            {
                                case RackCodeSource.SideCode:
                                    Document.CodeIdentification.RackCode = codeSideCode;
                                    break;
                                case RackCodeSource.BottomCode:
                                    Document.CodeIdentification.RackCode = codeBottomCode;
                                    break;
                                default:
                                    Document.CodeIdentification.RackCode = codeSideCode;
                                    break;
                            }
                        }
                        else
                        {
                            Document.CodeIdentification.RackCode = codeBottomCode;
                        }
                    }
                    else
                        if (decodeSideCodeAsRackCode)
                        {
                            Document.CodeIdentification.RackCode = codeSideCode;
                        }

                    // Edit RackId

                    // A displayed user dialog suspends processing RackId for infinite time
                    if ((decodeBottomCodeAsRackCode || decodeSideCodeAsRackCode))
                    {
                        // Operator editing needs three things: dialogs allowed, an error on the
                        // rack code and RackCodeErrorRecoveryUserInput set on the rack. The
                        // registered IRackCodeErrorAction service is called synchronously and the
                        // run waits for its answer.
                        if (this.IsAllowedToShowErrorDialog)
                        {
                            if (Document.CodeIdentification.RackCode.Error != 0)
                            {
                                if (this.CurrentReaderProfileRack.RackCodeErrorRecoveryUserInput)
                                {
                                    var userInterface = Utils.ServiceContainer.Instance.GetService<IRackCodeErrorAction>();
                                    if (userInterface != null)
                                    {
                                        RackCodeErrorActionResult editResult = userInterface.UserInterventionRequestRackCode();

                                        if (!editResult.Canceled)
                                        {
                                            // Only CodeValue is replaced; the code keeps its Error
                                            // and ErrorMessage. A canceled edit leaves the value
                                            // as it was read.
                                            Document.CodeIdentification.RackCode.CodeValue = editResult.RackCode;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (EasyCodeException e)
                {
                    // Recorded here and rethrown; RunProfile catches it again and writes the same
                    // number and message.
                    Document.ErrorInfo.ErrorNumber = e.ErrorNumber;
                    Document.ErrorInfo.ErrorMessage = e.Message;
                    this._appLog.Error( e );
                    throw;
                }
                finally
                {
                    // Always stop orientation timer and notify processing status
                    swOrientation.Stop();
                    string completedMessage = "";
                    // Message precedence: the cancel text first, then the document's error when
                    // orientation failed. A successful orientation reports an empty message.
                    if (this.IsCanceled)
                    {
                        completedMessage = Properties.Strings.Error_IDReader_Profile_RunCanceled;
                    }
                    else
                        if (status == Core.ProcessingStatus.Failed)
                        {
                            completedMessage = this.Document.ErrorInfo.ErrorMessage;
                        }
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.Orientation, swOrientation.Elapsed,
                        status, completedMessage));

                    // Reading Rack Template and Tube Codes are now cancelled!
                    if (status == Core.ProcessingStatus.Failed)
                    {
                        // This is also reached on exceptions and early returns with status Failed,
                        // so listeners always get a final DecodeCode state when orientation fails.
                        this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, swDecoderCode.Elapsed,
                            Core.ProcessingStatus.Failed, Properties.Strings.Error_IDReader_Profile_RunCanceled));
                    }
                }

                // Tube decoding runs only when it is enabled on the rack. The else branch reports
                // a started and a completed DecodeCode without doing any work.
                if (this.CurrentReaderProfileRack.TubeCodeSettings.CodeDetectionEnabled)
                {

                    swDecoderCode.Start();
                    ProcessingStatus processingStatus = Core.ProcessingStatus.Completed;
                    try
                    {
                        this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, TimeSpan.Zero,
                            Core.ProcessingStatus.Started));

                        // Set Orientation before processing codes.
                        // If the user interface requests an alternative orientation 
                        // the Document.RackOrientation can be changed and the new
                        // orientation will be used for layout the results.

                        EasyCodeParameterList.SetTubesPositionDirection(ref labwareIdentificationData, Document.RackOrientation);

                        // labwareIdentificationData is passed by ref to SetTubesPositionDirection,
                        // so the tube pass receives whatever that call left in the variable for
                        // the current Document.RackOrientation.
                        CodeIdentification tubeCodeIdentification = this.ReadCode(this.CurrentReaderProfileRack.RackType.EasyCodeCodeSettings, tubeReadingParameter,
                            this.Parameter.Description, labwareIdentificationData);

                        // Use side code as rack code, if not explicitly set.
                        if (Document.CodeIdentification == null)
                        {
                            // When no rack pass ran, the tube result becomes the document's
                            // identification.
                            Document.CodeIdentification = tubeCodeIdentification;
                        }
                        else
                        {
                            // Otherwise the rack pass result is kept: its Rack is replaced only
                            // when the tube pass reports a rack error, and the tube groups are
                            // appended after the side and bottom groups.
                            if (tubeCodeIdentification.Rack.Error != 0)
                            {
                                Document.CodeIdentification.Rack = tubeCodeIdentification.Rack;
                            }
                            Document.CodeIdentification.CodeGroups.AddRange(tubeCodeIdentification.CodeGroups);
                        }

                        // When no error occured during previous detections results can carry an error
                        //  from this detection.
                        if( Document.ErrorInfo.ErrorNumber == 0 )
                        {
                            Document.ErrorInfo.ErrorNumber = Document.CodeIdentification.Rack.Error;
                            Document.ErrorInfo.ErrorMessage = Document.CodeIdentification.Rack.ErrorMessage;
                        }

                        swDecoderCode.Stop();
                        Document.DocumentProperties.DecodeDuration += swDecoderCode.Elapsed.TotalSeconds;
                        processingStatus = Core.ProcessingStatus.Completed;
                    }
                    catch (EasyCodeException e)
                    {
                        processingStatus = Core.ProcessingStatus.Failed;
                        Document.ErrorInfo.ErrorNumber = e.ErrorNumber;
                        Document.ErrorInfo.ErrorMessage = e.Message;
                        this._appLog.Error( e );
                        throw;
                    }
                    finally
                    {
                        // On success the message is the document's error text, which may be empty
                        // or null when nothing failed.
                        string completedMessage = (this.IsCanceled) ? Properties.Strings.Error_IDReader_Profile_RunCanceled : Document.ErrorInfo.ErrorMessage;
                        this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode,
                            swDecoderCode.Elapsed, processingStatus, completedMessage));
                    }
                }
                else
                {
                    // No Code Detection was configured thus DecodeCode task was
                    //   never started. Inform again, that this task is now completed.
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode, TimeSpan.Zero,
                        Core.ProcessingStatus.Started));
                    this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.DecodeCode,
                        TimeSpan.Zero, Core.ProcessingStatus.Completed, string.Empty));
                }
            }
        }

        /// <summary>
        /// 
        ///             Sample contains        Sample on
        ///                 Side Code          Floor (unknown position)
        /// Take Picture    Yes                Yes
        /// Side Code       Yes                No
        /// Bottom Code     No                 Yes / No (eg, Instrument Base Track)
        /// Preview         Yes                Yes
        /// Rack Id         Yes                No?
        /// Barcode Type    Side Code          Barcode and Bottom Code
        /// </summary>
        private bool EvaluateRackOrientation(ref PositionDirection rackOrientation, out bool recoveryUsed)
        {
            // Tries at most two methods: step 1 uses the rack's orientation method, step 2 uses
            // its recovery method and sets recoveryUsed, and step 3 ends the loop. The recovery
            // method is tried whenever it is not null, whatever RackOrientationRecoveryEnabled
            // says. A failing method moves on with continue only while a recovery method remains;
            // otherwise rackOrientation becomes None and the loop breaks. Example: primary
            // SideCodeA1TopLeft with a side code error and recovery FixOrientationBottomRight
            // returns true with BottomRight and recoveryUsed true.
            Log.Debug("> EvaluateRackOrientation");

            var codeIdentification = this.Document.CodeIdentification;
            var labwareIdentification = this.Document.LabwareIdentification;

            // Step 1: Select methods to determine the orientation.
            //
            //  Use RecoveryMethod if orientation is not determined using RackOrientationMethod.

            int step = 0;
            bool hasRackOrientation = false;
            recoveryUsed = false;
            NamedObject rackOrientationMethod = null;
            // A non-null value means a fallback is still available. Step 2 clears it, so a failure
            // in the recovery method ends the search.
            NamedObject rackOrientationRecoveryMethod = this.CurrentReaderProfileRack.RackOrientationRecoveryMethod;

            while (!hasRackOrientation)
            {
                step++;

                switch (step)
                {
                    case 1:
                        rackOrientationMethod = this.CurrentReaderProfileRack.RackOrientationMethod;
                        break;
                    case 2:
                        rackOrientationMethod = this.CurrentReaderProfileRack.RackOrientationRecoveryMethod;
                        rackOrientationRecoveryMethod = null;
                        recoveryUsed = true;
                        break;
                    case 3:
                        rackOrientationMethod = null;
                        break;
                }

                // Null at step 2 means no recovery method is configured; step 3 always lands here.
                if (rackOrientationMethod == null)
                {
                    // No methods left.
                    break;
                }

                // Rack orientation fixed
                if ((rackOrientationMethod != null) && this.CheckRange(rackOrientationMethod.Id, (int)LabwareOrientationMethod.FixOrientationTopLeft, (int)LabwareOrientationMethod.FixOrientationBottomRight))
                {
                    // The range check is inclusive and relies on the enum's numeric order. An id
                    // inside the range other than the two fixed ones leaves rackOrientation
                    // unchanged but still counts as found.
                    LabwareOrientationMethod rackOrientationMethodId = (LabwareOrientationMethod)rackOrientationMethod.Id;
                    switch (rackOrientationMethodId)
                    {
                        case LabwareOrientationMethod.FixOrientationBottomRight:
                            rackOrientation = PositionDirection.BottomRight;
                            break;

                        case LabwareOrientationMethod.FixOrientationTopLeft:
                            rackOrientation = PositionDirection.TopLeft;
                            break;
                    }
                    hasRackOrientation = true;
                }
                else
                    // Side code detected or error
                    if (this.CurrentRackType.HasSideCode && (rackOrientationMethod != null) && this.CheckRange(rackOrientationMethod.Id, (int)LabwareOrientationMethod.SideCodeA1TopLeft, (int)LabwareOrientationMethod.SideCodeA1BottomRight))
                    {
                        // If the side group is missing or empty, nothing is set and the loop goes
                        // on to the next step, which tries the recovery method or ends.
                        var codeGroup = codeIdentification.FindCodeGroup("Side");
                        if (codeGroup != null)
                        {
                            var code = codeGroup.CodeItems.FirstOrDefault<Code>();

                            if (code != null)
                            {
                                if (code.Error == 0)
                                {
                                    switch ((LabwareOrientationMethod)rackOrientationMethod.Id)
                                    {
                                        case LabwareOrientationMethod.SideCodeA1BottomRight:
                                            rackOrientation = PositionDirection.BottomRight;
                                            break;

                                        case LabwareOrientationMethod.SideCodeA1TopLeft:
                                            rackOrientation = PositionDirection.TopLeft;
                                            break;
                                    }
                                    hasRackOrientation = true;
                                }
                                else
                                {
                                    if (rackOrientationRecoveryMethod != null)
                                    {
                                        continue;
                                    }

                                    rackOrientation = PositionDirection.None;
                                    break;
                                }
                            }
                        }
                    }
                    else
                        // Bottom code detected or error
                        if (this.CurrentRackType.HasBottomCode && (rackOrientationMethod != null) && this.CheckRange(rackOrientationMethod.Id, (int)LabwareOrientationMethod.BottomCode, (int)LabwareOrientationMethod.BottomCode))
                        {
                            Code firstTopLeftCode = null;
                            Code firstBottomRightCode = null;

                            // The orientation comes from which bottom area holds an error-free
                            // code: only TL gives TopLeft and only BR gives BottomRight. Codes in
                            // both areas or in neither count as failure.
                            var codeGroupTopLeft = codeIdentification.FindCodeGroup("BottomTL");
                            if (codeGroupTopLeft != null)
                            {
                                firstTopLeftCode = codeGroupTopLeft.CodeItems.FirstOrDefault<Code>(c => c.Error == 0);
                            }
                            var codeGroupBottomRight = codeIdentification.FindCodeGroup("BottomBR");
                            if (codeGroupBottomRight != null)
                            {
                                firstBottomRightCode = codeGroupBottomRight.CodeItems.FirstOrDefault<Code>(c => c.Error == 0);
                            }

                            if (firstTopLeftCode != null && firstBottomRightCode == null)
                            {
                                rackOrientation = PositionDirection.TopLeft;
                                hasRackOrientation = true;
                            }
                            else
                            if (firstTopLeftCode == null && firstBottomRightCode != null)
                            {
                                rackOrientation = PositionDirection.BottomRight;
                                hasRackOrientation = true;
                            }
                            else
                            {
                                // Two codes detected or none
                                if (rackOrientationRecoveryMethod != null)
                                {
                                    continue;
                                }

                                rackOrientation = PositionDirection.None;
                                break;
                            }
                        }
                        else
                            // Tube orientation evaluated during code reading process
                            if ((rackOrientationMethod != null) && this.CheckRange(rackOrientationMethod.Id, (int)LabwareOrientationMethod.Contour, (int)LabwareOrientationMethod.Contour))
                            {
                                // Uses the successful labware identification; SuccessResult is set
                                // only when IdentifyLabwareWithSettingsList found a match.
                                if (labwareIdentification.SuccessResult.LabwareOrientationIdentified)
                                {
                                    rackOrientation = (PositionDirection)labwareIdentification.SuccessResult.CodeReadingPositionDirection;
                                    hasRackOrientation = true;
                                }
                                else
                                {
                                    if (rackOrientationRecoveryMethod != null)
                                    {
                                        continue;
                                    }

                                    rackOrientation = PositionDirection.None;
                                    break;
                                }
                            }
                            else
                                // Ask the user to decide
                                if ((rackOrientationMethod != null) && this.CheckRange(rackOrientationMethod.Id, (int)LabwareOrientationMethod.AskOperator, (int)LabwareOrientationMethod.AskOperator))
                                {
                                    // The operator is asked only while no orientation is known.
                                    // With dialogs disallowed or a Cancel answer, the loop breaks
                                    // and returns false. The answer comes back synchronously in
                                    // UserActionParams and is cast to PositionDirection.
                                    if (rackOrientation == PositionDirection.None)
                                    {
                                        UserInterventionEventArgs userInterventionEventArgs = new UserInterventionEventArgs()
                                        {
                                            ChooseAction = ErrorUserAction.SelectOrientation,
                                            UserActionParams = null
                                        };

                                        if (!IsAllowedToShowErrorDialog)
                                        {
                                            break;
                                        }

                                        InvokeUserIntervention(userInterventionEventArgs);

                                        if (userInterventionEventArgs.UserActionParams != null)
                                        {
                                            if (userInterventionEventArgs.UserAction == ErrorUserAction.Cancel)
                                            {
                                                break;
                                            }

                                            rackOrientation = (PositionDirection)userInterventionEventArgs.UserActionParams;
                                            hasRackOrientation = true;
                                        }
                                        // Wait until user decides
                                    }
                                    else
                                    {
                                        // There is no user behaviour to know the orientation before reading the rack
                                        hasRackOrientation = true;
                                    }
                                }
                                else
                                {
                                    // Any other method id, or a side or bottom method for a rack
                                    // without that code, ends the search with None.
                                    rackOrientation = PositionDirection.None;
                                    break;
                                }
            }

            Log.Debug("< EvaluateRackOrientation hasRackOrientation={0} rackOrientation={1} recoveryUsed={2}", hasRackOrientation, rackOrientation, recoveryUsed);

            return hasRackOrientation;
        }

        /// <summary>
        /// The check is inclusive at both ends: CheckRange(5, 3, 5) is true and CheckRange(6, 3, 5)
        /// is false.
        /// </summary>
        private bool CheckRange(int numberToCheck, int bottom, int top)
        {
            return (numberToCheck >= bottom) && (numberToCheck <= top);
        }

        /// <summary>
        /// Chosen in RunProfile_AnalysePicture and kept after the run, so ReportResultsInternal and
        /// ReadCodeAsyncWait use the rack of the latest run.
        /// </summary>
        protected ReaderProfileRack CurrentReaderProfileRack { get; set; }

        /// <summary>
        /// Note: It is only available in RunProfile. RackTypes are not part of ReaderProfile.
        /// Here a rack type can be null, if there is no profile file found named ReaderProfileRow.RackTypeId.
        /// </summary>
        public RackType CurrentRackType
        {
            get 
            {
                // Null before any run and after a labware identification that found nothing.
                if (this.CurrentReaderProfileRack == null)
                {
                    return null;
                }

                return CurrentReaderProfileRack.RackType;
            }
        }

        /// <summary>
        /// Status and cancel flag are set first so running steps stop at their next check. Each
        /// library stop has its own try, so one failure does not skip the other. The flag stays set
        /// until the next RunProfile clears it.
        /// </summary>
        public void AbortAnalyser()
        {
            Log.Debug("> AbortAnalyser");
            this.SetStatus(ControllerStatus.AnalyseCanceling);
            this.SetCanceled(true);

            try
            {
                _app.AnalyseLabwareIdentificationStop();
            }
            catch
            {
            }

            try
            {
                _app.AnalyseCodeStop();
            }
            catch
            {
            }

            try
            {
                // The LED is switched off only when a pulse generator was ever created, that is,
                // after a camera analysis on a device with a trigger button.
                if (_pulseGenerator != null)
                {
                    if (_pulseGenerator.Started)
                    {
                        _pulseGenerator.StopPulseGenerator();
                    }

                    if (_app.CameraIsOpen()
                        && this.CameraHasTriggerButton)
                    {
                        _app.CameraSetTriggerLed(false);
                    }
                }
            }
            catch
            {
                // Anyway
            }

            Log.Debug("< AbortAnalyser");
        }

        /// <summary>
        /// Start PulseGenerator called PulseBlueLED to show reader is running
        /// </summary>
        private void StartPulseBlueLED()
        {
            if (this.CameraHasTriggerButton)
            {

                // A running generator is stopped before it is replaced, so two generators never
                // drive the LED at once.
                if (this._pulseGenerator != null && this._pulseGenerator.Started)
                {
                    this.StopPulseBlueLED();
                }

                // PulseMethod receives the on or off state for each pulse and writes it to the
                // trigger LED; starting the generator begins the blinking.
                this._pulseGenerator = new PulseGenerator()
                {
                    PulseMethod = (PulseGenerator sender, bool state) =>
                    {
                        _app.CameraSetTriggerLed(state);
                    }
                };

                this._pulseGenerator.StartPulseGenerator();
            }
        }
        /// <summary>
        /// On devices with a trigger button, the LED ends switched off whether or not a generator
        /// ran.
        /// </summary>
        private void StopPulseBlueLED()
        {
            if (this.CameraHasTriggerButton)
            {
                if (this._pulseGenerator != null && this._pulseGenerator.Started)
                {
                    this._pulseGenerator.StopPulseGenerator();
                }

                _app.CameraSetTriggerLed(false);
            }
        }

        #endregion

        #region Registered Events

        // AnalyseLabwareIdentificationFinishedEventHandler
        private void App_AnalyseLabwareIdentificationFinishedEventHandler(int errorCode)
        {
            // Only logged; the analysis itself is awaited through
            // AnalyseLabwareIdentificationWaitRunning.
            Log.Debug("EventHandler App_AnalyseLabwareIdentificationFinishedEventHandler errorCode={0}", errorCode);
        }

        // AnalyseCodeFinishedEventHandler
        private void App_AnalyseCodeFinishedEventHandler(int error)
        {
            // Only logged; code reading completion is awaited through
            // AnalyseCodeWaitForCompletion.
            Log.Debug("EventHandler App_AnalyseCodeFinishedEventHandler errorCode={0}", error);
        }

        #endregion

        #region Events defined outside CodeReader.Core

        #region UserIntervention event
    
        /// <summary>
        /// Raised when a decision of the user is required.
        /// The answer is returned in UserAction and UserActionParams of UserInterventionEventArgs.
        /// </summary>
        public event EventHandler<UserInterventionEventArgs> UserIntervention;

        /// <summary>
        /// Handlers run synchronously and answer through UserAction and UserActionParams of the
        /// same args, which the caller reads afterwards. On an IDReader with an open camera, the
        /// ready LED is off while the handler runs and is turned back on in the finally, even if
        /// the handler throws; LED errors are ignored.
        /// </summary>
        public void InvokeUserIntervention(UserInterventionEventArgs eventargs)
        {
            Log.Debug("> InvokeUserIntervention DecoderError={0} ChooseAction={1}", eventargs.DecoderError, eventargs.ChooseAction);
            try
            {
                try
                {
                    if (this._app.CameraIsOpen() && (this.TargetDevice == TargetDeviceType.IDReader))
                    {
                        this._app.CameraSetReadyLed(false);
                    }
                }
                catch
                {
                }
                var handler = this.UserIntervention;
                if (handler != null)
                {
                    handler(this, eventargs);
                }
            }
            finally
            {
                try
                {
                    if (this._app.CameraIsOpen() && (this.TargetDevice == TargetDeviceType.IDReader))
                    {
                        this._app.CameraSetReadyLed(true);
                    }
                }
                catch
                {
                }
            }
            Log.Debug("< InvokeUserIntervention UserAction={0} UserActionParams='{1}'", eventargs.UserAction, eventargs.UserActionParams);
        }
        #endregion

        #region ProcessingStatusChanged
        /// <summary>
        /// Holds the latest args raised, completed or not, for callers that poll instead of
        /// subscribing.
        /// </summary>
        public ProcessingStatusEventArgs ProcessingStatus
        {
            get;
            private set;
        }
        /// <summary>
        /// Not reset between runs, so RunProfile can still see a task that an earlier run
        /// completed.
        /// </summary>
        private ProcessingTask _lastCompletedProcessingTask = ProcessingTask.Uninitialized;
        public event EventHandler<ProcessingStatusEventArgs> ProcessingStatusChanged;

        protected void InvokeProcessingStatusChanged(ProcessingStatusEventArgs args)
        {
            Log.Debug("> InvokeProcessingStatusChanged Task={0} IsCompleted={1} Status={2} TimeSpend={3}", args.ProcessingTask, 
                args.IsCompleted, args.ProcessingStatus, args.TimeSpend);

            // Only events with IsCompleted update the last completed task, which RunProfile uses
            // to report unreached stages as failed.
            if (args.IsCompleted)
            {
                _lastCompletedProcessingTask = args.ProcessingTask;
            }

            this.ProcessingStatus = args;

            var handler = this.ProcessingStatusChanged;
            if (handler != null)
            {
                handler(this, args);
            }

            Log.Debug("< InvokeProcessingStatusChanged");
        }
        #endregion

        #endregion

        #region LabwareIdentification

        /// <summary>
        /// Tries each settings name in list order and stops at the first that identifies the
        /// labware. That result is saved in the library database, stored as SuccessResult and
        /// returned. Every unsuccessful attempt, whether it threw or found nothing, is added to
        /// FailureResultsList. An empty list or no success returns null.
        /// </summary>
        public LabwareIdentificationResult IdentifyLabwareWithSettingsList(List<string> labwareIdentificationSettings, string codeResultDescription, bool checkLabwareOrientation)
        {
            // Reset analyzeCodeResult of successsuful result
            bool result = false;

            // Identify laware with defined analysis parameteri. If the result is not the expected kind of laware
            // then start another analysis
            for (int i = 0; i < labwareIdentificationSettings.Count; i++)
            {
                AnalyseLabwareIdentificationResult analyseCodeResult;

                LabwareIdentificationResult labwareIdentificationResult = new LabwareIdentificationResult();
                labwareIdentificationResult.LabwareIdentificationSettings = labwareIdentificationSettings[i];

                try
                {
                    result = this.IdentifyLabwareWithSettings(labwareIdentificationSettings[i], checkLabwareOrientation, out analyseCodeResult);
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to identify labware with settings '{0}'. Catch {1}", labwareIdentificationSettings[i], e.ToString());
                    // Only library errors carry a number; other exceptions leave Error at its
                    // default and keep just the message.
                    EasyCodeException ex = e as EasyCodeException;
                    if (ex != null)
                    {
                        labwareIdentificationResult.Error = ex.ErrorNumber;
                    }
                    labwareIdentificationResult.ErrorMessage = e.Message;
                    this.Document.LabwareIdentification.FailureResultsList.Add(labwareIdentificationResult);
                    continue;
                }
                // Used to read bar code
                labwareIdentificationResult.CodeReadingCodeSettings = analyseCodeResult.CodeReadingSettingsName;
                labwareIdentificationResult.CodeReadingPositionDirection = analyseCodeResult.CodeReadingPositionDirection;
                labwareIdentificationResult.LabwareOrientationError = analyseCodeResult.LabwareOrientationError;
                labwareIdentificationResult.LabwareOrientationIdentified = analyseCodeResult.LabwareOrientationIdentified;
                labwareIdentificationResult.LabwareTypeError = analyseCodeResult.LabwareTypeError;
                labwareIdentificationResult.LabwareTypeIdentified = analyseCodeResult.LabwareTypeIdentified;
                labwareIdentificationResult.ReferencePositionError = analyseCodeResult.ReferencePositionError;
                labwareIdentificationResult.ReferencePositionIdentified = analyseCodeResult.ReferencePositionIdentified;
                labwareIdentificationResult.ReferencePositionUsed = analyseCodeResult.ReferencePositionUsed;
                labwareIdentificationResult.LabwareTypeUsed = analyseCodeResult.LabwareTypeUsed;
                labwareIdentificationResult.LabwareOrientationUsed = analyseCodeResult.LabwareOrientationUsed;

                // The library returns the array as an object. An empty array is treated like none
                // and leaves ArrayCodeReadingLabwareData unset.
                if (analyseCodeResult.ArrayCodeReadingParameter != null)
                {
                    // Convert
                    string[] arrayCodeReadingParameter = (string[])analyseCodeResult.ArrayCodeReadingParameter;
                    if (arrayCodeReadingParameter.Length > 0)
                    {
                        labwareIdentificationResult.ArrayCodeReadingLabwareData = arrayCodeReadingParameter;
                    }
                }

                if (result)
                {
                    int labwareIdentificationId;
                    // Only the successful identification is saved, and its database id is kept
                    // with the result.
                    _app.AnalyseLabwareIdentificationSaveResult(true, codeResultDescription, out labwareIdentificationId);
                    labwareIdentificationResult.LabwareIdentificationId = labwareIdentificationId;

                    this.Document.LabwareIdentification.SuccessResult = labwareIdentificationResult;

                    return labwareIdentificationResult;
                }
                else
                {
                    this.Document.LabwareIdentification.FailureResultsList.Add(labwareIdentificationResult);
                }
            }

            return null;
        }

        /// <summary>
        /// Start, wait and fetch run in sequence and block the calling thread. Success needs the
        /// type identified and used; orientation counts only when checkLabwareOrientation is true.
        /// Example: type identified and used, orientation not identified and check false gives
        /// true. Errors from start or wait reach the caller unlogged; only a failing result fetch
        /// is logged here.
        /// </summary>
        public bool IdentifyLabwareWithSettings(string labwareIdentificationSettings,
            bool checkLabwareOrientation, out AnalyseLabwareIdentificationResult result)
        {
            _app.AnalyseLabwareIdentificationStart(labwareIdentificationSettings);

            // Wait until analysis is finished
            _app.AnalyseLabwareIdentificationWaitRunning();

            try
            {
                _app.AnalyseLabwareIdentificationGetResult(out result);

                if( (result.LabwareTypeIdentified && result.LabwareTypeUsed)
                && (!checkLabwareOrientation || result.LabwareOrientationIdentified) )
                {
                    Log.Debug("Done");
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                Log.Warn("Failed to get result from labware identification with settings '{0}'", labwareIdentificationSettings);
                throw;
            }
        }

        #endregion

        #region ReadCode

        /// <summary>
        /// Initiate the code reading process and do not wait for the analyse cose result.
        /// </summary>
        /// <param name="codeSettings">Name of codeSettings e.g. EasyCodeReaderX_M1M10_Code_Symbology_1DBarcode_Code128</param>
        /// <param name="decoderParameter">Add barcode-codereading parameters e.g. EasyCodeReaderX_M10Rack_TopLeft_Code_Symbology.xml</param>
        /// <param name="resultsDescription">Descriptive name for the results</param>
        /// <param name="labwareIdentificationData">Additional data for code reading supplied by labware identification used with barcode reading.</param>
        public void ReadCodeAsync(string codeSettings, BarcodeReadingParameter decoderParameter, 
            string resultsDescription, string[] labwareIdentificationData)
        {
            Log.Debug("> ReadCodeAsync codeSettings='{0}'", codeSettings);
       
            // The parameter list is built in a fixed order: labware data first, then the active
            // groups, code masks and raw parameters of decoderParameter. Either source may be null
            // and is then left out.
            List<string> parameterList = new List<string>();

            if (labwareIdentificationData != null)
            {
                parameterList.AddRange(labwareIdentificationData);
            }

            if (decoderParameter != null)
            {
                parameterList.AddRange(decoderParameter.ActiveGroups);
                parameterList.AddRange(decoderParameter.CodeMasks);
                parameterList.AddRange(decoderParameter.Parameter);
            }
            
            _app.AnalyseCodeStartParameterList(codeSettings, parameterList.ToArray());

            Log.Debug("< ReadCodeAsync");
        }

        /// <summary>
        /// Wait for completition and read the code identification result.
        /// Also stores the results to database table RackResult and ContainerResult
        /// </summary>
        /// <param name="codeSettings">Name of codeSettings e.g. EasyCodeReaderX_M1M10_Code_Symbology_1DBarcode_Code128</param>
        /// <param name="resultsDescription">Descriptive name for the results</param>
        public CodeIdentification ReadCodeAsyncWait(string codeSettings, string resultsDescription)
        {            
            Log.Debug("> ReadCodeAsyncWait codeSettings='{0}', resultsDescription='{1}'", codeSettings, resultsDescription);

            // Blocks until the library finishes. The cancel check comes before the error check, so
            // a run canceled during a read ends with CanceledException rather than the library's
            // error. The result is saved to the library database and then rebuilt from its
            // records: the rack, then each group, then each container. CurrentReaderProfileRack
            // must be set, because its ViewName is read.
            int analyseCodeError = _app.AnalyseCodeWaitForCompletion();

            if (this.IsCanceled) throw new CanceledException();

            this.Check(analyseCodeError);

            int rackResultsId;
            _app.AnalyseCodeSaveResult(true, resultsDescription, out rackResultsId);

            CodeIdentification codeIdentification = new CodeIdentification();
            codeIdentification.CodeSettings = codeSettings;
            codeIdentification.RackViewName = this.CurrentReaderProfileRack.ViewName;
            DbRecordRack dbRecordRack;
            _app.DatabaseGetEasyCodeRack(rackResultsId, out dbRecordRack);
            codeIdentification.Rack = new Rack()
            {
                Description = dbRecordRack.Description,
                Error = dbRecordRack.Error,
                PictureFileName = dbRecordRack.PictureFileName,
                RackId = rackResultsId
            };
            // The library's text for a rack error is attached; a zero error leaves the message
            // unset.
            if (dbRecordRack.Error != 0)
            {
                codeIdentification.Rack.ErrorMessage = _app.ApplicationGetErrorText(dbRecordRack.Error);
            }

            int[] arrCodeGroupIds;
            _app.DatabaseGetEasyCodeGroupIdByRackId(rackResultsId, out arrCodeGroupIds);
            for (int groupResultsIndex = 0; groupResultsIndex < arrCodeGroupIds.Length; groupResultsIndex++)
            {
                int codeGroupId = arrCodeGroupIds[groupResultsIndex];
                DbRecordGroup dbRecordGroup;
                _app.DatabaseGetEasyCodeGroup(codeGroupId, out dbRecordGroup);

                CodeGroup codeGroup = new CodeGroup()
                {
                    Name = dbRecordGroup.Name
                };

                int[] arrContainerResultIds;
                _app.DatabaseGetEasyCodeContainerIdByGroupId(codeGroupId, out arrContainerResultIds);

                Log.Debug("> ");

                foreach (int containerResultId in arrContainerResultIds)
                {
                    DbRecordContainer dbRecordContainer;
                    _app.DatabaseGetEasyCodeContainer(containerResultId, out dbRecordContainer);

                    Code code = new Code()
                    {
                        Group = codeGroup,

                        CodeValue = dbRecordContainer.Code,
                        CodeType = dbRecordContainer.CodeType,
                        PositionNumber = dbRecordContainer.PositionNumber,
                        PositionText = dbRecordContainer.PositionText,
                        Error = dbRecordContainer.Error,
                    };

                    // Example: a container read as ABC123 but rejected by its mask gets its error
                    // text followed by (Last read barcode: 'ABC123') and an empty CodeValue. For
                    // MoreThanOneCodeFound the value is not quoted, but it is cleared as well.
                    if (dbRecordContainer.Error != 0)
                    {
                        code.ErrorMessage = _app.ApplicationGetErrorText(dbRecordContainer.Error);

                        if (!string.IsNullOrEmpty(code.CodeValue) && (dbRecordContainer.Error != ErrorNumber.EasyCode_Barcode_MoreThanOneCodeFound))
                        {
                            // Barcode was decoded, but format does not fit format mask defined for this container
                            code.ErrorMessage = code.ErrorMessage + " (Last read barcode: '" + code.CodeValue + "')";
                        }
                        // Maintain an empty value on barcode error
                        code.CodeValue = "";

                        Log.Debug("Container Position={0} ErrorMessage={1}", code.PositionText, code.ErrorMessage);
                    }

                    codeGroup.CodeItems.Add(code);
                }

                // Sorts each group by position number, ascending. The comparison subtracts the
                // numbers: 3 and 1 give 2, so position 1 comes first.
                codeGroup.CodeItems.Sort((lh, rh) => lh.PositionNumber - rh.PositionNumber);

                codeIdentification.CodeGroups.Add(codeGroup);
            }
            Log.Debug("< ReadCodeAsyncWait");
            return codeIdentification;
        }

        /// <summary>
        /// Start codereading process and wait for completion.
        /// Also stores the results to database table RackResult and ContainerResult.
        /// </summary>
        /// <param name="codeSettings">Name of codeSettings e.g. EasyCodeReaderX_M1M10_Code_Symbology_1DBarcode_Code128</param>
        /// <param name="decoderParameter">Add barcode-codereading parameters e.g. EasyCodeReaderX_M10Rack_TopLeft_Code_Symbology.xml</param>
        /// <param name="resultsDescription">Descriptive name for the results</param>
        /// <param name="labwareIdentificationData">Additional data for code reading supplied by labware identification used with barcode reading.</param>
        /// <returns>CodeIdentification</returns>
        public CodeIdentification ReadCode(string codeSettings, BarcodeReadingParameter decoderParameter, 
            string resultsDescription, string[] labwareIdentificationData)
        {
            // Checks for cancel before starting, then runs ReadCodeAsync and ReadCodeAsyncWait
            // back to back.
            if (this.IsCanceled) throw new CanceledException();

            ReadCodeAsync(codeSettings, decoderParameter, resultsDescription, labwareIdentificationData);

            return ReadCodeAsyncWait(codeSettings, resultsDescription);
        }

        #endregion

        #region ReportResults

        private void ReportResultsInternal()
        {
            Log.Debug("> ReportResultsInternal()");

            Stopwatch swReport = new Stopwatch();
            // The XML document is always saved first, even when the rack has no export activities.
            // Exports run only when the rack and its activity collection exist.
            swReport.Start();

            ProcessingStatus processingStatus = Core.ProcessingStatus.Completed;
            string processingMessage = "";

            this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.ReportResult));
            try
            {
                this.SaveDocumentToOutputDirectory();

                if (this.IsCanceled) throw new CanceledException();

                if ((this.CurrentReaderProfileRack != null)
                    && (this.CurrentReaderProfileRack.ExportActivities != null)
                    && (this.CurrentReaderProfileRack.ExportActivities.ActivitiesCollection != null)
                    )
                {
                    // Set to Failed before exporting, so a CanceledException that escapes the loop
                    // is reported as Failed by the finally.
                    processingStatus = Core.ProcessingStatus.Failed;  // No orderly end of story

                    // The same ExportContext object is reused across runs, so groups from earlier
                    // exports stay available to later ones.
                    this.ExportContext.Document = this.Document;
                    this.ExportContext.Activities = CurrentReaderProfileRack.ExportActivities;
                    this.ExportContext.IsAllowedToShowErrorDialog = this.IsAllowedToShowErrorDialog;

                    // Reset IsCanceled flag in case report results is called directly (3rd method)
                    this.CurrentReaderProfileRack.ExportActivities.ActivitiesCollection.ToList()
                        .ForEach(a => a.ResetCancelation());

                    for (int actionIndex = 0; actionIndex < this.CurrentReaderProfileRack.ExportActivities.ActivitiesCollection.Count; actionIndex++)
                    {
                        if (this.IsCanceled) throw new CanceledException();

                        ExportActivity exportActivity = CurrentReaderProfileRack.ExportActivities.ActivitiesCollection[actionIndex];
                        try
                        {
                            Log.Debug("  Export action {0}", (exportActivity).ToString());
                            exportActivity.Initialize(this.ExportContext);
                            exportActivity.Export();
                        }
                        catch (System.Exception e)
                        {
                            // An activity that throws is marked canceled with the error text, and
                            // the loop goes on to the next activity.
                            Log.Error("Failed to execute export action {0}. Catch {1}", (exportActivity).ToString(), e.ToString());
                            exportActivity.SetActionCanceled("Error: " + e.Message);
                        }
                    }

                    // Set when a canceled activity is found. The first one found decides the
                    // Failed status, and its reason becomes the message; when none is canceled,
                    // the status goes back to Completed.
                    bool allActionsCompleted = false;
                    foreach (ExportActivity exportAction in CurrentReaderProfileRack.ExportActivities.ActivitiesCollection)
                    {
                        if (exportAction.IsCanceled)
                        {
                            processingStatus = Core.ProcessingStatus.Failed;

                            processingMessage = exportAction.CanceledReason;
                            allActionsCompleted = true;
                            break;
                        }
                    }

                    if (!allActionsCompleted)
                    {
                        processingStatus = Core.ProcessingStatus.Completed;
                    }
                }
            }
            finally
            {
                // A cancel message replaces any activity reason. The ReportResult status is always
                // raised, with the time measured so far.
                if (this.IsCanceled)
                {
                    processingMessage = Properties.Strings.Error_IDReader_Profile_RunCanceled;
                }
                this.InvokeProcessingStatusChanged(new ProcessingStatusEventArgs(ProcessingTask.ReportResult,
                    swReport.Elapsed, processingStatus, processingMessage));

                Log.Debug("< ReportResultsInternal()");
            }
        }

        /// <summary>
        /// Return the file name created using file name format string OutputFileNameFormat
        /// and parameter fields of document.
        /// </summary>
        /// <param name="doc">Document to insert date and time of document creation into file name.</param>
        /// <returns>File name to save document with standard file name format.</returns>
        public static string CreateOutputFileName(CodeReaderDocument doc)
        {
            // The name is built from DateCreated alone, at seconds resolution, so two documents
            // created within the same second get the same name.
            return string.Format(OutputFileNameFormat, doc.DocumentProperties.DateCreated);
        }


        /// <summary>
        /// The document with current date and time and a copy called CodeReaderResult.xml.
        /// The document without copy are used by SiLA Web Service.
        /// </summary>
        /// <returns>Full path and name of saved document with result.</returns>
        public static string SaveDocumentToOutputDirectory(CodeReaderDocument doc)
        {
            Log.Debug("> SaveDocumentToOutputDirectory()");
            // Reading OutputDir may create the folder. The timestamped file is written first and
            // then copied over CodeReaderResult.xml, so the fixed name always holds the latest
            // document while the timestamped files accumulate.
            string fileName = Path.Combine(Controller.OutputDir, CreateOutputFileName(doc));
            XmlSerializerHelper.SerializeToXmlFile<CodeReaderDocument>(doc, fileName);

            string fileNameFixPath = Path.Combine(Controller.OutputDir, "CodeReaderResult.xml");

            File.Copy(fileName, fileNameFixPath, true);

            Log.Debug("< SaveDocumentToOutputDirectory filePath={0}", fileName);
            return fileName;
        }

        /// <summary>
        /// The document with current date and time and a copy called CodeReaderResult.xml.
        /// The document without copy are used by SiLA Web Service.
        /// </summary>
        /// <returns>Full path and name of saved document with result.</returns>
        public string SaveDocumentToOutputDirectory()
        {
            // Saves the document of the latest run under the same two names.
            return SaveDocumentToOutputDirectory(this.Document);
        }
        
        /// <summary>
        /// Convert current reader document to XML string formated with indent.
        /// </summary>
        public static string SerializeToXmlSilaString(CodeReaderDocument doc)
        {
            Log.Debug("> SerializeToXmlSilaString");

            // The full XML is also written to the debug log.
            string xmlAsString = XmlSerializerHelper.SerializeToXmlString<CodeReaderDocument>(doc, indent: true);

            Log.Debug("< SerializeToXmlSilaString xmlString={0}", xmlAsString);

            return xmlAsString;
        }

        /// <summary>
        /// Convert current reader document to XML string formated with indent.
        /// </summary>
        public string SerializeToXmlSilaString()
        {
            Log.Debug("> SerializeToXmlSilaString");

            string xmlAsString = XmlSerializerHelper.SerializeToXmlString<CodeReaderDocument>(this.Document, indent: true);

            Log.Debug("< SerializeToXmlSilaString xmlString={0}", xmlAsString);

            return xmlAsString;
        }

        /// <summary>
        /// The configuration file name is relative. Each device instance gets its own host, which
        /// is opened at once, and the first base address is logged with ?singleWsdl appended.
        /// </summary>
        private List<ServiceHost> CreateHosts()
        {
            SiLAServiceProviderConfiguration config =
                SiLAServiceProviderConfiguration.LoadFromFile("SiLAServiceProviderConfig.xml");

            var serviceHosts = new List<ServiceHost>();

            try
            {
                foreach (var instance in config.DeviceInstances)
                {
                    var silaHost = new SiLAServiceProviderHosting(instance.UrlName);
                    var serviceHost = silaHost.CreateHost(instance, Environment.MachineName, 1024);
                    // Listed before Open, so a host whose Open fails is aborted below too.
                    serviceHosts.Add(serviceHost);
                    serviceHost.Open();

                    SiLA.ServiceProvider.SiLAServiceProviderLogger.LogInfo("Hosting services");
                    SiLA.ServiceProvider.SiLAServiceProviderLogger.LogInfo(serviceHost.BaseAddresses[0].AbsoluteUri + "?singleWsdl");
                }
            }
            catch
            {
                // A device that fails ends the start: every host of it is aborted, so none keeps
                // its port open unknown to the caller.
                serviceHosts.ForEach(serviceHost => serviceHost.Abort());
                throw;
            }

            return serviceHosts;
        }

        /// <summary>
        /// Null entries are skipped. A Close that throws stops the loop, and Shutdown swallows that
        /// exception.
        /// </summary>
        private void CloseHosts(List<ServiceHost> serviceHosts)
        {
            if (serviceHosts == null)
                return;

            foreach (var serviceHost in serviceHosts)
            {
                if (serviceHost != null)
                    serviceHost.Close();
            }
        }

        #endregion

        #endregion
    }
}
