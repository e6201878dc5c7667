using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    /// <summary>
    /// The S3Rsync destination's panel: the s3rsync account (user name and the ssh key it logs
    /// in with), the Amazon S3 bucket with its access key id and secret key, the folder in the
    /// bucket, and a button that tests the entries as they stand.
    /// </summary>
    [SettingContext("S3Rsync server options, used in wizard and when editing an S3Rsync job", "FTP_set.jpg")]
    public sealed class S3RsyncServerOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting("txtUsername", "Validator", "FieldDescription")]
        private static string lsTxtUsernameValidatorFieldDescription = "User name";
        [TargetedLocalizedSetting("txtBucket", "Validator", "FieldDescription")]
        private static string lsTxtBucketValidatorFieldDescription = "Bucket";
        [TargetedLocalizedSetting("lblUsername", "Text")]
        private static string lsLblUsernameText = "S3Rsync user name:";
        [TargetedLocalizedSetting("lblKeyPath", "Text")]
        private static string lsLblKeyPathText = "SSH private key file:";
        [TargetedLocalizedSetting("lblBucket", "Text")]
        private static string lsLblBucketText = "S3 bucket:";
        [TargetedLocalizedSetting("lblId", "Text")]
        private static string lsLblIdText = "Access key ID:";
        [TargetedLocalizedSetting("lblKey", "Text")]
        private static string lsLblKeyText = "Secret access key:";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Directory in the bucket:";
        [TargetedLocalizedSetting("btnTest", "Text")]
        private static string lsBtnTestText = "Test...";
        [LocalizedSetting]
        private static string lsOptionsTitle = "S3Rsync server options";

        private readonly S3RsyncServer setting;

        private Label lblUsername;
        private TextBoxWithInsert txtUsername;
        private Label lblKeyPath;
        private TextBox txtKeyPath;
        private Label lblBucket;
        private TextBoxWithInsert txtBucket;
        private Label lblId;
        private TextBox txtId;
        private Label lblKey;
        private TextBox txtKey;
        private Label lblPath;
        private TextBox txtPath;
        private CortexButton btnTest;

        private IContainer components;

        static S3RsyncServerOptionsControl()
        {
            LocalizedSettings.Load(typeof(S3RsyncServerOptionsControl));
        }

        public S3RsyncServerOptionsControl(S3RsyncServer setting)
        {
            this.setting = setting;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(S3RsyncServerOptionsControl));
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        public override void LoadMe()
        {
            Enabled = true;
            txtUsername.Text = setting.UserName;
            txtKeyPath.Text = setting.SshPrivateKeyPath;
            txtBucket.Text = setting.S3Bucket;
            txtId.Text = setting.S3Id;
            txtKey.Text = setting.S3Key;
            txtPath.Text = setting.ConfiguredPath;
            // Last: each entry filled above marks the panel changed, and the base clears that.
            base.LoadMe();
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        private void SaveSettings(S3RsyncServer s)
        {
            s.UserName = txtUsername.Text.Trim();
            s.SshPrivateKeyPath = txtKeyPath.Text;
            s.S3Bucket = txtBucket.Text.Trim();
            s.S3Id = txtId.Text.Trim();
            s.S3Key = txtKey.Text;
            s.DestinationPath = txtPath.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static Label NewLabel(string name, string text, int y, int tabIndex)
        {
            return new Label { AutoSize = true, ForeColor = Color.DarkBlue, Location = new Point(0, y + 3), Name = name, Text = text, TabIndex = tabIndex };
        }

        private static T Place<T>(T control, string name, int y, int width, int tabIndex) where T : Control
        {
            control.Location = new Point(140, y);
            control.Name = name;
            control.Size = new Size(width, 21);
            control.TabIndex = tabIndex;
            return control;
        }

        private void InitializeComponent()
        {
            lblUsername = NewLabel("lblUsername", "S3Rsync user name:", 0, 0);
            txtUsername = Place(new TextBoxWithInsert(), "txtUsername", 0, 200, 1);
            lblKeyPath = NewLabel("lblKeyPath", "SSH private key file:", 27, 2);
            txtKeyPath = Place(new TextBox(), "txtKeyPath", 27, 270, 3);
            lblBucket = NewLabel("lblBucket", "S3 bucket:", 54, 4);
            txtBucket = Place(new TextBoxWithInsert(), "txtBucket", 54, 200, 5);
            lblId = NewLabel("lblId", "Access key ID:", 81, 6);
            txtId = Place(new TextBox(), "txtId", 81, 200, 7);
            lblKey = NewLabel("lblKey", "Secret access key:", 108, 8);
            txtKey = Place(new TextBox { UseSystemPasswordChar = true }, "txtKey", 108, 270, 9);
            lblPath = NewLabel("lblPath", "Directory in the bucket:", 135, 10);
            txtPath = Place(new TextBox(), "txtPath", 135, 270, 11);
            btnTest = new CortexButton { Location = new Point(330, 165), Name = "btnTest", Size = new Size(80, 23), TabIndex = 12, Text = "Test..." };
            SuspendLayout();
            txtUsername.Validator.FieldDescription = "User name";
            txtUsername.Validator.Validators.RequireContent = true;
            txtBucket.Validator.FieldDescription = "Bucket";
            txtBucket.Validator.Validators.RequireContent = true;
            foreach (Control c in new Control[] { txtUsername, txtKeyPath, txtBucket, txtId, txtKey, txtPath })
                c.TextChanged += anyEntry_Changed;
            btnTest.Click += btnTest_Click;
            Controls.AddRange(new Control[] { lblUsername, txtUsername, lblKeyPath, txtKeyPath, lblBucket, txtBucket,
                lblId, txtId, lblKey, txtKey, lblPath, txtPath, btnTest });
            Name = "S3RsyncServerOptionsControl";
            Size = new Size(425, 191);
            ResumeLayout(false);
            PerformLayout();
        }

        private void anyEntry_Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            if (!ValidateMe())
                return;
            // The test runs on a copy holding the unsaved entries, so the real setting is kept.
            S3RsyncServer testObject = SettingsBase.CloneLocal(setting);
            SaveSettings(testObject);
            using (var dialog = new RsyncServerTestDialog(testObject))
            {
                dialog.ShowDialog(this);
            }
        }
    }
}
