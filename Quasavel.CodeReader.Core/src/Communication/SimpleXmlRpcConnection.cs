/*
 * Serves one client of a line-based command protocol: each line read is parsed as a command,
 * dispatched by name to an Rpc_ handler, and answered with a response line. Handlers that drive
 * the instrument share a static busy flag guarded by SyncObject, so across all connections only
 * one run, image store or export proceeds at a time and the others get error 806. RunProfileRead
 * returns a hash of the document's creation time that RunProfileExport must send back, which ties
 * the export to the run that produced the current controller document.
 */
using Quasavel.CodeReader.Core.Export;
using Quasavel.CodeReader.Core.Utils;
using Quasavel.CodeReader.Data;
using Quasavel.SiLA.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NLog;
using ILog = Quasavel.CodeReader.Core.Utils.ILog;

namespace Quasavel.CodeReader.Core.Communication
{
	/// <summary>
	/// Each instance owns one reader/writer pair; the remote endpoint is used only in log entries.
	/// </summary>
	internal class SimpleXmlRpcConnection
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly object SyncObject = new object();

        private readonly StreamWriter _writer;
        private readonly StreamReader _reader;

        private readonly EndPoint _remoteEndPoint;
        /// <summary>
        /// Static, unlike the other state, so the busy check spans every connection instance; it is
        /// read and written only under SyncObject.
        /// </summary>
        private static bool _instrumentCommandRunning;
        /// <summary>
        /// Set by WriteResponse and reset before each command, so the loop's general error handler
        /// can tell whether a reply for the current line already went out and avoid sending a
        /// second one.
        /// </summary>
        private bool _currentXmlResponseSent;


        private const string CommandName_General_GetApplicationVersion = "GetApplicationVersion";

        private const string CommandName_Instrument_RunProfile = "RunProfile";
        private const string CommandName_Instrument_StoreImage = "StoreImage";
        private const string CommandName_Instrument_RunProfileRead = "RunProfileRead";
        private const string CommandName_Instrument_RunProfileExport = "RunProfileExport";

        private const string CommandName_Instrument_AttachIDCapper = "AttachIDCapper";
        private const string CommandName_Instrument_DetachIDCapper = "DetachIDCapper";

        /// <summary>
        /// Returned for an export when no document exists or when the hash it was given does not
        /// match the current document.
        /// </summary>
        public const int Error_ExportResults_NoDataAvailable = 807;


