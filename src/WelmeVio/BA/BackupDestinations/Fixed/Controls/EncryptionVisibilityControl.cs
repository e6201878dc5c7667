/*
 * Shows one label telling the user whether backup encryption is on. The constructor builds the
 * label and then applies localized text. Callers then pass an encryption source to SetEncryption,
 * which sets the label to one of two localized messages based on that source's IsEncryptionEnabled
 * flag.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    public class EncryptionVisibilityControl : System.Windows.Forms.UserControl
    {
        System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label encryptionStatusLabel;

        [TargetedLocalizedSetting("encryptionStatusLabel", "Text")] static string lsEncryptionStatusLabelText = "Backup encryption...";
        [LocalizedSetting] static string lsEncryptionEnabledMessage = "Backup encryption is enabled and a password is set";
        [LocalizedSetting] static string lsEncryptionDisabledMessage = "Backup encryption is not enabled. To use encryption, create a new job and location.";


        public EncryptionVisibilityControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the label named in the targeted setting already
            // exists when the type's localized settings are applied.
            LocalizedSettings.LocalizeControl(this, typeof (EncryptionVisibilityControl));
        }

        public void SetEncryption(ISupportsBackupEncryption enc)
        {
            // enc must not be null; a null argument throws here before the label changes.
            encryptionStatusLabel.Text = enc.IsEncryptionEnabled ? lsEncryptionEnabledMessage : lsEncryptionDisabledMessage;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.encryptionStatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // encryptionStatusLabel
            // 
            this.encryptionStatusLabel.Location = new System.Drawing.Point(3, 0);
            this.encryptionStatusLabel.Name = "encryptionStatusLabel";
            this.encryptionStatusLabel.Size = new System.Drawing.Size(422, 27);
            this.encryptionStatusLabel.TabIndex = 0;
            this.encryptionStatusLabel.Text = "Backup encryption...";
            // 
            // EncryptionVisibilityControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.encryptionStatusLabel);
            this.Name = "EncryptionVisibilityControl";
            this.Size = new System.Drawing.Size(447, 48);
            this.ResumeLayout(false);

        }
    }
}
