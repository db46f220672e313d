/*
 * Wraps one COM application object for a camera-based code reader. It turns the object's integer
 * status returns into exceptions and exposes its application, GUI, camera, code-analysis, database
 * and labware-identification calls as methods. Most methods make one COM call and pass the
 * returned status to Check, which throws EasyCodeException for any nonzero code. Asynchronous work
 * reports back through private handlers, which update shared state (the trigger flag, the decode
 * result and its wait handle) before raising public events. Code analysis runs as start, wait for
 * completion, then save, and the saved rack id leads into the database lookups of groups and then
 * containers.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using Quasavel.CodeReader.Core.Utils;
using Quasavel.SiLA.Common;

using NLog;


namespace Quasavel.CodeReader.Core
{
    /// <summary>
    /// Carries the device's numeric status next to the message. Check throws it for every nonzero
    /// status, and AnalyseCodeStartParameterList reads ErrorNumber back to record the failing code
    /// for waiters.
    /// </summary>
    public class EasyCodeException : Exception
    {
        public EasyCodeException(int errorNumber, string errorMessage, Exception innerException) :
            base(errorMessage, innerException)
        {
            this.ErrorNumber = errorNumber;
        }

        public EasyCodeException(int errorNumber, string errorMessage) :
            base(errorMessage)
        {
            this.ErrorNumber = errorNumber;
        }

        public int ErrorNumber
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// The EasyCode Application class.
    ///
    /// This singleton class abstracts the <see cref="easycodeii_idreaderLib.COM_Class">EasyCode Application COM Object</see>
    /// </summary>
    public sealed partial class EasyCodeApp
    {
        /// <summary>
        /// Both hour-long timeouts are written as 60 * 60 seconds, that is 3600 seconds.
        /// </summary>
        const int InitTimeoutSeconds = 60 * 60;
        const int InitPollPeriodMs = 800;
        const int ApplicationIsRunningTimeoutSeconds = 60 * 60;

        const string EasyCodeCompatibilityFileName = "EasyCodeII_Compatibility.txt";
        /// <summary>
        /// These relative folders are joined to the program path the COM object reports, so each
        /// one resolves below the installation directory, for example &lt;program
        /// path&gt;\Settings\Barcode.
        /// </summary>
        const string LabwareIdentificationSettingsRelativeDir = @"Settings\LabwareIdentification";
        const string LabwareIdentificationDemoSettingsRelativeDir = @"Settings\LabwareIdentification_demo";
        const string CameraSettingsRelativeDir = @"Settings\camera";
        const string CodeSettingsRelativeDir = @"Settings\Barcode";
        const string CodeDemoSettingsRelativeDir = @"Settings\Barcode_demo";

        /// <summary>
        /// The full suffix of a settings file. GetLabwareIdentificationSettingsList cuts exactly
        /// this many characters off the end of each file name to get the settings name.
        /// </summary>
        public const string LabwareIdentificationSettingsFileExt = ".labwareidentificationsettings.xml";
        public const string BarcodeSettingsFileExt = ".barcodesettings.xml";


        // Singleton
        static readonly Lazy<EasyCodeApp> LazySingleton = new Lazy<EasyCodeApp>(() => new EasyCodeApp());
        static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Only ApplicationGetErrorText fills and reads this cache. Check asks the COM object
        /// directly for its message text and never touches it.
        /// </summary>
        static ConcurrentDictionary<int, string> _dictErrorText = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// The COM object behind every call. ReleaseComObject sets it to null, after which Check
        /// builds its messages without device text.
        /// </summary>
        easycodeii_idreaderLib.COM_Class _app;

        int _startupError;

        bool _cameraTriggerEnabled;
        /// <summary>
        /// _cameraOpenSettings holds the settings of the last open that succeeded. _cameraLastError
        /// holds the status of the last open or take-picture call, and it is recorded even when
        /// Check then throws, because the assignment happens inside Check's argument.
        /// </summary>
        string _cameraOpenSettings;
        int _cameraLastError;


        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode runs the constructor once, even under
        /// concurrent first access. If the constructor throws, that exception is cached, and every
        /// later access to Instance rethrows it instead of trying again.
        /// </summary>
        public static EasyCodeApp Instance { get { return LazySingleton.Value; } }

        #region events & delegates

        public delegate void CameraTakePictureAsyncFinishedEventHandler(int errorCode);
        /// <summary>
        /// Private backing fields for the public events. The Invoke methods copy a field to a local
        /// before testing it for null, so a handler removed between the test and the call cannot
        /// leave a null delegate to invoke.
        /// </summary>
        event CameraTakePictureAsyncFinishedEventHandler _eventCameraTakePictureAsyncFinished;

        public delegate void AnalyseCodeFinishedEventHandler(int error);
        event AnalyseCodeFinishedEventHandler _eventAnalyseCodeFinished;

        public delegate void AnalyseLabwareIdentificationFinishedEventHandler(int errorCode);
        event AnalyseLabwareIdentificationFinishedEventHandler _eventAnalyseLabwareIdentificationFinished;
        #endregion


        /// <summary>
        /// Converts a COM status into an exception. Zero returns silently. Any other value gets the
        /// device's text when the object still exists. For example, status 5 with text "Camera not
        /// found" throws "Camera not found (Error 5).", and status 5 with no text throws just
        /// "Error 5".
        /// </summary>
        public void Check(int errorCode)
        {
            if (errorCode != 0)
            {
                string strErrorText = string.Empty;
                if (_app != null)
                {
                    // If this text lookup itself throws, that exception escapes in place of the
                    // EasyCodeException.
                    _app.Application_GetErrorText(errorCode, ref strErrorText);
                }
                string errorMessage = string.Format("Error {0}", errorCode);
                if (!string.IsNullOrEmpty(strErrorText))
                {
                    errorMessage = strErrorText + " (" + errorMessage + ").";
                }
                var ex = new EasyCodeException(errorCode, errorMessage);
                Log.Error("Throw {0}", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// This is a manual-reset event, so it stays signalled after a decode finishes until the
        /// next start resets it, and it releases every waiter. _decodeResult stays -1 from a start
        /// until the finished handler, a failed parameter-list start or the wait's fallback sets
        /// it.
        /// </summary>
        ManualResetEvent _eventDecodeCompleted = new ManualResetEvent(false);
        int _decodeResult = -1;

        #region constructor

        /// <summary>
        /// Private, so instances come only through Instance.
        /// </summary>
        private EasyCodeApp()
        {
            IsCameraTriggerEnabled = false;
            try
            {
                Initialize();
            }
            catch (Exception)
            {
                // On any failure the COM reference is released before the exception is rethrown,
                // so a half-built object does not keep the COM server referenced. The bare throw
                // keeps the original stack trace.
                ReleaseComObject();
                throw;
            }
        }

        #endregion


        /// <summary>
        /// Gets the EasyCode application's program (installation) directory.
        /// </summary>
        public string ProgramPath
        {
            get;
            private set;
        }


        /// <summary>
        /// Marshal.ReleaseComObject lowers the runtime wrapper's reference count. Errors from it
        /// are swallowed, and _app is cleared whether or not the release succeeded.
        /// </summary>
        private void ReleaseComObject()
        {
            try
            {
                if (_app != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(_app);
                }
            }
            catch
            {
                // suppress any exception that may occur...
            }
            _app = null;
        }

        /// <summary>
        /// Each of these directory properties asks the COM object for the program path on every
        /// read, so any read can throw EasyCodeException.
        /// </summary>
        public string LabwareIdentificationSettingsDir
        {
            get
            {
                string prgPath = this.ApplicationGetProgramPath();
                return Path.Combine(prgPath, LabwareIdentificationSettingsRelativeDir);
            }
        }

        public string LabwareIdentificationSettingsDemoDir
        {
            get
            {
                string prgPath = this.ApplicationGetProgramPath();
                return Path.Combine(prgPath, LabwareIdentificationDemoSettingsRelativeDir);
            }
        }

        public string CameraSettingsDir
        {
            get
            {
                string prgPath = this.ApplicationGetProgramPath();
                return Path.Combine(prgPath, CameraSettingsRelativeDir);
            }
        }

        public string BarcodeSettingsDir
        {
            get
            {
                string prgPath = this.ApplicationGetProgramPath();
                return Path.Combine(prgPath, CodeSettingsRelativeDir);
            }
        }


        #region EasyCode Application Methods

        /// <summary>
        /// The COM call fills the string through its ref argument. A nonzero status throws before
        /// any value is returned.
        /// </summary>
        public string ApplicationGetProgramPath()
        {
            string programPath = null;
            this.Check(_app.Application_Get_ProgrammPath(ref programPath));
            return programPath;
        }

        /// <summary>
        /// Looks up error texts and caches them in a static dictionary, shared by the device's event
        /// threads and the callers, so each number goes to the COM object only once. If the lookup
        /// throws, the text comes back as whatever the ref holds, possibly null, and nothing is
        /// cached, so the next call tries again.
        /// </summary>
        public string ApplicationGetErrorText(int errorNumber)
        {
            string errorText = null;
            if (_dictErrorText.TryGetValue(errorNumber, out errorText))
            {
                return errorText;
            }
            try
            {
                _app.Application_GetErrorText(errorNumber, ref errorText);
                // Where another thread cached the same number first, its text stays and the text
                // already fetched is still returned.
                _dictErrorText.TryAdd(errorNumber, errorText);
            }
            catch
            {
                /* ignore Exceptions */
            }
            return errorText;
        }

        public int ApplicationGetStartError()
        {
            int startError = 0;
            this.Check(_app.Application_GetStartError(ref startError));
            return startError;
        }

        public bool ApplicationIsRunning()
        {
            // The value is returned only when the call succeeds. A failing status throws instead.
            bool isRunning = false;
            this.Check(_app.Application_IsRunning(ref isRunning));
            return isRunning;
        }

        public string ApplicationGetVersion()
        {
            string version = null;
            Check(_app.Application_GetVersion(ref version));
            return version;
        }

        public string ApplicationGetDatabasePictureDir()
        {
            string databasePictureDir = null;
            Check(_app.ApplicationSettings_Get_DatabasePicturePath(ref databasePictureDir));
            return databasePictureDir;
        }

        /// <summary>
        /// Lists settings names by stripping the file suffix from each file in the settings folder.
        /// For example, "Rack96.labwareidentificationsettings.xml" yields "Rack96".
        /// Directory.EnumerateFiles throws when a folder does not exist.
        /// </summary>
        public ICollection<string> GetLabwareIdentificationSettingsList(bool includeDemoSettings)
        {
            Log.Debug("> GetLabwareIdentificationSettingsList( includeDemoSettings={0})", includeDemoSettings);
            var settings =
                Directory.EnumerateFiles(this.LabwareIdentificationSettingsDir, "*" + LabwareIdentificationSettingsFileExt)
                .Select(path => { var fileName = Path.GetFileName(path); return fileName.Substring(0, fileName.Length - LabwareIdentificationSettingsFileExt.Length); })
                .Where(settingsName => String.Compare(settingsName, "default_", StringComparison.OrdinalIgnoreCase) != 0).ToList();

            if (includeDemoSettings)
            {
                var demoSettings = Directory.EnumerateFiles(this.LabwareIdentificationSettingsDemoDir, "*" + LabwareIdentificationSettingsFileExt)
                    .Select(path => { var fileName = Path.GetFileName(path); return fileName.Substring(0, fileName.Length - LabwareIdentificationSettingsFileExt.Length); });
                settings.AddRange(demoSettings);
            }
            if (Log.IsDebugEnabled)
            {
                // The array is built only when debug logging is on, so formatting costs nothing
                // otherwise.
                Log.Debug("< GetLabwareIdentificationSettingsList Settings = {0}", Utils.LogUtils.FormatArrayForLogLines(settings.ToArray()));
            }
            return settings;
        }
        #endregion


        #region Application - GUI methods

        /// <summary>
        /// Hidden maps to GUI_Hide. Every other mode is passed to GUI_Show as its integer enum
        /// value.
        /// </summary>
        public void MainWindowShow(WindowShowMode windowShowMode)
        {
            Log.Debug("> MainWindowShow( mode={0})", windowShowMode);
            if (windowShowMode != WindowShowMode.Hidden)
            {
                Check(_app.GUI_Show((int)windowShowMode));
            }
            else
            {
                Check(_app.GUI_Hide());
            }
            Log.Debug("< MainWindowShow()");
        }

        public bool MainWindowIsVisible()
        {
            Log.Debug("> MainWindowIsVisible");
            bool isVisible = false;
            Check(_app.GUI_IsVisible(ref isVisible));
            Log.Debug("< MainWindowIsVisible visible={0}", isVisible);
            return isVisible;
        }

        #endregion


        /// <summary>
        /// Set true only after the triggered asynchronous capture is armed. It is cleared by the
        /// constructor, CameraOpen, CameraClose and the capture-finished handler. Both getter and
        /// setter log, so every read appears in the debug log.
        /// </summary>
        public bool IsCameraTriggerEnabled
        {
            get {
                Log.Debug("Get CameraTriggerEnabled={0}", _cameraTriggerEnabled);
                return _cameraTriggerEnabled;
            }
            private set {
                _cameraTriggerEnabled = value;
                Log.Debug("Set CameraTriggerEnabled={0}", _cameraTriggerEnabled);
            }
        }


        #region Camera Functions

        public void CameraOpen(string cameraSettings)
        {
            Log.Debug("> CameraOpen( cameraSettings='{0}')", cameraSettings);
            // A repeat open with the same settings and no prior error is only logged. The camera
            // is opened again regardless.
            if (_cameraLastError == 0 && _cameraOpenSettings == cameraSettings)
            {
                Log.Debug("CameraSettings already Set ####");
            }
            // Cleared before the open, so that if Camera_Open fails and Check throws, the stored
            // settings no longer claim an open camera.
            _cameraOpenSettings = null; // evtl. spare... when calling consequtively from different threads... race condition possible anyway
            Check(_cameraLastError = _app.Camera_Open(cameraSettings));
            // Reached only on success, which resets the trigger flag because a fresh open leaves
            // no capture armed.
            _cameraOpenSettings = cameraSettings;
            IsCameraTriggerEnabled = false;
            Log.Debug("< CameraOpen()");
        }

        public bool CameraIsOpen()
        {
            bool isOpen = false;
            Check(_app.Camera_IsOpen(ref isOpen));
            Log.Debug("Get CameraIsOpen={0}", isOpen);
            return isOpen;
        }

        public void CameraClose()
        {
            Log.Debug("> CameraClose()");
            Check(_app.Camera_Close());
            IsCameraTriggerEnabled = false;
            Log.Debug("< CameraClose()");
        }

        public void CameraTakePicture()
        {
            Log.Debug("> CameraTakePicure()");
            // The status is stored before Check runs, so a failed picture stays recorded in
            // _cameraLastError after the exception.
            Check(_cameraLastError = _app.Camera_TakePicture());
            Log.Debug("< CameraTakePicure");
        }

        public void CameraTakePictureAsync()
        {
            Log.Debug("> CameraTakePictureAsync()");
            Check(_cameraLastError = _app.Camera_TakePictureAsynchronous());
            Log.Debug("< CameraTakePictureAsync");
        }

        public void CameraTakePictureAsyncTriggerEnable()
        {
            Log.Debug("> CameraTakePictureAsyncTriggerEnable");
            this.Check(_app.Camera_TakePictureAsynchronous_Triggered());
            // Set only after the COM call succeeds. A failed arm throws and leaves the flag false.
            IsCameraTriggerEnabled = true;
            Log.Debug("< CameraTakePictureAsyncTriggerEnable");
        }

        public void CameraTakePictureAsyncTriggerPush()
        {
            Log.Debug("> CameraTakePictureAsyncTriggerPush()");
            this.Check(_app.Camera_TakePictureAsynchronous_SoftwareTrigger());
            Log.Debug("< CameraTakePictureAsyncTriggerPush");
        }

        public void CameraSetOutputPortFlash(bool flashOn)
        {
            Log.Debug("> CameraSetOutputPortFlash( flashOn={0})", flashOn);
            this.Check(_app.Camera_SetOutputPortFlash(flashOn));
            Log.Debug("< CameraSetOutputPortFlash");
        }

        /// <summary>
        /// LED errors are logged and swallowed so that a failing indicator output never interrupts
        /// the caller. CameraSetReadyLed follows the same pattern.
        /// </summary>
        public void CameraSetTriggerLed(bool state)
        {
            try
            {
                this.Check(_app.Camera_SetOutputPortGPIO1(state));
            }
            catch (Exception ex)
            {
                Log.Error("{0}", ex.ToString());
            }
        }

        public void CameraSetReadyLed(bool ready)
        {
            Log.Debug("> CameraSetReadyLed( ready={0})", ready);
            try
            {
                this.Check(_app.Camera_SetOutputPortGPIO2(ready));
            }
            catch (Exception ex)
            {
                Log.Error("{0}", ex.ToString());
            }
            Log.Debug("< CameraSetReadyLed");
        }

        public void CameraTakePictureAsyncAbort()
        {
            Log.Debug("> CameraTakePictureAsyncAbort()");
            this.Check(_app.Camera_TakePictureAsynchronous_Abort());
            Log.Debug("< CameraTakePictureAsyncAbort");
        }

        public void CameraSavePicture(string filePath, string pictureFormat, int pictureSizePct)
        {
            Log.Debug("> CameraSavePicture( filePath='{0}' pictureFormat='{1}' pictureSizePct={2})", filePath, pictureFormat, pictureSizePct);
            Check(_app.Camera_SavePicture(filePath, pictureFormat, pictureSizePct));
            Log.Debug("< CameraSavePicture()");
        }

        public void CameraLoadPicture(string filePath)
        {
            Log.Debug("> CameraLoadPicture( filePath='{0}')", filePath);
            Check(_app.Camera_LoadPicture(filePath));
            Log.Debug("< CameraLoadPicture()");
        }

        public bool CameraIsPictureAsynchronousFinished()
        {
            bool isFinished = false;
            this.Check(_app.Camera_CheckPictureAsynchronousFinish(ref isFinished));

            Log.Debug("CameraIsPictureAsynchronousFinished isFinished={0}", isFinished);
            return isFinished;
        }

        public event CameraTakePictureAsyncFinishedEventHandler CameraTakePictureAsyncFinished
        {
            add { _eventCameraTakePictureAsyncFinished += value; }
            remove { _eventCameraTakePictureAsyncFinished -= value; }
        }

        /// <summary>
        /// Looks up the error text only for nonzero codes. It clears the trigger flag before
        /// raising the public event, so subscribers already see the camera as not armed.
        /// </summary>
        private void ComObject_CameraTakePictureAsyncFinishedEventHandler(int errorCode)
        {
            Log.Debug("> ComObject_CameraTakePictureAsyncFinishedEventHandler errorCode={0} errorMessage='{1}')", errorCode, (errorCode == 0 ? "" : this.ApplicationGetErrorText(errorCode)));
            IsCameraTriggerEnabled = false;
            InvokeCameraTakePictureAsyncFinished(errorCode);
            Log.Debug("< ComObject_CameraTakePictureAsyncFinishedEventHandler");
        }

        private void InvokeCameraTakePictureAsyncFinished(int errorCode)
        {
            // This second lookup of the same code is served from the error-text cache after the
            // handler's first lookup.
            Log.Debug("> InvokeCameraTakePictureAsyncFinished( errorCode='{0}' errorMessage='{1}')", errorCode, (errorCode==0?"":this.ApplicationGetErrorText(errorCode)));
            var temp = _eventCameraTakePictureAsyncFinished;
            if (temp != null)
            {
                temp(errorCode);
            }
            Log.Debug("< InvokeCameraTakePictureAsyncFinished()");
        }

        #endregion // Camera functions


        #region Code - Analyser Functions

        /// <summary>
        /// The event and result are reset before the start call, so a signal left over from an
        /// earlier decode cannot satisfy the next AnalyseCodeWaitForCompletion.
        /// </summary>
        public void AnalyseCodeStart(string codeSettings)
        {
            Log.Debug("> AnalyseCodeStart( codeSettings='{0}')", codeSettings);
            _eventDecodeCompleted.Reset();
            _decodeResult = -1;
            this.Check(_app.AnalyseBarcode_Start(codeSettings));
            Log.Debug("< AnalyseCodeStart()");
        }

        /// <summary>
        /// Same reset as AnalyseCodeStart. In addition, a start that fails stores the status and
        /// signals the event, so a thread already waiting returns that error number at once instead
        /// of polling.
        /// </summary>
        public void AnalyseCodeStartParameterList(string codeSettings, string[] arrayParameter)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("> AnalyseCodeStartParameterList( codeSettings='{0}', arrayParameter={1})", codeSettings, Utils.LogUtils.FormatArrayForLog(arrayParameter));
            }
            _eventDecodeCompleted.Reset();
            _decodeResult = -1;
            try
            {
                this.Check(_app.AnalyseBarcode_Start_ParameterList(codeSettings, arrayParameter));
            }
            catch (EasyCodeException ex)
            {
                _decodeResult = ex.ErrorNumber;
                _eventDecodeCompleted.Set();
                // The bare throw passes the same EasyCodeException on to the caller after the
                // waiter has been released.
                throw;
            }
            Log.Debug("< AnalyseCodeStartParameterList()");
        }

        public bool AnalyseCodeCheckRunning()
        {
            bool isRunning = true;
            this.Check(_app.AnalyseBarcode_CheckRunning(ref isRunning));
            return isRunning;
        }

        /// <summary>
        /// Waits in 2-second slices for the finished event. Between slices it asks the COM object
        /// whether decoding still runs. If decoding stops without the event arriving, even at the
        /// last look after the running check, the result is taken as 0 (success). Otherwise it
        /// returns the code set by the event handler. There is no overall timeout, so it waits as
        /// long as the analyser keeps reporting that it is running.
        /// </summary>
        public int AnalyseCodeWaitForCompletion()
        {
            Log.Debug("> AnalyseCodeWaitForCompletion()");

            bool result;
            bool isRunning;

            do
            {
                // True means the handler has signalled. For example, with the event arriving at
                // 3.1 s, the first slice times out, the running check returns true, and the second
                // slice returns true at 3.1 s with the handler's code, say 7.
                result = _eventDecodeCompleted.WaitOne(2000);
                if (result)
                {
                    break;
                }
                // A failing running check throws out of the wait through Check.
                isRunning = this.AnalyseCodeCheckRunning();
            }
            while (isRunning);

            // Reaching here without the signal means the loop ended because the analyser was no
            // longer running; an event that came during the running check still counts.
            if (!result && !_eventDecodeCompleted.WaitOne(0))
            {
                // A zero-timeout WaitOne only tests the signal without blocking. The fallback 0
                // applies only when no handler ever set a result.
                _decodeResult = 0;
            }

            Log.Debug("< AnalyseCodeWaitForCompletion() decodeResult={0}", _decodeResult);
            return _decodeResult;
        }

        public void AnalyseCodeStop()
        {
            Log.Debug("> AnalyseCodeStop()");
            this.Check(_app.AnalyseBarcode_Stop());
            Log.Debug("< AnalyseCodeStop()");
        }

        public void AnalyseCodeSaveResult(
            bool asyncPictureSave,
            string description,
            out int rackId
            )
        {
            Log.Debug("> AnalyseCodeSaveResult( asyncPictureSave={0} description='{1}')", asyncPictureSave, description);
            // An out parameter must be assigned before it can be passed by ref to the COM call.
            // The -1 remains if the call does not write an id.
            rackId = -1;

            this.Check(_app.AnalyseBarcode_SaveResult(asyncPictureSave, description, ref rackId));
            Log.Debug("< AnalyseCodeSaveResult out rackId={0}", rackId);
        }

        public void AnalyseCodeExportRackPicture(
            int easyCodeRackId,
            bool saveAsynchron,
            string pictureFileName,
            string pictureFileFormat,
            bool includeAnalyserDrawings,
            bool cropPicture,
            int pictureSizePercent)
        {
            // Passes every argument straight through. easyCodeRackId is the id returned by
            // AnalyseCodeSaveResult.
            this.Check(
                _app.AnalyseBarcode_ExportRackPicture(
                    easyCodeRackId,
                    saveAsynchron,
                    pictureFileName,
                    pictureFileFormat,
                    includeAnalyserDrawings,
                    cropPicture,
                    pictureSizePercent
                    )
                );
        }

        public event AnalyseCodeFinishedEventHandler AnalyseCodeFinished
        {
            add { _eventAnalyseCodeFinished += value; }
            remove { _eventAnalyseCodeFinished -= value; }
        }

        private void ComObject_AnalyseCodeFinishedEventHandler(int errorCode)
        {
            Log.Debug("> ComObject_AnalyseCodeFinishedEventHandler errorCode='{0}' errorMessage='{1}')", errorCode, (errorCode == 0 ? "" : this.ApplicationGetErrorText(errorCode)));
            // The result is stored before Set, so a waiter woken by the event reads this code and
            // not the -1 left by the start.
            _decodeResult = errorCode;
            _eventDecodeCompleted.Set();
            // Public subscribers run on the handler's thread after any waiter has already been
            // released.
            InvokeAnalyseCodeFinished(errorCode);
            Log.Debug("< ComObject_AnalyseCodeFinishedEventHandler()");
        }

        private void InvokeAnalyseCodeFinished(int error)
        {
            Log.Debug("> InvokeAnalyseCodeFinished( errorCode='{0}')", error);
            var temp = _eventAnalyseCodeFinished;
            if (temp != null)
            {
                temp(error);
            }
            Log.Debug("< InvokeAnalyseCodeFinished()");
        }

        #endregion // Code functions


        #region Database Functions

        public void DatabaseGetEasyCodeRack(
            int rackId,
            out DbRecordRack record)
        {
            Log.Debug("> DatabaseGetEasyCodeRack( rackId={0})", rackId);
            // The record is created first so that its fields can be passed by ref, and the COM
            // call fills them in place.
            record = new DbRecordRack();

            this.Check(_app.Database_GetEasyCodeIIRack(
                rackId,
                ref record.PictureFileName,
                ref record.Error,
                ref record.Description)
                );
        }

        public void DatabaseGetEasyCodeGroupIdByRackId(
            int rackId,
            out int[] groupIds)
        {
            Log.Debug("> DatabaseGetEasyCodeGroupIdByRackId( rackId={0})", rackId);
            // An empty object array is handed in by ref and replaced by the COM call with its
            // result array.
            var intArray = Array.CreateInstance(typeof(object), 0);
            this.Check(_app.Database_GetEasyCodeIIGroupID_By_EasyCodeIIRackID(
                rackId,
                ref intArray)
                );
            groupIds = new int[intArray.Length];
            // Array.CopyTo unboxes each element of an object array into the int array, and it
            // throws InvalidCastException if an element is not an int. An empty result gives an
            // empty array.
            intArray.CopyTo(groupIds, 0);
        }

        public void DatabaseGetEasyCodeGroup(
            int groupId,
            out DbRecordGroup group)
        {
            Log.Debug("> DatabaseGetEasyCodeGroup( groupId={0})", groupId);
            group = new DbRecordGroup();

            this.Check(_app.Database_GetEasyCodeIIGroup(
                groupId,
                ref group.Number,
                ref group.Name,
                ref group.Error,
                ref group.Description)
                );
        }

        public void DatabaseGetEasyCodeContainerIdByGroupId(
            int groupId,
            out int[] containerIds)
        {
            Log.Debug("> DatabaseGetEasyCodeContainerIdByGroupId( groupId={0})", groupId);
            // The same ref-array pattern as DatabaseGetEasyCodeGroupIdByRackId, here keyed by
            // group id.
            var intArray = Array.CreateInstance(typeof(object), 0);
            this.Check(_app.Database_GetEasyCodeIIContainerID_By_EasyCodeIIGroupID(
                groupId,
                ref intArray)
                );
            containerIds = new int[intArray.Length];
            intArray.CopyTo(containerIds, 0);
        }

        public void DatabaseGetEasyCodeContainer(
            int containerId,
            out DbRecordContainer record)
        {
            record = new DbRecordContainer();
            this.Check(_app.Database_GetEasyCodeIIContainer(
                containerId,
                ref record.Code,
                ref record.CodeType,
                ref record.PositionNumber,
                ref record.PositionText,
                ref record.Quality,
                ref record.QualityDetails,
                ref record.Error,
                ref record.Description)
                );
        }

        #endregion // Database functions


        #region AnalyseLabwareIdentification Functions

        public void AnalyseLabwareIdentificationStart(string labwareIdentificationSettings)
        {
            Log.Debug("> AnalyseLabwareIdentificationStart( settings='{0}')", labwareIdentificationSettings);
            // No wait handle or result field is reset here, unlike code analysis. Completion is
            // observed only by polling or through the finished event.
            Check(_app.AnalyseLabwareIdentification_Start(labwareIdentificationSettings));
            Log.Debug("< AnalyseLabwareIdentificationStart()");
        }


        public void AnalyseLabwareIdentificationStartParameterList(string labwareIdentificationSettings, string[] arrayParameter)
        {
            Log.Debug("> AnalyseLabwareIdentificationStartParameterList( settings='{0}')", labwareIdentificationSettings);
            this.Check(_app.AnalyseLabwareIdentification_Start_ParameterList(labwareIdentificationSettings, arrayParameter));
            Log.Debug("< AnalyseLabwareIdentificationStartParameterList()");
        }

        public bool AnalyseLabwareIdentificationCheckRunning()
        {
            bool isRunning = true;
            this.Check(_app.AnalyseLabwareIdentification_CheckRunning(ref isRunning));
            return isRunning;
        }

        /// <summary>
        /// Polls every 100 ms with no timeout. It ends when the analyser reports not running or
        /// when a failing status makes Check throw.
        /// </summary>
        public void AnalyseLabwareIdentificationWaitRunning()
        {
            Log.Debug("> AnalyseLabwareIdentificationWaitRunning()");
            while (this.AnalyseLabwareIdentificationCheckRunning())
            {
                Thread.Sleep(100);
            }

            Log.Debug("< AnalyseLabwareIdentificationWaitRunning()");
        }

        public void AnalyseLabwareIdentificationStop()
        {
            Log.Debug("> AnalyseLabwareIdentificationStop()");
            this.Check(_app.AnalyseLabwareIdentification_Stop());
            Log.Debug("< AnalyseLabwareIdentificationStop()");
        }


        public void AnalyseLabwareIdentificationSaveResult(
            bool asyncPictureSave,
            string description,
            out int labwareIdentificationId
            )
        {
            Log.Debug("> AnalyseLabwareIdentificationSaveResult( savePictureAsync={0} description='{1}')", asyncPictureSave, description);
            // Preset because an out parameter must be assigned before it is passed by ref to the
            // COM call.
            labwareIdentificationId = -1;
            this.Check(_app.AnalyseLabwareIdentification_SaveResult(asyncPictureSave, description, ref labwareIdentificationId));
            Log.Debug("< AnalyseLabwareIdentificationSaveResult out labwareIdentificationId={0}", labwareIdentificationId);
        }


        /// <summary>
        /// Get the results of the labware identification.
        /// </summary>
        /// <param name="result"></param>
        /// <seealso cref="EasyCodeParameterList"/>
        public void AnalyseLabwareIdentificationGetResult(out AnalyseLabwareIdentificationResult result)
        {
            Log.Debug("> AnalyseLabwareIdentificationGetResult()");

            result = new AnalyseLabwareIdentificationResult();
            // Both ref arrays start as empty string arrays so that the COM call receives non-null
            // arrays to replace.
            result.ArrayCodeReadingParameter = Array.CreateInstance(typeof(string), 0);

            // interface parameter list
            var arrayInterfaceParameter = Array.CreateInstance(typeof(string), 0);

            this.Check(_app.AnalyseLabwareIdentification_GetResult_ParameterList(ref arrayInterfaceParameter, ref result.ArrayCodeReadingParameter));

            // Each "Name=value" entry is matched by its name. An unknown name is only logged as a
            // warning and its field keeps the default.
            foreach (string parameter in arrayInterfaceParameter)
            {
                // The text before the first '=' selects the field, and the whole entry goes to the
                // parser. For example, "LabwareType.ErrorCode=12" goes to ParseInt for
                // LabwareTypeError. An entry without '=' uses its whole text as the name.
                switch (parameter.Split('=')[0])
                {
                    case "ReferencePosition.Used":
                        EasyCodeParameterList.ParseBool(parameter, ref result.ReferencePositionUsed);
                        break;
                    case "ReferencePosition.Identified":
                        EasyCodeParameterList.ParseBool(parameter, ref result.ReferencePositionIdentified);
                        break;
                    case "ReferencePosition.ErrorCode":
                        EasyCodeParameterList.ParseInt(parameter, ref result.ReferencePositionError);
                        break;
                    case "LabwareType.Used":
                        EasyCodeParameterList.ParseBool(parameter, ref result.LabwareTypeUsed);
                        break;
                    case "LabwareType.Identified":
                        EasyCodeParameterList.ParseBool(parameter, ref result.LabwareTypeIdentified);
                        break;
                    case "LabwareType.ErrorCode":
                        EasyCodeParameterList.ParseInt(parameter, ref result.LabwareTypeError);
                        break;
                    case "LabwareOrientation.Used":
                        EasyCodeParameterList.ParseBool(parameter, ref result.LabwareOrientationUsed);
                        break;
                    case "LabwareOrientation.Identified":
                        EasyCodeParameterList.ParseBool(parameter, ref result.LabwareOrientationIdentified);
                        break;
                    case "LabwareOrientation.ErrorCode":
                        EasyCodeParameterList.ParseInt(parameter, ref result.LabwareOrientationError);
                        break;
                    case "BarCodeReading.Used":
                        EasyCodeParameterList.ParseBool(parameter, ref result.CodeReadingUsed);
                        break;
                    case "BarCodeReading.PositionDirection":
                        EasyCodeParameterList.ParsePositionDirection(parameter, ref result.CodeReadingPositionDirection);
                        break;
                    case "BarCodeReading.SettingsName":
                        EasyCodeParameterList.ParseString(parameter, ref result.CodeReadingSettingsName);
                        break;
                    default:
                        // An unknown name does not fail the call, so new names from the device
                        // only cause warnings.
                        Log.Warn("Unknown parameter '{0}'", parameter);
                        break;
                }
            };

            if (Log.IsDebugEnabled)
            {
                // The log lists identification and code-reading results. The Used flags are parsed
                // but not logged.
                Log.Debug(@"< AnalyseLabwareIdentificationGetResult out AnalyseLabwareIdentificationResult
    referencePositionIdentified    = {0} 
    referencePositionErrorCode     = {1} 
    labwareTypeIdentified          = {2} 
    labwareTypeErrorCode           = {3} 
    labwareOrientationIdentified   = {4} 
    labwareOrientationErrorCode    = {5} 
    codeReadingCodeSettings  = {6} 
    codeReadingPositionDirection= {7} 
    arrayCodeReadingLabwareData = {8} 
",
                    result.ReferencePositionIdentified,
                    result.ReferencePositionError,
                    result.LabwareTypeIdentified,
                    result.LabwareTypeError,
                    result.LabwareOrientationIdentified,
                    result.LabwareOrientationError,
                    result.CodeReadingSettingsName,
                    result.CodeReadingPositionDirection,
                    Utils.LogUtils.FormatArrayForLogLines(result.ArrayCodeReadingParameter));
            }
        }


        #region Async Operation

        public event AnalyseLabwareIdentificationFinishedEventHandler AnalyseLabwareIdentificationFinished
        {
            add { _eventAnalyseLabwareIdentificationFinished += value; }
            remove { _eventAnalyseLabwareIdentificationFinished -= value; }
        }

        /// <summary>
        /// Only forwards the code. Labware identification keeps no wait handle or stored result,
        /// unlike code analysis.
        /// </summary>
        private void ComObject_AnalyseLabwareIdentificationFinishedEventHandler(int errorCode)
        {
            Log.Debug("> ComObject_AnalyseLabwareIdentificationFinishedEventHandler errorCode={0}", errorCode);
            InvokeAnalyseLabwareIdentificationFinished(errorCode);
            Log.Debug("< ComObject_AnalyseLabwareIdentificationFinishedEventHandler");
        }

        private void InvokeAnalyseLabwareIdentificationFinished(int errorCode)
        {
            Log.Debug("> InvokeAnalyseLabwareIdentificationFinished( errorCode='{0}')", errorCode);
            var temp = _eventAnalyseLabwareIdentificationFinished;
            if (temp != null)
            {
                temp(errorCode);
            }
            Log.Debug("< InvokeAnalyseLabwareIdentificationFinished()");
        }
        #endregion

        #endregion // AnalyseLabwareIdentification Functions


        #region Simple Functions
        /// <summary>
        /// Opens the camera, takes a picture, and closes it unless keepCameraOpen is set, also when
        /// the picture fails.
        /// </summary>
        public void EasyStepTakePicture(
            string cameraSettings,
            bool keepCameraOpen)
        {
            Log.Debug("> EasyStepTakePicture( cameraSettings='{0}' keepCameraOpen={1})", cameraSettings, keepCameraOpen);

            // The open happens outside the try, so a failed open throws without a close call.
            this.CameraOpen(cameraSettings);
            try
            {
                this.CameraTakePicture();
            }
            finally
            {
                if (!keepCameraOpen)
                {
                    this.CameraClose();
                }
            }
            Log.Debug("< EasyStepTakePicture()");
        }

        /// <summary>
        /// Chains start, wait and save in that order, because a result can only be saved after the
        /// analysis has finished.
        /// </summary>
        public void EasyStepCodeAnalyse(
            string codeSettings,
            bool savePictureAsync,
            string rackCodeMask,
            string tubeCodeMask,
            string description,
            ref int rackID)
        {
            Log.Debug("> EasyStepCodeAnalyse( codeSettings='{0}' savePictureAsync={1} rackCodeMask='{2}' tubeCodeMask='{3}' description='{4}')",
                codeSettings,
                savePictureAsync,
                rackCodeMask,
                tubeCodeMask,
                description
                );

            this.AnalyseCodeStart(codeSettings);
            // The returned decode code is not checked, so the result is saved whatever the
            // analysis reported.
            this.AnalyseCodeWaitForCompletion();
            // The ref parameter can be passed as out because the callee always assigns it before
            // the call.
            this.AnalyseCodeSaveResult(savePictureAsync, description, out rackID);

            Log.Debug("< EasyStepCodeAnalyse( out rackId={0}=", rackID);
        }
        #endregion // Simple Functions
    }

}