        public SimpleXmlRpcConnection(StreamReader streamReader, StreamWriter streamWriter, EndPoint remoteEndPoint)
        {
            this._reader = streamReader;
            this._writer = streamWriter;
            this._remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// Runs until ReadLine returns null at the end of the stream, then closes the writer and
        /// returns; every command is exactly one text line.
        /// </summary>
        public void ExecuteLoop()
        {
            Log.Debug("> ExecuteLoop");

            while (true)
            {
                Log.Trace("ReadLine...");
                string xmlCommandLine = _reader.ReadLine();

                if (xmlCommandLine == null)
                {
                    Log.Debug("ReadLine -> EOS -> Connection closed by remote");
                    _writer.Close();
                    break;
                }

                Log.Debug("ReadLine: '{0}'", xmlCommandLine);

                try
                {
                    // Reset for each line, so a reply to the previous command does not suppress
                    // the fallback reply below.
                    _currentXmlResponseSent = false;
                    ExecuteCommand(xmlCommandLine);
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    // Stream, socket and disposal failures above are dropped without a reply and
                    // the loop reads the next line. Any other exception is logged and, if nothing
                    // was written for this line yet, answered with the generic error 800 under an
                    // empty command name.
                    Log.Fatal("Catch {0}", ex.ToString());

                    if (!_currentXmlResponseSent)
                    {
                        try
                        {
                            // A failure while writing this fallback is swallowed so the loop keeps
                            // reading.
                            WriteResponse(new SimpleXmlRpcResponse("", 800, SimpleXmlRpcStrings.Error_General));
                        }
                        catch (Exception)
                        {
                            // No more relevant action
                        }
                    }
                }
            }

            Log.Debug("< ExecuteLoop");
        }

        /// <summary>
        /// A SimpleXmlRpcException from parsing or from a handler becomes an error response; any
        /// other exception type escapes to ExecuteLoop.
        /// </summary>
        private void ExecuteCommand(string xmlCommandLine)
        {
            Log.Debug("> ExecuteCommand");
            SimpleXmlRpcCommand command = null;
            try
            {
                command = SimpleXmlRpcCommand.Parse(xmlCommandLine);

                var response = ExecuteCommand(command);
                WriteResponse(response);
            }
            catch (SimpleXmlRpcException ex)
            {
                // If Parse itself threw, command is still null and the error goes out with an
                // empty command name.
                var commandName = command == null ? "" : command.CommandName ?? "";
                Log.Debug("Catch {0}", ex.ToString());
                WriteResponse(new SimpleXmlRpcResponse(commandName, ex));
            }

            Log.Debug("< ExecuteCommand");
        }

        /// <summary>
        /// Names are matched case-sensitively against the constants. RunProfileExport is served by
        /// Rpc_Instrument_RunProfileReport, and an unknown name raises 803.
        /// </summary>
        protected virtual SimpleXmlRpcResponse ExecuteCommand(SimpleXmlRpcCommand command)
        {
            Log.Debug("ExecuteCommand '{0}'", command.CommandName);

            switch (command.CommandName)
            {
                case CommandName_General_GetApplicationVersion:
                    return Rpc_General_GetApplicationVersion(command);

                case CommandName_Instrument_RunProfile:
                    return Rpc_Instrument_RunProfile(command);

                case CommandName_Instrument_StoreImage:
                    return Rpc_Instrument_StoreImage(command);

                case CommandName_Instrument_RunProfileRead:
                    return Rpc_Instrument_RunProfileRead(command);

                case CommandName_Instrument_RunProfileExport:
                    return Rpc_Instrument_RunProfileReport(command);

                case CommandName_Instrument_AttachIDCapper:
                    return Rpc_Instrument_AttachIDCapper(command);
                case CommandName_Instrument_DetachIDCapper:
                    return Rpc_Instrument_DetachIDCapper(command);

                default:
                    throw new SimpleXmlRpcException(803, SimpleXmlRpcStrings.Error_UnknownCommand);
            }
        }

        private void WriteResponse(SimpleXmlRpcResponse response)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("WriteResponse: '{0}'", response.ToString());
            }

