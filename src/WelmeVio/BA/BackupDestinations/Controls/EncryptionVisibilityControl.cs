/*
 * Shows a single line stating whether a destination's backup encryption is enabled. The label is
 * localized when the control is built. Each call to SetEncryption then replaces its text with one
 * of two localized messages.
 */
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    public partial class EncryptionVisibilityControl : SettingContainer
    {
        [TargetedLocalizedSetting("encryptionStatusLabel", "Text")]
        private static string lsEncryptionStatusLabelText = "Backup encryption...";

        [LocalizedSetting]
        private static string lsEncryptionEnabledMessage = "Backup encryption is enabled and a password is set";

        [LocalizedSetting]
        private static string lsEncryptionDisabledMessage = "Backup encryption is not enabled. To use encryption, create a new job and location.";


        public EncryptionVisibilityControl()
        {
            this.InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(EncryptionVisibilityControl));
        }

        public void SetEncryption(ISupportsEncryption enc)
        {
            // Reads the flag once per call, so the label stays as it is if encryption changes
            // later, until SetEncryption is called again.
            if (enc.IsEncryptionEnabled)
                encryptionStatusLabel.Text = lsEncryptionEnabledMessage;
            else
                encryptionStatusLabel.Text = lsEncryptionDisabledMessage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
