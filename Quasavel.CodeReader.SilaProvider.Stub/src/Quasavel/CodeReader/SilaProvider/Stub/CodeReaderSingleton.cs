/*
 * Adapts a shared code-reading controller to SiLA service-provider commands through one
 * process-wide instance. Settings such as the profile, camera trigger mode, image format and
 * percentage, and code masks are written by SetParameters and read back by GetParameters.
 * ReadCode, StoreImage and ReadCamera then use those stored settings, while the IDR_ commands take
 * every setting as an argument and leave the stored ones alone. All real work goes to the lazily
 * fetched Controller, and results are read from Controller.Document after a run. Most commands
 * catch any exception and turn it into a failed CsCmndResponse rather than throwing.
 */
namespace Quasavel.CodeReader.SilaProvider.Stub
{
    using System;
    using System.Collections.Generic;
    using Ch.InfoteamSoftware.Sila.CsBaseTypes;
    using Quasavel.CodeReader.Data;
    using Quasavel.CodeReader.Data.Utils;
    using Quasavel.CodeReader.Core;
    using NLog;
    using SilaXsd.ContinuationTaskXsd;
    using ch.infoteamsoftware.sila.serviceprovider.webservice;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Linq;
    using System.Threading;
    using Quasavel.CodeReader.Core.Communication;

    /// <summary>
    /// Holds reader settings between command calls, so a profile set by SetParameters stays in
    /// force for later ReadCode calls until it is replaced.
    /// </summary>
    public class CodeReaderSingleton
    {
        /// <summary>
        /// Logger for this class.
        /// </summary>
        static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created eagerly by the static initializer, so every caller of Instance() shares this one
        /// object and its stored settings.
        /// </summary>
        private static CodeReaderSingleton instance = new CodeReaderSingleton();

        /// <summary>Backing store for property <see cref="Controller"/></summary>
        private Quasavel.CodeReader.Core.Controller _controller = null;

        /// <summary>Backing store for property <see cref="CameraTriggerMode"/></summary>
        private CameraTriggerMode _cameraTriggerMode;

        /// <summary>Backing store for property <see cref="Profile"/></summary>
        private ReaderProfile _profile = null;

        /// <summary>
        /// Maps a request id to the seconds still left for that request's Delay countdown; an entry
        /// exists only while its countdown is running.
        /// </summary>
        Dictionary<int, int> delayTimes = new Dictionary<int, int>();

        /// <summary>Backing store for property <see cref="StoreImagePictureFormat"/></summary>
        private string _storeImagePictureFormat = "png fastest";

        /// <summary>Backing store for property <see cref="StoreImagePicturePercentage"/></summary>
        private int _storeImagePicturePercentage = 100;

        /// <summary>Backing store for property <see cref="CodeMaskList"/></summary>
        private List<string> _codeMaskList = new List<string>();

        /// <summary>
        /// Private so that the only instance is the static one above.
        /// </summary>
        private CodeReaderSingleton()
        {
            Log.Debug( "CodeReaderSingleton()" );
        }

        public static CodeReaderSingleton Instance()
        {
            return instance;
        }

        /// <summary>
        /// Controller.
        /// </summary>
        protected Controller Controller
        {
            // Fetched on first use and then cached, so code that reads _controller directly must
            // first go through this getter at least once.
            get
            {
                if( _controller == null )
                {
                    _controller = Controller.Instance;
                }

                return _controller;
            }
        }

        // ------------------------------------------------------------
        #region OLD SILA commands

        public CsCmndResponse Initialize()
        {
            // Reports success only if the controller raises no start error; any exception becomes
            // the failed response.
            Log.Debug( "> Initialize()" );
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                Controller.CheckStartError();
                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
                response.InitFromException( ex );
            }
            Log.Debug( "< Initialize() returnCode={0}, success={1}, message='{2}'", response.ReturnCode, response.Success, new string( response.Message ) );
            return response;
        }

        /// <summary>
        /// Counts down one second per call and returns true once the count for requestId reaches
        /// zero. For example, with seconds=3, three calls return false, false and then true, after
        /// which the entry is removed. The seconds argument only matters on the first call for an
        /// id, and a value of 0 or less finishes on that first call.
        /// </summary>
        public bool Delay(int requestId, int seconds)
        {
            Log.Debug("> Delay() requestId={0} seconds={1}", requestId, seconds);
            bool isFinished = false;

            // A repeated call for an id already counting down keeps the stored count and ignores
            // the new seconds value.
            if (!delayTimes.ContainsKey(requestId))
            {
                delayTimes.Add(requestId, seconds);
            }

            // Wait for 1 secunde to next is decrement
            Thread.Sleep(1000);

            // The count is decremented only after the one-second sleep, so each call blocks its
            // caller for about a second.
            delayTimes[requestId] = delayTimes[requestId] - 1;
            if (delayTimes[requestId] <= 0)
            {
                isFinished = true;

                // Removing the finished entry lets a later request with the same id start a fresh
                // countdown.
                DropDelayParameters(requestId);
            }

            Log.Debug("< Delay() finished={0}", isFinished);
            return isFinished;
        }

