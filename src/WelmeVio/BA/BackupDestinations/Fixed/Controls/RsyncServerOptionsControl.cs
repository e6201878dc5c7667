using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.BackupSources.RepositoryServer;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    /// <summary>
    /// The Rsync destination's panel: how the server is reached (ssh, daemon, daemon through an
    /// ssh tunnel, or a local folder), host, port, account and the folder there, the tunnel's
    /// own options when a tunnel is used, a button that tests the entries as they stand and one
    /// that sends the backup to a seeding disk instead.
    /// </summary>
    [SettingContext("Rsync server options, used in wizard and when editing an Rsync job", "FTP_set.jpg")]
    public sealed class RsyncServerOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        [TargetedLocalizedSetting("txtHost", "Validator", "FieldDescription")]
        private static string lsTxtHostValidatorFieldDescription = "Host";
        [TargetedLocalizedSetting("txtPort", "Validator", "FieldDescription")]
        private static string lsTxtPortValidatorFieldDescription = "Port";
        [TargetedLocalizedSetting("lblServerType", "Text")]
        private static string lsLblServerTypeText = "Connection type:";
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
        [TargetedLocalizedSetting("btnTest", "Text")]
        private static string lsBtnTestText = "Test...";
        [TargetedLocalizedSetting("btnSeed", "Text")]
        private static string lsBtnSeedText = "Seed...";
        [LocalizedSetting]
        private static string lsOptionsTitle = "Rsync server options";

        private RsyncServer setting;
        private bool enableSeedingButton = true;
        private bool allowLocalDirectory;
        private RsyncServerType[] serverTypes = new RsyncServerType[0];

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
        private CortexButton btnTest;
        private CortexButton btnSeed;
        private RsyncServerSshTunnelingOptionsControl tunnelControl;

        private IContainer components;

        static RsyncServerOptionsControl()
        {
            LocalizedSettings.Load(typeof(RsyncServerOptionsControl));
        }

        public RsyncServerOptionsControl() : this(null) { }

        public RsyncServerOptionsControl(RsyncServer setting)
        {
            this.setting = setting;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(RsyncServerOptionsControl));
        }

        /// <summary>
        /// The destination shown; LoadMe reads it and SaveMe writes it.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RsyncServer Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        public bool EnableSeedingButton
        {
            get { return enableSeedingButton; }
            set { enableSeedingButton = value; btnSeed.Visible = value; }
        }

        /// <summary>
        /// Offers the local folder among the connection types.
        /// </summary>
        public bool AllowLocalDirectory
        {
            get { return allowLocalDirectory; }
            set { allowLocalDirectory = value; }
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        public override void LoadMe()
        {
            Enabled = true;
            serverTypes = setting.GetSupportedServerTypes(allowLocalDirectory);
            cmbServerType.Items.Clear();
            foreach (RsyncServerType serverType in serverTypes)
                cmbServerType.Items.Add(serverType.Description);
            cmbServerType.SelectedIndex = Array.FindIndex(serverTypes, t => t.ServerType == setting.ServerType);
            txtHost.Text = setting.HostName;
            txtPort.Text = setting.Port.ToString();
            txtUsername.Text = setting.UserName;
            txtPassword.Text = setting.Password;
            txtPath.Text = setting.ConfiguredPath;

            if (tunnelControl != null)
            {
                Controls.Remove(tunnelControl);
                tunnelControl.Dispose();
            }
            tunnelControl = new RsyncServerSshTunnelingOptionsControl(setting);
            tunnelControl.Location = new Point(0, 216);
            tunnelControl.LoadMe();
            showFieldsForServerType();
            // Last: each entry filled above marks the panel changed, and the base clears that.
            base.LoadMe();
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        private void SaveSettings(RsyncServer s)
        {
            if (cmbServerType.SelectedIndex >= 0)
                s.ServerType = serverTypes[cmbServerType.SelectedIndex].ServerType;
            s.HostName = txtHost.Text.Trim();
            uint port;
            if (uint.TryParse(txtPort.Text, out port))
                s.Port = port;
            s.UserName = txtUsername.Text;
            s.Password = txtPassword.Text;
            s.DestinationPath = txtPath.Text;
            if (tunnelControl != null && s.ServerType == RsyncServerTypeEnum.daemonTunnel)
                tunnelControl.SaveSettings(s);
        }

        private RsyncServerTypeEnum selectedServerType
        {
            get { return cmbServerType.SelectedIndex >= 0 ? serverTypes[cmbServerType.SelectedIndex].ServerType : RsyncServerTypeEnum.ssh; }
        }

        /// <summary>
        /// A local folder needs only the path; the password is for the daemon only; the tunnel's
        /// options are on the panel, and so checked, only for the tunnel.
        /// </summary>
        private void showFieldsForServerType()
        {
            var type = selectedServerType;
            bool remote = type != RsyncServerTypeEnum.localDirectory;
            foreach (Control c in new Control[] { lblHost, txtHost, lblPort, txtPort, lblUsername, txtUsername })
                c.Enabled = remote;
            lblPassword.Enabled = txtPassword.Enabled = type == RsyncServerTypeEnum.daemon || type == RsyncServerTypeEnum.daemonTunnel;
            txtHost.Validator.Validators.RequireContent = remote;
            txtPort.Validator.Validators.RequireContent = remote;
            if (tunnelControl != null)
            {
                bool tunnel = type == RsyncServerTypeEnum.daemonTunnel;
                if (tunnel && !Controls.Contains(tunnelControl))
                    Controls.Add(tunnelControl);
                else if (!tunnel && Controls.Contains(tunnelControl))
                    Controls.Remove(tunnelControl);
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
            lblServerType = NewLabel("lblServerType", "Connection type:", 0, 0);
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
            btnSeed = new CortexButton { Location = new Point(244, 165), Name = "btnSeed", Size = new Size(80, 23), TabIndex = 12, Text = "Seed..." };
            btnTest = new CortexButton { Location = new Point(330, 165), Name = "btnTest", Size = new Size(80, 23), TabIndex = 13, Text = "Test..." };
            SuspendLayout();
            txtHost.Validator.FieldDescription = "Host";
            txtHost.Validator.Validators.RequireContent = true;
            txtPort.Validator.FieldDescription = "Port";
            txtPort.Validator.Validators.RequireContent = true;
            txtPort.Validator.Validators.RequireInteger = true;
            cmbServerType.SelectedIndexChanged += cmbServerType_SelectedIndexChanged;
            txtHost.TextChanged += anyEntry_Changed;
            txtPort.TextChanged += anyEntry_Changed;
            txtUsername.TextChanged += anyEntry_Changed;
            txtPassword.TextChanged += anyEntry_Changed;
            txtPath.TextChanged += anyEntry_Changed;
            btnTest.Click += btnTest_Click;
            btnSeed.Click += btnSeed_Click;
            Controls.AddRange(new Control[] { lblServerType, cmbServerType, lblHost, txtHost, lblPort, txtPort,
                lblUsername, txtUsername, lblPassword, txtPassword, lblPath, txtPath, btnSeed, btnTest });
            Name = "RsyncServerOptionsControl";
            Size = new Size(528, 395);
            ResumeLayout(false);
            PerformLayout();
        }

        private void anyEntry_Changed(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// A new connection type brings its default port.
        /// </summary>
        private void cmbServerType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbServerType.SelectedIndex >= 0 && cmbServerType.Focused)
                txtPort.Text = serverTypes[cmbServerType.SelectedIndex].DefaultPort.ToString();
            showFieldsForServerType();
            HasChanged = true;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            if (!ValidateMe())
                return;
            // The test runs on a copy holding the unsaved entries, so the real setting is kept.
            RsyncServer testObject = new RsyncServer(setting);
            SaveSettings(testObject);
            using (var dialog = new RsyncServerTestDialog(testObject))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// The folder chosen for seeding takes the place of the server until the destination is
        /// loaded again: the backup goes to the seeding disk as to a local folder.
        /// </summary>
        private void btnSeed_Click(object sender, EventArgs e)
        {
            using (var form = new RsyncSeedingForm())
            {
                form.ShowDialog(this);
                if (!string.IsNullOrEmpty(form.Path))
                {
                    setting.SeedPath = Maybe<string>.Just(form.Path);
                    HasChanged = true;
                }
            }
        }
    }
}
