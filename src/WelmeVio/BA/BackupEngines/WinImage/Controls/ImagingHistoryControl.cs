/*
 * Edits the backup-history storage settings of a WinImageEngine. The first choice is whether
 * shadow storage may use all available space or is managed manually; in manual mode the user can
 * also choose whether to limit kept backups and how many to keep. LoadMe copies engine values into
 * the controls, gated by whether Destination reports the shadow-storage sizing capability, and
 * SaveMe writes them back; both expect Engine to be set first. The radio buttons also write
 * UseUnboundedShadowStorage to the engine as soon as they change. EnableDisableControls runs from
 * the constructor, LoadMe and the change handlers, and keeps the kept-backups controls visible and
 * enabled only where the OS and the current choices allow.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Software;
using WelmeVio.SupportedApplications;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupEngines.WinImage.Controls
{
	/// <summary>
	/// A control for Imaging storage settings for backup history, which can be used either stand-alone or encased in a group box.
	/// </summary>
	public class ImagingHistoryControl : AutosizingSettingContainer, ISaveLoadableEndPoint
	{
		#region Fields

		/// <summary>
		/// Starts VSSUIRUN.exe when clicked. The constructor shows it only on non-Core server
		/// Windows from Vista on.
		/// </summary>
		private LinkLabel linkVSSUIRUN;
		private TableLayoutPanel tblShadowStorage;
		private RadioButton radUnboundedShadowStorage;
		private RadioButton radManuallyManagedShadowStorageSize;
		private FlowLayoutPanel pnlBackupsToKeep;
		private CheckBox chkLimitKeptBackups;
		private NumericUpDown numBackupsToKeep;
		private Label lblBackups;
		private FlowLayoutPanel pnlLimitKeptBackups;
		private FlowLayoutPanel pnlKeptBackupsControls;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// True only when the OS supports wbadmin delete; the constructor replaces this
		/// initializer. When false, the kept-backups panel is hidden, and LoadMe and SaveMe skip
		/// KeepBackupsEnabled and NumberOfBackupsToKeep.
		/// </summary>
		private readonly Boolean keepSettingsVisible = true;

		/// <summary>
		/// Default English text for the control and property named in the attribute;
		/// LocalizeControl in the constructor applies these strings.
		/// </summary>
		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "chkLimitKeptBackups", "Text" })]
		private static string lsChkLimitKeptBackupsText = "Limit kept backups";

		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "lblBackups", "Text" })]
		private static string lsLblBackupsText = "backups";

		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "linkVSSUIRUN", "Text" })]
		private static string lsLinkVSSUIRUNText = "Launch Shadow Storage Manager";

		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "radManuallyManagedShadowStorageSize", "Text" })]
		private static string lsRadManuallyManagedShadowStorageSizeText = "Manually manage space for backup history";

		[WelmeVio.Globalization.TargetedLocalizedSetting(new string[] { "radUnboundedShadowStorage", "Text" })]
		private static string lsRadUnboundedShadowStorageText = "Use all available space for backup history";

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the backup destination.
		/// </summary>
		/// <value>
		/// The backup destination.
		/// </value>
		public BackupDestination Destination { get; set; }

		/// <summary>
		/// Gets or sets the engine.
		/// </summary>
		/// <value>
		/// The engine.
		/// </value>
		public WinImageEngine Engine { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ImagingHistoryControl" /> class.
		/// </summary>
		public ImagingHistoryControl()
		{
			this.InitializeComponent();

			WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(ImagingHistoryControl));

			var windowsInfo = WindowsInfo.Instance;
			linkVSSUIRUN.Visible = !windowsInfo.IsCoreOnly && windowsInfo.IsServer && !windowsInfo.PreVista;
			keepSettingsVisible = windowsInfo.SupportsWbadminDelete;
			// Run here so the kept-backups panel's visibility matches keepSettingsVisible even
			// before any LoadMe.
			this.EnableDisableControls();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImagingHistoryControl" /> class.
		/// </summary>
		/// <param name="engine">The engine.</param>
		/// <param name="destination">The backup destination.</param>
		public ImagingHistoryControl(WinImageEngine engine, BackupDestination destination)
			: this()
		{
			this.Engine = engine;
			this.Destination = destination;
		}

		#endregion

		#region Load/Save Settings

		/// <summary>
		/// Loads the data from the engine to the control.
		/// </summary>
		public override void LoadMe()
		{
			// look for unbounded shadow storage capability
			this.radUnboundedShadowStorage.Enabled = Destination == null ? false : 
				Destination.ThisOrInnerSupportsCapability<ShadowStorageSizeManagementDestinationCapability>();
			// The table also holds the kept-backups panel. Without the capability, nothing in this
			// control is shown and manual mode is forced below.
			this.radManuallyManagedShadowStorageSize.Enabled = this.radUnboundedShadowStorage.Enabled;
			this.tblShadowStorage.Visible = this.radUnboundedShadowStorage.Enabled;

			// set the appropriate option selected
			if (this.radUnboundedShadowStorage.Enabled)
			{
				// Setting Checked raises CheckChanged, which marks HasChanged and writes the value
				// back to Engine. When unbounded is chosen it also clears chkLimitKeptBackups.
				// Engine must be non-null here.
				this.radUnboundedShadowStorage.Checked = Engine.UseUnboundedShadowStorage;
				this.radManuallyManagedShadowStorageSize.Checked = !this.radUnboundedShadowStorage.Checked;
			}
			else
			{
				this.radUnboundedShadowStorage.Checked = false;
				this.radManuallyManagedShadowStorageSize.Checked = true;
			}

			// Loaded after the radios so the engine's KeepBackupsEnabled wins over any clearing
			// done by CheckChanged above.
			if (keepSettingsVisible) {
				this.chkLimitKeptBackups.Checked = Engine.KeepBackupsEnabled;

				try {
					// NumericUpDown rejects values outside its 2..999 range with
					// ArgumentOutOfRangeException. Any such stored value, for example 1500, is
					// shown as the maximum, 999.
					this.numBackupsToKeep.Value = Engine.NumberOfBackupsToKeep;
				}
				catch (ArgumentOutOfRangeException) {
					this.numBackupsToKeep.Value = this.numBackupsToKeep.Maximum;
				}
			}

			EnableDisableControls();

			base.LoadMe();
		}

		/// <summary>
		/// Saves the data from the control to the engine.
		/// </summary>
		public override void SaveMe()
		{
			// Written even when the radios were disabled by LoadMe; manual mode is then checked,
			// so false is stored.
			Engine.UseUnboundedShadowStorage = this.radUnboundedShadowStorage.Checked;
			if (keepSettingsVisible) {
				Engine.KeepBackupsEnabled = this.chkLimitKeptBackups.Checked;
				// The spinner holds only 2..999, so the decimal-to-Int32 cast cannot overflow.
				Engine.NumberOfBackupsToKeep = (Int32)this.numBackupsToKeep.Value;
			}
			base.SaveMe();
		}

		#endregion

		
		#region Designer Code


		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The spinner range of 2..999 and its default of 20 set here are what
		/// LoadMe's fallback and SaveMe's cast depend on.
		/// </summary>
		private void InitializeComponent()
		{
            this.tblShadowStorage = new System.Windows.Forms.TableLayoutPanel();
            this.radUnboundedShadowStorage = new System.Windows.Forms.RadioButton();
            this.radManuallyManagedShadowStorageSize = new System.Windows.Forms.RadioButton();
            this.linkVSSUIRUN = new System.Windows.Forms.LinkLabel();
            this.pnlBackupsToKeep = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlLimitKeptBackups = new System.Windows.Forms.FlowLayoutPanel();
            this.chkLimitKeptBackups = new System.Windows.Forms.CheckBox();
            this.pnlKeptBackupsControls = new System.Windows.Forms.FlowLayoutPanel();
            this.numBackupsToKeep = new System.Windows.Forms.NumericUpDown();
            this.lblBackups = new System.Windows.Forms.Label();
            this.tblShadowStorage.SuspendLayout();
            this.pnlBackupsToKeep.SuspendLayout();
            this.pnlLimitKeptBackups.SuspendLayout();
            this.pnlKeptBackupsControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBackupsToKeep)).BeginInit();
            this.SuspendLayout();
            // 
            // tblShadowStorage
            // 
            this.tblShadowStorage.AutoSize = true;
            this.tblShadowStorage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblShadowStorage.ColumnCount = 1;
            this.tblShadowStorage.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblShadowStorage.Controls.Add(this.radUnboundedShadowStorage, 0, 0);
            this.tblShadowStorage.Controls.Add(this.radManuallyManagedShadowStorageSize, 0, 1);
            this.tblShadowStorage.Controls.Add(this.linkVSSUIRUN, 0, 2);
            this.tblShadowStorage.Controls.Add(this.pnlBackupsToKeep, 0, 2);
            this.tblShadowStorage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblShadowStorage.Location = new System.Drawing.Point(0, 0);
            this.tblShadowStorage.Name = "tblShadowStorage";
            this.tblShadowStorage.RowCount = 5;
            this.tblShadowStorage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShadowStorage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShadowStorage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShadowStorage.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblShadowStorage.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tblShadowStorage.Size = new System.Drawing.Size(235, 147);
            this.tblShadowStorage.TabIndex = 18;
            // 
            // radUnboundedShadowStorage
            // 
            this.radUnboundedShadowStorage.AutoSize = true;
            this.radUnboundedShadowStorage.Location = new System.Drawing.Point(3, 3);
            this.radUnboundedShadowStorage.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.radUnboundedShadowStorage.Name = "radUnboundedShadowStorage";
            this.radUnboundedShadowStorage.Size = new System.Drawing.Size(222, 17);
            this.radUnboundedShadowStorage.TabIndex = 0;
            this.radUnboundedShadowStorage.TabStop = true;
            this.radUnboundedShadowStorage.Text = "Use all available space for backup history";
            this.radUnboundedShadowStorage.UseVisualStyleBackColor = true;
            this.radUnboundedShadowStorage.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // radManuallyManagedShadowStorageSize
            // 
            this.radManuallyManagedShadowStorageSize.AutoSize = true;
            this.radManuallyManagedShadowStorageSize.Checked = true;
            this.radManuallyManagedShadowStorageSize.Location = new System.Drawing.Point(3, 26);
            this.radManuallyManagedShadowStorageSize.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.radManuallyManagedShadowStorageSize.Name = "radManuallyManagedShadowStorageSize";
            this.radManuallyManagedShadowStorageSize.Size = new System.Drawing.Size(229, 17);
            this.radManuallyManagedShadowStorageSize.TabIndex = 1;
            this.radManuallyManagedShadowStorageSize.TabStop = true;
            this.radManuallyManagedShadowStorageSize.Text = "Manually manage space for backup history";
            this.radManuallyManagedShadowStorageSize.UseVisualStyleBackColor = true;
            this.radManuallyManagedShadowStorageSize.CheckedChanged += new System.EventHandler(this.CheckChanged);
            // 
            // linkVSSUIRUN
            // 
            this.linkVSSUIRUN.AutoSize = true;
            this.linkVSSUIRUN.Location = new System.Drawing.Point(19, 114);
            this.linkVSSUIRUN.Margin = new System.Windows.Forms.Padding(19, 3, 3, 0);
            this.linkVSSUIRUN.Name = "linkVSSUIRUN";
            this.linkVSSUIRUN.Size = new System.Drawing.Size(168, 13);
            this.linkVSSUIRUN.TabIndex = 5;
            this.linkVSSUIRUN.TabStop = true;
            this.linkVSSUIRUN.Text = "Launch Shadow Storage Manager";
            this.linkVSSUIRUN.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkVSSUIRUN_LinkClicked);
            // 
            // pnlBackupsToKeep
            // 
            this.pnlBackupsToKeep.AutoSize = true;
            this.pnlBackupsToKeep.Controls.Add(this.pnlLimitKeptBackups);
            this.pnlBackupsToKeep.Controls.Add(this.pnlKeptBackupsControls);
            this.pnlBackupsToKeep.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBackupsToKeep.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.pnlBackupsToKeep.Location = new System.Drawing.Point(3, 46);
            this.pnlBackupsToKeep.Name = "pnlBackupsToKeep";
            this.pnlBackupsToKeep.Size = new System.Drawing.Size(229, 62);
            this.pnlBackupsToKeep.TabIndex = 3;
            // 
            // pnlLimitKeptBackups
            // 
            this.pnlLimitKeptBackups.AutoSize = true;
            this.pnlLimitKeptBackups.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlLimitKeptBackups.Controls.Add(this.chkLimitKeptBackups);
            this.pnlLimitKeptBackups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLimitKeptBackups.Location = new System.Drawing.Point(16, 3);
            this.pnlLimitKeptBackups.Margin = new System.Windows.Forms.Padding(16, 3, 3, 3);
            this.pnlLimitKeptBackups.Name = "pnlLimitKeptBackups";
            this.pnlLimitKeptBackups.Size = new System.Drawing.Size(123, 23);
            this.pnlLimitKeptBackups.TabIndex = 6;
            // 
            // chkLimitKeptBackups
            // 
            this.chkLimitKeptBackups.AutoSize = true;
            this.chkLimitKeptBackups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkLimitKeptBackups.Location = new System.Drawing.Point(3, 3);
            this.chkLimitKeptBackups.Name = "chkLimitKeptBackups";
            this.chkLimitKeptBackups.Size = new System.Drawing.Size(113, 17);
            this.chkLimitKeptBackups.TabIndex = 2;
            this.chkLimitKeptBackups.Text = "Limit kept backups";
            this.chkLimitKeptBackups.UseVisualStyleBackColor = true;
            this.chkLimitKeptBackups.CheckedChanged += new System.EventHandler(this.chkLimitBackupHistory_CheckedChanged);
            // 
            // pnlKeptBackupsControls
            // 
            this.pnlKeptBackupsControls.AutoSize = true;
            this.pnlKeptBackupsControls.Controls.Add(this.numBackupsToKeep);
            this.pnlKeptBackupsControls.Controls.Add(this.lblBackups);
            this.pnlKeptBackupsControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlKeptBackupsControls.Location = new System.Drawing.Point(40, 32);
            this.pnlKeptBackupsControls.Margin = new System.Windows.Forms.Padding(40, 3, 3, 3);
            this.pnlKeptBackupsControls.Name = "pnlKeptBackupsControls";
            this.pnlKeptBackupsControls.Size = new System.Drawing.Size(99, 27);
            this.pnlKeptBackupsControls.TabIndex = 4;
            // 
            // numBackupsToKeep
            // 
            this.numBackupsToKeep.AutoSize = true;
            this.numBackupsToKeep.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numBackupsToKeep.Location = new System.Drawing.Point(3, 3);
            this.numBackupsToKeep.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.numBackupsToKeep.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numBackupsToKeep.Name = "numBackupsToKeep";
            this.numBackupsToKeep.Size = new System.Drawing.Size(41, 21);
            this.numBackupsToKeep.TabIndex = 3;
            this.numBackupsToKeep.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.numBackupsToKeep.ValueChanged += new System.EventHandler(this.numBackupsToKeep_ValueChanged);
            // 
            // lblBackups
            // 
            this.lblBackups.AutoSize = true;
            this.lblBackups.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblBackups.Location = new System.Drawing.Point(50, 0);
            this.lblBackups.Name = "lblBackups";
            this.lblBackups.Size = new System.Drawing.Size(46, 27);
            this.lblBackups.TabIndex = 4;
            this.lblBackups.Text = "backups";
            this.lblBackups.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ImagingHistoryControl
            // 
            this.AllowAutoResize = true;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tblShadowStorage);
            this.Name = "ImagingHistoryControl";
            this.Size = new System.Drawing.Size(235, 147);
            this.tblShadowStorage.ResumeLayout(false);
            this.tblShadowStorage.PerformLayout();
            this.pnlBackupsToKeep.ResumeLayout(false);
            this.pnlBackupsToKeep.PerformLayout();
            this.pnlLimitKeptBackups.ResumeLayout(false);
            this.pnlLimitKeptBackups.PerformLayout();
            this.pnlKeptBackupsControls.ResumeLayout(false);
            this.pnlKeptBackupsControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBackupsToKeep)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region event handlers

		/// <summary>
		/// Checks changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
		public void CheckChanged(object sender, EventArgs e)
		{
			// Wired to both radio buttons, so one switch raises it once per button. Engine is
			// null-checked because the control can exist without one, for example when built with
			// the parameterless constructor.
			HasChanged = true;
			if (Engine != null)
			{
				Engine.UseUnboundedShadowStorage = this.radUnboundedShadowStorage.Checked;
			}
			// Choosing unbounded space clears the kept-backups limit, because that checkbox is
			// only enabled in manual mode.
			if (!this.radManuallyManagedShadowStorageSize.Checked)
			{
				this.chkLimitKeptBackups.Checked = false;
			}
			this.EnableDisableControls();
		}

		/// <summary>
		/// Opens VSSUIRUN.exe through the shell. A start failure, such as a missing executable, is
		/// shown in an error box captioned with the product name instead of propagating.
		/// </summary>
		private void linkVSSUIRUN_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process VSSUIRUN = new System.Diagnostics.Process();
				VSSUIRUN.StartInfo.FileName = "VSSUIRUN.exe";
				VSSUIRUN.StartInfo.UseShellExecute = true;
				VSSUIRUN.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
				VSSUIRUN.Start();
			}
			catch (Exception error)
			{
				MessageBox.Show(error.Message, WelmeVio.Software.Software.Instance.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Handles the CheckedChanged event of the ChkLimitBackupHistory control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void chkLimitBackupHistory_CheckedChanged(object sender, EventArgs e)
        {
            // Re-evaluates enabling so the count spinner and its label follow the checkbox.
            HasChanged = true;
            EnableDisableControls();
        }

        /// <summary>
        /// Handles the ValueChanged event of the NumBackupsToKeep control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void numBackupsToKeep_ValueChanged(object sender, EventArgs e)
        {
            // Only marks the control dirty; unlike the radios, the count reaches the engine only
            // in SaveMe.
            HasChanged = true;
        }
		#endregion

		/// <summary>
		/// Example: with keepSettingsVisible true, manual mode selected and the box unchecked, the
		/// checkbox is enabled but the spinner and label are disabled. In unbounded mode, all three
		/// are disabled.
		/// </summary>
		private void EnableDisableControls() {
			pnlBackupsToKeep.Visible = keepSettingsVisible;
			if (!keepSettingsVisible)
				return;

			var manualEnabled = this.radManuallyManagedShadowStorageSize.Checked;
			this.chkLimitKeptBackups.Enabled = manualEnabled;
			this.numBackupsToKeep.Enabled = this.lblBackups.Enabled = manualEnabled && this.chkLimitKeptBackups.Checked;
		}
	}
}
