using System;
using System.Diagnostics;
using NLog;

namespace Quasavel.CodeReader.Core.Export
{
    /// <summary>
    ///     Launches (starts) the specified process. The process does not necessarily need to know about EasyCodeII.
    ///     Optionally the code reader program waits until the launched process terminates. It is recommended to only wait
    ///     if we can be sure that the process terminates.
    /// </summary>
    public class StartProcess : ExportActivity
    {
        private string _command;

        public string Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
                // DisplayName is built from Command, so it is raised as changed too.
                RaisePropertyChanged("DisplayName");
            }
        }

        public string Arguments { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        ///     Obtains or sets a value indicating whether to use the operating system shell to start the process.
        /// </summary>
        public bool UseShellExecute { get; set; }

        /// <summary>
        ///     If true the current reader program waits until the process has exited.
        /// </summary>
        public bool WaitUntilProcessTerminates { get; set; }

        public override void Initialize(ExportContext exportContext)
        {
            base.Initialize(exportContext);
        }

        public override void Export()
        {
            // substitute named formatting variables delimited with {angular brackets} 
            string command = Environment.ExpandEnvironmentVariables(Command);
            command = ResolveNamedFormat(command);

            string commandArgs = ResolveNamedFormat(Arguments);
            string initialDirectory = Environment.ExpandEnvironmentVariables(InitialDirectory ?? "");
            initialDirectory = ResolveNamedFormat(initialDirectory);

            Log.Debug("> Export()\n  Command={0}\n  Arguments={1}\n  InitialDirectory={2}\n  UseShellExecute={3} WaitUntilExit={4}",
                      command, commandArgs, initialDirectory, UseShellExecute, WaitUntilProcessTerminates);

            // Process.Start can return null, for example when the shell reuses a process that is
            // already running. In that case nothing is waited on.
            Process process = Process.Start(new ProcessStartInfo
                                          {
                                              FileName = command,
                                              Arguments = commandArgs,

                                              WorkingDirectory = initialDirectory,


                                              // If UseShellExecute is false, 
                                              // Windows only recognizes exe files. UseShellExecute is true, Windows uses it's built-in file associations mechanism
                                              UseShellExecute = UseShellExecute,

                                          });
            try
            {
                if (WaitUntilProcessTerminates && process != null)
                {
                    // This blocks the export with no timeout until the process exits.
                    process.WaitForExit();
                }
            }
            finally
            {
                if (process != null) process.Dispose();
            }

            Log.Debug("< Export");
        }

        public override string DisplayName
        {
            get
            {
                return string.Format("Start process: {0}", Command);
            }
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
