namespace InstallSettings
{
    partial class InstallActionInputBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCopyAndReplace = new System.Windows.Forms.Button();
            this.buttonDontCopy = new System.Windows.Forms.Button();
            this.buttonCopyButKeepBothFiles = new System.Windows.Forms.Button();
            this.labelHeading = new System.Windows.Forms.Label();
            this.labelSubHeading = new System.Windows.Forms.Label();
            this.labelCopyReplace = new System.Windows.Forms.Label();
            this.labelDontCopy = new System.Windows.Forms.Label();
            this.labelCopyButKeepBothFiles = new System.Windows.Forms.Label();
            this.checkBoxUseThisActionForNextConflicts = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonCopyAndReplace
            // 
            this.buttonCopyAndReplace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyAndReplace.Location = new System.Drawing.Point(15, 193);
            this.buttonCopyAndReplace.Name = "buttonCopyAndReplace";
            this.buttonCopyAndReplace.Size = new System.Drawing.Size(558, 48);
            this.buttonCopyAndReplace.TabIndex = 4;
            this.buttonCopyAndReplace.Text = "Copy and &Replace";
            this.buttonCopyAndReplace.UseVisualStyleBackColor = true;
            this.buttonCopyAndReplace.Click += new System.EventHandler(this.buttonCopyAndReplace_Click);
            // 
            // buttonDontCopy
            // 
            this.buttonDontCopy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDontCopy.Location = new System.Drawing.Point(15, 66);
            this.buttonDontCopy.Name = "buttonDontCopy";
            this.buttonDontCopy.Size = new System.Drawing.Size(558, 47);
            this.buttonDontCopy.TabIndex = 2;
            this.buttonDontCopy.Text = "&Don\'t copy";
            this.buttonDontCopy.UseVisualStyleBackColor = true;
            this.buttonDontCopy.Click += new System.EventHandler(this.buttonDontCopy_Click);
            // 
            // buttonCopyButKeepBothFiles
            // 
            this.buttonCopyButKeepBothFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopyButKeepBothFiles.Location = new System.Drawing.Point(15, 321);
            this.buttonCopyButKeepBothFiles.Name = "buttonCopyButKeepBothFiles";
            this.buttonCopyButKeepBothFiles.Size = new System.Drawing.Size(558, 51);
            this.buttonCopyButKeepBothFiles.TabIndex = 6;
            this.buttonCopyButKeepBothFiles.Text = "&Copy, but keep both files";
            this.buttonCopyButKeepBothFiles.UseVisualStyleBackColor = true;
            this.buttonCopyButKeepBothFiles.Click += new System.EventHandler(this.buttonCopyButKeepBothFiles_Click);
            // 
            // labelHeading
            // 
            this.labelHeading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeading.Location = new System.Drawing.Point(9, 9);
            this.labelHeading.Name = "labelHeading";
            this.labelHeading.Size = new System.Drawing.Size(558, 41);
            this.labelHeading.TabIndex = 0;
            this.labelHeading.Text = "There is already a file with the same name in this location.";
            // 
            // labelSubHeading
            // 
            this.labelSubHeading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSubHeading.Location = new System.Drawing.Point(12, 50);
            this.labelSubHeading.Name = "labelSubHeading";
            this.labelSubHeading.Size = new System.Drawing.Size(555, 13);
            this.labelSubHeading.TabIndex = 1;
            this.labelSubHeading.Text = "Click the file you want to keep";
            // 
            // labelCopyReplace
            // 
            this.labelCopyReplace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCopyReplace.Location = new System.Drawing.Point(34, 244);
            this.labelCopyReplace.Name = "labelCopyReplace";
            this.labelCopyReplace.Size = new System.Drawing.Size(533, 74);
            this.labelCopyReplace.TabIndex = 5;
            // 
            // labelDontCopy
            // 
            this.labelDontCopy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDontCopy.Location = new System.Drawing.Point(31, 116);
            this.labelDontCopy.Name = "labelDontCopy";
            this.labelDontCopy.Size = new System.Drawing.Size(536, 71);
            this.labelDontCopy.TabIndex = 3;
            // 
            // labelCopyButKeepBothFiles
            // 
            this.labelCopyButKeepBothFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCopyButKeepBothFiles.Location = new System.Drawing.Point(34, 375);
            this.labelCopyButKeepBothFiles.Name = "labelCopyButKeepBothFiles";
            this.labelCopyButKeepBothFiles.Size = new System.Drawing.Size(533, 53);
            this.labelCopyButKeepBothFiles.TabIndex = 7;
            // 
            // checkBoxUseThisActionForNextConflicts
            // 
            this.checkBoxUseThisActionForNextConflicts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxUseThisActionForNextConflicts.AutoSize = true;
            this.checkBoxUseThisActionForNextConflicts.Location = new System.Drawing.Point(12, 431);
            this.checkBoxUseThisActionForNextConflicts.Name = "checkBoxUseThisActionForNextConflicts";
            this.checkBoxUseThisActionForNextConflicts.Size = new System.Drawing.Size(157, 17);
            this.checkBoxUseThisActionForNextConflicts.TabIndex = 8;
            this.checkBoxUseThisActionForNextConflicts.Text = "Do this for the &next conflicts";
            this.checkBoxUseThisActionForNextConflicts.UseVisualStyleBackColor = true;
            // 
            // InstallActionInputBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(579, 450);
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxUseThisActionForNextConflicts);
            this.Controls.Add(this.labelCopyButKeepBothFiles);
            this.Controls.Add(this.labelDontCopy);
            this.Controls.Add(this.labelCopyReplace);
            this.Controls.Add(this.labelSubHeading);
            this.Controls.Add(this.labelHeading);
            this.Controls.Add(this.buttonCopyButKeepBothFiles);
            this.Controls.Add(this.buttonCopyAndReplace);
            this.Controls.Add(this.buttonDontCopy);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallActionInputBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Copy File";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button buttonCopyAndReplace;
        private System.Windows.Forms.Button buttonDontCopy;
        private System.Windows.Forms.Button buttonCopyButKeepBothFiles;
        private System.Windows.Forms.Label labelHeading;
        private System.Windows.Forms.Label labelSubHeading;
        private System.Windows.Forms.Label labelCopyReplace;
        private System.Windows.Forms.Label labelDontCopy;
        private System.Windows.Forms.Label labelCopyButKeepBothFiles;
        private System.Windows.Forms.CheckBox checkBoxUseThisActionForNextConflicts;
    }
}
