using System;
using System.Windows.Forms;

namespace InstallSettings
{
    /// <summary>
    /// InstallSettings &lt;sourceRoot&gt; &lt;destinationRoot&gt;: finds the settings to install, then
    /// MainForm asks about each conflict, copies and ends the process (exit code 0, or 3 on errors).
    /// </summary>
    internal static class Program
    {
        public const string Title = "Install Settings";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: InstallSettings <sourceRoot> <destinationRoot>");
                return 1;
            }

            var installer = new SettingsInstaller
            {
                SourceRoot = new DirectoryItem(args[0]),
                DestinationRoot = new DirectoryItem(args[1])
            };
            installer.Prepare();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(installer));
            return 0;
        }
    }
}
