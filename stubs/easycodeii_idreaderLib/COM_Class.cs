// Stand-in for the reader application's COM object easycodeii_idreaderLib.COM_Class: the camera, the
// barcode decoder, the labware identification and the result database of the code reader device.
//
// Its "picture" is a text file (see StandInPicture): Camera_LoadPicture takes one; the camera's take-picture
// calls grab the file named by the environment variable EasyCodeII_CameraPicture (the scene in front of the
// camera). While the camera is armed for its trigger, creating the file named by the environment variable
// EasyCodeII_TriggerButton pushes its trigger button. Decoding reads the codes that the picture lists, for the
// groups and positions that the code settings file Settings\Barcode\<name>.barcodesettings.xml under the program
// path defines (Group elements with Name, Positions, Columns for "A1" position texts, Optional when an empty
// position is no rack error); a position with no code in the picture reads as a failed read. The program path is
// the EasyCodeII folder beside this assembly. Every call returns 0 or one of the error numbers of Application_GetErrorText.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace easycodeii_idreaderLib
{
    /// <summary>
    /// Keeps all device state in memory, with one lock object guarding the flags that both the
    /// caller's thread and the background tasks change. Asynchronous grabs, barcode analyses and
    /// labware identifications each run on a Task.Run task and report their end through their
    /// finished event; a grab ends through FinishGrab, so its event fires at most once per armed or
    /// started grab. A barcode result waits until AnalyseBarcode_SaveResult numbers the rack, its
    /// groups and its containers from one shared counter, and only then do the Database calls find
    /// them.
    /// </summary>
    public class COM_Class
    {
        /// <summary>
        /// Names the picture file the camera grabs.
        /// </summary>
        public const string CameraPictureVariable = "EasyCodeII_CameraPicture";

        /// <summary>
        /// Names the file whose appearing pushes the camera's trigger button.
        /// </summary>
        const string TriggerButtonVariable = "EasyCodeII_TriggerButton";

        const string Version = "2.0.0";

        const int ErrGeneral = 3;
        const int ErrCameraNotOpen = 12;
        const int ErrGrabPicture = 14;
        const int ErrGrabAborted = 17;
        const int ErrTriggerNotActivated = 19;
        const int ErrNoPicture = 20;
        const int ErrPictureFile = 21;
        const int ErrBarcodeAborted = 100;
        const int ErrMoreThanOneCode = 103;
        const int ErrMaskMismatch = 105;
        const int ErrNoCodeDetected = 106;
        const int ErrCodeSettings = 110;
        const int ErrBusy = 111;
        const int ErrNoResult = 112;
        const int ErrNoRecord = 113;
        const int ErrLabwareAborted = 200;
        const int ErrLabwareSettings = 201;

        static readonly Dictionary<int, string> ErrorTexts = new Dictionary<int, string>
        {
            { ErrGeneral, "General application error" },
            { ErrCameraNotOpen, "Camera is not open" },
            { ErrGrabPicture, "Failed to grab a camera picture" },
            { ErrGrabAborted, "Grabbing the camera picture was aborted" },
            { ErrTriggerNotActivated, "External camera trigger is not activated" },
            { ErrNoPicture, "No picture available" },
            { ErrPictureFile, "Failed to read or write the picture file" },
            { ErrBarcodeAborted, "Barcode analysis aborted" },
            { ErrMoreThanOneCode, "More than one code found" },
            { 104, "No code decoded" },
            { ErrMaskMismatch, "Code does not match the code mask" },
            { ErrNoCodeDetected, "No code detected" },
            { 107, "No readable characters" },
            { ErrCodeSettings, "Code settings not found" },
            { ErrBusy, "Analysis is already running" },
            { ErrNoResult, "No analysis result to save" },
            { ErrNoRecord, "Database record not found" },
            { ErrLabwareAborted, "Labware identification aborted" },
            { ErrLabwareSettings, "Labware identification settings not found" },
        };

        public event ICOM_ClassEvents_AnalyseBarcode_FinishedEventHandler AnalyseBarcode_Finished;
        public event ICOM_ClassEvents_AnalyseLabwareIdentification_FinishedEventHandler AnalyseLabwareIdentification_Finished;
        public event ICOM_ClassEvents_Camera_TakePictureAsynchronous_FinishedEventHandler Camera_TakePictureAsynchronous_Finished;

        readonly object _lock = new object();
        readonly string _programPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(COM_Class).Assembly.CodeBase).LocalPath), "EasyCodeII");

        bool _guiVisible;
        bool _cameraOpen;
        bool _grabRunning;
        bool _triggerArmed;
        StandInPicture _picture;

        bool _barcodeRunning;
        bool _barcodeStop;
        RackResult _barcodeResult;

        bool _labwareRunning;
        bool _labwareStop;
        string[] _labwareInterfaceParameter;
        string[] _labwareCodeReadingParameter;
        int _lastLabwareId;

        int _lastId;
        readonly Dictionary<int, RackResult> _racks = new Dictionary<int, RackResult>();
        readonly Dictionary<int, GroupResult> _groups = new Dictionary<int, GroupResult>();
        readonly Dictionary<int, ContainerResult> _containers = new Dictionary<int, ContainerResult>();

        #region Application

        public int Application_GetErrorText(int errorNumber, ref string errorText)
        {
            string text;
            errorText = ErrorTexts.TryGetValue(errorNumber, out text) ? text : "Unknown error";
            return 0;
        }

        public int Application_Get_ProgrammPath(ref string programPath)
        {
            programPath = _programPath;
            return 0;
        }

        public int Application_GetStartError(ref int startError)
        {
            startError = Directory.Exists(_programPath) ? 0 : ErrGeneral;
            return 0;
        }

        public int Application_IsRunning(ref bool isRunning)
        {
            isRunning = true;
            return 0;
        }

        public int Application_GetVersion(ref string version)
        {
            version = Version;
            return 0;
        }

        public int ApplicationSettings_Get_DatabasePicturePath(ref string databasePicturePath)
        {
            databasePicturePath = Path.Combine(Path.GetTempPath(), "EasyCodeII", "Pictures");
            return 0;
        }

        #endregion

        #region GUI

        public int GUI_Show(int windowShowMode)
        {
            _guiVisible = true;
            return 0;
        }

        public int GUI_Hide()
        {
            _guiVisible = false;
            return 0;
        }

        public int GUI_IsVisible(ref bool isVisible)
        {
            isVisible = _guiVisible;
            return 0;
        }

        #endregion

        #region Camera

        /// <summary>
        /// Opening discards an armed trigger.
        /// </summary>
        public int Camera_Open(string cameraSettings)
        {
            lock (_lock)
            {
                _cameraOpen = true;
                if (_triggerArmed)
                    _grabRunning = false;
                _triggerArmed = false;
            }
            return 0;
        }

        public int Camera_IsOpen(ref bool isOpen)
        {
            isOpen = _cameraOpen;
            return 0;
        }

        public int Camera_Close()
        {
            Camera_TakePictureAsynchronous_Abort();
            _cameraOpen = false;
            return 0;
        }

        public int Camera_TakePicture()
        {
            if (!_cameraOpen)
                return ErrCameraNotOpen;
            return Grab();
        }

        public int Camera_TakePictureAsynchronous()
        {
            lock (_lock)
            {
                if (!_cameraOpen)
                    return ErrCameraNotOpen;
                _grabRunning = true;
                // An immediate picture takes the place of an armed trigger.
                _triggerArmed = false;
            }
            Task.Run(() => FinishGrab(Grab()));
            return 0;
        }

        /// <summary>
        /// Arms the camera: the picture is grabbed when the trigger is pushed, by software or by the button
        /// (the file named by TriggerButtonVariable appearing; it is deleted).
        /// </summary>
        public int Camera_TakePictureAsynchronous_Triggered()
        {
            lock (_lock)
            {
                if (!_cameraOpen)
                    return ErrCameraNotOpen;
                _triggerArmed = true;
                _grabRunning = true;
            }
            string buttonPath = Environment.GetEnvironmentVariable(TriggerButtonVariable);
            if (!string.IsNullOrEmpty(buttonPath))
                Task.Run(() =>
                {
                    while (_triggerArmed && !File.Exists(buttonPath))
                        Thread.Sleep(100);
                    if (_triggerArmed)
                    {
                        File.Delete(buttonPath);
                        Camera_TakePictureAsynchronous_SoftwareTrigger();
                    }
                });
            return 0;
        }

        public int Camera_TakePictureAsynchronous_SoftwareTrigger()
        {
            lock (_lock)
            {
                if (!_triggerArmed)
                    return ErrTriggerNotActivated;
                _triggerArmed = false;
            }
            Task.Run(() => FinishGrab(Grab()));
            return 0;
        }

        /// <summary>
        /// Ends an armed or running grab; the finished event reports it as aborted.
        /// </summary>
        public int Camera_TakePictureAsynchronous_Abort()
        {
            lock (_lock)
            {
                if (!_grabRunning)
                    return 0;
                _triggerArmed = false;
            }
            FinishGrab(ErrGrabAborted);
            return 0;
        }

        public int Camera_CheckPictureAsynchronousFinish(ref bool isFinished)
        {
            isFinished = !_grabRunning;
            return 0;
        }

        public int Camera_SetOutputPortFlash(bool flashOn)
        {
            return _cameraOpen ? 0 : ErrCameraNotOpen;
        }

        public int Camera_SetOutputPortGPIO1(bool state)
        {
            return _cameraOpen ? 0 : ErrCameraNotOpen;
        }

        public int Camera_SetOutputPortGPIO2(bool state)
        {
            return _cameraOpen ? 0 : ErrCameraNotOpen;
        }

        public int Camera_LoadPicture(string filePath)
        {
            StandInPicture picture;
            int error = StandInPicture.Load(filePath, out picture);
            if (error == 0)
                _picture = picture;
            return error;
        }

        /// <summary>
        /// Writes the current picture to the file; the format and size do not change a stand-in picture.
        /// </summary>
        public int Camera_SavePicture(string filePath, string pictureFormat, int pictureSizePct)
        {
            var picture = _picture;
            if (picture == null)
                return ErrNoPicture;
            return picture.Save(filePath);
        }

        int Grab()
        {
            string filePath = Environment.GetEnvironmentVariable(CameraPictureVariable);
            StandInPicture picture;
            if (string.IsNullOrEmpty(filePath) || StandInPicture.Load(filePath, out picture) != 0)
                return ErrGrabPicture;
            _picture = picture;
            return 0;
        }

        /// <summary>
        /// Ends the running grab once and raises the finished event with its result.
        /// </summary>
        void FinishGrab(int error)
        {
            lock (_lock)
            {
                if (!_grabRunning)
                    return;
                _grabRunning = false;
            }
            Camera_TakePictureAsynchronous_Finished?.Invoke(error);
        }

        #endregion

        #region Barcode analysis

        public int AnalyseBarcode_Start(string codeSettings)
        {
            return AnalyseBarcode_Start_ParameterList(codeSettings, new string[0]);
        }

        public int AnalyseBarcode_Start_ParameterList(string codeSettings, Array arrayParameter)
        {
            var picture = _picture;
            if (picture == null)
                return ErrNoPicture;
            var settingsFile = Path.Combine(_programPath, "Settings", "Barcode", codeSettings + ".barcodesettings.xml");
            if (!File.Exists(settingsFile))
                return ErrCodeSettings;
            var parameters = arrayParameter.Cast<string>().ToList();
            lock (_lock)
            {
                if (_barcodeRunning)
                    return ErrBusy;
                _barcodeRunning = true;
                _barcodeStop = false;
                _barcodeResult = null;
            }
            Task.Run(() =>
            {
                RackResult result = Decode(picture, XElement.Load(settingsFile), parameters);
                int error;
                lock (_lock)
                {
                    error = _barcodeStop ? ErrBarcodeAborted : 0;
                    _barcodeResult = _barcodeStop ? null : result;
                    _barcodeRunning = false;
                }
                AnalyseBarcode_Finished?.Invoke(error);
            });
            return 0;
        }

        public int AnalyseBarcode_CheckRunning(ref bool isRunning)
        {
            isRunning = _barcodeRunning;
            return 0;
        }

        public int AnalyseBarcode_Stop()
        {
            lock (_lock)
            {
                _barcodeStop = _barcodeRunning;
            }
            return 0;
        }

        /// <summary>
        /// Stores the last analysis result in the database, with a copy of its picture in the database picture folder.
        /// </summary>
        public int AnalyseBarcode_SaveResult(bool asyncPictureSave, string description, ref int rackId)
        {
            lock (_lock)
            {
                var rack = _barcodeResult;
                if (rack == null)
                    return ErrNoResult;
                _barcodeResult = null;
                rack.Id = ++_lastId;
                rack.Description = description;
                _racks[rack.Id] = rack;
                foreach (var group in rack.Groups)
                {
                    group.Id = ++_lastId;
                    _groups[group.Id] = group;
                    foreach (var container in group.Containers)
                    {
                        container.Id = ++_lastId;
                        container.Description = description;
                        _containers[container.Id] = container;
                    }
                }
                string pictureDir = null;
                ApplicationSettings_Get_DatabasePicturePath(ref pictureDir);
                Directory.CreateDirectory(pictureDir);
                rack.PictureFileName = Path.Combine(pictureDir, "Rack" + rack.Id + StandInPicture.Extension);
                rackId = rack.Id;
                return rack.Picture.Save(rack.PictureFileName);
            }
        }

        public int AnalyseBarcode_ExportRackPicture(int rackId, bool saveAsynchron, string pictureFileName, string pictureFileFormat,
            bool includeAnalyserDrawings, bool cropPicture, int pictureSizePercent)
        {
            RackResult rack;
            if (!_racks.TryGetValue(rackId, out rack))
                return ErrNoRecord;
            return rack.Picture.Save(pictureFileName);
        }

        /// <summary>
        /// Reads every position of the active groups from the picture. Parameters used: "[group].Activated=yes|no",
        /// "[group].Barcode.Mask=regex" (a code must match one mask of its group) and
        /// "[Tubes].Labware.PositionDirection=RightToLeft" (the rack is turned: position 1 is the last one seen).
        /// </summary>
        static RackResult Decode(StandInPicture picture, XElement settings, List<string> parameters)
        {
            var rack = new RackResult { Picture = picture };
            int number = 0;
            foreach (var xGroup in settings.Elements("Group"))
            {
                number++;
                string name = (string)xGroup.Attribute("Name");
                string prefix = "[" + name + "].";
                string activated = parameters.LastOrDefault(p => p.StartsWith(prefix + "Activated="));
                if (activated != null && !activated.EndsWith("=yes"))
                    continue;
                var masks = parameters.Where(p => p.StartsWith(prefix + "Barcode.Mask="))
                    .Select(p => p.Substring((prefix + "Barcode.Mask=").Length)).ToList();
                bool turned = parameters.Contains(prefix + "Labware.PositionDirection=RightToLeft");
                int positions = (int?)xGroup.Attribute("Positions") ?? 1;
                int columns = (int?)xGroup.Attribute("Columns") ?? 0;
                bool optional = (bool?)xGroup.Attribute("Optional") ?? false;

                var group = new GroupResult { Number = number, Name = name };
                for (int position = 1; position <= positions; position++)
                {
                    int seenPosition = turned ? positions + 1 - position : position;
                    var codes = picture.Codes.Where(c => c.Group == name && c.Position == seenPosition && c.Code != "").ToList();
                    var container = new ContainerResult
                    {
                        PositionNumber = position,
                        PositionText = columns > 0 ? (char)('A' + (position - 1) / columns) + ((position - 1) % columns + 1).ToString() : position.ToString(),
                    };
                    if (codes.Count == 0)
                    {
                        container.Error = ErrNoCodeDetected;
                    }
                    else
                    {
                        container.Code = codes[0].Code;
                        container.CodeType = codes[0].CodeType;
                        container.Quality = 100;
                        if (codes.Count > 1)
                            container.Error = ErrMoreThanOneCode;
                        else if (masks.Count > 0 && !masks.Any(m => Regex.IsMatch(container.Code, m)))
                            container.Error = ErrMaskMismatch;
                    }
                    if (rack.Error == 0 && !(optional && codes.Count == 0))
                        rack.Error = container.Error;
                    group.Containers.Add(container);
                }
                if (group.Containers.Any(c => c.Error != 0))
                    group.Error = group.Containers.First(c => c.Error != 0).Error;
                rack.Groups.Add(group);
            }
            return rack;
        }

        #endregion

        #region Database

        public int Database_GetEasyCodeIIRack(int rackId, ref string pictureFileName, ref int error, ref string description)
        {
            RackResult rack;
            if (!_racks.TryGetValue(rackId, out rack))
                return ErrNoRecord;
            pictureFileName = rack.PictureFileName;
            error = rack.Error;
            description = rack.Description;
            return 0;
        }

        public int Database_GetEasyCodeIIGroupID_By_EasyCodeIIRackID(int rackId, ref Array groupIds)
        {
            RackResult rack;
            if (!_racks.TryGetValue(rackId, out rack))
                return ErrNoRecord;
            groupIds = rack.Groups.Select(g => (object)g.Id).ToArray();
            return 0;
        }

        public int Database_GetEasyCodeIIGroup(int groupId, ref int number, ref string name, ref int error, ref string description)
        {
            GroupResult group;
            if (!_groups.TryGetValue(groupId, out group))
                return ErrNoRecord;
            number = group.Number;
            name = group.Name;
            error = group.Error;
            description = "";
            return 0;
        }

        public int Database_GetEasyCodeIIContainerID_By_EasyCodeIIGroupID(int groupId, ref Array containerIds)
        {
            GroupResult group;
            if (!_groups.TryGetValue(groupId, out group))
                return ErrNoRecord;
            containerIds = group.Containers.Select(c => (object)c.Id).ToArray();
            return 0;
        }

        public int Database_GetEasyCodeIIContainer(int containerId, ref string code, ref string codeType, ref int positionNumber,
            ref string positionText, ref int quality, ref string qualityDetails, ref int error, ref string description)
        {
            ContainerResult container;
            if (!_containers.TryGetValue(containerId, out container))
                return ErrNoRecord;
            code = container.Code;
            codeType = container.CodeType;
            positionNumber = container.PositionNumber;
            positionText = container.PositionText;
            quality = container.Quality;
            qualityDetails = "";
            error = container.Error;
            description = container.Description;
            return 0;
        }

        #endregion

        #region Labware identification

        public int AnalyseLabwareIdentification_Start(string labwareIdentificationSettings)
        {
            return AnalyseLabwareIdentification_Start_ParameterList(labwareIdentificationSettings, new string[0]);
        }

        /// <summary>
        /// Identifies the labware the picture names ("Labware;settings;direction" line) against the settings
        /// file Settings\LabwareIdentification\&lt;name&gt;.labwareidentificationsettings.xml, whose CodeSettings
        /// attribute names the code settings for the identified labware.
        /// </summary>
        public int AnalyseLabwareIdentification_Start_ParameterList(string labwareIdentificationSettings, Array arrayParameter)
        {
            var picture = _picture;
            if (picture == null)
                return ErrNoPicture;
            var settingsFile = Path.Combine(_programPath, "Settings", "LabwareIdentification",
                labwareIdentificationSettings + ".labwareidentificationsettings.xml");
            if (!File.Exists(settingsFile))
                return ErrLabwareSettings;
            lock (_lock)
            {
                if (_labwareRunning)
                    return ErrBusy;
                _labwareRunning = true;
                _labwareStop = false;
            }
            Task.Run(() =>
            {
                string codeSettings = (string)XElement.Load(settingsFile).Attribute("CodeSettings") ?? "";
                bool identified = string.Equals(picture.Labware, labwareIdentificationSettings, StringComparison.OrdinalIgnoreCase);
                string direction = identified && picture.LabwareDirection != "" ? picture.LabwareDirection : "Unchanged";
                int error;
                lock (_lock)
                {
                    _labwareInterfaceParameter = new[]
                    {
                        "ReferencePosition.Used=no",
                        "LabwareType.Used=yes",
                        "LabwareType.Identified=" + (identified ? "yes" : "no"),
                        "LabwareType.ErrorCode=0",
                        "LabwareOrientation.Used=yes",
                        "LabwareOrientation.Identified=" + (direction != "Unchanged" ? "yes" : "no"),
                        "LabwareOrientation.ErrorCode=0",
                        "BarCodeReading.Used=yes",
                        "BarCodeReading.PositionDirection=" + direction,
                        "BarCodeReading.SettingsName=" + codeSettings,
                    };
                    _labwareCodeReadingParameter = new[] { "[Tubes].Labware.PositionDirection=" + direction };
                    error = _labwareStop ? ErrLabwareAborted : 0;
                    _labwareRunning = false;
                }
                AnalyseLabwareIdentification_Finished?.Invoke(error);
            });
            return 0;
        }

        public int AnalyseLabwareIdentification_CheckRunning(ref bool isRunning)
        {
            isRunning = _labwareRunning;
            return 0;
        }

        public int AnalyseLabwareIdentification_Stop()
        {
            lock (_lock)
            {
                _labwareStop = _labwareRunning;
            }
            return 0;
        }

        public int AnalyseLabwareIdentification_SaveResult(bool asyncPictureSave, string description, ref int labwareIdentificationId)
        {
            if (_labwareInterfaceParameter == null)
                return ErrNoResult;
            labwareIdentificationId = Interlocked.Increment(ref _lastLabwareId);
            return 0;
        }

        public int AnalyseLabwareIdentification_GetResult_ParameterList(ref Array arrayInterfaceParameter, ref Array arrayCodeReadingParameter)
        {
            if (_labwareInterfaceParameter == null)
                return ErrNoResult;
            arrayInterfaceParameter = (string[])_labwareInterfaceParameter.Clone();
            arrayCodeReadingParameter = (string[])_labwareCodeReadingParameter.Clone();
            return 0;
        }

        #endregion

        class RackResult
        {
            public int Id;
            public StandInPicture Picture;
            public string PictureFileName;
            public string Description;
            public int Error;
            public List<GroupResult> Groups = new List<GroupResult>();
        }

        class GroupResult
        {
            public int Id;
            public int Number;
            public string Name;
            public int Error;
            public List<ContainerResult> Containers = new List<ContainerResult>();
        }

        class ContainerResult
        {
            public int Id;
            public string Code = "";
            public string CodeType = "";
            public int PositionNumber;
            public string PositionText;
            public int Quality;
            public int Error;
            public string Description;
        }
    }
}
