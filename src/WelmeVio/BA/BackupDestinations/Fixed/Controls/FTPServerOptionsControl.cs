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
    /// The FTP destination's panel: the server (kind, host, port), the account, the folder on the
    /// server, active mode and keep-alive, and a button that tests the entries as they stand.
    /// </summary>
    [SettingContext("FTP server options, used in wizard and when editing an FTP job", "FTP_set.jpg")]
    public sealed class FTPServerOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting("txtHost", "Validator", "FieldDescription")]
        private static string lsTxtHostValidatorFieldDescription = "Host";
        [TargetedLocalizedSetting("txtPort", "Validator", "FieldDescription")]
        private static string lsTxtPortValidatorFieldDescription = "Port";
        [TargetedLocalizedSetting("lblServerType", "Text")]
        private static string lsLblServerTypeText = "Server type:";
        [TargetedLocalizedSetting("lblHost", "Text")]
        private static string lsLblHostText = "Host:";
        [TargetedLocalizedSetting("lblPort", "Text")]
        private static string lsLblPortText = "Port:";
        [TargetedLocalizedSetting("lblUsername", "Text")]
        private static string lsLblUsernameText = "User name:";
        [TargetedLocalizedSetting("lblPassword", "Text")]
        private static string lsLblPasswordText = "Password:";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Directory on the server:";
        [TargetedLocalizedSetting("chkActiveMode", "Text")]
        private static string lsChkActiveModeText = "Active mode";
        [TargetedLocalizedSetting("chkKeepAlive", "Text")]
        private static string lsChkKeepAliveText = "Keep the connection alive";
        [TargetedLocalizedSetting("btnTest", "Text")]
        private static string lsBtnTestText = "Test...";
        [LocalizedSetting]
        private static string lsOptionsTitle = "FTP server options";

        private readonly FTPServer setting;

        private Label lblServerType;
        private ComboBox cmbServerType;
        private Label lblHost;
        private TextBoxWithInsert txtHost;
        private Label lblPort;
        private TextBoxWithInsert txtPort;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblPath;
        private TextBox txtPath;
        private CheckBox chkActiveMode;
        private CheckBox chkKeepAlive;
        private CortexButton btnTest;

        private IContainer components;

        static FTPServerOptionsControl()
        {
            LocalizedSettings.Load(typeof(FTPServerOptionsControl));
        }

        public FTPServerOptionsControl(FTPServer setting)
        {
            this.setting = setting;
            InitializeComponent();
            foreach (FTPServerTypeEnum serverType in Enum.GetValues(typeof(FTPServerTypeEnum)))
                cmbServerType.Items.Add(LocalizedEnums.ToString(serverType));
            LocalizedSettings.LocalizeControl(this, typeof(FTPServerOptionsControl));
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        public override void LoadMe()
        {
            Enabled = true;
            base.LoadMe();
            cmbServerType.SelectedIndex = (int)setting.ServerType;
            txtHost.Text = setting.Host;
            txtPort.Text = setting.Port.ToString();
            txtUsername.Text = setting.Username;
            txtPassword.Text = setting.Password;
            txtPath.Text = setting.Path;
            chkActiveMode.Checked = setting.ActiveMode;
            chkKeepAlive.Checked = setting.KeepAliveEnabled;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        private void SaveSettings(FTPServer s)
        {
            if (cmbServerType.SelectedIndex >= 0)
                s.ServerType = (FTPServerTypeEnum)cmbServerType.SelectedIndex;
            s.Host = txtHost.Text.Trim();
            int port;
            // The validator takes only whole numbers; FTPServer refuses one outside 1 to 65535.
            if (int.TryParse(txtPort.Text, out port))
                s.Port = port;
            s.Username = txtUsername.Text;
            s.Password = txtPassword.Text;
            s.Path = txtPath.Text;
            s.ActiveMode = chkActiveMode.Checked;
            s.KeepAliveEnabled = chkKeepAlive.Checked;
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
            lblServerType = NewLabel("lblServerType", "Server type:", 0, 0);
            cmbServerType = Place(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cmbServerType", 0, 270, 1);
            lblHost = NewLabel("lblHost", "Host:", 27, 2);
            txtHost = Place(new TextBoxWithInsert(), "txtHost", 27, 270, 3);
            lblPort = NewLabel("lblPort", "Port:", 54, 4);
            txtPort = Place(new TextBoxWithInsert(), "txtPort", 54, 60, 5);
            lblUsername = NewLabel("lblUsername", "User name:", 81, 6);
            txtUsername = Place(new TextBox(), "txtUsername", 81, 200, 7);
            lblPassword = NewLabel("lblPassword", "Password:", 108, 8);
            txtPassword = Place(new TextBox { UseSystemPasswordChar = true }, "txtPassword", 108, 200, 9);
            lblPath = NewLabel("lblPath", "Directory on the server:", 135, 10);
            txtPath = Place(new TextBox(), "txtPath", 135, 270, 11);
            chkActiveMode = new CheckBox { AutoSize = true, Location = new Point(3, 162), Name = "chkActiveMode", TabIndex = 12, Text = "Active mode" };
            chkKeepAlive = new CheckBox { AutoSize = true, Location = new Point(140, 162), Name = "chkKeepAlive", TabIndex = 13, Text = "Keep the connection alive" };
            btnTest = new CortexButton { Location = new Point(330, 186), Name = "btnTest", Size = new Size(80, 23), TabIndex = 14, Text = "Test..." };
            SuspendLayout();
            txtHost.Validator.FieldDescription = "Host";
            txtHost.Validator.Validators.RequireContent = true;
            txtPort.Validator.FieldDescription = "Port";
            txtPort.Validator.Validators.RequireContent = true;
            txtPort.Validator.Validators.RequireInteger = true;
            cmbServerType.SelectedIndexChanged += anyEntry_Changed;
            txtHost.TextChanged += anyEntry_Changed;
            txtPort.TextChanged += anyEntry_Changed;
            txtUsername.TextChanged += anyEntry_Changed;
            txtPassword.TextChanged += anyEntry_Changed;
            txtPath.TextChanged += anyEntry_Changed;
            chkActiveMode.CheckedChanged += anyEntry_Changed;
            chkKeepAlive.CheckedChanged += anyEntry_Changed;
            btnTest.Click += btnTest_Click;
            Controls.AddRange(new Control[] { lblServerType, cmbServerType, lblHost, txtHost, lblPort, txtPort,
                lblUsername, txtUsername, lblPassword, txtPassword, lblPath, txtPath, chkActiveMode, chkKeepAlive, btnTest });
            Name = "FTPServerOptionsControl";
            Size = new Size(425, 212);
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
            // The test runs on a clone holding the unsaved entries, so the real setting is kept.
            FTPServer testObject = SettingsBase.CloneLocal(setting);
            SaveSettings(testObject);
            using (var dialog = new FTPServerTestDialog(testObject))
            {
                dialog.ShowDialog(this);
            }
        }
    }
}
