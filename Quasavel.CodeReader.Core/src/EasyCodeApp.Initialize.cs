using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Quasavel.CodeReader.Core
{
    public sealed partial class EasyCodeApp
    {
        /// <summary>
        /// Creates the COM object, wires its events, waits until the application runs and checks
        /// that its version is listed in EasyCodeII_Compatibility.txt under its program path (one
        /// version a line). An unlisted version throws IncompatibleEasyCodeIIException.
        /// </summary>
        private void Initialize()
        {
            Log.Debug("> Initialize()");
            _app = new easycodeii_idreaderLib.COM_Class();

            _app.AnalyseBarcode_Finished += ComObject_AnalyseCodeFinishedEventHandler;
            _app.AnalyseLabwareIdentification_Finished += ComObject_AnalyseLabwareIdentificationFinishedEventHandler;
            _app.Camera_TakePictureAsynchronous_Finished += ComObject_CameraTakePictureAsyncFinishedEventHandler;

            var stopwatch = Stopwatch.StartNew();
            while (!ApplicationIsRunning())
            {
                if (stopwatch.Elapsed.TotalSeconds > ApplicationIsRunningTimeoutSeconds)
                {
                    throw new TimeoutException(string.Format("EasyCodeII application did not start within {0} seconds.", ApplicationIsRunningTimeoutSeconds));
                }
                Thread.Sleep(InitPollPeriodMs);
            }

            ProgramPath = ApplicationGetProgramPath();
            _startupError = ApplicationGetStartError();

            string version = ApplicationGetVersion();
            string compatibilityFile = Path.Combine(ProgramPath, EasyCodeCompatibilityFileName);
            var compatibleVersions = File.ReadAllLines(compatibilityFile).Select(line => line.Trim());
            if (!compatibleVersions.Contains(version))
            {
                throw new IncompatibleEasyCodeIIException(version);
            }
            Log.Debug("< Initialize() version='{0}' programPath='{1}' startError={2}", version, ProgramPath, _startupError);
        }

        /// <summary>
        /// Unwires the events and releases the COM object; the instance is unusable afterwards.
        /// </summary>
        public void EasyStepUninitialize()
        {
            Log.Debug("> EasyStepUninitialize()");
            if (_app != null)
            {
                _app.AnalyseBarcode_Finished -= ComObject_AnalyseCodeFinishedEventHandler;
                _app.AnalyseLabwareIdentification_Finished -= ComObject_AnalyseLabwareIdentificationFinishedEventHandler;
                _app.Camera_TakePictureAsynchronous_Finished -= ComObject_CameraTakePictureAsyncFinishedEventHandler;
            }
            ReleaseComObject();
            Log.Debug("< EasyStepUninitialize()");
        }
    }
}