        /// <summary>
        /// Removes a countdown early; an id that has no entry is ignored.
        /// </summary>
        public void DropDelayParameters(int requestId)
        {
            Log.Debug("> DropDelayParameters( requestId={0})", requestId);

            if (delayTimes.ContainsKey(requestId))
            {
                delayTimes.Remove(requestId);
            }
            Log.Debug("< DropDelayParameters()");
        }

        /// <summary>
        /// Returns the current settings as a serialized ParameterSet. This uses the same parameter
        /// names that SetParameters accepts, so the output can be fed back to it. If building the
        /// XML fails, paramsXml keeps whatever value the caller passed in.
        /// </summary>
        public CsCmndResponse GetParameters( ref string paramsXml)
        {
            Log.Debug( "> GetParameters()" );
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                string profileName;
                // The profile is reported by file name without directory or extension, for example
                // a FullPath of "C:\p\A.ext" gives "A". An empty string is reported when no
                // profile is loaded or it has no path.
                if( _profile == null )
                {
                    profileName = "";
                }
                else if( string.IsNullOrEmpty( _profile.FullPath ) )
                {
                    profileName = "";
                }
                else
                {
                    profileName = System.IO.Path.GetFileNameWithoutExtension( _profile.FullPath );
                }

                // Create set of parameters to be returned to caller

                ParameterSet parameters = new ParameterSet
                {
                    ParameterList = new List<Parameter>
                    {
                        // Profile : Name of currently selected profile
                        new Parameter { Name = "Profile", Value = profileName },
                        new Parameter { Name = "StoreImage.PictureFormat", Value = _storeImagePictureFormat },
                        new Parameter { Name = "StoreImage.PicturePercentage", Value = _storeImagePicturePercentage.ToString() },
                        new Parameter { Name = "CameraTriggerMode", Value = _cameraTriggerMode.ToString() },
                    },
                };

                // all code masks as separate parameters

                foreach( string codeMask in _codeMaskList )
                {
                    // Each mask becomes its own "CodeMask" entry, so a list of three masks adds
                    // three parameters with the same name.
                    Parameter parameter = new Parameter { Name = "CodeMask", Value = codeMask, };
                    parameters.ParameterList.Add( parameter );
                }

                paramsXml = XmlSerializerHelper.SerializeToXmlString<ParameterSet>( parameters, true, false );

                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Exception throwex = new ApplicationException( "Failed to build paramsXml", ex );

                Log.Error( "Catch {0}", throwex.ToString() );
                response.InitFromException( throwex );
            }
            Log.Info( "< GetParameters returnCode={0}, success={1}, message='{2}', paramsXml=\n\t'{3}'", response.ReturnCode, response.Success, new string( response.Message ), paramsXml );
            return response;
        }

        /// <summary>
        /// Applies each parameter in the order given, and ignores names it does not recognize.
        /// Profile, picture format, percentage and trigger mode are stored as soon as they are
        /// read. If a later parameter then throws, those earlier values stay changed and the
        /// response reports the error. Only the code mask list is replaced as a whole, and only
        /// when every parameter succeeds.
        /// </summary>
        public CsCmndResponse SetParameters( string paramsXml )
        {
            Log.Debug( "> SetParameters( paramsXml=\n\t'{0}')", paramsXml );

            // Stays null unless at least one CodeMask parameter appears, which lets the existing
            // mask list survive a call that sends no masks.
            List<string> newCodeMaskList = null;

            CsCmndResponse response = new CsCmndResponse();
            try
            {
                ParameterSet parameters = XmlSerializerHelper.DeserializeFromXmlString<ParameterSet>( paramsXml );
                if( parameters != null )
                {
                    foreach( Parameter parameter in parameters.ParameterList )
                    {
                        switch( parameter.Name )
                        {
                            case "Profile" :
                                {
                                    // The profile name is turned into a file path and loaded right
                                    // away, so a bad name fails here and the previous profile is
                                    // kept.
                                    string profileFilePath = ReaderProfileFile.NameToPath( parameter.Value );
                                    try
                                    {
                                        _profile = ReaderProfile.Load( profileFilePath );
                                    }
                                    catch( Exception ex )
                                    {
                                        string msg = string.Format( "Failed to load profile with name '{0}'.", profileFilePath );
                                        throw new ArgumentException( msg, "Profile", ex );
                                    }
                                    break;
                                }
                            case "StoreImage.PictureFormat":
                                {
                                    _storeImagePictureFormat = parameter.Value;
                                    break;
                                }
                            case "StoreImage.PicturePercentage":
                                {
                                    // A non-numeric value throws a FormatException, which ends
                                    // processing and is reported in the response.
                                    _storeImagePicturePercentage = Convert.ToInt32( parameter.Value);
                                    break;
                                }
                            case "CameraTriggerMode" :
                                {
                                    CameraTriggerMode triggerMode;
                                    // Enum.TryParse here is case-sensitive and also accepts
                                    // numeric strings, so the text has to match a
                                    // CameraTriggerMode name exactly or be a number.
                                    if( Enum.TryParse( parameter.Value, out triggerMode ) )
                                    {
                                        _cameraTriggerMode = triggerMode;
                                    }
                                    else
                                    {
                                        string msg = string.Format( "Value '{0}' is not a valid CameraTriggerMode", parameter.Value );
                                        throw new ArgumentException( msg, "CameraTriggerMode" );
                                    }
                                    break;
                                }
                            case "CodeMask":
                                {
                                    // The list is created on the first CodeMask even if its value
                                    // is blank, so a single blank CodeMask clears all stored
                                    // masks.
                                    if( newCodeMaskList == null )
                                    {
                                        newCodeMaskList = new List<string>();
                                    }
                                    if( !string.IsNullOrWhiteSpace( parameter.Value ) )
                                    {
                                        // Splits at the first '=' only. For example, "Grp=AB=C"
                                        // gives the group "Grp" and the mask "AB=C", while "Grp"
                                        // alone yields one element and is rejected.
                                        var elems = parameter.Value.Split( new char[] { '=' }, 2 );
                                        if( elems.Length != 2 )
                                        {
                                            throw new ArgumentException( string.Format( "Invalid CodeMask parameter '{0}': Missing 'GroupName='", parameter.Value ), "CodeMask" );
                                        }
                                        else if( string.IsNullOrWhiteSpace( elems[1] ) )
                                        {
                                            throw new ArgumentException( string.Format( "Invalid CodeMask parameter '{0}': Mask is empty", parameter.Value ), "CodeMask" );
                                        }
                                        // The whole "GroupName=Mask" text is stored; ReadCode
                                        // splits it again when it builds the analysis parameters.
                                        newCodeMaskList.Add( parameter.Value );
                                    }
                                    break;
                                }
                        }
                    }
                }

                // Change global data on success

                if( newCodeMaskList != null )
                {
                    // The new list is swapped in only after every parameter has been processed
                    // without an exception, so a bad mask leaves the old list intact.
                    _codeMaskList = newCodeMaskList;
                }

                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
                response.InitFromException( ex );
            }
            Log.Debug( "< SetParameters() returnCode={0}, success={1}, message='{2}'", response.ReturnCode, response.Success, new string( response.Message ) );

            return response;
        }

        /// <summary>
        /// One more story like demonstration of the provider using continuation tasks
        /// together with the instance not being busy while waiting for the answer to the continuation task.
        /// </summary>
        /// <param name="eventWrapper"></param>
        /// <returns></returns>
        private string SendContinuationsTaskEvent(EventSenderWrapper eventWrapper)
        {
            // Sends an error event that offers a default CONTINUE task and the choices ABORT and
            // REPEAT, and returns the XML text that was sent.
            Log.Debug("> SendContinuationsTaskEvent");
            ContinuationTask continuationTask = new ContinuationTask
            {
                ErrorMessage = "TakePicture fails with Error:XXXX",
                DefaultTask = new ContinuationTaskDefaultTask
                {
                    AutomaticAfterTimeout = false,
                    TaskType = "CONTINUE",
                    TaskText = "Default Task selects continue.",
                    UserInteractionTimeout = XmlConvert.ToString( new TimeSpan( 0, 30, 0 ) ),
                },
                Task = new ContinuationTaskTask[]
                {
                    new ContinuationTaskTask
                    {
                        TaskType = "ABORT",
                        TaskText = "Cancel to take picture.",
                    },
                    new ContinuationTaskTask
                    {
                        TaskType = "REPEAT",
                        TaskText = "Try again to take a picture.",
                    },
                }
            };

            // The serialized object is not used further on; the XML actually sent is the literal
            // text built below.
            string xmlStr = XmlSerializerHelper.SerializeToXmlString( continuationTask, false, false );

            // Craft the ContinuationTask Xml
            StringBuilder sb = new StringBuilder( "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" );
            sb.Append( "<ContinuationTask xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"ContinuationTask.xsd\">" );
            sb.Append( "<ErrorMessage>TakePicture fails with Error:XXXX</ErrorMessage>" );
            sb.Append( "<DefaultTask AutomaticAfterTimeout=\"false\">" );
            sb.Append( "<TaskType>CONTINUE</TaskType>" );
            sb.Append( "<TaskText>Default Task selects continue</TaskText>" );
            sb.Append( "<UserInteractionTimeout>PT30M</UserInteractionTimeout>" );
            sb.Append( "</DefaultTask>" );
            sb.Append( " <Task>" );
            sb.Append( "<TaskType>ABORT</TaskType>" );
            sb.Append( "<TaskText>Cancel to take picture.</TaskText>" );
            sb.Append( "</Task>" );
            sb.Append( " <Task>" );
            sb.Append( "<TaskType>REPEAT</TaskType>" );
            sb.Append( "<TaskText>Try again to take a picture.</TaskText>" );
            sb.Append( "</Task>" );
            sb.Append( "</ContinuationTask>" );

            // The XML has no default namespace, which lets SendErrorEvent find elements by their
            // plain local names.
            Log.Debug( "SendErrorEvent IN continuationTask='{0}'", sb.ToString() );

            // Craft the event
            CsSilaReturnValue returnValue = new CsSilaReturnValue
            {
                deviceClass = 0,            // Device is not a SiLA device.
                returnCode = 2,             // Silent warning
                Message = "Command SendContinuationTask accepted",
                realDuration = 20,
            };
            Log.Debug( "SendErrorEvent SilaReturnValue: ReturnCode={0} DeviceClass={1} RealDuration={2} Message='{3}'", returnValue.returnCode, returnValue.deviceClass, returnValue.realDuration, returnValue.Message );

            Log.Debug( "> eventWrapper.SendErrorEvent(returnValue, continuationTask);" );
            // Send the event...
            CsSilaReturnValue resultValue = eventWrapper.SendErrorEvent( returnValue, sb );
            Log.Debug( "< eventWrapper.SendErrorEvent(returnValue, continuationTask);" );

            Log.Debug( "ErrorEvent Response SilaReturnValue: ReturnCode={0} DeviceClass={1} RealDuration={2} Message='{3}'", resultValue.returnCode, resultValue.deviceClass, resultValue.realDuration, resultValue.Message );

            // The returned string is the request XML in sb, not anything taken from resultValue.
            string resultString = sb.ToString();
            Log.Debug( "ErrorEvent Response continuationTask='{0}'", resultString );

            Log.Debug( "< SendContinuationsTaskEvent" );
            return resultString;
        }

        /// <summary>
        /// Sends the continuation-task event and then looks for SelectedTask/TaskType in the
        /// returned XML. An ABORT selection returns 1001 at once. Any other or missing selection
        /// waits 20 seconds and then returns AsyncCommandSucceeded. This command has no try/catch,
        /// so exceptions from sending or parsing reach the caller.
        /// </summary>
        public CsCmndResponse SendErrorEvent( EventSenderWrapper eventWrapper )
        {
            string response = SendContinuationsTaskEvent( eventWrapper );

            var element = XElement.Parse( response );
            string selectedTaskType = null;
            // Either element can be missing; the two null checks leave selectedTaskType null
            // rather than throwing.
            XElement selectedTask = element.Element( "SelectedTask" );
            if( selectedTask != null )
                selectedTask = selectedTask.Element( "TaskType" );
            if( selectedTask != null )
                selectedTaskType = selectedTask.Value;

            Log.Debug( "SendErrorEvent: SelectedTask='{0}'", selectedTaskType );

            bool isAbort = selectedTaskType == "ABORT";
            if( isAbort )
            {
                return GetResponseBack( 1001, "command 'SendDataEvent' succesful finished", true );
            }

            Thread.Sleep( 20000 );

            return GetResponseBack( SilaReturnCodes.AsyncCommandSucceeded, "command 'SendDataEvent' succesful finished", true );
        }

        /// <summary>
        /// Builds a response by hand, keeping MessageLength equal to the length of the character
        /// array made from message.
        /// </summary>
        internal CsCmndResponse GetResponseBack( int returnCode, string message, bool success )
        {
            CsCmndResponse response = new CsCmndResponse();
            response.ReturnCode = returnCode;
            response.Message = message.ToCharArray();
            response.MessageLength = response.Message.Length;
            response.Success = success;
            return response;
        }

        public CsCmndResponse AbortTakePicture()
        {
            Log.Debug( "> AbortTakePicture()" );

            CsCmndResponse response = new CsCmndResponse();

            try
            {
                // The cancel request goes to the controller; whether a picture is actually in
                // progress is the controller's concern.
                Controller.CancelTakePicture();
                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
                response.InitFromException( ex );
            }

            Log.Debug( "< AbortTakePicture() returnCode={0}, success={1}, message='{2}'", response.ReturnCode, response.Success, new string( response.Message ) );

            return response;
        }

        /// <summary>
        /// Runs the stored profile with the stored code masks and trigger mode and waits for it to
        /// finish. The results then live in Controller.Document for GetCodeResult and
        /// GetRackCodeResult. SetParameters must have loaded a profile first, or the call fails.
        /// </summary>
        public CsCmndResponse ReadCode()
        {
            Log.Debug( "> ReadCode( )" );

            CsCmndResponse response = new CsCmndResponse();
            try
            {
                if( _profile == null )
                {
                    throw new InvalidOperationException( "No profile specified." );
                }

                // Take parameters from member variables
                AnalysePictureParameter analysisParameter = new AnalysePictureParameter();

                // Add the set of all code masks
                char[] separators = new char[] { '=' };
                // Entries were already checked by SetParameters, but a malformed one is logged and
                // skipped here rather than failing the whole read.
                foreach( string codeMaskLiteral in _codeMaskList )
                {
                    string[] elems = codeMaskLiteral.Split( separators, 2 );
                    if( elems.Length != 2 )
                    {
                        Log.Error( "Reject invalid entry in code mask list: '{0}'", codeMaskLiteral );
                    }
                    else
                    {
                        analysisParameter.BarcodeReadingParameter.AddCodeMask( elems[0], elems[1] );
                    }
                }

                // Only Immediate takes a new picture from the camera; every other mode analyses
                // the picture already present.
                switch( _cameraTriggerMode )
                {
                    case CameraTriggerMode.Immediate:
                        analysisParameter.PictureSource = PictureSource.Camera;
                        break;
                    default:
                        analysisParameter.PictureSource = PictureSource.Present;
                        break;
                }

                // The third argument is passed as true here as in IDR_RunProfile; what it controls
                // is decided inside Controller.RunProfile.
                Controller.RunProfile( _profile, analysisParameter, true );

                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
                response.InitFromException( ex );
            }
            Log.Debug( "< ReadCode() returnCode={0}, success={1}, message='{2}'", response.ReturnCode, response.Success, new string( response.Message ) );

            return response;
        }

        /// <summary>
        /// Errors from the controller are only logged, so the caller never learns whether the abort
        /// worked.
        /// </summary>
        public void AbortAnalyser()
        {
            Log.Debug( "> AbortAnalyser()" );
            try
            {
                Controller.AbortAnalyser();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
            }
            Log.Debug( "< AbortAnalyser()" );
        }

        public CsCmndResponse GetCodeResult( ref string readResultXml )
        {
            Log.Debug( "> GetCodeResult( )" );
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                // Serializes the whole document left by the last run, whichever command started
                // that run.
                readResultXml = XmlSerializerHelper.SerializeToXmlString<CodeReaderDocument>( Controller.Document, true, false );

                response.InitSucceeded();
            }
            catch( Exception ex )
            {
                Log.Error( "Catch {0}", ex.ToString() );
                response.InitFromException( ex );
            }
            Log.Debug( "< GetCodeResult() ReturnCode={0}, Success={1}, Message='{2}' ReadResultXml='{3}'", response.ReturnCode, response.Success, new string( response.Message ), readResultXml );
            return response;
        }

        /// <summary>
        /// What was ...GetRackCode has been extended so that its called from Service Provider command call only 
        /// </summary>
        /// <param name="rackCode"></param>
        /// <returns></returns>
        public CsCmndResponse GetRackCodeResult(ref string rackCode)
        {
            // Joins every code in the "Side" group with newline characters, for example codes "A"
            // and "B" give "A\nB". The result is empty when there is no identification data or no
            // such group.
            Log.Debug("> GetRackCodeResult( )");
            // Cleared first so a failure or a missing group never hands back an older value.
            rackCode = string.Empty;
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                if( Controller.Document.CodeIdentification != null)
                {
                    CodeGroup rackCodeGroup = Controller.Document.CodeIdentification.FindCodeGroup("Side");
                    if(rackCodeGroup != null)
                    {
                        string rCode = "";
                        foreach(var item in rackCodeGroup.CodeItems)
                        {
                            if (rCode.Length > 0)
                                rCode += "\n";
                            rCode += item.CodeValue;
                        }
                        rackCode = rCode;
                    }
                }

                response.InitSucceeded();
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< GetRackCodeResult() ReturnCode={0}, Success={1}, Message='{2}' rackCode='{3}'", response.ReturnCode, response.Success, new string(response.Message), rackCode);
            return response;
        }

        /// <summary>
        /// Flattens the last run's results into a rack status and code, plus four parallel tube
        /// arrays where index i of each describes the same tube. When there is no identification
        /// data at all, the rack gets the no-code status and every array is empty.
        /// </summary>
        public CsCmndResponse GetCodeResult(ref int rackStatus, ref string rackCode, ref int[] tubePositions, ref string[] tubePositionNames, ref int[] tubeStatuses, ref string[] tubeCodes)
        {
            Log.Debug("> GetCodeResult( )");
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                if(Controller.Document.CodeIdentification == null)
                {
                    //In case of none or multiple trigger we have no error and empty data
                    rackStatus = ErrorNumber.EasyCode_Barcode_NoCodeDetected;
                    rackCode = "";
                    tubePositions = new int[0];
                    tubePositionNames = new string[0];
                    tubeStatuses = new int[0];
                    tubeCodes = new string[0];
                }
                else
                {
                    CodeGroup rackCodeGroup = Controller.Document.CodeIdentification.FindCodeGroup("Side");
                    if(rackCodeGroup != null)
                    {
                        // Exactly one side code gives its own error and value. Any other count,
                        // including an empty group, is reported as more than one code found with
                        // an empty rack code.
                        if(rackCodeGroup.CodeItems.Count == 1)
                        {
                            rackStatus = rackCodeGroup.CodeItems[0].Error;
                            rackCode = rackCodeGroup.CodeItems[0].CodeValue;
                        }
                        else
                        {
                            //In case of multiple trigger we have no error and empty data because theres no mapping possible to a tube
                            //So no code has been found
                            rackStatus = ErrorNumber.EasyCode_Barcode_MoreThanOneCodeFound;
                            rackCode = "";
                        }
                    }
                    else
                    {
                        //In case of none trigger we have no error and empty data
                        rackStatus = ErrorNumber.EasyCode_Barcode_NoCodeDetected;
                        rackCode = "";
                    }
                    
                    CodeGroup tubesCodeGroup = Controller.Document.CodeIdentification.FindCodeGroup("Tubes");
                    if(tubesCodeGroup != null)
                    {
                        // All four arrays are sized from the same count, so they always have equal
                        // length.
                        int itemCount = tubesCodeGroup.CodeItems.Count;
                        tubePositions = new int[itemCount];
                        tubePositionNames = new string[itemCount];
                        tubeStatuses = new int[itemCount];
                        tubeCodes = new string[itemCount];
                        for(int i = 0; i < itemCount; i++)
                        {
                            Code code = tubesCodeGroup.CodeItems[i];
                            tubePositions[i] = code.PositionNumber;
                            tubePositionNames[i] = code.PositionText;
                            tubeStatuses[i] = code.Error;
                            tubeCodes[i] = code.CodeValue;
                        }
                    }
                    else
                    {
                        //In case of none trigger we have no error and empty data
                        tubePositions = new int[0];
                        tubePositionNames = new string[0];
                        tubeStatuses = new int[0];
                        tubeCodes = new string[0];
                    }
                }
                response.InitSucceeded();
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< GetCodeResult() ReturnCode={0}, Success={1}, Message='{2}' RackStatus={3} RackCode='{4}' ", response.ReturnCode, response.Success, new string(response.Message), rackStatus, rackCode);
            return response;
        }

        /// <summary>
        /// Saves the current camera picture using the format and percentage last set through
        /// SetParameters, which default to "png fastest" and 100.
        /// </summary>
        public CsCmndResponse StoreImage(string filePath)
        {
            Log.Debug("> StoreImage filePath='{0}'", filePath);
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                EasyCodeApp.Instance.CameraSavePicture(filePath, _storeImagePictureFormat, _storeImagePicturePercentage);
                response.InitSucceeded();
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< StoreImage() ReturnCode={0}, Success={1}, Message='{2}'", response.ReturnCode, response.Success, new string(response.Message));
            return response;
        }

        /// <summary>
        /// Open and read image data
        /// </summary>
        /// <returns></returns>
        public CsCmndResponse ReadCamera()
        {
            // Supports only the Immediate and DelayedOne trigger modes. Each step opens the
            // camera, takes a picture asynchronously and waits for completion. After every step it
            // checks for cancellation and returns early with the response still unset, which also
            // skips the closing log line. A nonzero completion result is turned into an
            // EasyCodeException carrying the controller's message for that number.
            Log.Debug("> ReadCamera");
            CsCmndResponse response = new CsCmndResponse();
            try
            {
                if(_cameraTriggerMode == CameraTriggerMode.Immediate || _cameraTriggerMode == CameraTriggerMode.DelayedOne)
                {
                    // Going through the Controller property here also fills _controller, which the
                    // following lines use directly.
                    Controller.SetCanceled(false);

                    // Open the camera...
                    _controller.OpenCamera(true);
                    if(_controller.IsCanceled)
                    {
                        return response;
                    }

                    // Take Image and analyse in async mode...
                    _controller.TakePictureAsync(_cameraTriggerMode == CameraTriggerMode.Immediate, true);

                    if(_controller.IsCanceled)
                    {
                        return response;
                    }

                    // Wait for completion...
                    int result = _controller.TakePictureAwaitCompletion();

                    if(_controller.IsCanceled)
                    {
                        return response;
                    }

                    if(result != 0)
                    {
                        throw new EasyCodeException(result, GetEasyCodeErrorMessage(result));
                    }
                    response.InitSucceeded();
                }
                else
                {
                    throw new ApplicationException("Unexpected CameraTriggerMode");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< ReadCamera() ReturnCode={0}, Success={1}, Message='{2}'", response.ReturnCode, response.Success, new string(response.Message));
            return response;
        }

        #endregion

        #region SiLA commands

        /// <summary>
        /// Runs one profile using only the arguments, without reading or changing the stored
        /// profile, trigger mode or masks. It returns four XML strings built from the resulting
        /// document. The general XML is produced after every successful run. Rack and tube XML are
        /// produced only when the document has identification data, and the labware XML is always
        /// empty. showErrorDialog is only logged.
        /// </summary>
        public CsCmndResponse IDR_RunProfile(string batchID, string profileName, string cameraTriggerMode, string barcodeGroupsAndMasks, bool showErrorDialog, ref string outGeneralXml, ref string outRackCodeXml, ref string outTubeCodeXml, ref string outLabwareIdentificationXml)
        {
            Log.Debug("> IDR_RunProfile batchID='{0}' profileName='{1}' cameraTriggerMode='{2}' barcodeGroupsAndMasks='{3}' showErrorDialog={4}", batchID, profileName, cameraTriggerMode, barcodeGroupsAndMasks, showErrorDialog);

            // All outputs are cleared up front so that a caller receives empty strings on failure
            // instead of its own earlier values.
            outGeneralXml = string.Empty;
            outRackCodeXml = string.Empty;
            outTubeCodeXml = string.Empty;
            outLabwareIdentificationXml = string.Empty;

            CsCmndResponse response = new CsCmndResponse();
            try
            {
                AnalysePictureParameter param = new AnalysePictureParameter();

                param.Description = batchID;

                //Profile
                string profileFilePath = ReaderProfileFile.NameToPath( profileName );
                ReaderProfile profile;
                try
                {
                    profile = ReaderProfile.Load( profileFilePath );
                }
                catch( Exception ex )
                {
                    string msg = string.Format("Failed to load profile with name '{0}'.", profileName);
                    throw new ArgumentException( msg, "Profile", ex );
                }

                //CameraTriggerMode
                CameraTriggerMode camTriggerMode;
                if (!Enum.TryParse(cameraTriggerMode, out camTriggerMode))
                {
                    string msg = string.Format("Value '{0}' is not a valid CameraTriggerMode", cameraTriggerMode);
                    throw new ArgumentException(msg, "CameraTriggerMode");
                }

                //Groups and masks
                List<string> groups;
                List<string> masks;
                // Gives parallel group and mask lists; the loop below indexes masks by the group
                // count, so both lists must have the same length.
                BarcodeMasksString.Parse(barcodeGroupsAndMasks, out groups, out masks);
                for (int i = 0; i < groups.Count; i++)
                {
                    string group = groups[i];
                    string mask = masks[i];
                    param.BarcodeReadingParameter.AddCodeMask(group, mask);
                }


                // Same mapping as ReadCode: Immediate takes a new camera picture, and any other
                // mode analyses the present picture.
                switch (camTriggerMode)
                {
                    case CameraTriggerMode.Immediate:
                        param.PictureSource = PictureSource.Camera;
                        break;
                    default:
                        param.PictureSource = PictureSource.Present;
                        break;
                }

                Controller.RunProfile(profile, param, true);

                CodeReaderDocument doc = Controller.Document;

                GeneralResult generalResult = new GeneralResult();
                generalResult.BatchID = batchID;
                // The document properties and error info are placed into the general result
                // together with the caller's batch id.
                generalResult.DocumentProperties = doc.DocumentProperties;
                generalResult.ErrorInfo = doc.ErrorInfo;

                outGeneralXml = XmlSerializerHelper.SerializeToXmlString(generalResult, false, false);

                // Groups that are missing stay unset in the result, so only the side and bottom
                // groups that were found get serialized.
                RackCodeResult rackCodeResult = new RackCodeResult();

                if (doc.CodeIdentification != null)
                {
                    CodeGroup sideCodeGroup = doc.CodeIdentification.FindCodeGroup("Side");
                    if (sideCodeGroup != null)
                        rackCodeResult.SideCode = sideCodeGroup;

                    CodeGroup bottomTLCodeGroup = doc.CodeIdentification.FindCodeGroup("BottomTL");
                    if (bottomTLCodeGroup != null)
                        rackCodeResult.BottomCodeTL = bottomTLCodeGroup;

                    CodeGroup bottomBRCodeGroup = doc.CodeIdentification.FindCodeGroup("BottomBR");
                    if (bottomBRCodeGroup != null)
                        rackCodeResult.BottomCodeBR = bottomBRCodeGroup;

                    outRackCodeXml = XmlSerializerHelper.SerializeToXmlString(rackCodeResult, false, false);

                    TubeCodeResult tubeCodeResult = new TubeCodeResult();
                    // A missing "Tubes" group still produces tube XML, built from an empty
                    // TubeCodeResult.
                    CodeGroup tubesCodeGroup = doc.CodeIdentification.FindCodeGroup("Tubes");
                    if (tubesCodeGroup != null)
                        tubeCodeResult.TubeCode = tubesCodeGroup;

                    outTubeCodeXml = XmlSerializerHelper.SerializeToXmlString(tubeCodeResult, false, false);
                }

                outLabwareIdentificationXml = string.Empty;

                response.InitSucceeded();
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< IDR_RunProfile() ReturnCode={0}, Success={1}, Message='{2}'", response.ReturnCode, response.Success, new string(response.Message));
            return response;
        }

        /// <summary>
        /// Saves a picture to filePath with the given format and scale. With "Camera" it first
        /// takes a fresh picture, and with "Present" it saves the picture already held. The match
        /// ignores case, and any other value is rejected. A cancellation at any checked point
        /// returns early with the response left unset. showErrorDialog is only logged.
        /// </summary>
        public CsCmndResponse IDR_StoreImage(string pictureSource, string filePath, string pictureFormat, int scale, bool showErrorDialog)
        {
            Log.Debug("> IDR_StoreImage pictureSource='{0}' filePath='{1}' pictureFormat='{2}' scale={3} showErrorDialog={4}", pictureSource, filePath, pictureFormat, scale, showErrorDialog);

            CsCmndResponse response = new CsCmndResponse();
            try
            {
                bool storeFromCam = false;
                if(string.Compare("Camera", pictureSource, true) == 0)
                {
                    storeFromCam = true;
                }
                else if(string.Compare("Present", pictureSource, true) == 0)
                {
                    storeFromCam = false;
                }
                else
                {
                    throw new ArgumentException(string.Format("Argument '{0}' is not a valid PictureSource. Valid values are 'camera', 'present'", pictureSource), "pictureSource");
                }

                if(storeFromCam)
                {
                    Controller.SetCanceled(false);

                    // Open the camera...
                    Controller.OpenCamera(true);
                    if(Controller.IsCanceled)
                    {
                        return response;
                    }

                    // Take Image and analyse in async mode...
                    Controller.TakePictureAsync(true, true);

                    if(Controller.IsCanceled)
                    {
                        return response;
                    }

                    // Wait for completion...
                    int result = Controller.TakePictureAwaitCompletion();

                    if(result != 0)
                    {
                        throw new EasyCodeException(result, GetEasyCodeErrorMessage(result));
                    }
                }

                // Also checked on the Present path, so a cancel flag left set by an earlier
                // command prevents saving.
                if(Controller.IsCanceled)
                {
                    return response;
                }

                EasyCodeApp.Instance.CameraSavePicture(filePath, pictureFormat, scale);
                response.InitSucceeded();
            }
            catch (Exception ex)
            {
                Log.Error("Catch {0}", ex.ToString());
                response.InitFromException(ex);
            }
            Log.Debug("< IDR_StoreImage() ReturnCode={0}, Success={1}, Message='{2}'", response.ReturnCode, response.Success, new string(response.Message));
            return response;
        }

        #endregion

        #region Error messages

        /// <summary>
        /// Return the message text of an error number.
        /// </summary>
        /// <param name="errorNumber"></param>
        /// <returns></returns>
        public string GetEasyCodeErrorMessage(int errorNumber)
        {
            // Passes the number straight to the controller, which also supplies the messages
            // ReadCamera and IDR_StoreImage put into their exceptions.
            return Controller.GetErrorMessage(errorNumber);
        }

        #endregion

    }
}
