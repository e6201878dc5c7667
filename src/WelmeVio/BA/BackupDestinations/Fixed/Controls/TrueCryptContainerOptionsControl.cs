/*
 * Edits a TrueCryptContainer's password, volume size, use-all-space flag and copy-binaries flag
 * through a Windows Forms panel. LoadMe copies the setting into the controls, turning bytes into
 * gigabytes. The change handlers mark HasChanged, and ValidateMe requires the two password boxes
 * to match. SaveMe writes the values back through SaveSettings, turning gigabytes into bytes. A
 * setting must be supplied, through the constructor or the Setting property, before LoadMe or
 * SaveMe runs, since both dereference it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SystemX = System;

using WelmeVio.BA.BackupDestinations.Fixed.Controls;
using WelmeVio.BA.Windows.Forms;
using WelmeVio.BA.Core;
using WelmeVio.BA;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.VBUtils;
using WelmeVio.Windows.Forms.Components;
using System.Drawing;
using System.Security.Cryptography;

namespace WelmeVio.BA.BackupDestinations.Fixed.Controls {
	[WelmeVio.Settings.SettingContextAttribute("TrueCrypt-compatible container options", "Nas_set.jpg")]
	public sealed class TrueCryptContainerOptionsControl : SettingContainer, ISaveLoadableEndPoint {
		/// <summary>
		/// The setting corresponding to the TrueCryptContainerOptionsControl.
		/// </summary>
		private TrueCryptContainer setting;

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"lblWhere", "Text"})]
		private static string lsLblWhereText = "Settings for TrueCrypt-compatible encryption:";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"volumeSizeCheckBox", "Text"})]
		private static string lsVolumeSizeCheckBoxText = "Use all available space";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"confirmPasswordLabel", "Text"})]
		private static string lsConfirmPasswordLabelText = "Confirm password:";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"volumeSizeLabel", "Text"})]
		private static string lsVolumeSizeLabelText = "Volume size (GB):";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"copyBinariesCheckBox", "Text"})]
		private static string lsCopyBinaries = "Copy TrueCrypt binaries to destination";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"txtPassword", "Validator", "FieldDescription"})]
		private static string lsTxtPasswordValidatorFieldDescription = "Password";

		[WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[]{"lblPassword", "Text"})]
		private static string lsLblPasswordText = "Password:";

		[WelmeVio.Globalization.LocalizedSetting]
		private static string lsOptionsTitle = "TrueCrypt-compatible encryption options";

		[WelmeVio.Globalization.LocalizedSetting]
		private static string vsPasswordsDontMatch = "Passwords do not match";

		private System.Windows.Forms.Label confirmPasswordLabel;

		private System.Windows.Forms.TextBox confirmPasswordTextBox;

		private System.Windows.Forms.Label volumeSizeLabel;

		private System.Windows.Forms.NumericUpDown volumeSizeUpDown;

		private System.Windows.Forms.CheckBox volumeSizeCheckBox;

		private System.Windows.Forms.Label lblWhere;

		private System.Windows.Forms.Label lblPassword;

		private WelmeVio.BA.Windows.Forms.TextBoxWithValidator txtPassword;

		private System.Windows.Forms.CheckBox copyBinariesCheckBox;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		/// <summary>
		/// Bytes in one gigabyte, 2^30 = 1073741824. The int product fits without overflow and is
		/// held as decimal, so both conversions stay in decimal arithmetic.
		/// </summary>
		private static readonly decimal bytes_per_gb  = (1024 * 1024 * 1024);
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.ComponentModel.IContainer components;

		static TrueCryptContainerOptionsControl() {
			// Runs once before the type is first used, loading the attributed static strings that
			// LocalizeControl and ValidateMe later read.
			LocalizedSettings.Load(typeof(TrueCryptContainerOptionsControl));
		}

		/// <summary>
		/// Creates a new instance of type TrueCryptContainerOptionsControl.
		/// </summary>
		public TrueCryptContainerOptionsControl()
			: this(null) {
		}

		/// <summary>
		/// Creates a new instance of type TrueCryptContainerOptionsControl.
		/// </summary>
		/// <param name="setting">The setting whose value you wish to be represented by this control initially.</param>
		public TrueCryptContainerOptionsControl(TrueCryptContainer setting) {
			this.setting = setting;
			// The controls must exist before LocalizeControl can apply the loaded strings to them.
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(TrueCryptContainerOptionsControl));
		}

		/// <summary>
		/// Setting to be displayed in this SizedSettingContainer.  Setting must not be null.
		/// </summary>
		public TrueCryptContainer Setting {
			// Write-only; replaces the object that LoadMe reads from and SaveMe writes to.
			set { this.setting = value; }
		}

		/// <summary>
		/// Wraps this control in an expandable setting control.
		/// </summary>
		public ExpandableSettingControl ToExpandableControl(string helpLink) {
			return ExpandableSettingControl.Create(this, lsOptionsTitle, true, PositionPriority.Height, helpLink);
		}

		/// <summary>
		/// Do base work, and then load up my setting into the controls, as appropriate.
		/// </summary>
		public override void LoadMe() {
			// InitializeComponent leaves the control disabled, so it becomes usable only once a
			// load has run.
			Enabled = true;
			base.LoadMe();
			this.txtPassword.Text = this.setting.TrueCryptPassword;
			this.confirmPasswordTextBox.Text = this.setting.TrueCryptPassword;
			// Bytes to gigabytes: 5368709120 bytes divided by 1073741824 gives 5. The result must
			// lie between the spinner's Minimum and Maximum, because NumericUpDown rejects values
			// outside that range with ArgumentOutOfRangeException.
			this.volumeSizeUpDown.Value = (decimal)this.setting.TrueCryptVolumeSize / bytes_per_gb;
			// The Checked assignment below raises CheckedChanged only when the state actually
			// differs, so Enabled is set directly here as well.
			this.volumeSizeUpDown.Enabled = !this.setting.UseAllAvailableSpace;
			this.volumeSizeCheckBox.Checked = this.setting.UseAllAvailableSpace;
			this.copyBinariesCheckBox.Checked = this.setting.CopyTrueCryptBinaries;
		}

		/// <summary>
		/// Copies only the first password box; the confirmation box serves ValidateMe alone. Any
		/// container can be passed, not just the bound one.
		/// </summary>
		public void SaveSettings(TrueCryptContainer setting) {
			setting.TrueCryptPassword = this.txtPassword.Text;
			// Gigabytes to bytes, truncated toward zero by the ulong cast: 2.5 gives 2684354560,
			// and 0.1 gives 107374182.4, which is stored as 107374182. The size is saved even when
			// use-all-space is checked.
			setting.TrueCryptVolumeSize = (ulong)(this.volumeSizeUpDown.Value * bytes_per_gb);
			setting.UseAllAvailableSpace = this.volumeSizeCheckBox.Checked;
			setting.CopyTrueCryptBinaries = this.copyBinariesCheckBox.Checked;
		}

		public override void SaveMe() {
			SaveSettings(this.setting);
			base.SaveMe();
		}

		/// <summary>
		/// Checks that both password entries match, then calls the base validation.
		/// </summary>
		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass) {
			bool retVal = true;
			// A mismatch is recorded, but base validation still runs so that every error reaches
			// errorStringList. The result is false if either check fails.
			if(this.txtPassword.Text != this.confirmPasswordTextBox.Text) {
				retVal = false;
				errorStringList.Add(vsPasswordsDontMatch);
			}

			if(!base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass)) {
				return false;
			}
			return retVal;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out a two-column table with labels on the left and inputs on the right. The
		/// password box's validator requires content.
		/// </summary>
		private void InitializeComponent() {
			this.lblPassword = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.volumeSizeLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.txtPassword = new WelmeVio.BA.Windows.Forms.TextBoxWithValidator();
			this.confirmPasswordTextBox = new System.Windows.Forms.TextBox();
			this.confirmPasswordLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.volumeSizeUpDown = new System.Windows.Forms.NumericUpDown();
			this.volumeSizeCheckBox = new System.Windows.Forms.CheckBox();
			this.copyBinariesCheckBox = new System.Windows.Forms.CheckBox();
			this.lblWhere = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.volumeSizeUpDown)).BeginInit();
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
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 7;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(490, 136);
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
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
			this.txtPassword.Validator.FieldDescription = "Password";
			this.txtPassword.Validator.Validators.RequireContent = true;
			this.txtPassword.TextChanged += new System.EventHandler(this.txtPassword_TextChanged);
			// 
			// confirmPasswordTextBox
			// 
			this.confirmPasswordTextBox.Location = new System.Drawing.Point(106, 31);
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.Size = new System.Drawing.Size(250, 21);
			this.confirmPasswordTextBox.TabIndex = 11;
			this.confirmPasswordTextBox.UseSystemPasswordChar = true;
			this.confirmPasswordTextBox.TextChanged += new System.EventHandler(this.confirmPasswordTextBox_TextChanged);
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
			this.volumeSizeUpDown.Maximum = new decimal(new int[] { -1, 19, 0, 65536 });
			this.volumeSizeUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
			this.volumeSizeUpDown.Name = "volumeSizeUpDown";
			this.volumeSizeUpDown.Size = new System.Drawing.Size(88, 21);
			this.volumeSizeUpDown.TabIndex = 13;
			this.volumeSizeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.volumeSizeUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.volumeSizeUpDown.ValueChanged += new System.EventHandler(this.volumeSizeUpDown_ValueChanged);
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
			this.volumeSizeCheckBox.CheckedChanged += new System.EventHandler(this.volumeSizeCheckBox_CheckedChanged);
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
			this.copyBinariesCheckBox.CheckedChanged += new System.EventHandler(this.copyBinariesCheckBox_CheckedChanged);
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
			this.Size = new System.Drawing.Size(493, 155);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.volumeSizeUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Each handler marks the control as changed. They also fire when LoadMe assigns values
		/// that differ from the current ones.
		/// </summary>
		private void txtPassword_TextChanged(object sender, EventArgs e) {
			HasChanged = true;
		}

		private void confirmPasswordTextBox_TextChanged(object sender, EventArgs e) {
			HasChanged = true;
		}

		private void volumeSizeUpDown_ValueChanged(object sender, EventArgs e) {
			HasChanged = true;
		}

		private void volumeSizeCheckBox_CheckedChanged(object sender, EventArgs e) {
			HasChanged = true;
			// Greys out the size spinner while use-all-space is ticked; LoadMe applies the same
			// rule when loading.
			this.volumeSizeUpDown.Enabled = !this.volumeSizeCheckBox.Checked;
		}

		private void copyBinariesCheckBox_CheckedChanged(object sender, EventArgs e) {
			HasChanged = true;
		}
	}
}
