/*
 * A WinForms settings panel that edits a TrueCryptContainer's password, volume size, use-all-space
 * flag and copy-binaries flag, and shows whether TrueCrypt is installed. LoadMe copies the setting
 * into the controls, ValidateMe checks that both password boxes match, and SaveMe writes the
 * controls back through SaveSettings. The setting must be supplied through the constructor or the
 * Setting property before LoadMe or SaveMe run, because both dereference it. Every edit goes
 * through OptionsChanged. The install-status panel is refreshed by UpdateTrueCryptInstallStatus
 * when the panel is constructed and again after the installer form closes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.BA.SupportedApplications.TrueCrypt;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System.Security;
using System.Drawing;
using WelmeVio.Text;
using WelmeVio.BA.Images;
using WelmeVio.BA.Help;

namespace WelmeVio.BA.BackupDestinations.Controls
{
    [IgnoreLocalizedSettings]
    [SettingContext("TrueCrypt-compatible container options", "Nas_set.jpg")]
    public sealed class TrueCryptContainerOptionsControl : SettingContainer, ISaveLoadableEndPoint
    {
        /// <summary>
        /// Passes null, so the Setting property must be assigned before LoadMe or SaveMe is called.
        /// </summary>
        public TrueCryptContainerOptionsControl()
            : this(null)
        {
        }

        public TrueCryptContainerOptionsControl(TrueCryptContainer setting)
        {
            this.setting = setting;

            InitializeComponent();

            // Runs after InitializeComponent because the targeted strings name controls that must
            // already exist.
            LocalizedSettings.LocalizeControl(this, typeof (TrueCryptContainerOptionsControl));

            // UpdateTrueCryptInstallStatus branches on the panel's current visibility, so it is
            // forced hidden first. It then appears only if TrueCrypt is missing; if TrueCrypt is
            // installed it stays hidden.
            pnlTrueCryptInstallationStatus.Visible = false;
            UpdateTrueCryptInstallStatus();
        }

        static TrueCryptContainerOptionsControl()
        {
            // Loads the localized strings once per type, before any instance calls
            // LocalizeControl.
            LocalizedSettings.Load(typeof (TrueCryptContainerOptionsControl));
        }

        public TrueCryptContainer Setting
        {
            set { setting = value; }
        }

        public ExpandableSettingControl ToExpandableControl(string helpLink)
        {
            return ExpandableSettingControl.Create(this, lsOptionsTitle, true, helpLink: helpLink);
        }

        public override void LoadMe()
        {
            // The designer creates the panel disabled, so editing becomes possible only once a
            // setting has been loaded.
            Enabled = true;
            base.LoadMe();

            txtPassword.Text = setting.TrueCryptPassword;
            confirmPasswordTextBox.Text = setting.TrueCryptPassword;
            // Converts stored bytes to GB, raising anything below the control's Minimum to it. For
            // example, 536870912 bytes shows as 0.5 and 0 bytes shows as the Minimum.
            volumeSizeUpDown.Value = Math.Max(setting.TrueCryptVolumeSize/bytes_per_gb, volumeSizeUpDown.Minimum);
            // Only the up-down is disabled; its size is still loaded and saved alongside the flag.
            volumeSizeUpDown.Enabled = !setting.UseAllAvailableSpace;
            volumeSizeCheckBox.Checked = setting.UseAllAvailableSpace;
            copyBinariesCheckBox.Checked = setting.CopyTrueCryptBinaries;
        }

        public void SaveSettings(TrueCryptContainer setting)
        {
            setting.TrueCryptPassword = txtPassword.Text;
            // Converts GB back to bytes and truncates to whole bytes, so 2.5 becomes 2684354560.
            setting.TrueCryptVolumeSize = (ulong) (bytes_per_gb*Math.Max(volumeSizeUpDown.Value, volumeSizeUpDown.Minimum));
            setting.UseAllAvailableSpace = volumeSizeCheckBox.Checked;
            setting.CopyTrueCryptBinaries = copyBinariesCheckBox.Checked;
        }

        public override void SaveMe()
        {
            // Writes into the field's own setting before the base save runs.
            SaveSettings(setting);
            base.SaveMe();
        }

        public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
        {
            bool isValid = true;

            // Validate Password match
            if (txtPassword.Text != confirmPasswordTextBox.Text)
            {
                isValid = false;
                errorStringList.Add(CommonStrings.lsPasswordsDoNotMatch);
            }

            // The base call comes first in the &&, so its checks and error strings are collected
            // even when the passwords differ.
            return (base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && isValid);
        }

        #region Designer versioning

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPassword = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.volumeSizeLabel = new System.Windows.Forms.Label();
            this.volumeSizeCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.txtPassword = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
            this.confirmPasswordTextBox = new System.Windows.Forms.TextBox();
            this.confirmPasswordLabel = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.volumeSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.copyBinariesCheckBox = new System.Windows.Forms.CheckBox();
            this.pnlTrueCryptInstallationStatus = new System.Windows.Forms.Panel();
            this.lblTrueCryptInstallStatus = new System.Windows.Forms.Label();
            this.btnInstallTrueCrypt = new System.Windows.Forms.Button();
            this.imgTrueCryptInstallStatus = new System.Windows.Forms.PictureBox();
            this.lblWhere = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.volumeSizeUpDown)).BeginInit();
            this.pnlTrueCryptInstallationStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgTrueCryptInstallStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(3, 6);
            this.lblPassword.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(57, 13);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = "Password:";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.volumeSizeLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.volumeSizeCheckBox, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblPassword, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.confirmPasswordTextBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.confirmPasswordLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.copyBinariesCheckBox, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.pnlTrueCryptInstallationStatus, 0, 7);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 8;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(490, 167);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // volumeSizeLabel
            // 
            this.volumeSizeLabel.AutoSize = true;
            this.volumeSizeLabel.Location = new System.Drawing.Point(3, 61);
            this.volumeSizeLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.volumeSizeLabel.Name = "volumeSizeLabel";
            this.volumeSizeLabel.Size = new System.Drawing.Size(90, 13);
            this.volumeSizeLabel.TabIndex = 12;
            this.volumeSizeLabel.Text = "Volume size (GB):";
            // 
            // volumeSizeCheckBox
            // 
            this.volumeSizeCheckBox.AutoSize = true;
            this.volumeSizeCheckBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.volumeSizeCheckBox.Location = new System.Drawing.Point(106, 84);
            this.volumeSizeCheckBox.Name = "volumeSizeCheckBox";
            this.volumeSizeCheckBox.Size = new System.Drawing.Size(381, 17);
            this.volumeSizeCheckBox.TabIndex = 14;
            this.volumeSizeCheckBox.Text = "Use all available space";
            this.volumeSizeCheckBox.UseVisualStyleBackColor = true;
            this.volumeSizeCheckBox.CheckedChanged += new System.EventHandler(this.OptionsChanged);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.Controls.Add(this.txtPassword);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(103, 0);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(387, 28);
            this.flowLayoutPanel2.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(3, 3);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(250, 21);
            this.txtPassword.TabIndex = 9;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtPassword.Validator
            // 
            this.txtPassword.Validator.FieldDescription = "Password";
            this.txtPassword.Validator.Validators.RequireContent = true;
            this.txtPassword.TextChanged += new System.EventHandler(this.OptionsChanged);
            // 
            // confirmPasswordTextBox
            // 
            this.confirmPasswordTextBox.Location = new System.Drawing.Point(106, 31);
            this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
            this.confirmPasswordTextBox.Size = new System.Drawing.Size(250, 21);
            this.confirmPasswordTextBox.TabIndex = 11;
            this.confirmPasswordTextBox.UseSystemPasswordChar = true;
            this.confirmPasswordTextBox.TextChanged += new System.EventHandler(this.OptionsChanged);
            // 
            // confirmPasswordLabel
            // 
            this.confirmPasswordLabel.AutoSize = true;
            this.confirmPasswordLabel.Location = new System.Drawing.Point(3, 34);
            this.confirmPasswordLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.confirmPasswordLabel.Name = "confirmPasswordLabel";
            this.confirmPasswordLabel.Size = new System.Drawing.Size(97, 13);
            this.confirmPasswordLabel.TabIndex = 9;
            this.confirmPasswordLabel.Text = "Confirm password:";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.volumeSizeUpDown);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(103, 55);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(387, 26);
            this.flowLayoutPanel1.TabIndex = 15;
            // 
            // volumeSizeUpDown
            // 
            this.volumeSizeUpDown.DecimalPlaces = 1;
            this.volumeSizeUpDown.Location = new System.Drawing.Point(3, 3);
            this.volumeSizeUpDown.Maximum = new decimal(new int[] {
            -1,
            19,
            0,
            65536});
            this.volumeSizeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.volumeSizeUpDown.Name = "volumeSizeUpDown";
            this.volumeSizeUpDown.Size = new System.Drawing.Size(88, 21);
            this.volumeSizeUpDown.TabIndex = 13;
            this.volumeSizeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.volumeSizeUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.volumeSizeUpDown.ValueChanged += new System.EventHandler(this.OptionsChanged);
            // 
            // copyBinariesCheckBox
            // 
            this.copyBinariesCheckBox.AutoSize = true;
            this.copyBinariesCheckBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.copyBinariesCheckBox.Location = new System.Drawing.Point(106, 107);
            this.copyBinariesCheckBox.Name = "copyBinariesCheckBox";
            this.copyBinariesCheckBox.Size = new System.Drawing.Size(381, 17);
            this.copyBinariesCheckBox.TabIndex = 16;
            this.copyBinariesCheckBox.Text = "Copy TrueCrypt binaries to destination";
            this.copyBinariesCheckBox.UseVisualStyleBackColor = true;
            this.copyBinariesCheckBox.CheckedChanged += new System.EventHandler(this.OptionsChanged);
            // 
            // pnlTrueCryptInstallationStatus
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.pnlTrueCryptInstallationStatus, 2);
            this.pnlTrueCryptInstallationStatus.Controls.Add(this.lblTrueCryptInstallStatus);
            this.pnlTrueCryptInstallationStatus.Controls.Add(this.btnInstallTrueCrypt);
            this.pnlTrueCryptInstallationStatus.Controls.Add(this.imgTrueCryptInstallStatus);
            this.pnlTrueCryptInstallationStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTrueCryptInstallationStatus.Location = new System.Drawing.Point(3, 130);
            this.pnlTrueCryptInstallationStatus.Name = "pnlTrueCryptInstallationStatus";
            this.pnlTrueCryptInstallationStatus.Size = new System.Drawing.Size(484, 34);
            this.pnlTrueCryptInstallationStatus.TabIndex = 17;
            this.pnlTrueCryptInstallationStatus.Visible = false;
            // 
            // lblTrueCryptInstallStatus
            // 
            this.lblTrueCryptInstallStatus.AutoSize = true;
            this.lblTrueCryptInstallStatus.Location = new System.Drawing.Point(31, 11);
            this.lblTrueCryptInstallStatus.Name = "lblTrueCryptInstallStatus";
            this.lblTrueCryptInstallStatus.Size = new System.Drawing.Size(127, 13);
            this.lblTrueCryptInstallStatus.TabIndex = 2;
            this.lblTrueCryptInstallStatus.Text = "TrueCrypt is not installed";
            // 
            // btnInstallTrueCrypt
            // 
            this.btnInstallTrueCrypt.Location = new System.Drawing.Point(206, 6);
            this.btnInstallTrueCrypt.Name = "btnInstallTrueCrypt";
            this.btnInstallTrueCrypt.Size = new System.Drawing.Size(75, 23);
            this.btnInstallTrueCrypt.TabIndex = 1;
            this.btnInstallTrueCrypt.Text = "Install";
            this.btnInstallTrueCrypt.UseVisualStyleBackColor = true;
            this.btnInstallTrueCrypt.Click += new System.EventHandler(this.btnInstallTrueCrypt_Click);
            // 
            // imgTrueCryptInstallStatus
            // 
            this.imgTrueCryptInstallStatus.Location = new System.Drawing.Point(7, 9);
            this.imgTrueCryptInstallStatus.Name = "imgTrueCryptInstallStatus";
            this.imgTrueCryptInstallStatus.Size = new System.Drawing.Size(18, 17);
            this.imgTrueCryptInstallStatus.TabIndex = 0;
            this.imgTrueCryptInstallStatus.TabStop = false;
            // 
            // lblWhere
            // 
            this.lblWhere.AutoSize = true;
            this.lblWhere.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblWhere.Location = new System.Drawing.Point(1, 0);
            this.lblWhere.Name = "lblWhere";
            this.lblWhere.Size = new System.Drawing.Size(228, 13);
            this.lblWhere.TabIndex = 1;
            this.lblWhere.Text = "Settings for TrueCrypt-compatible encryption:";
            // 
            // TrueCryptContainerOptionsControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.lblWhere);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Enabled = false;
            this.Name = "TrueCryptContainerOptionsControl";
            this.Size = new System.Drawing.Size(493, 186);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.volumeSizeUpDown)).EndInit();
            this.pnlTrueCryptInstallationStatus.ResumeLayout(false);
            this.pnlTrueCryptInstallationStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgTrueCryptInstallStatus)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label confirmPasswordLabel;

        /// <summary>
        /// Shared by the text, value and checkbox events. It also keeps the size box disabled
        /// whenever use-all-space is checked.
        /// </summary>
        private void OptionsChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            volumeSizeUpDown.Enabled = !volumeSizeCheckBox.Checked;
        }

        private void btnInstallTrueCrypt_Click(object sender, EventArgs e)
        {
            InstallTrueCrypt();
        }

        /// <summary>
        /// Detaches the handler so each installer form triggers at most one status refresh.
        /// </summary>
        private void OnTrueCryptInstallerFormClosed(object sender, EventArgs args)
        {
            ((Form) sender).FormClosed -= OnTrueCryptInstallerFormClosed;
            UpdateTrueCryptInstallStatus();
        }
        /// <summary>
        /// The same installer is used for the installed check and is passed to every install form.
        /// </summary>
        private readonly TrueCryptInstaller _trueCryptInstaller = new TrueCryptInstaller();
        [LocalizedSetting()] private static string lsOptionsTitle = "TrueCrypt-compatible encryption options";
        [LocalizedSetting()] private static string lsInstalled = "TrueCrypt is installed";
        /// <summary>
        /// Targeted strings are applied by control name and property path, so renaming a designer
        /// control silently unlinks its translation.
        /// </summary>
        [TargetedLocalizedSetting("lblTrueCryptInstallStatus", "Text")] private static string lsLblTrueCryptInstallStatusText = "TrueCrypt is not installed";
        [TargetedLocalizedSetting("btnInstallTrueCrypt", "Text")] private static string lsBtnInstallTrueCryptText = "Install";
        [TargetedLocalizedSetting("lblWhere", "Text")] private static string lsLblWhereText = "Settings for TrueCrypt-compatible encryption:";
        [TargetedLocalizedSetting("volumeSizeCheckBox", "Text")] private static string lsVolumeSizeCheckBoxText = "Use all available space";
        [TargetedLocalizedSetting("confirmPasswordLabel", "Text")] private static string lsConfirmPasswordLabelText = "Confirm password:";
        [TargetedLocalizedSetting("volumeSizeLabel", "Text")] private static string lsVolumeSizeLabelText = "Volume size (GB):";
        [TargetedLocalizedSetting("copyBinariesCheckBox", "Text")] private static string lsCopyBinaries = "Copy TrueCrypt binaries to destination";
        [TargetedLocalizedSetting("txtPassword", "Validator", "FieldDescription")] private static string lsTxtPasswordValidatorFieldDescription = "Password";
        [TargetedLocalizedSetting("lblPassword", "Text")] private static string lsLblPasswordText = "Password:";
        /// <summary>
        /// Hidden and missing shows the warning and enables Install. Visible and installed shows
        /// success and disables Install. Visible and missing resets the text and re-enables
        /// Install, for example after a cancelled install. Hidden and installed changes nothing.
        /// </summary>
        private void UpdateTrueCryptInstallStatus()
        {
            bool pnlVisible = pnlTrueCryptInstallationStatus.Visible;
            bool isInstalled = _trueCryptInstaller.IsInstalled;

            if (!pnlVisible && !isInstalled)
            {
                imgTrueCryptInstallStatus.Image = ResultImages.GetImage(ResultImagesType.MajorWarning);
                lblTrueCryptInstallStatus.Text = lsLblTrueCryptInstallStatusText;
                btnInstallTrueCrypt.Enabled = true;
                pnlTrueCryptInstallationStatus.Visible = true;
            }
            if (pnlVisible && isInstalled)
            {
                imgTrueCryptInstallStatus.Image = ResultImages.GetImage(ResultImagesType.Success);
                lblTrueCryptInstallStatus.Text = lsInstalled;
                btnInstallTrueCrypt.Enabled = false;
            }
            if (pnlVisible && !isInstalled)
            {
                lblTrueCryptInstallStatus.Text = lsLblTrueCryptInstallStatusText;
                btnInstallTrueCrypt.Enabled = true;
            }
        }

        private void InstallTrueCrypt()
        {
            // Stays disabled until the install form closes and the status refresh re-enables it,
            // which happens only if TrueCrypt is still missing.
            btnInstallTrueCrypt.Enabled = false;
            TrueCryptInstallForm installForm = new TrueCryptInstallForm(_trueCryptInstaller);
            installForm.FormClosed += OnTrueCryptInstallerFormClosed;
            installForm.Install(this);
        }

        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private TrueCryptContainer setting;
        private Label volumeSizeLabel;
        private TextBox confirmPasswordTextBox;
        private NumericUpDown volumeSizeUpDown;
        private CheckBox volumeSizeCheckBox;
        /// <summary>
        /// 1073741824 bytes per GB, held as a decimal so size conversions keep fractional GB.
        /// </summary>
        private static readonly decimal bytes_per_gb = 1024*1024*1024;
        private Label lblWhere;
        private CheckBox copyBinariesCheckBox;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlTrueCryptInstallationStatus;
        private System.Windows.Forms.Label lblTrueCryptInstallStatus;
        private System.Windows.Forms.Button btnInstallTrueCrypt;
        private System.Windows.Forms.PictureBox imgTrueCryptInstallStatus;
        private BA.Windows.Forms.TextBoxWithValidator txtPassword;
        private FlowLayoutPanel flowLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel2;
    }
}
