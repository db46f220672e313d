/*
 * Resolves install conflicts before installing, first for the installer's conflicting profiles and
 * then for its conflicting rack types. Each conflict gets an InstallActionInputBox, and the chosen
 * action is stored on that item's InstallAction for the installer to use. Within one list, the "do
 * this for the next conflicts" choice applies the last answer to the remaining items without
 * further boxes. Every box after the first opens at the previous box's location and size, across
 * both lists. Once all conflicts are settled, the installer runs and the process exits with code 0
 * on success or 3 on any error.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace InstallSettings
{
    public partial class MainForm : Form
    {
        private SettingsInstaller Installer { get; set; }

        internal MainForm(SettingsInstaller installer)
        {
            this.Installer = installer;
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // These three values carry a box's position and size to the next box, and they are not
            // reset between the profile and rack type loops.
            bool hasPositionedFormFirst = false;
            Size inputBoxSize = Size.Empty;
            Point inputBoxLocation = Point.Empty;

            // Profile check for conflicts
            if (this.Installer.ConflictProfiles.Count > 0)
            {
                bool doThisForAllProfilesConflicts = false;
                // This start value is never applied, because the flag starts false and a box sets
                // both the action and the flag before any item is skipped.
                InstallAction thisInputBoxAction = InstallAction.CopyAndReplace;
                for (int i = 0; i < this.Installer.ConflictProfiles.Count; i++)
                {
                    FileItem conflictProfile = this.Installer.ConflictProfiles[i];

                    // The flag belongs to this list only, so the rack type conflicts below still
                    // get their own box.
                    if (doThisForAllProfilesConflicts)
                    {
                        // Perform this option for all conflicts
                        conflictProfile.InstallAction = thisInputBoxAction;
                    }
                    else
                    {
                        // This user has not checked the dialog box "Do this for all user conflicts".
                        // Present him with the initial dialog box.
                        FileInfo destinationFile = new FileInfo(conflictProfile.DestinationPath);
                        using (InstallActionInputBox box = new InstallActionInputBox())
                        {
                            // The first box centres on this form, and later boxes reappear where
                            // the user left the previous one.
                            if (hasPositionedFormFirst)
                            {
                                box.StartPosition = FormStartPosition.Manual;
                                box.Location = inputBoxLocation;
                                box.Size = inputBoxSize;
                            }

                            box.Text = "Install Profile";
                            box.DisableButtonCopyButKeepBothFiles = false;
                            box.Heading = string.Format("There is already a profile with the same name: {0}.", conflictProfile.FileNameWithoutExtension);
                            box.SubHeading = "Click the profile you want to keep";

                            // The "\n" breaks split each label into lines: a description, the file
                            // name and the source file's last write time in general date format.
                            box.LabelCopyAndReplace =
                                "Replace the installed profile with the profile you are installing:" + "\n" +
                                    Path.GetFileName(conflictProfile.RelativeFilePath) + "\n" +
                                    string.Format("Date modified: {0:G}", conflictProfile.SourceFileInfo.LastWriteTime);
                            box.LabelDontCopy =
                                "No profile will be changed. Leave this profile in the destination folder:" + "\n" +
                                    Path.GetFileName(conflictProfile.RelativeFilePath) + "\n" +
                                    string.Format("Date modified: {0:G}", destinationFile.LastWriteTime);
                            // Shows the name that SettingsInstaller.GetUniqueNumberedFilePath
                            // gives for the destination path, so the user sees the new name before
                            // choosing.
                            box.LabelCopyButKeepBothFiles =
                                string.Format("The profile you are installing will be renamed \"{0}\"",
                                    Path.GetFileName(SettingsInstaller.GetUniqueNumberedFilePath(conflictProfile.DestinationPath)));

                            // This counts the items left after this one; with 5 conflicts and i =
                            // 1, it is 3, and the last conflict gets 0, which hides the check box.
                            box.NumberOfNextConflicts = this.Installer.ConflictProfiles.Count - i - 1;

                            // The return value is ignored; if no button was pressed, the box keeps
                            // its default, DontCopy.
                            box.ShowDialog(this);
                            conflictProfile.InstallAction = box.InstallAction;
                            thisInputBoxAction = box.InstallAction;
                            // Results are read inside the using block, while the closed box is not
                            // yet disposed.
                            doThisForAllProfilesConflicts = box.UseInstallActionForNextConflicts;

                            inputBoxSize = box.Size;
                            inputBoxLocation = box.Location;
                            hasPositionedFormFirst = true;
                        }
                    }
                }
            }

            // Rack type check for conflicts
            if (this.Installer.ConflictRackTypes.Count > 0)
            {
                bool doThisForAllRackTypeConflicts = false;
                InstallAction thisInputBoxAction = InstallAction.CopyAndReplace;
                for (int i = 0; i < this.Installer.ConflictRackTypes.Count; i++)
                {
                    FileItemWithDependencies conflictRackType = this.Installer.ConflictRackTypes[i];

                    if (doThisForAllRackTypeConflicts)
                    {
                        // Perform this option for all conflicts
                        conflictRackType.InstallAction = thisInputBoxAction;
                    }
                    else
                    {
                        // This user has not checked the dialog box "Do this for all user conflicts".
                        // Present him with the initial dialog box.
                        FileInfo destinationFile = new FileInfo(conflictRackType.DestinationPath);
                        using (InstallActionInputBox box = new InstallActionInputBox())
                        {
                            if (hasPositionedFormFirst)
                            {
                                box.StartPosition = FormStartPosition.Manual;
                                box.Location = inputBoxLocation;
                                box.Size = inputBoxSize;
                            }
                            box.Text = "Install Rack Type";
                            // The keep-both label is left unset here, so OnLoad clears its text.
                            box.DisableButtonCopyButKeepBothFiles = true; // Only replace or don't copy.
                            box.Heading = string.Format("There is already a rack type with the same name: {0}.", conflictRackType.FileNameWithoutExtension);
                            box.SubHeading = "Click the rack type you want to keep";

                            // Rack type labels also show the version that
                            // SettingsInstaller.GetRackTypeVersion reads from the source file, and
                            // below from the destination file, so the two can be compared.
                            box.LabelCopyAndReplace =
                                "Replace the installed rack type with the rack type you are installing:" + "\n" +
                                    Path.GetFileName(conflictRackType.RelativeFilePath) + "\n" +
                                    string.Format("Version: {0}", SettingsInstaller.GetRackTypeVersion(conflictRackType.SourcePath)) + "\n" +
                                    string.Format("Date modified: {0:G}", conflictRackType.SourceFileInfo.LastWriteTime);
                            box.LabelDontCopy =
                                "No rack type will be changed. Leave this rack type in the destination folder:" + "\n" +
                                    Path.GetFileName(conflictRackType.RelativeFilePath) + "\n" +
                                    string.Format("Version: {0}", SettingsInstaller.GetRackTypeVersion(conflictRackType.DestinationPath)) + "\n" +
                                    string.Format("Date modified: {0:G}", destinationFile.LastWriteTime);

                            box.NumberOfNextConflicts = this.Installer.ConflictRackTypes.Count - i - 1;

                            box.ShowDialog(this);
                            conflictRackType.InstallAction = box.InstallAction;
                            thisInputBoxAction = box.InstallAction;
                            doThisForAllRackTypeConflicts = box.UseInstallActionForNextConflicts;

                            inputBoxSize = box.Size;
                            inputBoxLocation = box.Location;
                            hasPositionedFormFirst = true;
                        }
                    }
                }
            }

            // Install ends the process in both of its branches, so unless Execute throws, OnLoad
            // never returns and the form never stays open.
            Install();
        }

        private void Install()
        {
            // Execute runs after every conflicting item has its InstallAction set above.
            this.Installer.Execute();

            if (Installer.Errors.Count == 0)
            {
                // Success
                Environment.Exit(0);
            }
            else
            {
                // Error
                string message = "";
                // Each error's exception message goes to the console and onto its own line in the
                // message box text.
                Installer.Errors.ForEach((ErrorInfo info) =>
                {
                    Console.WriteLine("ERROR: " + info.Exception.Message);
                    message += info.Exception.Message + "\n";
                });

                MessageBox.Show(message, Program.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The exit code 3 lets a calling script tell a failed install from success (0).
                Environment.ExitCode = 3;
                Environment.Exit(3);
            }
        }
    }
}
