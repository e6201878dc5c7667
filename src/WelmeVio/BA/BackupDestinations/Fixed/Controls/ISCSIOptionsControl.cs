using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls
{
    /// <summary>
    /// The iSCSI destination's panel: the target portal, the target found on it, the CHAP user
    /// name and secret, whether the session is logged out after the backup, and the test that logs
    /// in, initializes the target where needed and writes a test file.
    /// </summary>
    [SettingContext("iSCSI options, used in wizard and when editing an iSCSI job", "iSCSI_set.jpg")]
    public sealed class ISCSIOptionsControl : SettingContainer
    {
        [TargetedLocalizedSetting("lblPortal", "Text")]
        private static string lsLblPortalText = "Target portal (name or IP address):";
        [TargetedLocalizedSetting("btnFindTargets", "Text")]
        private static string lsBtnFindTargetsText = "&Find targets";
        [TargetedLocalizedSetting("lblTarget", "Text")]
        private static string lsLblTargetText = "Target:";
        [TargetedLocalizedSetting("lblUsername", "Text")]
        private static string lsLblUsernameText = "CHAP user name:";
        [TargetedLocalizedSetting("lblSecret", "Text")]
        private static string lsLblSecretText = "CHAP secret:";
        [TargetedLocalizedSetting("chkDisconnect", "Text")]
        private static string lsChkDisconnectText = "Log out from the target after the backup";
        [TargetedLocalizedSetting("btnTest", "Text")]
        private static string lsBtnTestText = "&Test";
        [LocalizedSetting]
        private static string lsOptionsTitle = "iSCSI options";
        [LocalizedSetting]
        private static string lsNoPortal = "Please enter the target portal";
        [LocalizedSetting]
        private static string lsNoTarget = "Please choose a target";
        [LocalizedSetting]
        [LocalizedSettingVerification(LocalizedSettingVerificationFlags.Format)]
        private static string lsFindTargetsFailed = "No targets could be found on {0}: {1}";
        [LocalizedSetting]
        private static string lsTestNotPassed = "The iSCSI test did not pass";

        private ISCSI setting;

        private Label lblPortal;
        private TextBox txtPortal;
        private Button btnFindTargets;
        private Label lblTarget;
        private ComboBox cmbTarget;
        private Label lblUsername;
        private TextBox txtUsername;
        private Label lblSecret;
        private TextBox txtSecret;
        private CheckBox chkDisconnect;
        private Button btnTest;

        private IContainer components;

        static ISCSIOptionsControl()
        {
            LocalizedSettings.Load(typeof(ISCSIOptionsControl));
        }

        public ISCSIOptionsControl(ISCSI setting)
        {
            this.setting = setting;
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ISCSIOptionsControl));
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true,
                PositionPriority.Middle, helpLink);
        }

        /// <summary>
        /// Makes sure the initiator runs, adds the iscsi's portal and lists the targets it offers.
        /// </summary>
        public List<string> FetchTargets(ISCSI iscsi)
        {
            iscsi.CheckServiceState();
            iscsi.AddTargetPortal();
            return iscsi.GetTargets();
        }

        public override void LoadMe()
        {
            base.LoadMe();
            txtPortal.Text = setting.ServerName;
            cmbTarget.Items.Clear();
            if (!string.IsNullOrEmpty(setting.TargetName))
                cmbTarget.Items.Add(setting.TargetName);
            cmbTarget.Text = setting.TargetName;
            txtUsername.Text = setting.Username;
            txtSecret.Text = setting.Secret;
            chkDisconnect.Checked = setting.AttemptDisconnect;
        }

        public override void SaveMe()
        {
            SaveSettings(setting);
            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool valid = base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
            if (string.IsNullOrWhiteSpace(txtPortal.Text))
            {
                errorStringList.Add(lsNoPortal);
                valid = false;
            }
            if (string.IsNullOrWhiteSpace(cmbTarget.Text))
            {
                errorStringList.Add(lsNoTarget);
                valid = false;
            }
            return valid;
        }

        private void SaveSettings(ISCSI s)
        {
            s.ServerName = txtPortal.Text.Trim();
            s.TargetName = cmbTarget.Text.Trim();
            s.Username = txtUsername.Text.Trim();
            s.Secret = txtSecret.Text;
            s.AttemptDisconnect = chkDisconnect.Checked;
        }

        private void btnFindTargets_Click(object sender, EventArgs e)
        {
            // The search runs on a clone holding the entries, so the setting itself is kept.
            var search = SettingsBase.CloneLocal(setting);
            SaveSettings(search);
            Cursor = Cursors.WaitCursor;
            try
            {
                List<string> targets = FetchTargets(search);
                cmbTarget.Items.Clear();
                cmbTarget.Items.AddRange(targets.ToArray());
                if (targets.Count > 0 && string.IsNullOrEmpty(cmbTarget.Text))
                    cmbTarget.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(lsFindTargetsFailed, search.ServerName, ex.Message), lsOptionsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            if (!ValidateMe())
                return;
            var test = SettingsBase.CloneLocal(setting);
            SaveSettings(test);
            using (var dialog = new ISCSITestDialog(test))
            {
                dialog.ShowDialog(this);
                if (dialog.TestResult != ISCSITestDialog.TestStatus.Success)
                    MessageBox.Show(this, lsTestNotPassed, lsOptionsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void anyText_TextChanged(object sender, EventArgs e)
        {
            HasChanged = true;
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
            components = new Container();
            lblPortal = NewLabel("lblPortal", "Target portal (name or IP address):", new Point(0, 5), 0);
            txtPortal = new TextBox { Location = new Point(15, 23), Name = "txtPortal", Size = new Size(280, 21), TabIndex = 1 };
            btnFindTargets = new Button { Location = new Point(305, 22), Name = "btnFindTargets", Size = new Size(100, 23), TabIndex = 2, Text = "&Find targets", UseVisualStyleBackColor = true };
            lblTarget = NewLabel("lblTarget", "Target:", new Point(0, 55), 3);
            cmbTarget = new ComboBox { Location = new Point(15, 73), Name = "cmbTarget", Size = new Size(390, 21), TabIndex = 4 };
            lblUsername = NewLabel("lblUsername", "CHAP user name:", new Point(0, 108), 5);
            txtUsername = new TextBox { Location = new Point(110, 105), Name = "txtUsername", Size = new Size(200, 21), TabIndex = 6 };
            lblSecret = NewLabel("lblSecret", "CHAP secret:", new Point(0, 135), 7);
            txtSecret = new TextBox { Location = new Point(110, 132), Name = "txtSecret", Size = new Size(200, 21), TabIndex = 8, UseSystemPasswordChar = true };
            chkDisconnect = new CheckBox { AutoSize = true, Location = new Point(3, 162), Name = "chkDisconnect", TabIndex = 9, Text = "Log out from the target after the backup" };
            btnTest = new Button { Location = new Point(305, 190), Name = "btnTest", Size = new Size(100, 23), TabIndex = 10, Text = "&Test", UseVisualStyleBackColor = true };
            SuspendLayout();
            txtPortal.TextChanged += anyText_TextChanged;
            cmbTarget.TextChanged += anyText_TextChanged;
            txtUsername.TextChanged += anyText_TextChanged;
            txtSecret.TextChanged += anyText_TextChanged;
            chkDisconnect.CheckedChanged += anyText_TextChanged;
            btnFindTargets.Click += btnFindTargets_Click;
            btnTest.Click += btnTest_Click;
            Controls.Add(lblPortal);
            Controls.Add(txtPortal);
            Controls.Add(btnFindTargets);
            Controls.Add(lblTarget);
            Controls.Add(cmbTarget);
            Controls.Add(lblUsername);
            Controls.Add(txtUsername);
            Controls.Add(lblSecret);
            Controls.Add(txtSecret);
            Controls.Add(chkDisconnect);
            Controls.Add(btnTest);
            Name = "ISCSIOptionsControl";
            Size = new Size(425, 220);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
