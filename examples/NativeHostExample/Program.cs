/*
 * Runs the reader's command set in a fixed order, much as a native SiLA host calls the plug-in,
 * and prints every response through Print. The camera picture path goes into an environment
 * variable before the reader singleton is first obtained. Commands that return data fill ref
 * arguments, which start as null or zero and are printed after each call. The code results are
 * fetched only after ReadCode, and a second picture is taken with ReadCamera before the abort,
 * delay and error-event calls.
 */
using System;
using System.IO;
using Ch.InfoteamSoftware.Sila.CsBaseTypes;
using ch.infoteamsoftware.sila.serviceprovider.webservice;
using Quasavel.CodeReader.SilaProvider.Stub;

namespace NativeHostExample
{
    /// <summary>
    /// Calls the reader's plug-in as the native SiLA host does and prints each response and result.
    /// Argument: the camera's stand-in picture (default Pictures/Rack96.txt beside the program).
    /// </summary>
    static class Program
    {
        static void Print(string command, CsCmndResponse response)
        {
            // A null Message prints as an empty string instead of throwing, because it falls back
            // to an empty char array.
            Console.WriteLine("{0}: ReturnCode={1} Success={2} Message='{3}'", command, response.ReturnCode, response.Success, new string(response.Message ?? new char[0]));
        }

        static int Main(string[] args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // A given argument is resolved against the working directory, while the default is
            // resolved against the program's base directory.
            string picture = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(baseDir, "Pictures", "Rack96.txt");
            Environment.SetEnvironmentVariable("EasyCodeII_CameraPicture", picture);
            Console.WriteLine("Camera picture: {0}", picture);

            CodeReaderSingleton reader = CodeReaderSingleton.Instance();

            Print("Initialize", reader.Initialize());

            string paramsXml = "<ParameterSet><Parameter Name=\"Profile\">default</Parameter>"
                + "<Parameter Name=\"CameraTriggerMode\">Immediate</Parameter>"
                + "<Parameter Name=\"CodeMask\">Tubes=^TB</Parameter></ParameterSet>";
            Print("SetParameters", reader.SetParameters(paramsXml));
            string currentXml = null;
            // currentXml starts as null and holds the reader's current parameters only if the call
            // sets it through the ref argument.
            Print("GetParameters", reader.GetParameters(ref currentXml));
            Console.WriteLine(currentXml);

            Print("ReadCode", reader.ReadCode());

            string rackCode = null;
            Print("GetRackCodeResult", reader.GetRackCodeResult(ref rackCode));
            Console.WriteLine("  rack code '{0}'", rackCode);

            int rackStatus = 0;
            int[] positions = null, statuses = null;
            string[] names = null, codes = null;
            Print("GetCodeResult", reader.GetCodeResult(ref rackStatus, ref rackCode, ref positions, ref names, ref statuses, ref codes));
            Console.WriteLine("  rack status {0}, rack code '{1}', {2} tubes", rackStatus, rackCode, codes.Length);
            // positions, names, statuses and codes are read as parallel arrays with one entry per
            // tube, so the loop uses the length of codes for all four.
            for (int i = 0; i < codes.Length; i++)
            {
                Console.WriteLine("  {0,3} {1,-4} status {2,3} '{3}'", positions[i], names[i], statuses[i], codes[i]);
            }

            string resultXml = null;
            Print("GetCodeResult(xml)", reader.GetCodeResult(ref resultXml));
            Console.WriteLine(resultXml);

            string general = null, rackXml = null, tubeXml = null, labwareXml = null;
            Print("IDR_RunProfile", reader.IDR_RunProfile("Batch-1", "default", "Immediate", "Side=^RK;Tubes=^TB;", false,
                ref general, ref rackXml, ref tubeXml, ref labwareXml));
            Console.WriteLine("  general: {0}", general);
            Console.WriteLine("  rack: {0}", rackXml);
            // Math.Min keeps Substring in range: a 120-character tubeXml prints all 120
            // characters, and a 2000-character one prints only its first 400.
            Console.WriteLine("  tubes: {0}...", tubeXml.Substring(0, Math.Min(400, tubeXml.Length)));

            // A camera picture; the reader analyses it on its own, as after a trigger push.
            Print("ReadCamera", reader.ReadCamera());
            string storedPicture = Path.Combine(Path.GetTempPath(), "NativeHostExample-picture");
            // The picture is stored in the system temp folder, and IDR_StoreImage below writes to
            // the same name with "-2" appended.
            Print("StoreImage", reader.StoreImage(storedPicture));

            Print("IDR_StoreImage", reader.IDR_StoreImage("Present", storedPicture + "-2", "png fastest", 50, false));

            Print("AbortTakePicture", reader.AbortTakePicture());
            reader.AbortAnalyser();
            Console.WriteLine("AbortAnalyser: done");

            Console.WriteLine("Delay(1, 2): {0}", reader.Delay(1, 2));
            Console.WriteLine("Delay(1, 2): {0}", reader.Delay(1, 2));
            reader.Delay(2, 5);
            reader.DropDelayParameters(2);
            Console.WriteLine("DropDelayParameters(2): done");

            // The client answers the error event with its ABORT task.
            EventSenderWrapper eventSender = new EventSenderWrapper { SelectedTaskType = "ABORT" };
            Print("SendErrorEvent", reader.SendErrorEvent(eventSender));
            return 0;
        }
    }
}
