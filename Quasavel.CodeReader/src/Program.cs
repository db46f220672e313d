using System;
using System.Configuration;
using System.Threading;
using Quasavel.CodeReader.Core;

namespace Quasavel.CodeReader
{
    /// <summary>
    /// Starts the code reader: the controller, which starts the services its app.config enables (SiLA hosts,
    /// discovery, XML-RPC), with the simulation picture its app.config names, and the reader model with the profiles
    /// that XML-RPC RunProfile looks up; ends on ENTER.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // ReaderModel takes its task scheduler from the current synchronization context.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            var controller = Controller.Instance;
            // The picture that a "Simulation" run analyses.
            controller.SimulationPictureFilePath = ConfigurationManager.AppSettings["SimulationPictureFilePath"];
            ReaderModel.Current = new ReaderModel(controller);
            ReaderModel.Current.LoadProfiles();

            Console.WriteLine("Code reader started. Press ENTER to end program.");
            Console.ReadLine();
            controller.Shutdown();
        }
    }
}
