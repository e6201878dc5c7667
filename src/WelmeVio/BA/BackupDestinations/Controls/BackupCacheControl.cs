/*
 * Provides a WinForms settings panel for editing a BackupCache, where radio buttons pick the cache
 * policy and numeric boxes hold counts, days and sizes in GB. The constructor builds and localizes
 * the controls, hides options the setting cannot use, and closes any resulting gap at the top.
 * LoadMe copies the setting into the controls and SaveMe copies them back, converting between GB
 * and bytes. CheckChanged and ValueChanged keep only the selected policy's number box enabled and
 * mark the panel as changed.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;

using WelmeVio.Settings;

using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;

#endregion

namespace WelmeVio.BA.BackupDestinations.Controls {
	[SettingContext(
		"Text used for configuring backup caches, eg for the Local Directory destination",
		"Local_set.jpg")]
	public sealed class BackupCacheControl:AutosizingSettingContainer, ISaveLoadableEndPoint {
		private RadioButton radPurgeAllAfterBackup;
		private TableLayoutPanel tableLayoutPanel1;

		[TargetedLocalizedSetting("radPurgeAllAfterBackup", "Text")]
		private static string lsRadPurgeAllAfterBackupText = "Purge all backup files after the main backup";

		/// <summary>
		/// Read by LoadMe and written by SaveMe; the constructor replaces null with a new
		/// BackupCache.
		/// </summary>
		private BackupCache setting;
		private NumericUpDown numKeepXDays;
		private Label lblKeepXDays;
		private RadioButton radKeepXDays;
		private NumericUpDown numLeaveSpace;
		private Label lblLeaveSpace;
		private RadioButton radLeaveSpace;
		private NumericUpDown numMaxSize;
		private NumericUpDown numKeepLastX;
		private RadioButton radDeleteAsNecessary;
		private RadioButton radMaxSize;
		private Label lblKeepLastX;
		private RadioButton radKeepLastX;
		private RadioButton radUnmanaged;
		private Label lblMaxSize;

		/// <summary>
		/// The {0} placeholder is filled by ValueChanged with the current numKeepXDays value.
		/// </summary>
		[LocalizedSetting()]
		[LocalizedSettingVerification(1)]
		[TargetedLocalizedSetting("lblKeepXDays", "Text")]
		private static string lsLblKeepXDaysText = "days. At the completion of this backup, there will be {0} full backup(s) available for restoration.";

		[TargetedLocalizedSetting("radKeepXDays", "Text")]
		private static string lsRadKeepXDaysText = "Keep backups from the last";

		[TargetedLocalizedSetting("lblLeaveSpace", "Text")]
		private static string lsLblLeaveSpaceText = "GB of free space";

		[TargetedLocalizedSetting("radLeaveSpace", "Text")]
		private static string lsRadLeaveSpaceText = "Use available space, but always leave:";

		[TargetedLocalizedSetting("radDeleteAsNecessary", "Text")]
		private static string lsRadDeleteAsNecessaryText = "Use all available space - delete old backups as necessary";

		[TargetedLocalizedSetting("radMaxSize", "Text")]
		private static string lsRadMaxSizeText = "Use a maximum size of";

		[TargetedLocalizedSetting("lblKeepLastX", "Text")]
		private static string lsLblKeepLastXText = "backups";

		[TargetedLocalizedSetting("radKeepLastX", "Text")]
		private static string lsRadKeepLastXText = "Keep the last";

		[TargetedLocalizedSetting("radUnmanaged", "Text")]
		private static string lsRadUnmanagedText = "Unmanaged: do not delete previous backup files";

		[TargetedLocalizedSetting("lblMaxSize", "Text")]
		private static string lsLblMaxSizeText = "GB for backups";


		public BackupCacheControl()
			: this(new BackupCache()) { }

		public BackupCacheControl(BackupCache setting)
			: this(setting, false) { }

		/// <summary>
		/// Localization runs after InitializeComponent so the controls it targets already exist.
		/// </summary>
		public BackupCacheControl(BackupCache setting, bool allowPurgeAfterBackupOption) {
			this.setting = setting;
			if (this.setting == null)
				this.setting = new BackupCache();

			InitializeComponent();

			LocalizedSettings.LocalizeControl(this, typeof(BackupCacheControl));

			bool shrinkToFit = false;

			if (!allowPurgeAfterBackupOption) {
				radPurgeAllAfterBackup.Visible = false;
				shrinkToFit = true;
			}

			if (!this.setting.SupportsFreeSpaceCalculation()) {
				radDeleteAsNecessary.Visible = false;
				radLeaveSpace.Visible = false;
				numLeaveSpace.Visible = false;
				lblLeaveSpace.Visible = false;
				shrinkToFit = true;
			}

			if (shrinkToFit)
				RepositionControls();
		}

		/// <summary>
		/// Finds the smallest Top among visible child controls and shifts each visible one up by
		/// that amount, shrinking Height to match. For example, with the table panel at Top 3, it
		/// moves to 0 and a height of 173 becomes 170.
		/// </summary>
		private void RepositionControls() {
			int minTop = int.MaxValue;
			foreach (Control c in Controls)
				if (c.Visible && c.Top < minTop)
					minTop = c.Top;

			foreach (Control c in Controls)
				if (c.Visible)
					c.Top -= minTop;

			Height -= minTop;
		}

		/// <summary>
		/// Write-only; the new object is used by the next LoadMe or SaveMe.
		/// </summary>
		public BackupCache Setting {
			set { this.setting = value; }
		}

		/// <summary>
		/// Checking a radio raises CheckChanged, which enables the matching number box. A type not
		/// listed leaves the radios as they were. Assigning a Value outside a box's
		/// Minimum..Maximum range (1–999 for the counts) throws ArgumentOutOfRangeException.
		/// </summary>
		public override void LoadMe() {
			base.LoadMe();

			switch (setting.Type) {
				case BackupCacheType.DeleteAsNecessary:
					radDeleteAsNecessary.Checked = true;
					break;
				case BackupCacheType.KeepNumberOfBackups:
					radKeepLastX.Checked = true;
					break;
				case BackupCacheType.KeepNumberOfDaysOld:
					radKeepXDays.Checked = true;
					break;
				case BackupCacheType.LeaveSpaceOnDisk:
					radLeaveSpace.Checked = true;
					break;
				case BackupCacheType.MaxCacheSize:
					radMaxSize.Checked = true;
					break;
				case BackupCacheType.Unmanaged:
					radUnmanaged.Checked = true;
					break;
				case BackupCacheType.PurgeAfterMainBackup:
					radPurgeAllAfterBackup.Checked = true;
					break;
			}

			numKeepLastX.Value = setting.NumberOfBackupsToKeep;
			numKeepXDays.Value = setting.NumberOfDaysToKeep;
			// Bytes become GB through double arithmetic, so 2147483648 bytes shows as 2.0.
			numLeaveSpace.Value = (decimal)((double)setting.SpaceLeftOnDisk / (1024.0 * 1024.0 * 1024.0));
			numMaxSize.Value = (decimal)((double)setting.SizeOfCache / (1024.0 * 1024.0 * 1024.0));
		}

		/// <summary>
		/// Only one radio in the group is checked, so at most one Type assignment takes effect. If
		/// none is checked, Type keeps its old value.
		/// </summary>
		public override void SaveMe() {
			if (radDeleteAsNecessary.Checked)
				setting.Type = BackupCacheType.DeleteAsNecessary;
			if (radKeepLastX.Checked)
				setting.Type = BackupCacheType.KeepNumberOfBackups;
			if (radKeepXDays.Checked)
				setting.Type = BackupCacheType.KeepNumberOfDaysOld;
			if (radLeaveSpace.Checked)
				setting.Type = BackupCacheType.LeaveSpaceOnDisk;
			if (radMaxSize.Checked)
				setting.Type = BackupCacheType.MaxCacheSize;
			if (radUnmanaged.Checked)
				setting.Type = BackupCacheType.Unmanaged;
			if (radPurgeAllAfterBackup.Checked)
				setting.Type = BackupCacheType.PurgeAfterMainBackup;

			setting.NumberOfBackupsToKeep = (int)numKeepLastX.Value;
			setting.NumberOfDaysToKeep = (int)numKeepXDays.Value;
			// GB become bytes in decimal and are truncated to long, so 1.5 GB is stored as
			// 1610612736.
			setting.SpaceLeftOnDisk = (long)(1024m * 1024m * 1024m * numLeaveSpace.Value);
			setting.SizeOfCache = (long)(1024m * 1024m * 1024m * numMaxSize.Value);

			base.SaveMe();
        }

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private IContainer components;

		/// <summary>
		/// Lays out a 7-row, 3-column table with radios in column 0, number boxes in the 60-pixel
		/// column 1 and unit labels in column 2. The number boxes start disabled and the purge
		/// radio starts checked.
		/// </summary>
		private void InitializeComponent() {
            this.numKeepXDays = new System.Windows.Forms.NumericUpDown();
            this.lblKeepXDays = new System.Windows.Forms.Label();
            this.radKeepXDays = new System.Windows.Forms.RadioButton();
            this.numLeaveSpace = new System.Windows.Forms.NumericUpDown();
            this.lblLeaveSpace = new System.Windows.Forms.Label();
            this.radLeaveSpace = new System.Windows.Forms.RadioButton();
            this.numMaxSize = new System.Windows.Forms.NumericUpDown();
            this.numKeepLastX = new System.Windows.Forms.NumericUpDown();
            this.radDeleteAsNecessary = new System.Windows.Forms.RadioButton();
            this.radMaxSize = new System.Windows.Forms.RadioButton();
            this.lblKeepLastX = new System.Windows.Forms.Label();
            this.radKeepLastX = new System.Windows.Forms.RadioButton();
            this.radUnmanaged = new System.Windows.Forms.RadioButton();
            this.lblMaxSize = new System.Windows.Forms.Label();
            this.radPurgeAllAfterBackup = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.numKeepXDays)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeaveSpace)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numKeepLastX)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // numKeepXDays
            // 
            this.numKeepXDays.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numKeepXDays.Enabled = false;
            this.numKeepXDays.Location = new System.Drawing.Point(220, 136);
            this.numKeepXDays.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.numKeepXDays.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numKeepXDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numKeepXDays.Name = "numKeepXDays";
            this.numKeepXDays.Size = new System.Drawing.Size(54, 21);
            this.numKeepXDays.TabIndex = 12;
            this.numKeepXDays.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numKeepXDays.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numKeepXDays.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // lblKeepXDays
            // 
            this.lblKeepXDays.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblKeepXDays.AutoSize = true;
            this.lblKeepXDays.Location = new System.Drawing.Point(280, 121);
            this.lblKeepXDays.Name = "lblKeepXDays";
            this.lblKeepXDays.Size = new System.Drawing.Size(157, 52);
            this.lblKeepXDays.TabIndex = 13;
            this.lblKeepXDays.Text = "days. At the completion of this backup, there will be {0} full backup(s) available" +
    " for restoration.";
            // 
            // radKeepXDays
            // 
            this.radKeepXDays.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radKeepXDays.AutoSize = true;
            this.radKeepXDays.Location = new System.Drawing.Point(3, 137);
            this.radKeepXDays.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radKeepXDays.Name = "radKeepXDays";
            this.radKeepXDays.Size = new System.Drawing.Size(155, 17);
            this.radKeepXDays.TabIndex = 11;
            this.radKeepXDays.Text = "Keep backups from the last";
            this.radKeepXDays.UseVisualStyleBackColor = true;
            this.radKeepXDays.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // numLeaveSpace
            // 
            this.numLeaveSpace.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numLeaveSpace.DecimalPlaces = 1;
            this.numLeaveSpace.Enabled = false;
            this.numLeaveSpace.Location = new System.Drawing.Point(220, 45);
            this.numLeaveSpace.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.numLeaveSpace.Maximum = new decimal(new int[] {
            99000,
            0,
            0,
            0});
            this.numLeaveSpace.Name = "numLeaveSpace";
            this.numLeaveSpace.Size = new System.Drawing.Size(54, 21);
            this.numLeaveSpace.TabIndex = 3;
            this.numLeaveSpace.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numLeaveSpace.Value = new decimal(new int[] {
            20,
            0,
            0,
            65536});
            this.numLeaveSpace.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // lblLeaveSpace
            // 
            this.lblLeaveSpace.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblLeaveSpace.AutoSize = true;
            this.lblLeaveSpace.Location = new System.Drawing.Point(280, 49);
            this.lblLeaveSpace.Name = "lblLeaveSpace";
            this.lblLeaveSpace.Size = new System.Drawing.Size(87, 13);
            this.lblLeaveSpace.TabIndex = 4;
            this.lblLeaveSpace.Text = "GB of free space";
            // 
            // radLeaveSpace
            // 
            this.radLeaveSpace.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radLeaveSpace.AutoSize = true;
            this.radLeaveSpace.Location = new System.Drawing.Point(3, 46);
            this.radLeaveSpace.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radLeaveSpace.Name = "radLeaveSpace";
            this.radLeaveSpace.Size = new System.Drawing.Size(211, 17);
            this.radLeaveSpace.TabIndex = 2;
            this.radLeaveSpace.Text = "Use available space, but always leave:";
            this.radLeaveSpace.UseVisualStyleBackColor = true;
            this.radLeaveSpace.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // numMaxSize
            // 
            this.numMaxSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numMaxSize.DecimalPlaces = 1;
            this.numMaxSize.Enabled = false;
            this.numMaxSize.Location = new System.Drawing.Point(220, 71);
            this.numMaxSize.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.numMaxSize.Maximum = new decimal(new int[] {
            99000,
            0,
            0,
            0});
            this.numMaxSize.Name = "numMaxSize";
            this.numMaxSize.Size = new System.Drawing.Size(54, 21);
            this.numMaxSize.TabIndex = 6;
            this.numMaxSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numMaxSize.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.numMaxSize.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // numKeepLastX
            // 
            this.numKeepLastX.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numKeepLastX.Enabled = false;
            this.numKeepLastX.Location = new System.Drawing.Point(220, 97);
            this.numKeepLastX.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this.numKeepLastX.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numKeepLastX.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numKeepLastX.Name = "numKeepLastX";
            this.numKeepLastX.Size = new System.Drawing.Size(54, 21);
            this.numKeepLastX.TabIndex = 9;
            this.numKeepLastX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numKeepLastX.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numKeepLastX.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // radDeleteAsNecessary
            // 
            this.radDeleteAsNecessary.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radDeleteAsNecessary.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radDeleteAsNecessary, 3);
            this.radDeleteAsNecessary.Location = new System.Drawing.Point(3, 23);
            this.radDeleteAsNecessary.Name = "radDeleteAsNecessary";
            this.radDeleteAsNecessary.Size = new System.Drawing.Size(297, 17);
            this.radDeleteAsNecessary.TabIndex = 1;
            this.radDeleteAsNecessary.Text = "Use all available space - delete old backups as necessary";
            this.radDeleteAsNecessary.UseVisualStyleBackColor = true;
            this.radDeleteAsNecessary.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // radMaxSize
            // 
            this.radMaxSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radMaxSize.AutoSize = true;
            this.radMaxSize.Location = new System.Drawing.Point(3, 72);
            this.radMaxSize.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radMaxSize.Name = "radMaxSize";
            this.radMaxSize.Size = new System.Drawing.Size(133, 17);
            this.radMaxSize.TabIndex = 5;
            this.radMaxSize.Text = "Use a maximum size of";
            this.radMaxSize.UseVisualStyleBackColor = true;
            this.radMaxSize.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // lblKeepLastX
            // 
            this.lblKeepLastX.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblKeepLastX.AutoSize = true;
            this.lblKeepLastX.Location = new System.Drawing.Point(280, 101);
            this.lblKeepLastX.Name = "lblKeepLastX";
            this.lblKeepLastX.Size = new System.Drawing.Size(46, 13);
            this.lblKeepLastX.TabIndex = 10;
            this.lblKeepLastX.Text = "backups";
            // 
            // radKeepLastX
            // 
            this.radKeepLastX.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radKeepLastX.AutoSize = true;
            this.radKeepLastX.Location = new System.Drawing.Point(3, 98);
            this.radKeepLastX.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radKeepLastX.Name = "radKeepLastX";
            this.radKeepLastX.Size = new System.Drawing.Size(88, 17);
            this.radKeepLastX.TabIndex = 8;
            this.radKeepLastX.Text = "Keep the last";
            this.radKeepLastX.UseVisualStyleBackColor = true;
            this.radKeepLastX.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // radUnmanaged
            // 
            this.radUnmanaged.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radUnmanaged.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radUnmanaged, 3);
            this.radUnmanaged.Location = new System.Drawing.Point(3, 173);
            this.radUnmanaged.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radUnmanaged.Name = "radUnmanaged";
            this.radUnmanaged.Size = new System.Drawing.Size(256, 17);
            this.radUnmanaged.TabIndex = 14;
            this.radUnmanaged.Text = "Unmanaged: do not delete previous backup files";
            this.radUnmanaged.UseVisualStyleBackColor = true;
            this.radUnmanaged.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // lblMaxSize
            // 
            this.lblMaxSize.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMaxSize.AutoSize = true;
            this.lblMaxSize.Location = new System.Drawing.Point(280, 75);
            this.lblMaxSize.Name = "lblMaxSize";
            this.lblMaxSize.Size = new System.Drawing.Size(79, 13);
            this.lblMaxSize.TabIndex = 7;
            this.lblMaxSize.Text = "GB for backups";
            // 
            // radPurgeAllAfterBackup
            // 
            this.radPurgeAllAfterBackup.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radPurgeAllAfterBackup.AutoSize = true;
            this.radPurgeAllAfterBackup.Checked = true;
            this.tableLayoutPanel1.SetColumnSpan(this.radPurgeAllAfterBackup, 3);
            this.radPurgeAllAfterBackup.Location = new System.Drawing.Point(3, 0);
            this.radPurgeAllAfterBackup.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.radPurgeAllAfterBackup.Name = "radPurgeAllAfterBackup";
            this.radPurgeAllAfterBackup.Size = new System.Drawing.Size(233, 17);
            this.radPurgeAllAfterBackup.TabIndex = 0;
            this.radPurgeAllAfterBackup.TabStop = true;
            this.radPurgeAllAfterBackup.Text = "Purge all backup files after the main backup";
            this.radPurgeAllAfterBackup.UseVisualStyleBackColor = true;
            this.radPurgeAllAfterBackup.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.radPurgeAllAfterBackup, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblKeepXDays, 2, 5);
            this.tableLayoutPanel1.Controls.Add(this.radDeleteAsNecessary, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblKeepLastX, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblMaxSize, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblLeaveSpace, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.radLeaveSpace, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.radKeepXDays, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.radMaxSize, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.radKeepLastX, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.radUnmanaged, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.numKeepXDays, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.numKeepLastX, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.numMaxSize, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.numLeaveSpace, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(445, 193);
            this.tableLayoutPanel1.TabIndex = 15;
            this.tableLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutPanel1_Paint);
            // 
            // BackupCacheControl
            // 
            this.AllowAutoResize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "BackupCacheControl";
            this.Size = new System.Drawing.Size(450, 173);
            ((System.ComponentModel.ISupportInitialize)(this.numKeepXDays)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLeaveSpace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numKeepLastX)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		/// <summary>
		/// Shared by all seven radios. It runs for both the unchecked and the checked button, so
		/// each box is enabled only while its own radio is checked.
		/// </summary>
		public void CheckChanged(object sender, System.EventArgs e) {
			numKeepLastX.Enabled = radKeepLastX.Checked;
			numKeepXDays.Enabled = radKeepXDays.Checked;
			numLeaveSpace.Enabled = radLeaveSpace.Checked;
			numMaxSize.Enabled = radMaxSize.Checked;
			HasChanged = true;
		}

		/// <summary>
		/// Raised by all four number boxes. For example, 7 days gives "days. At the completion of
		/// this backup, there will be 7 full backup(s)…".
		/// </summary>
		private void ValueChanged(object sender, EventArgs e) {
			lblKeepXDays.Text = string.Format(lsLblKeepXDaysText, numKeepXDays.Value);
			HasChanged = true;
		}

		private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e) {

		}
    }
}
