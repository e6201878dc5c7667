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
    /// Settings page of a cloud destination reached with an account id and key (S3, Azure,
    /// Rackspace): the container, the credentials, the region where the storage has regions, and
    /// the password that encrypts the backups in the container.
    /// </summary>
    [SettingContext("Cloud destination options, used in wizard and when editing a cloud job", "")]
    public sealed class CloudDestinationControl : SettingContainer, IHasDestinationCheckUI
    {
        [TargetedLocalizedSetting("lblContainer", "Text")]
        private static string lsLblContainerText = "Container name:";
        [TargetedLocalizedSetting("lblId", "Text")]
        private static string lsLblIdText = "Access key / account:";
        [TargetedLocalizedSetting("lblKey", "Text")]
        private static string lsLblKeyText = "Secret key:";
        [TargetedLocalizedSetting("lblRegion", "Text")]
        private static string lsLblRegionText = "Region:";
        [TargetedLocalizedSetting("lblPassword", "Text")]
        private static string lsLblPasswordText = "Encryption password:";
        [TargetedLocalizedSetting("lblConfirm", "Text")]
        private static string lsLblConfirmText = "Confirm password:";
        [LocalizedSetting]
        private static string lsOptionsTitle = "Cloud destination options";
        [LocalizedSetting]
        private static string lsContainerRequired = "Enter the name of the container.";
        [LocalizedSetting]
        private static string lsCredentialsRequired = "Enter the access key and the secret key.";
        [LocalizedSetting]
        private static string lsPasswordRequired = "Enter the password that encrypts the backups.";
        [LocalizedSetting]
        private static string lsPasswordsDiffer = "The passwords do not match.";

        private readonly CloudDestination setting;
        private readonly IConnectionTesterInfo connectionTesterInfo;

        private Label lblContainer;
        private TextBox txtContainer;
        private Label lblId;
        private TextBox txtId;
        private Label lblKey;
        private TextBox txtKey;
        private Label lblRegion;
        private ComboBox cmbRegion;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblConfirm;
        private TextBox txtConfirm;
        private ConnectionTesterControl connectionTesterControl1;

        private IContainer components;

        static CloudDestinationControl()
        {
            LocalizedSettings.Load(typeof(CloudDestinationControl));
        }

        public CloudDestinationControl(CloudDestination setting, IConnectionTesterInfo connectionTesterInfo)
        {
            this.setting = setting;
            this.connectionTesterInfo = connectionTesterInfo;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(CloudDestinationControl));
            SetUpConnectionTesterControl();
        }

        /// <summary>
        /// The connection test asks the engine that requests protector access, when there is one.
        /// </summary>
        public CloudDestinationControl(CloudDestination setting, ICanRequestProtectorAccess protectorAccess)
            : this(setting, protectorAccess is BackupEngine engine ? new ConnectionTesterInfoImpl(engine) : null)
        {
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
            if (string.IsNullOrWhiteSpace(txtId.Text) || string.IsNullOrEmpty(txtKey.Text))
            {
                errorStringList.Add(lsCredentialsRequired);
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
            txtId.Text = setting.Id;
            txtKey.Text = setting.ApiKey;
            cmbRegion.Items.Clear();
            if (CloudSetting.SupportsRegions)
            {
                var regions = CloudSetting.Regions.ToArray();
                cmbRegion.Items.AddRange(regions.Select(r => (object)r.Name).ToArray());
                var current = regions.Select((r, i) => new { r, i }).FirstOrDefault(x => x.r.Code == CloudSetting.Region);
                cmbRegion.SelectedIndex = current != null ? current.i : (regions.Length > 0 ? 0 : -1);
            }
            lblRegion.Visible = cmbRegion.Visible = CloudSetting.SupportsRegions;
            txtPassword.Text = string.Empty;
            txtConfirm.Text = string.Empty;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        private void SaveSettings(CloudDestination s)
        {
            ICloudDestinationBase cloud = s;
            cloud.ContainerName = txtContainer.Text.Trim();
            s.Id = txtId.Text.Trim();
            s.ApiKey = txtKey.Text;
            if (cloud.SupportsRegions && cmbRegion.SelectedIndex >= 0)
            {
                cloud.Region = cloud.Regions.ElementAt(cmbRegion.SelectedIndex).Code;
            }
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
            lblId = NewLabel("lblId", lsLblIdText, new Point(0, 32), 2);
            txtId = NewTextBox("txtId", new Point(150, 29), 3, false);
            lblKey = NewLabel("lblKey", lsLblKeyText, new Point(0, 59), 4);
            txtKey = NewTextBox("txtKey", new Point(150, 56), 5, true);
            lblRegion = NewLabel("lblRegion", lsLblRegionText, new Point(0, 86), 6);
            cmbRegion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(150, 83), Name = "cmbRegion", Size = new Size(250, 21), TabIndex = 7 };
            cmbRegion.SelectedIndexChanged += anyText_TextChanged;
            lblPassword = NewLabel("lblPassword", lsLblPasswordText, new Point(0, 113), 8);
            txtPassword = NewTextBox("txtPassword", new Point(150, 110), 9, true);
            lblConfirm = NewLabel("lblConfirm", lsLblConfirmText, new Point(0, 140), 10);
            txtConfirm = NewTextBox("txtConfirm", new Point(150, 137), 11, true);
            connectionTesterControl1 = new ConnectionTesterControl
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Location = new Point(11, 166),
                Margin = new Padding(0),
                Name = "connectionTesterControl1",
                Size = new Size(414, 44),
                TabIndex = 12,
            };
            SuspendLayout();
            Controls.AddRange(new Control[] { lblContainer, txtContainer, lblId, txtId, lblKey, txtKey, lblRegion, cmbRegion,
                lblPassword, txtPassword, lblConfirm, txtConfirm, connectionTesterControl1 });
            Name = "CloudDestinationControl";
            Size = new Size(425, 214);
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
            var cTestObject = SettingsBase.CloneLocal(setting) as CloudDestination;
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