            // Locking on the writer serializes writes to this connection's stream.
            lock (_writer)
            {
                // The flag is set before writing, so even a write that throws part-way counts as
                // sent and the loop will not try a second, fallback reply.
                _currentXmlResponseSent = true;
                response.WriteTo(_writer);
                // The trailing newline ends the response line, matching the ReadLine framing on
                // the command side; Flush sends it before the next read waits.
                _writer.WriteLine();
                _writer.Flush();
            }
        }

        #region ErrorMessage

        /// <summary>
        /// Maps protocol error numbers to their resource text; any number not listed returns
        /// Unknown_ErrorCode.
        /// </summary>
        public static string GetErrorMessage(int errorNumber)
        {
            switch (errorNumber)
            {
                case 0:
                    return SimpleXmlRpcStrings.Error_Success;
                case 800:
                    return SimpleXmlRpcStrings.Error_General;
                case 801:
                    return SimpleXmlRpcStrings.Error_XmlSyntaxError_InvalidCommand;
                case 803:
                    return SimpleXmlRpcStrings.Error_UnknownCommand;
                case 804:
                    return SimpleXmlRpcStrings.Error_UnexpectedNumberOfData;
                case 805:
                    return SimpleXmlRpcStrings.Error_UnexpectedDataValue;
                case 806:
                    return SimpleXmlRpcStrings.Error_CommandAllreadyRunning;
                case 802:
                    return SimpleXmlRpcStrings.Error_CommandNameNotFound;
                case Error_ExportResults_NoDataAvailable:
                    return SimpleXmlRpcStrings.Error_ReportResults_NoDataAvailable;
                default:
                    return SimpleXmlRpcStrings.Unknown_ErrorCode;
            }
        }

        #endregion

        #region Rpc implementation

        private SimpleXmlRpcResponse Rpc_General_GetApplicationVersion(SimpleXmlRpcCommand command)
        {
            // The reply carries a single data line holding the product version.
            return new SimpleXmlRpcResponse(command.CommandName, new List<string>() { ApplicationInfo.ProductVersion });
        }

        /// <summary>
        /// Checks the parameters Data1 to Data5 in order, then claims the busy flag, runs the
        /// profile on the controller and turns the controller's document into response lines. All
        /// checks happen before the flag is taken, so a rejected request never blocks other
        /// connections.
        /// </summary>
        private SimpleXmlRpcResponse Rpc_Instrument_RunProfile(SimpleXmlRpcCommand command)
        {
            var analysePictureParameter = new AnalysePictureParameter();

            // Description for labelling pictures in captured data
            analysePictureParameter.Description = command.ParamToString(0);

            // Profile name
            string profileName = command.ParamToString(1);

            // Must be a valid profile found in configuration
            ReaderProfile profile = ReaderModel.Current.FindProfile(profileName);

            if (profile == null)
            {
                throw new SimpleXmlRpcException(805, string.Format("Profile '{0}' not found.", profileName));
            }

            // profile is adressed - if modified: reload profile from file
            try
            {
                // A load failure is reported with the same 805 "not found" message as a missing
                // profile.
                if (profile.IsModified)
                {
                    profile = ReaderProfile.Load(ReaderProfileFile.NameToPath(profileName));
                }
            }
            catch (Exception ex)
            {
                throw new SimpleXmlRpcException(805, string.Format("Profile '{0}' not found.", profileName), ex);
            }

            // Picture source

            string dataProviders = command.ParamToString(2);

            // Data3 selects the picture source. A "File:" prefix in any case names an image file,
            // so "file:C:\img\rack.png" gives PictureFileName "C:\img\rack.png". "Simulation"
            // selects the file source without setting a name, and anything else must name a
            // CameraTriggerMode.
            if (dataProviders.StartsWith("File:", StringComparison.OrdinalIgnoreCase))
            {
                analysePictureParameter.PictureSource = PictureSource.File;
                analysePictureParameter.PictureFileName = dataProviders.Substring("File:".Length);
            }
            else if ("Simulation".Equals(dataProviders, StringComparison.OrdinalIgnoreCase))
            {
                analysePictureParameter.PictureSource = PictureSource.File;
            }
            else
            {
                try
                {
                    // Enum.Parse ignores case and also accepts the enum's numbers, so "immediate"
                    // and "2" both select Immediate. Unspecified, undefined numbers and unknown
                    // names all end as 805 with parameter name Data3:cameraTriggerMode.
                    CameraTriggerMode cameraTriggerMode = (CameraTriggerMode)Enum.Parse(typeof(CameraTriggerMode), dataProviders, true);

                    switch (cameraTriggerMode)
                    {
                        case CameraTriggerMode.Immediate:
                            analysePictureParameter.PictureSource = PictureSource.CameraImmediate;
                            break;
                        case CameraTriggerMode.TriggerButton:
                            analysePictureParameter.PictureSource = PictureSource.CameraTriggerButton;
                            break;
                        default:
                            throw new Exception("Value not permitted.");
                    }
                }
                catch (Exception ex)
                {
                    throw new SimpleXmlRpcException(805, new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, "Data3:cameraTriggerMode", ex));
                }
            }

            // Barcode masks

            string masks = command.ParamToString(3);
            List<string> groupNames;
            List<string> codeMasks;

            try
            {
                // The parser fills two parallel lists in which entry i of groupNames pairs with
                // entry i of codeMasks; any exception it throws becomes 805 for Data4.
                BarcodeMasksString.Parse(masks, out groupNames, out codeMasks);
            }
            catch (Exception ex)
            {
                throw new SimpleXmlRpcException(805, new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, "Data4", ex));
            }

            for (int i = 0; i < groupNames.Count; i++)
            {
                analysePictureParameter.BarcodeReadingParameter.AddCodeMask(groupNames[i], codeMasks[i]);
            }

            // Error dialog

            analysePictureParameter.ShowErrorDialog = command.ParamToBool(4);

            // Checking and setting the flag inside one lock keeps two connections from both seeing
            // it clear. The flag is set before the try whose finally clears it, so a request
            // rejected with 806 never clears another run's flag.
            lock (SyncObject)
            {
                if (_instrumentCommandRunning)
                {
                    throw new SimpleXmlRpcException(806, GetErrorMessage(806));
                }
                _instrumentCommandRunning = true;
            }

            try
            {
                var controller = Controller.Instance;

                var log = LogServiceLocator.GetInstance();
                log.Info(string.Format(SimpleXmlRpcStrings.SimpleXmlRpcConnection_RunProfile_LogEntry__RunProfile_0_FromRemoteHost_1,
                    profile.Name, _remoteEndPoint));

                // The result is not returned by this call; it is read back from
                // controller.Document afterwards.
                controller.RunProfile(profile, analysePictureParameter, true);

                var responseData = new List<string>();

                var document = controller.Document;

                // Reply layout: BatchID and two empty lines. Only when the run succeeded with a
                // code identification do these follow: rack orientation, whether orientation
                // recovery was used, the rack code line (empty if there is none), and then each
                // group that was found.
                responseData.Add(document.BatchID);
                responseData.Add(String.Empty);
                responseData.Add(String.Empty);

                // After a failed run only the three leading lines are sent; the error number and
                // message travel in the response itself.
                if (document.CodeIdentification != null && document.ErrorInfo.ErrorNumber == 0)
                {
                    responseData.Add(Convert.ToString(document.RackOrientation));
                    responseData.Add(document.RackOrientationRecoveryUsed.ToString());

                    if (document.CodeIdentification.RackCode != null)
                    {
                        // Each code becomes one line of semicolon-terminated key=value fields; the
                        // code value and the error message are escaped so embedded semicolons do
                        // not split a field.
                        string rackmsg = string.Format("PositionNumber={0};PositionText={1};Error={2};CodeValue={3};ErrorMessage={4};",
                            document.CodeIdentification.RackCode.PositionNumber,
                            document.CodeIdentification.RackCode.PositionText,
                            document.CodeIdentification.RackCode.Error,
                            EscapeSemicolonInString(document.CodeIdentification.RackCode.CodeValue),
                            EscapeSemicolonInString(document.CodeIdentification.RackCode.ErrorMessage)
                            );
                        responseData.Add(rackmsg);
                    }
                    else
                    {
                        responseData.Add("");
                    }

                    // Groups are emitted in the fixed order Side, BottomTL, BottomBR, Tubes. A
                    // group missing from the identification is left out entirely, with no Begin or
                    // End marker.
                    var codeGroups = new List<CodeGroup>();
                    CodeGroup codegroup = document.CodeIdentification.FindCodeGroup("Side");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("BottomTL");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("BottomBR");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("Tubes");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }

                    foreach (var group in codeGroups)
                    {
                        // For example, a group named Tubes with two items yields
                        // "BeginGroup:Tubes", two code lines, then "EndGroup:Tubes".
                        responseData.Add("BeginGroup:" + group.Name);

                        foreach (var code in group.CodeItems)
                        {
                            string barmsg = string.Format("PositionNumber={0};PositionText={1};Error={2};CodeValue={3};ErrorMessage={4};",
                                code.PositionNumber,
                                code.PositionText,
                                code.Error,
                                EscapeSemicolonInString(code.CodeValue),
                                EscapeSemicolonInString(code.ErrorMessage)
                                );
                            responseData.Add(barmsg);
                        }

                        responseData.Add("EndGroup:" + group.Name);
                    }
                }

                return new SimpleXmlRpcResponse(
                    command.CommandName,
                    document.ErrorInfo.ErrorNumber,
                    document.ErrorInfo.ErrorMessage,
                    responseData
                    );
            }
            finally
            {
                // Runs whether the controller returned or threw, so a failed run does not leave
                // every connection stuck at 806.
                lock (SyncObject)
                {
                    _instrumentCommandRunning = false;
                }
            }
        }

        /// <summary>
        /// Validates and runs the profile as Rpc_Instrument_RunProfile does, with two differences:
        /// the controller gets false as its third argument, and the second response line carries a
        /// hash of the document's creation time for a later RunProfileExport. Its catch clauses are
        /// narrower, so parse errors that are not ArgumentException or FormatException reach
        /// ExecuteLoop's generic 800 reply.
        /// </summary>
        private SimpleXmlRpcResponse Rpc_Instrument_RunProfileRead(SimpleXmlRpcCommand command)
        {
            ReaderProfile profile = null;

            var analysePictureParameter = new AnalysePictureParameter();

            // Description for labelling pictures in captured data
            analysePictureParameter.Description = command.ParamToString(0);

            // Profile name
            string profileName = command.ParamToString(1);

            // Must be a valid profile found in configuration as profile name and has only the accepted value range
            profile = ReaderModel.Current.FindProfile(profileName);

            if (profile == null)
            {
                throw new SimpleXmlRpcException(805, string.Format("Profile '{0}' not found.", profileName));
            }
            else
            {
                // profile is adressed - if modified: reload profile from file
                try
                {
                    if (profile.IsModified)
                    {
                        profile = ReaderProfile.Load(ReaderProfileFile.NameToPath(profileName));
                    }
                }
                catch (Exception ex)
                {
                    throw new SimpleXmlRpcException(805, string.Format("Profile '{0}' not found.", profileName), ex);
                }
            }

            string dataProviders = command.ParamToString(2);

            if (dataProviders.StartsWith("File:", StringComparison.OrdinalIgnoreCase))
            {
                analysePictureParameter.PictureSource = PictureSource.File;
                analysePictureParameter.PictureFileName = dataProviders.Substring("File:".Length);
            }
            else if ("Simulation".Equals(dataProviders, StringComparison.OrdinalIgnoreCase))
            {
                analysePictureParameter.PictureSource = PictureSource.File;
            }
            else
            {
                try
                {
                    // Enum.Parse throws ArgumentException for an unknown name, and the default
                    // branch throws the same type, so both are caught below and answered as 805
                    // for Data3.
                    CameraTriggerMode cameraTriggerMode = (CameraTriggerMode)Enum.Parse(typeof(CameraTriggerMode), dataProviders, true);

                    switch (cameraTriggerMode)
                    {
                        case CameraTriggerMode.Immediate:
                            analysePictureParameter.PictureSource = PictureSource.CameraImmediate;
                            break;
                        case CameraTriggerMode.TriggerButton:

                            analysePictureParameter.PictureSource = PictureSource.CameraTriggerButton;
                            break;

                        default:
                            throw new ArgumentException("Value not permitted.");
                    }
                }
                catch (ArgumentException ex)
                {
                    throw new SimpleXmlRpcException(805, new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, "Data3", ex));
                }
            }

            // Barcode masks

            string masks = command.ParamToString(3);
            List<string> groupNames;
            List<string> codeMasks;

            try
            {
                // Only a FormatException is turned into 805 here.
                BarcodeMasksString.Parse(masks, out groupNames, out codeMasks);
            }
            catch (FormatException ex)
            {
                throw new SimpleXmlRpcException(805, new ArgumentException(SimpleXmlRpcStrings.Error_UnexpectedDataValue, "Data4", ex));
            }

            for (int i = 0; i < groupNames.Count; i++)
            {
                analysePictureParameter.BarcodeReadingParameter.AddCodeMask(groupNames[i], codeMasks[i]);
            }

            // Error dialog

            analysePictureParameter.ShowErrorDialog = command.ParamToBool(4);

            lock (SyncObject)
            {
                if (_instrumentCommandRunning)
                {
                    throw new SimpleXmlRpcException(806, GetErrorMessage(806));
                }
                _instrumentCommandRunning = true;
            }

            try
            {
                var controller = Quasavel.CodeReader.Core.Controller.Instance;

                var log = LogServiceLocator.GetInstance();
                log.Info(string.Format(SimpleXmlRpcStrings.SimpleXmlRpcConnection_RunProfile_LogEntry__RunProfile_0_FromRemoteHost_1, 
                    profile.Name, _remoteEndPoint));

                controller.RunProfile(profile, analysePictureParameter, false);

                var responseData = new List<string>();

                var document = controller.Document;

                // Add result structure per line in responseData list

                int batchHashCode = document.DocumentProperties.DateCreated.GetHashCode();

                // The client must pass the hash in the second line back as the only
                // RunProfileExport parameter; the export recomputes it from DateCreated and
                // compares.
                responseData.Add(document.BatchID);
                responseData.Add(batchHashCode.ToString());
                responseData.Add(String.Empty);

                if (document.ErrorInfo.ErrorNumber == 0 && document.CodeIdentification != null)
                {
                    responseData.Add(Convert.ToString(document.RackOrientation));
                    responseData.Add(document.RackOrientationRecoveryUsed.ToString());

                    if (document.CodeIdentification.RackCode != null)
                    {
                        string rackmsg = string.Format("PositionNumber={0};PositionText={1};Error={2};CodeValue={3};ErrorMessage={4};",
                            document.CodeIdentification.RackCode.PositionNumber,
                            document.CodeIdentification.RackCode.PositionText,
                            document.CodeIdentification.RackCode.Error,
                            EscapeSemicolonInString(document.CodeIdentification.RackCode.CodeValue),
                            EscapeSemicolonInString(document.CodeIdentification.RackCode.ErrorMessage)
                            );
                        responseData.Add(rackmsg);
                    }
                    else
                    {
                        responseData.Add("");
                    }

                    var codeGroups = new List<CodeGroup>();
                    CodeGroup codegroup = document.CodeIdentification.FindCodeGroup("Side");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("BottomTL");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("BottomBR");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }
                    codegroup = document.CodeIdentification.FindCodeGroup("Tubes");
                    if (codegroup != null)
                    {
                        codeGroups.Add(codegroup);
                    }

                    foreach (var group in codeGroups)
                    {
                        responseData.Add("BeginGroup:" + group.Name);

                        foreach (var code in group.CodeItems)
                        {
                            string barmsg = string.Format("PositionNumber={0};PositionText={1};Error={2};CodeValue={3};ErrorMessage={4};",
                                code.PositionNumber,
                                EscapeSemicolonInString(code.PositionText),
                                code.Error,
                                EscapeSemicolonInString(code.CodeValue),
                                EscapeSemicolonInString(code.ErrorMessage)
                                );
                            responseData.Add(barmsg);
                        }

                        responseData.Add("EndGroup:" + group.Name);
                    }
                }

                return new SimpleXmlRpcResponse(
                    command.CommandName,
                    document.ErrorInfo.ErrorNumber,
                    document.ErrorInfo.ErrorMessage,
                    responseData
                    );
            }
            finally
            {
                lock (SyncObject)
                {
                    _instrumentCommandRunning = false;
                }
            }
        }

        /// <summary>
        /// Exports the results of the current controller document, but only if the single parameter
        /// equals the hash that RunProfileRead returned for it. If RunProfileRead answered with
        /// hash H, a later RunProfileExport H succeeds only while no other run has replaced the
        /// document; after a replacement the creation time hashes differently and the reply is 807.
        /// </summary>
        private SimpleXmlRpcResponse Rpc_Instrument_RunProfileReport(SimpleXmlRpcCommand command)
        {
            int batchHashCode = command.ParamToInt(0);

            var controller = Controller.Instance;
            var document = controller.Document;

            // Both checks run before the busy flag is taken, so a stale or missing document is
            // rejected without blocking other connections.
            if (document == null || document.DocumentProperties == null)
            {
                // Export is not allowed due to no available data
                throw new SimpleXmlRpcException(Error_ExportResults_NoDataAvailable, SimpleXmlRpcStrings.Error_ReportResults_NoDataAvailable);
            }

            // different document currently in memory (then an export would provide the wrong one)
            DateTime exportDate = document.DocumentProperties.DateCreated;
            if (exportDate.GetHashCode() != batchHashCode)
            {
                throw new SimpleXmlRpcException(Error_ExportResults_NoDataAvailable, SimpleXmlRpcStrings.Error_ReportResults_NoDataAvailable);
            }

            lock (SyncObject)
            {
                if (_instrumentCommandRunning)
                {
                    throw new SimpleXmlRpcException(806, GetErrorMessage(806));
                }
                _instrumentCommandRunning = true;
            }

            try
            {
                // Checked again under the busy flag: another connection's run may have replaced the
                // document since the check above.
                if (controller.Document != document)
                {
                    throw new SimpleXmlRpcException(Error_ExportResults_NoDataAvailable, SimpleXmlRpcStrings.Error_ReportResults_NoDataAvailable);
                }

                var log = LogServiceLocator.GetInstance();
                log.Info(string.Format(SimpleXmlRpcStrings.LogEntry_ReportResults, _remoteEndPoint));

                controller.ReportResults();

                // The reply carries no data lines; success only means ReportResults returned
                // without throwing.
                return new SimpleXmlRpcResponse(command.CommandName);
            }
            finally
            {
                lock (SyncObject)
                {
                    _instrumentCommandRunning = false;
                }
            }
        }

        /// <summary>
        /// Data1 "present" saves the picture already held and "camera" takes a new one first. Data2
        /// (folder) and Data3 (file name) are combined into the target path, Data4 is the
        /// compression from 0 to 100, and Data5 allows overwriting.
        /// </summary>
        private SimpleXmlRpcResponse Rpc_Instrument_StoreImage(SimpleXmlRpcCommand command)
        {
            var source = command.ParamToString(0);
            bool inCamera;
            if (source.Equals("present", StringComparison.OrdinalIgnoreCase)) inCamera = false;
            else if (source.Equals("camera", StringComparison.OrdinalIgnoreCase)) inCamera = true;
            else
                throw new SimpleXmlRpcException(805, new ArgumentException(
                    SimpleXmlRpcStrings.Error_UnexpectedDataValue, "Data1"));

            string destinationFolder = command.ParamToString(1);
            string fileName = command.ParamToString(2);
            var imageCompression = command.ParamToInt(3);
            // For example, 101 or -1 is answered with 805 naming Data4.
            if (imageCompression < 0 || imageCompression > 100)
            {
                throw new SimpleXmlRpcException(805, new ArgumentOutOfRangeException(
                "Data4", imageCompression, SimpleXmlRpcStrings.DataValueOutOfRangeFrom0To100));
            }
            bool overwriteIfFileExists = command.ParamToBool(4);
            string filePath = Path.Combine(destinationFolder, fileName);
            // Without permission to overwrite, an existing file is rejected here, before the busy
            // flag is taken or anything is captured.
            if (!overwriteIfFileExists && File.Exists(filePath))
            {
                throw new SimpleXmlRpcException(805, new IOException(string.Format("File exists: '{0}'", filePath)));
            }

            lock (SyncObject)
            {
                if (_instrumentCommandRunning)
                {
                    throw new SimpleXmlRpcException(806, GetErrorMessage(806));
                }
                _instrumentCommandRunning = true;
            }

            try
            {
                // The same steps as the SiLA plug-in's StoreImage: a camera picture is taken first, then the
                // present picture is saved; the compression goes with the format the file name's extension names.
                var controller = Controller.Instance;
                if (inCamera)
                {
                    // Clearing the cancel flag first stops a cancellation left from an earlier
                    // action from aborting this capture.
                    controller.SetCanceled(false);
                    controller.OpenCamera(true);
                    controller.TakePictureAsync(true, true);
                    // A non-zero error code is raised as EasyCodeException, which is not a
                    // SimpleXmlRpcException, so the client gets the generic 800 reply from
                    // ExecuteLoop.
                    int ec = controller.TakePictureAwaitCompletion();
                    if (ec != 0)
                    {
                        throw new EasyCodeException(ec, controller.GetErrorMessage(ec));
                    }
                }
                // Checked on both paths, so a cancel flag that is still set aborts a "present"
                // save too; the ApplicationException also ends as the generic 800 reply.
                if (controller.IsCanceled)
                {
                    throw new ApplicationException("Action cancelled");
                }
                // For example, file "rack.jpg" with compression 80 gives "jpg 80"; a name without
                // an extension gives " 80".
                string pictureFormat = string.Format("{0} {1}", Path.GetExtension(fileName).TrimStart('.'), imageCompression);
                EasyCodeApp.Instance.CameraSavePicture(filePath, pictureFormat, 100);

                return new SimpleXmlRpcResponse(command.CommandName);
            }
            finally
            {
                lock (SyncObject)
                {
                    _instrumentCommandRunning = false;
                }
            }
        }

        /// <summary>
        /// Stores Data1 (address), Data2 (port) and Data3 (description) in AttachedDevice.Default,
        /// replacing any earlier device and raising its DeviceChanged event.
        /// </summary>
        private SimpleXmlRpcResponse Rpc_Instrument_AttachIDCapper(SimpleXmlRpcCommand command)
        {
            string ipAddress = command.ParamToString(0);
            int port = command.ParamToInt(1);
            string comment = command.ParamToString(2);

            AttachedDevice.Default.Attach(ipAddress, port, comment);

            return new SimpleXmlRpcResponse(command.CommandName);
        }

        private SimpleXmlRpcResponse Rpc_Instrument_DetachIDCapper(SimpleXmlRpcCommand command)
        {
            string ipAddress = command.ParamToString(0);

            // Detaches only when the given address matches the attached one, ignoring case;
            // otherwise nothing changes, and the reply is success either way.
            if (ipAddress.Equals(AttachedDevice.Default.IpAddress, StringComparison.OrdinalIgnoreCase))
            {
                AttachedDevice.Default.Detach();
            }

            return new SimpleXmlRpcResponse(command.CommandName);
        }
        #endregion

        /// <summary>
        /// Escapes text for the semicolon-separated fields. Backslashes are doubled first and each
        /// semicolon then gets a backslash, so "a;b\c" becomes "a\;b\\c"; in the other order the
        /// backslashes just added before semicolons would be doubled too. Null passes through
        /// unchanged, and string.Format renders it as empty.
        /// </summary>
        private static string EscapeSemicolonInString(string input)
        {
            if (input == null)
            {
                return input;
            }
            if (input.IndexOf('\\') != -1)
            {
                input = input.Replace(@"\", @"\\");
            }
            if (input.IndexOf(';') != -1)
            {
                input = input.Replace(";", @"\;");
            }
            return input;
        }

        /// <summary>
        /// Enum.Parse in the run handlers reads these names and numbers, and the switches there
        /// reject Unspecified.
        /// </summary>
        private enum CameraTriggerMode
        {
            Unspecified = 0,
            TriggerButton = 1, // Button
            Immediate = 2 // Immediate
        }
    }
}
