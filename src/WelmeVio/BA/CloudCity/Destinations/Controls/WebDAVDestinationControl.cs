using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.CryptoSafeGuard;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.CloudCity.Destinations.Controls
{
    /// <summary>
    /// Settings page of a WebDAV destination: the server URL, the user and password on it, whether
    /// certificate warnings are ignored, the container, and the password that encrypts the
    /// backups in the container.
    /// </summary>
    [SettingContext("WebDAV destination options, used in wizard and when editing a cloud job", "")]
    public sealed class WebDAVDestinationControl : SettingContainer, IHasDestinationCheckUI
    {
        [TargetedLocalizedSetting("lblContainer", "Text")]
        private static string lsLblContainerText = "Container name:";
        [TargetedLocalizedSetting("lblUrl", "Text")]
        private static string lsLblUrlText = "Server URL:";
        [TargetedLocalizedSetting("lblId", "Text")]
        private static string lsLblIdText = "User name:";
        [TargetedLocalizedSetting("lblKey", "Text")]
        private static string lsLblKeyText = "Password:";
        [TargetedLocalizedSetting("chkIgnoreSsl", "Text")]
        private static string lsChkIgnoreSslText = "Ignore certificate warnings";
        [TargetedLocalizedSetting("lblPassword", "Text")]
        private static string lsLblPasswordText = "Encryption password:";
        [TargetedLocalizedSetting("lblConfirm", "Text")]
        private static string lsLblConfirmText = "Confirm password:";
        [LocalizedSetting]
        private static string lsOptionsTitle = "WebDAV destination options";
        [LocalizedSetting]
        private static string lsContainerRequired = "Enter the name of the container.";
        [LocalizedSetting]
        private static string lsUrlRequired = "Enter the URL of the WebDAV server.";
        [LocalizedSetting]
        private static string lsPasswordRequired = "Enter the password that encrypts the backups.";
        [LocalizedSetting]
        private static string lsPasswordsDiffer = "The passwords do not match.";

        private readonly WebDAVDestination setting;
        private readonly IConnectionTesterInfo connectionTesterInfo;

        private Label lblContainer;
        private TextBox txtContainer;
        private Label lblUrl;
        private TextBox txtUrl;
        private CheckBox chkIgnoreSsl;
        private Label lblId;
        private TextBox txtId;
        private Label lblKey;
        private TextBox txtKey;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblConfirm;
        private TextBox txtConfirm;
        private ConnectionTesterControl connectionTesterControl1;

        private IContainer components;

        static WebDAVDestinationControl()
        {
            LocalizedSettings.Load(typeof(WebDAVDestinationControl));
        }

        public WebDAVDestinationControl(WebDAVDestination setting, IConnectionTesterInfo connectionTesterInfo)
        {
            this.setting = setting;
            this.connectionTesterInfo = connectionTesterInfo;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(WebDAVDestinationControl));
            SetUpConnectionTesterControl();
        }

        private ICloudDestinationBase CloudSetting => setting;

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Middle, helpLink);
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool valid = base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
            if (string.IsNullOrWhiteSpace(txtContainer.Text))
            {
                errorStringList.Add(lsContainerRequired);
                valid = false;
            }
            if (!Uri.TryCreate(txtUrl.Text.Trim(), UriKind.Absolute, out _))
            {
                errorStringList.Add(lsUrlRequired);
                valid = false;
            }
            // A password already stored may be left as it is; a new one must be typed twice.
            if (setting.IsEncryptionPasswordEmpty && string.IsNullOrEmpty(txtPassword.Text))
            {
                errorStringList.Add(lsPasswordRequired);
                valid = false;
            }
            if (txtPassword.Text != txtConfirm.Text)
            {
                errorStringList.Add(lsPasswordsDiffer);
                valid = false;
            }
            return valid;
        }

        public override void LoadMe()
        {
            Enabled = true;
            base.LoadMe();
            txtContainer.Text = CloudSetting.ContainerName;
            txtUrl.Text = setting.Url;
            txtId.Text = setting.UserName;
            txtKey.Text = setting.UserPassword;
            chkIgnoreSsl.Checked = setting.IgnoreSSLWarnings;
            txtPassword.Text = string.Empty;
            txtConfirm.Text = string.Empty;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        private void SaveSettings(WebDAVDestination s)
        {
            ICloudDestinationBase cloud = s;
            cloud.ContainerName = txtContainer.Text.Trim();
            s.Url = txtUrl.Text.Trim();
            s.UserName = txtId.Text.Trim();
            s.UserPassword = txtKey.Text;
            s.IgnoreSSLWarnings = chkIgnoreSsl.Checked;
            if (!string.IsNullOrEmpty(txtPassword.Text))
            {
                s.SetEncryptionPassword(txtPassword.Text);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static Label NewLabel(string name, string text, Point location, int tabIndex)
        {
            return new Label { AutoSize = true, ForeColor = Color.DarkBlue, Location = location, Name = name, Text = text, TabIndex = tabIndex };
        }

        private TextBox NewTextBox(string name, Point location, int tabIndex, bool password)
        {
            var textBox = new TextBox { Location = location, Name = name, Size = new Size(250, 21), TabIndex = tabIndex, UseSystemPasswordChar = password };
            textBox.TextChanged += anyText_TextChanged;
            return textBox;
        }

        private void InitializeComponent()
        {
            lblContainer = NewLabel("lblContainer", lsLblContainerText, new Point(0, 5), 0);
            txtContainer = NewTextBox("txtContainer", new Point(150, 2), 1, false);
            lblUrl = NewLabel("lblUrl", lsLblUrlText, new Point(0, 32), 2);
            txtUrl = NewTextBox("txtUrl", new Point(150, 29), 3, false);
            lblId = NewLabel("lblId", lsLblIdText, new Point(0, 59), 4);
            txtId = NewTextBox("txtId", new Point(150, 56), 5, false);
            lblKey = NewLabel("lblKey", lsLblKeyText, new Point(0, 86), 6);
            txtKey = NewTextBox("txtKey", new Point(150, 83), 7, true);
            chkIgnoreSsl = new CheckBox { AutoSize = true, Location = new Point(3, 110), Name = "chkIgnoreSsl", TabIndex = 8, Text = lsChkIgnoreSslText };
            chkIgnoreSsl.CheckedChanged += anyText_TextChanged;
            lblPassword = NewLabel("lblPassword", lsLblPasswordText, new Point(0, 137), 9);
            txtPassword = NewTextBox("txtPassword", new Point(150, 134), 10, true);
            lblConfirm = NewLabel("lblConfirm", lsLblConfirmText, new Point(0, 164), 11);
            txtConfirm = NewTextBox("txtConfirm", new Point(150, 161), 12, true);
            connectionTesterControl1 = new ConnectionTesterControl
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Location = new Point(11, 190),
                Margin = new Padding(0),
                Name = "connectionTesterControl1",
                Size = new Size(414, 44),
                TabIndex = 13,
            };
            SuspendLayout();
            Controls.AddRange(new Control[] { lblContainer, txtContainer, lblUrl, txtUrl, lblId, txtId, lblKey, txtKey, chkIgnoreSsl,
                lblPassword, txtPassword, lblConfirm, txtConfirm, connectionTesterControl1 });
            Name = "WebDAVDestinationControl";
            Size = new Size(425, 238);
            ResumeLayout(false);
            PerformLayout();
        }

        private void anyText_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        #region Connection Tester
        private ITestConnection connectionTesterControl1_GetTestConnectionObject()
        {
            // The test runs on a clone holding the unsaved entries, so the real setting is kept.
            var cTestObject = SettingsBase.CloneLocal(setting) as WebDAVDestination;
            SaveSettings(cTestObject);
            return cTestObject;
        }

        private void SetUpConnectionTesterControl()
        {
            connectionTesterControl1.SetConnectionTesterInfo(connectionTesterInfo);
            connectionTesterControl1.GetTestConnectionObject += connectionTesterControl1_GetTestConnectionObject;
            connectionTesterControl1.DoValidation += connectionTesterControl1_DoValidation;
        }

        private bool connectionTesterControl1_DoValidation()
        {
            connectionTesterControl1.Enabled = false;
            bool valid = ValidateMe();
            connectionTesterControl1.Enabled = true;
            return valid;
        }
        #endregion

        public bool ShowDestinationCheckUI
        {
            set { connectionTesterControl1.Visible = value; }
        }
    }
}
