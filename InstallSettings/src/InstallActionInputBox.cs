/*
 * Holds the dialog that asks what to do when an item being installed clashes with one already at
 * the destination. The caller sets the text and option properties before showing it, OnLoad copies
 * them onto the controls, and each of the three buttons records its action in InstallAction and
 * closes the modal box with DialogResult.OK. After the box closes, the caller reads InstallAction
 * and UseInstallActionForNextConflicts, before disposing it.
 */
using System;
using System.Windows.Forms;

namespace InstallSettings
{
    public partial class InstallActionInputBox : Form
    {
        public string Heading { get; set; }
        public string SubHeading { get; set; }
        public string LabelCopyAndReplace { get; set; }
        public string LabelDontCopy { get; set; }
        public string LabelCopyButKeepBothFiles { get; set; }
        public bool DisableButtonCopyButKeepBothFiles { get; set; }
        // The number of next conflicts. If this is 0, the "Do this for the next conflicts" check box is hidden.
        public int NumberOfNextConflicts { get; set; }
        public InstallAction InstallAction { get; set; }
        public bool UseInstallActionForNextConflicts
        {
            get
            {
                // The check box is hidden when NumberOfNextConflicts is not positive, and then it
                // stays unchecked, so this returns false.
                return checkBoxUseThisActionForNextConflicts.Checked;
            }
        }

        public InstallActionInputBox()
        {
            InitializeComponent();
            // A box closed without one of its buttons (by its title bar) changes no file.
            this.InstallAction = InstallAction.DontCopy;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // OnLoad reads the properties once, so they must be set before ShowDialog.
            buttonCopyButKeepBothFiles.Enabled = !this.DisableButtonCopyButKeepBothFiles;

            // A null heading or sub-heading keeps the designer text, but the three option labels
            // below are assigned even when null, which leaves them empty.
            if (Heading != null) { labelHeading.Text = Heading; }
            if (SubHeading != null) { labelSubHeading.Text = SubHeading; }

            labelCopyReplace.Text = this.LabelCopyAndReplace;
            labelDontCopy.Text = this.LabelDontCopy;
            labelCopyButKeepBothFiles.Text = this.LabelCopyButKeepBothFiles;

            // For example, 3 gives "Do this for the next 3 conflicts"; zero or a negative count
            // hides the box.
            if (NumberOfNextConflicts > 0)
            {
                checkBoxUseThisActionForNextConflicts.Visible = true;
                checkBoxUseThisActionForNextConflicts.Text = string.Format("Do this for the next {0} conflicts", NumberOfNextConflicts);
            }
            else
            {
                checkBoxUseThisActionForNextConflicts.Visible = false;
            }
        }

        private void buttonCopyAndReplace_Click(object sender, EventArgs e)
        {
            this.InstallAction = InstallAction.CopyAndReplace;
            // Setting DialogResult on a modal form closes it, so one click both chooses and
            // dismisses.
            this.DialogResult = DialogResult.OK;
        }

        private void buttonDontCopy_Click(object sender, EventArgs e)
        {
            this.InstallAction = InstallAction.DontCopy;
            this.DialogResult = DialogResult.OK;
        }

        private void buttonCopyButKeepBothFiles_Click(object sender, EventArgs e)
        {
            this.InstallAction = InstallAction.CopyButKeepBothFiles;
            this.DialogResult = DialogResult.OK;
        }
    }
}
