/*
 * Exposes a code-reading camera as a set of SiLA command callbacks, each marked by attribute as
 * required, optional or custom and as synchronous or asynchronous. The commands share state on the
 * instance: the controller taken in the asynchronous Initialize, a profile, a trigger mode and a
 * code mask list set by SetParameters and used by ReadCode and ReadMultipleCodes, while
 * IDR_RunProfile takes all of these from its own arguments. Every failing step records a code and
 * message in the pending-error fields, and SetReturnValue copies a nonzero code into the context
 * and clears it at the end of each asynchronous command. Results go back as an XmlDocument whose
 * ParameterSet holds Parameter nodes built by CreateParameterNode, and SetParameters reads the
 * same shape back through ExtractXMLData and the value getters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

using NLog;

using Quasavel.SiLA.ServiceProvider;
using SiLACommon = Quasavel.SiLA.Common;

using Quasavel.CodeReader.Core;
using Quasavel.CodeReader.Data.Utils;
using Quasavel.CodeReader.Data;

namespace Quasavel.TELLEZA.Sila.Drivers
{
    /// <summary>
    /// Quasavel LabElite ID Reader Driver
    /// </summary>
    [SiLAServiceProviderPluginClass()]
    public class RenbeTorPlugin
    {
        /// <summary>
        /// Per-class NLog logger; each command logs a line starting with "&gt;" on entry and "&lt;"
        /// on exit, the exit line carrying the pending error code and message.
        /// </summary>
        private NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Values arrive as strings and are parsed with Enum.TryParse, which is case-sensitive and
        /// accepts either a member name or an integer string, so "1" parses as Immediate and "5"
        /// parses to a value that is neither member.
        /// </summary>
        internal enum CameraTriggerMode
        {
            TriggerButton = 0,
            /// <summary>
            /// In the read commands Immediate maps to PictureSource.ImmediateAnalyse, and any other
            /// value, TriggerButton included, maps to PictureSource.WaitForAnalyse.
            /// </summary>
            Immediate = 1
        };
        
        /// <summary>
        /// Null until the asynchronous Initialize assigns Controller.Instance. Reset checks for
        /// null, while the other device commands call it directly inside their try blocks, so
        /// before Initialize the resulting exception is reported as code 1000.
        /// </summary>
        private Controller _objController;
        /// <summary>
        /// Pending error code, 0 meaning no error. Codes set in this class are 10 for parameter XML
        /// problems, -11 and -12 in the value getters, 1000 for exceptions caught in commands, and
        /// the controller's StartError in Initialize.
        /// </summary>
        private int _iErrorCode;
        /// <summary>
        /// Message that goes with the pending code; SetReturnValue copies it to the context
        /// together with the code and then empties it.
        /// </summary>
        private string _strErrorMessage;

        /// <summary>
        /// Loaded only by SetParameters through its Profile parameter. ReadCode and
        /// ReadMultipleCodes refuse to run while it is null; IDR_RunProfile loads its own profile
        /// and neither reads nor changes this one.
        /// </summary>
        private ReaderProfile _profile;
        /// <summary>
        /// Starts as Immediate and is replaced only when SetParameters gets a CameraTriggerMode
        /// value that parses.
        /// </summary>
        private CameraTriggerMode _cameraTriggerMode = CameraTriggerMode.Immediate;
        /// <summary>
        /// Each entry is a "GroupName=Mask" string stored as given. SetParameters swaps in a whole
        /// new list, and the read commands split each entry again at its first '='.
        /// </summary>
        private List<string> _codeMaskList = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RenbeTorPlugin"/> class.
        /// </summary>
        public RenbeTorPlugin()
            : base()
        {}

        #region Class constructor/destructor

        #endregion
        #region 4.2.2 Driver Class required commands

            #region 4.2.2.1	Abort

        /// <summary>
        /// 4.2.2.1.1	Description
        /// This command aborts asynchronous execution specified by a sila_request_id.
        /// 
        /// 4.2.2.1.2	States
        /// 4.2.2.1.2.1	InUse
        /// 4.2.2.1.2.2	Preconditions
        /// 4.2.2.1.2.3	Observables
        /// 
        /// 4.2.2.1.3	Command parameters
        /// None
        /// 
        /// 4.2.2.1.3	Command intermediate parameters
        /// None
        /// 
        /// 4.2.2.1.4	Command responses
        /// None
        /// 
        /// 4.2.2.1.5	Error codes
        /// </summary>
        /// <param name="silaContext"></param>
        [SiLACommandCallback(
            CommandSet.required,
            CallbackType.asynchronous)]
        public void Abort(AsyncCallbackSiLAContext silaContext)
        {
            // Abort takes no parameters beyond the context; the request and lock ids are logged
            // only for tracing.
            Log.Debug("> Abort requestId={0} lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);
            // In simulation mode the command only sleeps 3000 ms on the calling thread and returns
            // before SetReturnValue, so any pending error stays recorded for the next command.
            if (silaContext.StateMachineInfo.IsSimulationMode)
            {
                Delay(3000);
                Log.Debug("< Abort");
                return;
            }

            // Outside simulation mode the command reports whatever error is pending and clears it.
            Log.Debug("< Abort ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
        #endregion // END 4.2.2.1 Abort

        #region 4.2.2.2 GetDeviceIdentification
        /// <summary>
        /// 4.2.2.2.1	Description
        /// This command returns the Device Class and information about the manufacturer as well as current firmware version.
        /// 
        /// 4.2.2.1.2	States
        /// 4.2.2.2.2.1	InUse
        /// 4.2.2.2.2.2	Preconditions
        /// 4.2.2.2.2.3	Observables
        /// 
        /// 4.2.2.2.3	Command parameters
        /// None
        /// 
        /// 4.2.2.2.3	Command intermediate parameters
        /// None
        /// 
        /// 4.2.2.2.4	Command responses
        /// 
        /// 4.2.2.2.5	Error codes
        /// </summary>
        /// <param name="silaContext"></param>
        /// <param name="deviceDescription"> Device description structure </param>
        [SiLACommandCallback(
            CommandSet.required,
            CallbackType.synchronous)]
        public void GetDeviceIdentification(SyncCallbackSiLAContext silaContext, SiLACommon.DeviceIdentification deviceDescription)
        {   
            // Fills the caller-supplied structure with fixed values; nothing is read from the
            // device or the controller.
            Log.Debug("> GetDeviceIdentification requestId={0} lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);
            deviceDescription.SiLADeviceClass = 14;
            deviceDescription.SiLADeviceClassVersion = "1.0";
            deviceDescription.DeviceManufacturer = "Example Devices Ltd.";
            deviceDescription.DeviceName = "Quasavel LabElite ID Reader";
            deviceDescription.DeviceFirmwareVersion = "1.0.3";
            deviceDescription.DeviceSerialNumber = "00";

            // The synchronous context cannot be passed to SetReturnValue, which takes only an
            // asynchronous context, so a pending error is logged here but neither reported nor
            // cleared.
            Log.Debug("< GetDeviceIdentification ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
        }
        #endregion // END 4.2.2.2 GetDeviceIdentification

        #region 4.2.2.3 Initialize Synchronous

        /// <summary>
        /// 4.2.2.3.1	Description
        /// This command signals the gateway that the locking feature is over. Actions that require locking shall be performed after calling this command.
        /// 
        /// 4.2.2.3.2	States
        /// 4.2.2.3.2.1	Device is in state InUse after commands returns.
        /// 4.2.2.3.2.2	Preconditions
        /// 4.2.2.3.2.3	Observables
        /// 
        /// 4.2.2.3.3	Command parameters
        /// None
        /// 
        /// 4.2.2.3.4	Command intermediate parameters
        /// None
        /// 
        /// 4.2.2.3.5	Command responses
        /// None
        /// 
        /// 4.2.2.3.6	Error codes
        /// </summary>
        /// <param name="silaContext"></param>
        [SiLACommandCallback(
            CommandSet.required,
            CallbackType.synchronous)]
        public void Initialize(SyncCallbackSiLAContext silaContext)
        {
            // This has to be the duration for the async command
            // Calculate the duration, the plugin must calculate
            // how long the operation will take
            if (silaContext.StateMachineInfo.IsSimulationMode)
                silaContext.Duration = SiLACommon.Duration.FromSeconds(5);
            else
                silaContext.Duration = SiLACommon.Duration.FromSeconds(10);
        }
        #endregion
        #region 4.2.2.3 Initialize Asynchronous
        /// <summary>
        /// Asynchronous half of Initialize. The synchronous overload above only declares the
        /// expected duration, 5 s in simulation and 10 s otherwise, and this overload does the
        /// actual start.
        /// </summary>
        [SiLACommandCallback(
            CommandSet.required,
            CallbackType.asynchronous)]
        public void Initialize(AsyncCallbackSiLAContext silaContext)
        {
            Log.Debug("> Initialize requestId={0} lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);

            // Controller.Instance provides the shared controller, and CheckStartError signals a
            // failed start by throwing. The catch then turns the controller's StartError into the
            // pending code and looks up its text with GetErrorMessage.
            try
            {
                _objController = Controller.Instance;
                _objController.CheckStartError();
            }
            catch
            {
                // Only the controller's own code is used here, not the exception, so the reported
                // message is the controller's text for that code.
                _iErrorCode = _objController.StartError;
                _strErrorMessage = _objController.GetErrorMessage(_iErrorCode);
            }
            // A successful start leaves the pending code at 0, so SetReturnValue writes nothing
            // into the context.
            Log.Debug("< Initialize ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }

            #endregion // END 4.2.2.3 Initialize

            #region 4.2.2.4	Reset
            #region 4.2.2.4.1	Description
        /// <summary>
        /// This command reinitializes the device.
        /// The reinitialization may involve a number of operations. 
        /// The exact context and meaning of this command depends on the device class, and it is up to the device driver implementation
        /// to define the necessary steps to shut down, and reinitialize the device as defined by the target implementation version of the device class.
        /// For example, a Microtiter Plate Stacker might release any currently held tower position, and put itself in initialized mode again.
        /// This command usually performs a (partial) re-initialization of the device.
        /// Calling this command might involve moving device tools or other device functionality.
        /// Examples:
        /// Empty the ID reader from a currently placed labware, close the camera after a measurement.
        /// It is assumed that general finalization of the device, i.e. torch off in case of a laser device is not performed by this command.
        /// 
        /// 4.2.2.4.2	States
        /// Device is in state idle after command returns.
        /// 4.2.2.4.2.1	Preconditions
        /// 4.2.2.4.2.2	Observables
        /// 
        /// 4.2.2.4.3	Command parameters
        /// None
        /// 
        /// 4.2.2.4.3	Command intermediate parameters
        /// None
        /// 
        /// 4.2.2.4.4	Command responses
        /// None
        /// 
        /// 4.2.2.4.5	Error codes
        /// </summary>
        /// <param name="silaContext"></param>
        #region Asynchronous
        #endregion

        [SiLACommandCallback(
            CommandSet.required,
            CallbackType.asynchronous)]
        public void Reset(AsyncCallbackSiLAContext silaContext)
        {
            // Reset logs the request and lock ids of the calling context.
            Log.Debug("> Reset requestId={0} lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);
            // Simulation mode only waits 3000 ms and returns without touching the camera or the
            // pending error.
            if (silaContext.StateMachineInfo.IsSimulationMode)
            {
                Delay(3000);
                Log.Debug("< Reset");
                return;
            }
            
            // The camera is closed only when three conditions hold: the executing assembly is not
            // named "IDReader", Initialize has set a controller, and that controller reports a
            // connected camera. Inside an assembly named IDReader, Reset therefore leaves the
            // camera open.
            if ((Assembly.GetExecutingAssembly().GetName().Name != "IDReader")
                && (_objController != null) && _objController.IsCameraConnected)
            {
                _objController.CloseCamera();
            }

            // No step of Reset sets an error, so only an error left by an earlier command is
            // reported here.
            Log.Debug("< Reset ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
                #endregion // END 4.2.2.4.2 Asynchronous
            #endregion // END 4.2.2.4 Reset

        #endregion // END 4.2.2 Driver Class required commands

        #region  4.2.3 Driver Class optional commands
        #region 4.2.3.1 Delay
            #region Asynchronous

        /// <summary>
        /// 4.2.3.1.1	Description
        /// Defines a delay of the specified number of seconds.
        /// 
        /// 4.2.3.1.2	States
        /// 4.2.3.1.2.1	InUse
        /// 4.2.3.1.2.2	Preconditions
        /// 4.2.3.1.2.3	Observables
        /// 
        /// 4.2.3.1.3	Command parameters
        /// 
        /// 4.2.3.1.4	Command intermediate parameters
        /// 
        /// 4.2.3.1.5	Command responses
        /// 
        /// 4.2.3.1.6	Error codes
        /// </summary>
        /// <param name="silaContext"></param>
        /// <param name="duration"> The time to wait </param>
        [SiLACommandCallback(
            CommandSet.optional,
            CallbackType.asynchronous)]
        public void Delay(AsyncCallbackSiLAContext silaContext, string duration)
        {
            // The duration arrives as an XML Schema duration string, not as a number of seconds.
            Log.Debug("> Delay requestId={0} lockId='{1}' duration {2}", silaContext.CurrentRequestId, silaContext.CurrentLockId, duration);
            // XmlConvert.ToTimeSpan parses xs:duration text, for example "PT1M30S" gives 90
            // seconds. Malformed text throws a FormatException, which is not caught in this
            // method.
            TimeSpan span = XmlConvert.ToTimeSpan(duration);
            // The cast truncates fractional milliseconds, so "PT0.5005S" gives 500.5 ms and a
            // sleep of 500 ms on the calling thread.
            Delay((int)span.TotalMilliseconds);
            Log.Debug("< Delay ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
            #endregion
        #endregion // 4.2.3.1 Delay

        #region 4.2.3.2 GetParameters
        /// <summary>
        /// Get the parameters of this instance of a Device class.
        /// </summary>
        [SiLACommandCallback(
            CommandSet.optional,
            CallbackType.asynchronous)]
        public void GetParameters(AsyncCallbackSiLAContext silaContext)
        {
            // GetParameters reports the current profile, trigger mode and code masks in the same
            // XML shape that SetParameters reads.
            Log.Debug("> GetParameters requestId={0} lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);
            
            // Reports only the profile's file name without extension, for example a profile loaded
            // from "D:\data\Rack96.prf" gives "Rack96". It is an empty string when no profile is
            // loaded or its path is empty.
            string profileName = (_profile == null) 
                ? "" : (string.IsNullOrEmpty(_profile.FullPath) 
                    ? "" : System.IO.Path.GetFileNameWithoutExtension(_profile.FullPath));

            // Profile and CameraTriggerMode become direct children of ParameterSet, while the code
            // masks are grouped inside a nested ParameterList element appended after them.
            XmlDocument doc = new XmlDocument();
            XmlNode parmSet = doc.CreateElement("ParameterSet");
            XmlNode parmList = doc.CreateElement("ParameterList");

            doc.AppendChild(parmSet);
            parmSet.AppendChild(CreateParameterNode(doc, "Profile", profileName, "String"));
            // ToString writes the member name, for example "Immediate", which SetParameters can
            // parse back with Enum.TryParse.
            parmSet.AppendChild(CreateParameterNode(doc, "CameraTriggerMode", _cameraTriggerMode.ToString(), "Integer"));
            // The masks keep their stored "GroupName=Mask" form; with no masks the ParameterList
            // element is still written, but it is empty.
            foreach (string codeMask in _codeMaskList)
            {
                parmList.AppendChild(CreateParameterNode(doc, "CodeMask", codeMask, "String"));
            }
            parmSet.AppendChild(parmList);

            // The response is attached before SetReturnValue, so it goes out even if an error is
            // pending from an earlier command.
            silaContext.ResponseEventData = doc;

            Log.Debug("< GetParameters ReturnCode={0}, Message='{1}', ParameterSet='{2}'", _iErrorCode, _strErrorMessage, doc.OuterXml);
            SetReturnValue(silaContext);
        }
        #endregion

        #region 4.2.3.3 SetParameters
        /// <summary>
        /// Set the parameters of this instance of a Device class.
        /// </summary>
        [SiLACommandCallback(
            CommandSet.optional,
            CallbackType.asynchronous)]
        public void SetParameters(AsyncCallbackSiLAContext silaContext, string paramsXML)
        {
            // SetParameters receives the whole parameter set as one XML string in the
            // ParameterSet/Parameter form.
            Log.Debug("> SetParameters requestId={0}, lockId='{1}', paramsXml=\n\t'{2}')",
                silaContext.CurrentRequestId, silaContext.CurrentLockId, paramsXML);
            
            // Filled by ExtractXMLData as two parallel lists, names and values in document order,
            // with duplicate names kept.
            List<String> parameterNames = null;
            List<String> parameterValues = null;
            
            List<string> codeMaskList = null;
            string profileName = "";
            string cameraTriggerModeString = "";
            // Placeholder only; GetStringValues replaces it with a new list.
            List<string> codeMaskStringList = new List<string>();

            // When ExtractXMLData fails it has already set code 10 and a message, so the command
            // skips all parameters and just reports. Profile, CameraTriggerMode and CodeMask are
            // each optional; an absent one keeps its current value.
            if (ExtractXMLData(paramsXML, out parameterNames, out parameterValues))
            {
                // The parameters are applied in order, and the first exception skips the rest
                // without undoing earlier ones. For example, a valid Profile followed by an
                // invalid CameraTriggerMode leaves the new profile loaded and the old trigger mode
                // in place.
                try
                {
                    /*
                     * Profile (string)
                     */
                    if (GetStringValue("Profile", parameterNames, parameterValues, ref profileName))
                    {
                        // The name is turned into a path by ReaderProfileFile.NameToPath and
                        // loaded. A load failure is rethrown as an ArgumentException naming that
                        // path, with the original exception as inner exception, and _profile keeps
                        // its previous value.
                        string profilePath = ReaderProfileFile.NameToPath(profileName);
                        try
                        {
                            _profile = ReaderProfile.Load(profilePath);
                        }
                        catch (Exception ex)
                        {
                            throw new ArgumentException(string.Format("Failed to load profile with name '{0}'.", profilePath), "Profile", ex);
                        }
                    }
                    /*
                    * CameraTriggerMode (string)
                    */
                    if (GetStringValue("CameraTriggerMode", parameterNames, parameterValues, ref cameraTriggerModeString))
                    {
                        CameraTriggerMode cameraTriggerMode;
                        // Enum.TryParse also succeeds for integers outside the enum, such as "7",
                        // and stores them. IDR_ReadCamera later rejects such a value, while the
                        // read commands treat it as WaitForAnalyse.
                        if (Enum.TryParse<CameraTriggerMode>(cameraTriggerModeString, out cameraTriggerMode))
                        {
                            _cameraTriggerMode = cameraTriggerMode;
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Value '{0}' is not a valid CameraTriggerMode", cameraTriggerModeString), "CameraTriggerMode");
                        }
                    }
                    /*
                     * CodeMask (string) list: 'groupname=Mask'
                     */
                    if (GetStringValues("CodeMask", parameterNames, parameterValues, ref codeMaskStringList)
                        && codeMaskStringList.Count > 0)
                    {
                        codeMaskList = new List<string>();
                        foreach (string parameterValue in codeMaskStringList)
                        {
                            // The split stops at the first '=', so "Side=AB=C" yields group "Side"
                            // and mask "AB=C".
                            string[] splitArr = parameterValue.Split(new char[] { '=' }, 2);
                            // An entry with no '=' splits into a single element and fails the
                            // whole CodeMask set.
                            if (splitArr.Length != 2)
                            {
                                throw new ArgumentException(string.Format("Invalid CodeMask parameter '{0}': Missing 'GroupName='", parameterValue), "CodeMask");
                            }
                            string mask = splitArr[1];
                            // Only the mask part is checked; an empty group name, as in "=ABC",
                            // passes here.
                            if (string.IsNullOrWhiteSpace(mask))
                            {
                                throw new ArgumentException(string.Format("Invalid CodeMask parameter '{0}': Mask is empty", parameterValue), "CodeMask");
                            }
                            // The full original text is stored, not the split parts, so
                            // GetParameters returns masks exactly as they were sent.
                            codeMaskList.Add(parameterValue);
                        }
                    }

                    // The stored list is swapped only after every entry passed validation, so one
                    // bad entry leaves the previous list untouched.
                    if (codeMaskList != null)
                    {
                        _codeMaskList = codeMaskList;
                    }

                }
                catch (Exception ex)
                {
                    // Every exception in the block becomes code 1000 with ex.ToString(), which
                    // includes the exception type and stack trace in the reported message.
                    Log.Error("Catch {0}", ex.ToString());
                    _iErrorCode = 1000;
                    _strErrorMessage = ex.ToString();
                }
            }
            Log.Debug("< SetParameters ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
        #endregion

        #region 4.2.3.4 ReadCode
        /// <summary>
        /// Read one 2D code.
        /// </summary>
        /// <param name="silaContext"></param>
        [SiLACommandCallback(
            CommandSet.optional,
            CallbackType.asynchronous)]
        public void ReadCode(AsyncCallbackSiLAContext silaContext)
        {
            // ReadCode uses the profile, trigger mode and masks set earlier by SetParameters.
            Log.Debug("> ReadCode requestId={0}, lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);

            // Stays empty when no code group named "Side" is found, and is then returned as an
            // empty "code" value.
            string rackBarcode = string.Empty;
            try
            {
                // A profile must have been loaded through SetParameters first; otherwise the
                // command reports code 1000 with this message.
                if (_profile == null)
                {
                    throw new InvalidOperationException("No profile specified.");
                }

                // A new analysis parameter is built for each call, so masks from earlier reads do
                // not build up.
                AnalysePictureParameter parameter = new AnalysePictureParameter();
                char[] delimiterChars = { '=' };
                foreach (string codeMask in _codeMaskList)
                {
                    // Each entry is split at its first '=' into group name and mask for
                    // AddCodeMask; an entry without '=' is logged and skipped instead of failing
                    // the read.
                    string[] splitArr = codeMask.Split(delimiterChars, 2);
                    if (splitArr.Length != 2)
                    {
                        Log.Error("Reject invalid entry in code mask list: '{0}'", codeMask);
                    }
                    else
                    {
                        parameter.BarcodeReadingParameter.AddCodeMask(splitArr[0], splitArr[1]);
                    }
                }
                parameter.PictureSource = ((_cameraTriggerMode == CameraTriggerMode.Immediate) ? PictureSource.ImmediateAnalyse : PictureSource.WaitForAnalyse);
                // The read's results are not returned from this call; they are taken afterwards
                // from the controller's Document.
                _objController.RunProfile(_profile, parameter, true);

                // Only the "Side" group is reported, its code values joined by newlines, for
                // example codes "R1" and "R2" give "R1\nR2".
                if (_objController.Document.CodeIdentification != null)
                {
                    CodeGroup codeGroup = _objController.Document.CodeIdentification.FindCodeGroup("Side");
                    if (codeGroup != null)
                    {
                        //Rack barcode is on the side of barcode tube rack.
                        string rackBarcodes = "";
                        foreach (Code code in codeGroup.CodeItems)
                        {
                            if (rackBarcodes.Length > 0) rackBarcodes += "\n";
                            rackBarcodes += code.CodeValue;
                        }
                        rackBarcode = rackBarcodes;
                    }
                }
                // On success the response holds a single String parameter named "code"; when an
                // exception is caught, no response data is set.
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.CreateElement("ParameterSet");
                XmlNode node = CreateParameterNode(doc, "code", rackBarcode, "String");
                root.AppendChild(node);
                doc.AppendChild(root);
                silaContext.ResponseEventData = doc;
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                _iErrorCode = 1000;
                _strErrorMessage = ex.ToString();
            }
            // The log shows the joined codes, which may span several lines.
            Log.Debug("< ReadCode ReturnCode={0}, Message='{1}', RackBarcode(s)={2}", _iErrorCode, _strErrorMessage, rackBarcode);
            SetReturnValue(silaContext);
        }
        #endregion

        #region 4.2.3.5 ReadMultipleCodes
        /// <summary>
        /// Read several codes.
        /// </summary>
        /// <param name="silaContext"></param>
        [SiLACommandCallback(
            CommandSet.optional,
            CallbackType.asynchronous)]
        public void ReadMultipleCodes(AsyncCallbackSiLAContext silaContext)
        {
            // ReadMultipleCodes takes the same preparation as ReadCode but returns the
            // controller's whole result document.
            Log.Debug("> ReadMultipleCodes requestId={0}, lockId='{1}'", silaContext.CurrentRequestId, silaContext.CurrentLockId);
            
            try
            {
                // Like ReadCode, this needs a profile loaded by SetParameters.
                if (_profile == null)
                {
                    throw new InvalidOperationException("No profile specified.");
                }
                
                // Mask and trigger handling match ReadCode: masks are split at the first '=', and
                // entries without '=' are logged and skipped.
                AnalysePictureParameter parameter = new AnalysePictureParameter();
                char[] delimiterChars = { '=' };
                foreach (string codeMask in _codeMaskList)
                {
                    string[] splitArr = codeMask.Split(delimiterChars, 2);
                    if (splitArr.Length != 2)
                    {
                        Log.Error("Reject invalid entry in code mask list: '{0}'", codeMask);
                    }
                    else
                    {
                        parameter.BarcodeReadingParameter.AddCodeMask(splitArr[0], splitArr[1]);
                    }
                }
                parameter.PictureSource = ((_cameraTriggerMode == CameraTriggerMode.Immediate) ? PictureSource.ImmediateAnalyse : PictureSource.WaitForAnalyse);

                _objController.RunProfile(_profile, parameter, true);

                // The whole result document is serialized to an XML string and stored as the text
                // of one "codeListXML" parameter; setting InnerText escapes its markup. If
                // Document is null, no response is set and no error is recorded.
                if (_objController.Document != null)
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode root = doc.CreateElement("ParameterSet");
                    XmlNode node = CreateParameterNode(doc, "codeListXML", XmlSerializerHelper.SerializeToXmlString<CodeReaderDocument>(_objController.Document, true, false), "String");
                    root.AppendChild(node);
                    doc.AppendChild(root);
                    silaContext.ResponseEventData = doc;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                _iErrorCode = 1000;
                _strErrorMessage = ex.ToString();
            }
            Log.Debug("< ReadMultipleCodes ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
        #endregion

        #region 4.2.3.6 ReadCamera
        /// <summary>
        /// Reads an image from the camera.
        /// </summary>
        [SiLACommandCallback(
            CommandSet.custom,
            CallbackType.asynchronous)]
        public void IDR_ReadCamera(AsyncCallbackSiLAContext silaContext)
        {
            // Unlike the other commands, the entry log carries no request or lock ids.
            Log.Debug("> IDR_ReadCamera ()");
            try
            {
                // Only the two named trigger modes proceed; any other parsed integer ends in
                // "Unexpected CameraTriggerMode" and code 1000.
                if (_cameraTriggerMode == CameraTriggerMode.Immediate ||
                    _cameraTriggerMode == CameraTriggerMode.TriggerButton)
                {
                    // The cancel flag is cleared first so a cancel left by an earlier command does
                    // not stop this one. After each blocking step IsCanceled is checked, and a
                    // cancel becomes "Action cancelled" with code 1000.
                    _objController.SetCanceled(false);
                    _objController.OpenCamera(true);

                    if (_objController.IsCanceled)
                    {
                        throw new ApplicationException("Action cancelled");
                    }

                    // The first argument is true for Immediate and false for TriggerButton.
                    // TakePictureAwaitCompletion below waits for this call to finish.
                    _objController.TakePictureAsync(_cameraTriggerMode == CameraTriggerMode.Immediate, true);

                    if (_objController.IsCanceled)
                    {
                        throw new ApplicationException("Action cancelled");
                    }
                    // A nonzero return is a camera error code whose text comes from
                    // GetErrorMessage.
                    int errorCode = _objController.TakePictureAwaitCompletion();

                    if (_objController.IsCanceled)
                    {
                        throw new ApplicationException("Action cancelled");
                    }

                    if (errorCode != 0)
                    {
                        // The catch below replaces the camera's code with 1000, so the camera's
                        // code reaches the caller only inside the message text. The picture itself
                        // is not returned in any response data.
                        throw new EasyCodeException(errorCode, _objController.GetErrorMessage(errorCode));
                    }
                }
                else
                {
                    throw new ApplicationException("Unexpected CameraTriggerMode");
                }                
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                _iErrorCode = 1000;
                _strErrorMessage = ex.ToString();
            }
            Log.Debug("< ReadCamera ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
        #endregion// END 4.2.3.6 ReadCamera

        #region 4.2.3.7 RunProfile
        /// <summary>
        /// Runs the given profile.
        /// </summary>
        /// <param name="silaContext"></param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="cameraTriggerMode">Indicates whether the plate is measured immediately or after pressing the trigger button of the camera.</param>
        /// <param name="barcodeGroupsAndMasks">Format: NAME=MASK\n with MASK a regular expression. A barcode is searched in the picture with help of the regular expression.</param>
        [SiLACommandCallback(
            CommandSet.custom,
            CallbackType.asynchronous)]
        public void IDR_RunProfile(AsyncCallbackSiLAContext silaContext, string batchID, string profileName,
                                   string cameraTriggerMode, string barcodeGroupsAndMasks, bool showErrorDialog)
        {
            // All inputs come from the arguments; none of the state set by SetParameters is read
            // or changed by this command.
            Log.Debug("> IDR_RunProfile batchID='{0}' profileName='{1}' cameraTriggerMode='{2}' barcodeGroupsAndMasks='{3}' showErrorDialog={4}",
                batchID, profileName, cameraTriggerMode, barcodeGroupsAndMasks, showErrorDialog);

            // These results start empty; rack and tube XML stay empty when the result document has
            // no code identification.
            string generalXml = string.Empty;
            string rackCodesXml = string.Empty;
            string tubeCodesXml = string.Empty;
            string labwareIdentificationXml = string.Empty;

            try
            {
                AnalysePictureParameter parameter = new AnalysePictureParameter();
                // The batch ID goes into the analysis parameter's Description and is later copied
                // into GeneralResult.BatchID.
                parameter.Description = batchID;
                                
                // The profile is loaded into a local variable, so _profile keeps whatever
                // SetParameters loaded. A load failure becomes an ArgumentException naming the
                // profile name, with the original exception as inner exception.
                string profilePath = ReaderProfileFile.NameToPath(profileName);
                ReaderProfile profile;
                try
                {
                    profile = ReaderProfile.Load(profilePath);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(string.Format("Failed to load profile with name '{0}'.", profileName), "Profile", ex);
                }

                CameraTriggerMode cameraTriggerModeEnum;
                // Same parsing rules as SetParameters: case-sensitive names or integer strings.
                if (!Enum.TryParse<CameraTriggerMode>(cameraTriggerMode, out cameraTriggerModeEnum))
                {
                    throw new ArgumentException(string.Format("Value '{0}' is not a valid CameraTriggerMode", cameraTriggerMode), "CameraTriggerMode");
                }
                List<string> names;
                List<string> masks;
                // Parse fills two parallel lists from the masks string, and the loop pairs
                // names[i] with masks[i] for each group.
                Quasavel.CodeReader.Core.Communication.BarcodeMasksString.Parse(barcodeGroupsAndMasks, out names, out masks);
                for(int i = 0; i < names.Count; i++)
                {
                    parameter.BarcodeReadingParameter.AddCodeMask(names[i], masks[i]);
                }
                // Immediate analyses right away; any other mode maps to WaitForAnalyse.
                parameter.PictureSource = ((cameraTriggerModeEnum == CameraTriggerMode.Immediate) ? PictureSource.ImmediateAnalyse : PictureSource.WaitForAnalyse);

                _objController.RunProfile(profile, parameter, true);

                // The general result combines the batch ID with the document's properties and
                // error info, and is serialized even when no codes were found.
                CodeReaderDocument doc = _objController.Document;
                GeneralResult generalResult = new GeneralResult();
                generalResult.BatchID = batchID;
                generalResult.DocumentProperties = doc.DocumentProperties;
                generalResult.ErrorInfo = doc.ErrorInfo;
                generalXml = XmlSerializerHelper.SerializeToXmlString<GeneralResult>(generalResult, false, false);

                RackCodeResult rackCodeResult = new RackCodeResult();
                // Without code identification, only the general XML is filled and the other three
                // results stay empty strings.
                if (doc.CodeIdentification != null)
                {
                    // The groups "Side", "BottomTL" and "BottomBR" are each copied when found; a
                    // missing group leaves its property unset in the serialized rack result.
                    CodeGroup codeGroup = doc.CodeIdentification.FindCodeGroup("Side");
                    if (codeGroup != null)
                    {
                        rackCodeResult.SideCode = codeGroup;
                    }
                    codeGroup = doc.CodeIdentification.FindCodeGroup("BottomTL");
                    if (codeGroup != null)
                    {
                        rackCodeResult.BottomCodeTL = codeGroup;
                    }
                    codeGroup = doc.CodeIdentification.FindCodeGroup("BottomBR");
                    if (codeGroup != null)
                    {
                        rackCodeResult.BottomCodeBR = codeGroup;
                    }
                    rackCodesXml = XmlSerializerHelper.SerializeToXmlString<RackCodeResult>(rackCodeResult, false, false);

                    // Tube codes come only from a group named "Tubes".
                    TubeCodeResult tubeCodeResult = new TubeCodeResult();
                    codeGroup = doc.CodeIdentification.FindCodeGroup("Tubes");
                    if (codeGroup != null)
                    {
                        tubeCodeResult.TubeCode = codeGroup;
                    }
                    tubeCodesXml = XmlSerializerHelper.SerializeToXmlString<TubeCodeResult>(tubeCodeResult, false, false);

                }
                // The labware identification result is returned as an empty string in every case.
                labwareIdentificationXml = string.Empty;

                // The parameter names are "generalXml", "rackCodeXml", "tubeCodeXml" and
                // "labwareIdentificationXml", each holding serialized XML as escaped String text;
                // consumers must use these names as written.
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode root = xmlDoc.CreateElement("ParameterSet");
                root.AppendChild(CreateParameterNode(xmlDoc, "generalXml", generalXml, "String"));
                root.AppendChild(CreateParameterNode(xmlDoc, "rackCodeXml", rackCodesXml, "String"));
                root.AppendChild(CreateParameterNode(xmlDoc, "tubeCodeXml", tubeCodesXml, "String"));
                root.AppendChild(CreateParameterNode(xmlDoc, "labwareIdentificationXml", labwareIdentificationXml, "String"));
                xmlDoc.AppendChild(root);
                silaContext.ResponseEventData = xmlDoc;
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                _iErrorCode = 1000;
                _strErrorMessage = ex.ToString();
            }
            Log.Debug("< IDR_RunProfile ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }
        #endregion // 4.2.3.7 RunProfile

        #region 4.2.3.8 StoreImage

        /// <summary>
        /// Reads an image from the camera.
        /// </summary>
        /// <param name="pictureSource">Camera|Present</param>
        /// <param name="filePath">Path and file of where the image is saved, optionally put quotes (") at the beginning and end of the path</param>
        /// <param name="pictureFormat">Bmp|Gif|Jpeg|Png|Wmf|Tiff</param>
        /// <param name="scale">The scale-value has the following meaning: 1 = default (displayed), 0 = original size, -2 = (1 / 2), 2 = 2</param>
        [SiLACommandCallback(
            CommandSet.custom,
            CallbackType.asynchronous)]
        public void IDR_StoreImage(AsyncCallbackSiLAContext silaContext, string pictureSource, string filePath, string pictureFormat, int scale, bool showErrorDialog)
        {
            // StoreImage saves either a new camera picture or the picture already present to the
            // given file.
            Log.Debug("> IDR_StoreImage pictureSource='{0}' filePath='{1}' pictureFormat='{2}' scale={3} showErrorDialog={4}",
                pictureSource, filePath, pictureFormat, scale, showErrorDialog);

            try
            {
                // The comparison ignores case, so "camera" and "CAMERA" both select the camera,
                // "present" keeps the existing picture, and any other value ends in code 1000.
                bool useCamera = false;
                if (string.Compare("Camera", pictureSource, true) == 0)
                {
                    useCamera = true;
                }
                else if (string.Compare("Present", pictureSource, true) == 0)
                {
                    useCamera = false;
                }
                else
                {
                    throw new ArgumentException(string.Format("Argument '{0}' is not a valid PictureSource. Valid values are 'camera', 'present'", pictureSource), "pictureSource");
                }

                if (useCamera)
                {
                    // Same cancel-checked sequence as IDR_ReadCamera, except that the picture is
                    // always taken with the immediate flag set to true.
                    _objController.SetCanceled(false);
                    _objController.OpenCamera(true);

                    if (_objController.IsCanceled)
                    {
                        throw new ApplicationException("Action cancelled");
                    }

                    _objController.TakePictureAsync(true, true);

                    if (_objController.IsCanceled)
                    {
                        throw new ApplicationException("Action cancelled");
                    }

                    // A nonzero return is turned into an EasyCodeException carrying the
                    // controller's message; the catch reports it as code 1000.
                    int errorCode = _objController.TakePictureAwaitCompletion();
                    if (errorCode != 0)
                    { 
                        throw new EasyCodeException(errorCode, _objController.GetErrorMessage(errorCode)); 
                    }
                }
                // This check covers both sources. On the Present path the flag is not cleared
                // first, so it still holds what the last camera command left.
                if (_objController.IsCanceled)
                {
                    throw new ApplicationException("Action cancelled");
                }
                // Path, format and scale are passed through unchanged; whatever the file path can
                // contain and what scale means are handled by CameraSavePicture.
                EasyCodeApp.Instance.CameraSavePicture(filePath, pictureFormat, scale);
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                _iErrorCode = 1000;
                _strErrorMessage = ex.ToString();
            }
            Log.Debug("< IDR_StoreImage ReturnCode={0}, Message='{1}'", _iErrorCode, _strErrorMessage);
            SetReturnValue(silaContext);
        }

        #endregion // END 4.2.3.8 StoreImage


        #endregion // END 4.2.3 Driver Class optional commands

        #region 4.3.3 Driver Class properties
        #region 4.3.3.1 Driver Class required properties
        #endregion // END 4.3.3.1 Driver Class required properties

        #region 4.3.3.2 Driver Class optional properties
        #endregion // END 4.3.3.2 Driver Class optional properties
        #endregion // END 4.3.3 Driver Class properties

        #region 4.3.4 Driver Class error codes
        #endregion // END 4.3.4 Driver Class error codes

        #region Local Functions

        /// <summary>
        /// Returns a detached element shaped as Parameter with attributes parameterType and name,
        /// wrapping a child element named after the type. For example, ("Profile", "Rack96",
        /// "String") gives a String child with text Rack96. The caller must append it, and
        /// parameterType must be a valid XML element name.
        /// </summary>
        private XmlNode CreateParameterNode(XmlDocument xmlDoc, string parameterName, string parameterValue, string parameterType)
        {
            // Created by the target document so it can be appended there without importing.
            XmlNode parameterNode = xmlDoc.CreateElement("Parameter");

            // Typ des Attributes definieren
            XmlAttribute attr = xmlDoc.CreateAttribute("parameterType");
            // Typ festlegen
            attr.Value = parameterType;
            // Typ vom Knoten Parameter hinzufügen
            parameterNode.Attributes.Append(attr);

            // Name des Attribut erzeugen
            attr = xmlDoc.CreateAttribute("name");
            // Name vom Parameter festlegen
            attr.Value = parameterName;
            // Name vom Knoten Parameter hinzufügen
            parameterNode.Attributes.Append(attr);

            // Parametervalue erzeugen
            XmlNode data = xmlDoc.CreateElement(parameterType);
            // Parametervalue aus Übergabewert
            data.InnerText = parameterValue;
            // Parametervalue vom Knoten Parameter hinzufügen
            parameterNode.AppendChild(data);

            // The node is not yet attached to the document; every caller appends it under
            // ParameterSet or ParameterList.
            return parameterNode;
        }

        /// <summary>
        /// Reads only Parameter elements that are direct children of the root. Masks nested in a
        /// ParameterList, as GetParameters writes them, are therefore not read back. Returns false
        /// with code 10 on malformed XML, a Parameter without a name, or no Parameter at all.
        /// </summary>
        private bool ExtractXMLData(string configXml, out List<String> parameterNames, out List<String> parameterValues)
        {
            string xpathExpression = string.Empty;
            bool isParameterNameMissing = false;
            // Counts the Parameter elements visited, giving the 1-based position used in error
            // messages.
            int valueCounter = 0;

            parameterNames = new List<string>();
            parameterValues = new List<string>();
            
            /**
            * List of XML structure of Input Parameters of SetParameters
            * <ParameterSet>
            *   <Parameter name="paramA" parameterType="Integer">100</Parameter>
            *   <Parameter name="paramA" parameterType="Integer">2</Parameter>
            *  <Parameter name="paramB" parameterType="String">Some text</Parameter>
            *  <Parameter name="paramC" parameterType="Integer">10</Parameter>
            *  <Parameter name="paramC" parameterType="Integer">20</Parameter>
            *  <Parameter name="paramC" parameterType="Integer">20</Parameter>
            * </ParameterSet>
            **/

            try
            {
                // create and load the document object.
                XmlDocument document = new XmlDocument();
                // Malformed text throws XmlException, which the first catch reports as a general
                // XML error with code 10.
                document.LoadXml(configXml);
                XmlNode documentElement = document.DocumentElement;
                // The path is relative to the root element, so the root's own name is not checked,
                // whether or not it is ParameterSet.
                XmlNodeList parameterList = documentElement.SelectNodes("Parameter");

                // Duplicates are kept in order. GetStringValue later takes the first entry with a
                // name, and GetStringValues takes all of them.
                foreach (XmlNode elem in parameterList)
                {                    
                    // The counter is raised before the name check, so a third Parameter without a
                    // name gives "Parameter error near Value No. 3".
                    valueCounter++;
                    // validate if the 'Parameter' node has an attribute called 'Name'
                    if (elem.Attributes["name"] == null)
                    {
                        isParameterNameMissing = true;
                        break;
                    }
                    // The attribute lookup is case-sensitive, so only "name" in lower case counts.
                    // The value is the element's InnerText, which joins the text of all its
                    // descendants.
                    parameterNames.Add(elem.Attributes["name"].InnerText);
                    parameterValues.Add(elem.InnerText);
                }
            }
            catch (XmlException xmlE)
            {
                // Each catch sets code 10 and returns false, leaving the partly filled lists to
                // the caller, which does not use them on failure.
                _strErrorMessage = ("General XML Error: " + xmlE.Message);
                _iErrorCode = 10;
                return false;
            }
            catch (ArgumentException argE)
            {
                // Adds the 1-based position of the Parameter being read when the exception
                // occurred, if any had been reached.
                _strErrorMessage = ("Parameter error");
                if (valueCounter > 0)
                {
                    _strErrorMessage = (_strErrorMessage + (" at value No. " + valueCounter));
                }
                _strErrorMessage = (_strErrorMessage + (": " + argE.Message));
                _iErrorCode = 10;
                return false;
            }
            catch (InvalidOperationException invOpE)
            {
                // Same message shape as the ArgumentException case; only the wording "near"
                // differs.
                _strErrorMessage = ("Parameter error");
                if (valueCounter > 0)
                {
                    _strErrorMessage = (_strErrorMessage + (" near Value No. " + valueCounter));
                }
                _strErrorMessage = (_strErrorMessage + (": " + invOpE.Message));
                _iErrorCode = 10;
                return false;
            }
            catch (System.Xml.XPath.XPathException xE)
            {
                // Same handling for XPath errors from SelectNodes.
                _strErrorMessage = ("Parameter error");
                if (valueCounter > 0)
                {
                    _strErrorMessage = (_strErrorMessage + (" near Value No. " + valueCounter));
                }
                _strErrorMessage = (_strErrorMessage + (": " + xE.Message));
                _iErrorCode = 10;
                return false;
            }

            // An empty parameter set fails too: with no Parameter elements the message is just
            // "Parameter error", with no position.
            if (isParameterNameMissing || valueCounter == 0)
            {
                _strErrorMessage = "Parameter error";
                if (valueCounter > 0)
                {
                    _strErrorMessage = _strErrorMessage + " near Value No. " + valueCounter;
                }
                _iErrorCode = 10;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the first entry with the given name and returns true. When the name is absent it
        /// returns false and leaves the value unchanged, unlike the integer and boolean getters,
        /// which return true in that case.
        /// </summary>
        private bool GetStringValue(string valueName, List<String> parameterNames, List<String> parameterValues, ref string value)
        {
            string tempValue;

            // Contains followed by IndexOf scans the list twice; both find the first match, so the
            // index they give is the same.
            if (parameterNames.Contains(valueName))
            {
                try { tempValue = parameterValues[parameterNames.IndexOf(valueName)]; }
                catch (Exception e)
                {
                    // A failed lookup records code -11 with the exception type and message.
                    _strErrorMessage = "The following exeception occured while trying to retrieve the value of '" + valueName + "': " + e.GetType() + " --> " + e.Message;
                    _iErrorCode = -11;
                    return false;
                }
                value = tempValue;
                return true;
            }
            // An absent parameter is reported as not given and leaves the value as it is.
            return false;
        }

        /// <summary>
        /// Collects every value with the given name, in document order, into a new list that
        /// replaces the caller's. It returns true even with no matches, so the caller must check
        /// the count.
        /// </summary>
        private bool GetStringValues(string valueName, List<String> parameterNames, List<String> parameterValues, ref List<String> values)
        {
            string tempValue;

            // The caller's list is replaced here, so anything it held before is discarded.
            values = new List<string>();
            for (int i = 0; i < parameterNames.Count; i++)
            {
                if (parameterNames[i] == valueName)
                {
                    try { tempValue = parameterValues[i]; }
                    catch (Exception e)
                    {
                        _strErrorMessage = "The following exeception occured while trying to retrieve the value of '" + valueName + "': " + e.GetType() + " --> " + e.Message;
                        _iErrorCode = -11;
                        return false;
                    }
                    values.Add(tempValue);
                }
            }
            return true;
        }

        /// <summary>
        /// Converts the first entry with the given name using Convert.ToInt32. Text such as "abc",
        /// or a number past Int32 such as "3000000000", gives code -11 and false. An absent name
        /// returns true and leaves the value unchanged.
        /// </summary>
        private bool GetIntegerValue(string valueName, List<String> parameterNames, List<String> parameterValues, ref int value)
        {
            int tempValue;

            if (parameterNames.Contains(valueName))
            {
                try { tempValue = Convert.ToInt32(parameterValues[parameterNames.IndexOf(valueName)]); }
                catch (Exception e)
                {
                    _strErrorMessage = "The following exeception occured while trying to retrieve the value of '" + valueName + "': " + e.GetType() + " --> " + e.Message;
                    _iErrorCode = -11;
                    return false;
                }
                value = tempValue;
            }
            return true;
        }

        /// <summary>
        /// Like the other integer getter, but the range is inclusive. With limits 1 and 10, "11"
        /// gives code -12 and the message "…out of range. Expected range 1 to 10".
        /// </summary>
        private bool GetIntegerValue(string valueName, int lowerLimit, int upperLimit, List<String> parameterNames, List<String> parameterValues, ref int value)
        {
            int tempValue;

            if (parameterNames.Contains(valueName))
            {
                try
                {
                    tempValue = Convert.ToInt32(parameterValues[parameterNames.IndexOf(valueName)]);
                    // This return happens inside the try block; it is not an exception, so the
                    // catch below does not overwrite the -12 code.
                    if (tempValue > upperLimit || tempValue < lowerLimit)
                    {
                        _strErrorMessage = valueName + ": The value of '" + tempValue + "' is out of range. Expected range " + lowerLimit + " to " + upperLimit;
                        _iErrorCode = -12;
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _strErrorMessage = "The following exeception occured while trying to retrieve the value of '" + valueName + "': " + e.GetType() + " --> " + e.Message;
                    _iErrorCode = -11;
                    return false;
                }

                value = tempValue;
            }
            return true;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
        /// whitespace. Text such as "1" or "yes" throws, giving code -11 and false; an absent name
        /// returns true with the value unchanged.
        /// </summary>
        private bool GetBooleanValue(string valueName, List<String> parameterNames, List<String> parameterValues, ref bool value)
        {
            bool tempValue;

            if (parameterNames.Contains(valueName))
            {
                try { tempValue = Convert.ToBoolean(parameterValues[parameterNames.IndexOf(valueName)]); }
                catch (Exception e)
                {
                    _strErrorMessage = "The following exeception occured while trying to retrieve the value of '" + valueName + "': " + e.GetType() + " --> " + e.Message;
                    _iErrorCode = -11;
                    return false;
                }
                value = tempValue;
            }
            return true;
        }

        /// <summary>
        /// Only a nonzero code is copied to the context, so a successful command leaves the
        /// context's ReturnCode untouched. Clearing afterwards makes sure the next command starts
        /// without a pending error.
        /// </summary>
        private void SetReturnValue(AsyncCallbackSiLAContext silaContext)
        {
            if (_iErrorCode != 0)
            {
                silaContext.ReturnCode = _iErrorCode;
                silaContext.Message = _strErrorMessage;

                _iErrorCode = 0;
                _strErrorMessage = "";
            }
        }

        #endregion

        #region Device Commands

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds; used by the Delay
        /// command and by the simulation paths of Abort and Reset.
        /// </summary>
        private void Delay(int DelayTime)
        {
            System.Threading.Thread.Sleep(DelayTime);
        }
        #endregion
    }

}
