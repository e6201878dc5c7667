/*
 * Adds an enable-encryption check box to the password control it extends, placing it in row 1 of
 * the inherited table, under the title. When the box is unchecked, the password inputs are
 * disabled and validation succeeds without any checks. Load and save move the flag to and from
 * Setting alongside the base password handling, and the layout overrides indent the check box from
 * the title and the password labels from the check box.
 */
using System.Windows.Forms;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.BannerForm;

namespace WelmeVio.BA.BackupEngines.Zip.Controls
{
    public partial class EncryptionOptionWithPassword : EncryptionPasswordControl
    {
        [TargetedLocalizedSetting("encryptionCheckBox", "Text")]
        static string lsEncryptionCheckBoxText = "Encrypt the backup";

        private System.Windows.Forms.CheckBox encryptionCheckBox;

        public EncryptionOptionWithPassword()
        {
            // Runs after the base constructor has created tableLayoutPanel1, which this
            // InitializeComponent adds the check box to.
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof (EncryptionOptionWithPassword));

            UpdateControlsLayout();

            // The check box starts unchecked, so the password inputs start disabled.
            SetEncryptionEnabled(encryptionCheckBox.Checked);
        }

        public EncryptionOptionWithPassword(BackupEncryption.Destination.ISupportsBackupEncryption setting) : base(setting)
        {
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof (EncryptionOptionWithPassword));

            UpdateControlsLayout();

            SetEncryptionEnabled(encryptionCheckBox.Checked);
        }

        public override void LoadMe()
        {

            // Assigning Checked raises CheckedChanged only when the value differs, which updates
            // the enabled state and sets HasChanged.
            encryptionCheckBox.Checked = Setting.IsEncryptionEnabled;
            base.LoadMe();
        }

        public override void SaveMe()
        {
            // The flag is stored before the base saves the password, and the password is saved
            // even when encryption is off.
            Setting.IsEncryptionEnabled = encryptionCheckBox.Checked;
            base.SaveMe();
        }

        public override bool ValidateMe(System.Collections.Generic.List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            // no encryption, no validation
            if (!encryptionCheckBox.Checked)
            {
                // Skips both the base password checks and the container checks, and leaves
                // errorStringList untouched.
                return true;
            }

            return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
        }

        /// <summary>
        /// Converts a setting control to an expandable one that can be added to settings panels.
        /// </summary>
        public ExpandableSettingControl ToExpandableControl()
        {
            SetLayoutForExpandableSettingControl();
            ExpandableSettingControl x = ExpandableSettingControl.Create(this, Title, true);
            // Recomputes the indents after Create has taken the control; with the title now
            // hidden, the check box's left margin is labelTitle.Left without the extra 15.
            UpdateControlsLayout();

            return x;
        }

        #region Private methods

        // Enables or disables password inputs and infobox
        private void SetEncryptionEnabled(bool value)
        {
            password1Label.Enabled = value;
            password2Label.Enabled = value;
            password1TextBox.Enabled = value;
            password2TextBox.Enabled = value;
            lblPasswordWarning.Enabled = value;
        }

        private void chkEncrypt_CheckedChanged(object sender, System.EventArgs e)
        {
            SetEncryptionEnabled(encryptionCheckBox.Checked);
            // Any toggle marks the control dirty, including the one LoadMe triggers.
            HasChanged = true;
        }

        /// <summary>
        /// Sets the position of the child controls according to the expanding panel control
        /// these are put in.
        /// </summary>
        protected void SetLayoutForExpandableSettingControl()
        {
            var p = new Padding(2, Padding.Top, Padding.Right, Padding.Bottom);
            Padding = p;

            p = encryptionCheckBox.Margin;
            // Pins the check box to the title's left edge, the same indent UpdateControlsLayout
            // gives when the title is hidden.
            encryptionCheckBox.Margin = new Padding(labelTitle.Left, p.Top, p.Right, p.Bottom);
            TitleVisible = false;
        }

        /// <summary>
        /// Aligns the check box and the password labels.
        /// </summary>
        protected override void UpdateControlsLayout()
        {
            Padding p = encryptionCheckBox.Margin;
            int indent = labelTitle.Left;
            // Example: with labelTitle.Left at 3, the check box margin becomes 18 while the title
            // shows and 3 once it is hidden.
            if (TitleVisible)
                indent += 15;
            p = new Padding(indent, p.Top, p.Right, p.Bottom);
            encryptionCheckBox.Margin = p;

            // The labels are then indented 15 past the check box's Left instead of the title's.
            AlignLabels(encryptionCheckBox);
        }

        #endregion

    }
}
