/*
 * Adds an encryption on/off switch on top of the inherited password-entry control. Both
 * constructors build the checkbox, localize it, set its indent and then sync the password fields
 * to its state. LoadMe copies the setting's encryption flag into the checkbox, and its change
 * handler enables or disables the fields and marks the setting changed. ValidateMe runs the
 * inherited password checks only while the box is checked.
 */
namespace WelmeVio.BA.BackupDestinations.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using WelmeVio.Globalization;
    using WelmeVio.Settings;
    using WelmeVio.BA.BackupEngines.Zip.Controls;

    /// <summary>
    /// Adds an on/off checkbox; the inherited password fields are enabled and validated only while
    /// it is checked.
    /// </summary>
    public class EncryptionOptionWithPassword : EncryptionPasswordControl
    {
        [TargetedLocalizedSetting(new string[] { "encryptionCheckBox", "Text" })]
        private static string lsEncryptionCheckBoxText = "Encrypt the backup";

        private CheckBox encryptionCheckBox;
        private System.ComponentModel.IContainer components;

        public EncryptionOptionWithPassword()
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(EncryptionOptionWithPassword));
            this.UpdateControlsLayout();
            // Setting Checked fires no CheckedChanged here, so the fields are synced explicitly.
            // The designer default is unchecked, so they start disabled.
            this.SetEncryptionEnabled(this.encryptionCheckBox.Checked);
        }

        /// <summary>
        /// Same steps as the parameterless constructor, with the setting passed to the base
        /// control.
        /// </summary>
        public EncryptionOptionWithPassword(BackupEncryption.Destination.ISupportsBackupEncryption setting) : base(setting)
        {
            this.InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(EncryptionOptionWithPassword));
            this.UpdateControlsLayout();
            this.SetEncryptionEnabled(this.encryptionCheckBox.Checked);
        }

        public override void LoadMe()
        {
            // Assigning Checked raises chkEncrypt_CheckedChanged, which updates the fields.
            this.encryptionCheckBox.Checked = this.Setting.IsEncryptionEnabled;

            base.LoadMe();
        }

        /// <summary>
        /// When unchecked, nothing is added to errorStringList and abortValidation and
        /// disableBypass keep their incoming values.
        /// </summary>
        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // With encryption off, password validation is skipped entirely, so empty or mismatched
            // passwords pass.
            if (this.encryptionCheckBox.Checked == false)
            {
                return true;
            }
            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }
        
        /// <summary>
        /// The checkbox itself is not touched here, so encryption can always be switched back on.
        /// </summary>
        private void SetEncryptionEnabled(bool value)
        {
            this.password1Label.Enabled = value;
            this.password2Label.Enabled = value;
            this.password1TextBox.Enabled = value;
            this.password2TextBox.Enabled = value;
            this.lblPasswordWarning.Enabled = value;
        }

        /// <summary>
        /// Unlike UpdateControlsLayout, this ignores TitleVisible and skips AlignLabels, and it
        /// keeps the top, right and bottom margins.
        /// </summary>
        protected void SetLayoutForExpandableSettingControl()
        {

            var pixelHint = this.encryptionCheckBox.Margin;
            // In expandable layout the checkbox lines up with the title, with no indent.
            this.encryptionCheckBox.Margin = new Padding(this.labelTitle.Left, pixelHint.Top, pixelHint.Right, pixelHint.Bottom);
        }

        /// <summary>
        /// Both constructors call this after InitializeComponent, because it reads
        /// encryptionCheckBox. With the title hidden, labelTitle.Left 3 gives a left margin of 3.
        /// </summary>
        protected override void UpdateControlsLayout()
        {
            var pixelHint = this.encryptionCheckBox.Margin;
            int leftMargin = labelTitle.Left;
            if (this.TitleVisible)
            {
                // Indents under a visible title. Example: labelTitle.Left 3 gives a left margin of
                // 18.
                leftMargin += 15;
            }
            pixelHint = new Padding(leftMargin, pixelHint.Top, pixelHint.Right, pixelHint.Bottom);
            this.encryptionCheckBox.Margin = pixelHint;

            this.AlignLabels(this.encryptionCheckBox);
        }
        
        /// <summary>
        /// Only this class's components container is disposed here, and the base then disposes its
        /// own.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Places the checkbox in the inherited tableLayoutPanel1 at column 0, row 1, spanning two
        /// columns. The designer's left margin of 15 is replaced when UpdateControlsLayout runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.encryptionCheckBox = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            
            this.encryptionCheckBox.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.encryptionCheckBox, 2);
            this.encryptionCheckBox.Location = new System.Drawing.Point(15, 32);
            this.encryptionCheckBox.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.encryptionCheckBox.Name = "encryptionCheckBox";
            this.encryptionCheckBox.Size = new System.Drawing.Size(119, 17);
            this.encryptionCheckBox.TabIndex = 19;
            this.encryptionCheckBox.Text = "Encrypt the backup";
            this.encryptionCheckBox.UseVisualStyleBackColor = true;
            this.encryptionCheckBox.CheckedChanged += new System.EventHandler(this.chkEncrypt_CheckedChanged);

            // EncryptionOptionWithPassword
            this.tableLayoutPanel1.Controls.Add(this.encryptionCheckBox, 0, 1);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        /// <summary>
        /// Raised by user clicks and by the assignment in LoadMe, but only when the value actually
        /// changes.
        /// </summary>
        private void chkEncrypt_CheckedChanged(object sender, EventArgs e)
        {
            this.SetEncryptionEnabled(this.encryptionCheckBox.Checked);
            // Any toggle marks the setting as changed.
            this.HasChanged = true;
        }

    }
}
