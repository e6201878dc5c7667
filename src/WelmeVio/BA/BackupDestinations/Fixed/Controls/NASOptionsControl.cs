using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Globalization;
using WelmeVio.IO;
using WelmeVio.Settings;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    /// <summary>
    /// The NAS destination's panel: the network path (\\server\share\folder), the account the
    /// share is reached with (none: the account backups run as), optionally the grant of full
    /// control to Everyone that a Hyper-V backup needs, and the destination check.
    /// </summary>
    [SettingContext("NAS options, used in wizard and when editing a NAS job", "NAS_set.jpg")]
    public sealed class NASOptionsControl : SettingContainer, ISaveLoadableEndPoint, IHasDestinationCheckUI, IRunInDestinationUIContext
    {
        [TargetedLocalizedSetting("txtPath", "Validator", "FieldDescription")]
        private static string lsTxtPathValidatorFieldDescription = "Network path";
        [TargetedLocalizedSetting("lblPath", "Text")]
        private static string lsLblPathText = "Network path:";
        [TargetedLocalizedSetting("lblPathExample", "Text")]
        private static string lsLblPathExampleText = "eg. \\\\server\\share\\backups\\";
        [TargetedLocalizedSetting("lblUsername", "Text")]
        private static string lsLblUsernameText = "User name:";
        [TargetedLocalizedSetting("lblPassword", "Text")]
        private static string lsLblPasswordText = "Password:";
        [TargetedLocalizedSetting("lblDomain", "Text")]
        private static string lsLblDomainText = "Domain:";
        [TargetedLocalizedSetting("chkGrantFullControl", "Text")]
        private static string lsChkGrantFullControlText = "Grant full control of the backup folder to Everyone";
        [LocalizedSetting]
        private static string lsOptionsTitle = "NAS options";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsNotServerFileSystem = "The share {0} is not on an NTFS or ReFS file system.";

        private NAS setting;
        private readonly INeedFixupForSecurity fixup;
        private readonly IConnectionTesterInfo connectionTesterInfo;

        private Label lblPath;
        private TextBoxWithInsert txtPath;
        private Label lblPathExample;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblDomain;
        private TextBox txtDomain;
        private CheckBox chkGrantFullControl;
        private ConnectionTesterControl connectionTesterControl1;

        private IContainer components;

        static NASOptionsControl()
        {
            LocalizedSettings.Load(typeof(NASOptionsControl));
        }

        /// <summary>
        /// For a form that sets Setting before LoadMe.
        /// </summary>
        public NASOptionsControl()
            : this(null, null, null)
        {
        }

        public NASOptionsControl(NAS setting, IConnectionTesterInfo connectionTesterInfo, INeedFixupForSecurity fixup)
        {
            this.setting = setting;
            this.connectionTesterInfo = connectionTesterInfo;
            this.fixup = fixup;
            InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(NASOptionsControl));

            chkGrantFullControl.Visible = fixup != null && fixup.IsFixupForSecurityRequired;
            SetUpConnectionTesterControl();
        }

        public NAS Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        /// <summary>
        /// When set, a share whose file system is not NTFS or ReFS fails validation (the user may
        /// pass it by).
        /// </summary>
        public bool NTFSPreferred { get; set; } = true;

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool valid = base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
            string path = txtPath.Text;
            if (valid && NTFSPreferred && System.IO.Directory.Exists(path) && !Volume.IsServerFileSystemOnVolume(path))
            {
                errorStringList.Add(string.Format(lsNotServerFileSystem, path));
                return false;
            }
            return valid;
        }

        public override void LoadMe()
        {
            Enabled = true;
            base.LoadMe();
            txtPath.Text = setting.DestinationPath;
            LogonUPD logon = setting.Logon;
            bool explicitLogon = logon != null && !logon.UseBackupUserIdentity;
            txtUsername.Text = explicitLogon ? logon.Username : string.Empty;
            txtPassword.Text = explicitLogon ? logon.Password : string.Empty;
            txtDomain.Text = explicitLogon ? logon.Domain : string.Empty;
            if (fixup != null)
                chkGrantFullControl.Checked = fixup.IsGrantFullControlToEveryoneEnabled;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            if (fixup != null && chkGrantFullControl.Visible)
                fixup.IsGrantFullControlToEveryoneEnabled = chkGrantFullControl.Checked;
            base.SaveMe();
        }

        private void SaveSettings(NAS s)
        {
            // One trailing backslash, as the local directory panel keeps it.
            if (!String.IsNullOrWhiteSpace(txtPath.Text))
                txtPath.Text = txtPath.Text.TrimEnd('\\') + "\\";
            s.DestinationPath = txtPath.Text;
            // No user name: the share is reached with the account backups run as.
            s.Logon = String.IsNullOrWhiteSpace(txtUsername.Text)
                ? new LogonUPD(true)
                : new LogonUPD(txtUsername.Text.Trim(), txtPassword.Text, txtDomain.Text.Trim());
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

        private void InitializeComponent()
        {
            lblPath = NewLabel("lblPath", "Network path:", new Point(0, 5), 0);
            txtPath = new TextBoxWithInsert();
            lblPathExample = new Label();
            lblUsername = NewLabel("lblUsername", "User name:", new Point(0, 70), 3);
            txtUsername = new TextBox();
            lblPassword = NewLabel("lblPassword", "Password:", new Point(0, 97), 5);
            txtPassword = new TextBox();
            lblDomain = NewLabel("lblDomain", "Domain:", new Point(0, 124), 7);
            txtDomain = new TextBox();
            chkGrantFullControl = new CheckBox();
            connectionTesterControl1 = new ConnectionTesterControl();
            SuspendLayout();
            // 
            // txtPath
            // 
            txtPath.Location = new Point(15, 23);
            txtPath.Name = "txtPath";
            txtPath.Size = new Size(390, 21);
            txtPath.TabIndex = 1;
            txtPath.Validator.Converters.ConvertToEndWithSlash = true;
            txtPath.Validator.FieldDescription = "Network path";
            txtPath.Validator.Validators.RequireContent = true;
            txtPath.Validator.Validators.RequireNetworkPath = true;
            txtPath.TextChanged += anyText_TextChanged;
            // 
            // lblPathExample
            // 
            lblPathExample.AutoSize = true;
            lblPathExample.ForeColor = Color.DimGray;
            lblPathExample.Location = new Point(15, 46);
            lblPathExample.Name = "lblPathExample";
            lblPathExample.TabIndex = 2;
            lblPathExample.Text = "eg. \\\\server\\share\\backups\\";
            // 
            // txtUsername, txtPassword, txtDomain
            // 
            txtUsername.Location = new Point(90, 67);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new Size(200, 21);
            txtUsername.TabIndex = 4;
            txtUsername.TextChanged += anyText_TextChanged;
            txtPassword.Location = new Point(90, 94);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new Size(200, 21);
            txtPassword.TabIndex = 6;
            txtPassword.UseSystemPasswordChar = true;
            txtPassword.TextChanged += anyText_TextChanged;
            txtDomain.Location = new Point(90, 121);
            txtDomain.Name = "txtDomain";
            txtDomain.Size = new Size(200, 21);
            txtDomain.TabIndex = 8;
            txtDomain.TextChanged += anyText_TextChanged;
            // 
            // chkGrantFullControl
            // 
            chkGrantFullControl.AutoSize = true;
            chkGrantFullControl.Location = new Point(3, 148);
            chkGrantFullControl.Name = "chkGrantFullControl";
            chkGrantFullControl.TabIndex = 9;
            chkGrantFullControl.Text = "Grant full control of the backup folder to Everyone";
            chkGrantFullControl.CheckedChanged += anyText_TextChanged;
            // 
            // connectionTesterControl1
            // 
            connectionTesterControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            connectionTesterControl1.Location = new Point(11, 172);
            connectionTesterControl1.Margin = new Padding(0);
            connectionTesterControl1.Name = "connectionTesterControl1";
            connectionTesterControl1.Size = new Size(414, 44);
            connectionTesterControl1.TabIndex = 10;
            // 
            // NASOptionsControl
            // 
            Controls.Add(lblPath);
            Controls.Add(txtPath);
            Controls.Add(lblPathExample);
            Controls.Add(lblUsername);
            Controls.Add(txtUsername);
            Controls.Add(lblPassword);
            Controls.Add(txtPassword);
            Controls.Add(lblDomain);
            Controls.Add(txtDomain);
            Controls.Add(chkGrantFullControl);
            Controls.Add(connectionTesterControl1);
            Name = "NASOptionsControl";
            Size = new Size(425, 220);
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
            var cTestObject = SettingsBase.CloneLocal(setting);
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

        void IRunInDestinationUIContext.SetDestinationUIContextKind(DestinationUIContextKind destinationUIContextKind)
        {
            switch (destinationUIContextKind)
            {
                case DestinationUIContextKind.Backup:
                case DestinationUIContextKind.BackupSimplified:
                    ShowDestinationCheckUI = true;
                    break;
                case DestinationUIContextKind.Restore:
                case DestinationUIContextKind.Recovery:
                case DestinationUIContextKind.MovedBackupLocation:
                    ShowDestinationCheckUI = false;
                    break;
                case DestinationUIContextKind.WFHTemplateCreate:
                case DestinationUIContextKind.WFHTemplateApply:
                    break;
            }
        }
    }
}
