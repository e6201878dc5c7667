/*
 * Edits a SchOptArchiveDay2: a daily backup time, held in a time-only picker, plus three child
 * controls that choose archive days for monthly, quarterly and yearly backups. The constructor
 * stores the setting and fixes each child's period. LoadMe hands each child its part of the
 * setting, runs the base load, then fills the picker and each child's enabled flag. SaveMe writes
 * the time and the three flags back before the base save. ValidateMe refuses the panel while all
 * three periods are off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	[SettingContext("Option section appearing for some schemes for portable destinations", "JS_schd_arch.jpg")]
	public class ArchiveMonthBasedOptionsControl : ExpandableSettingControl
	{
		#region Variables

		[TargetedLocalizedSetting("lblBackupTime", "Text")]
		static private string lsLblBackupTimeText = "Time for backups:";

		[TargetedLocalizedSetting("TitleText")]
		static protected string lsTitleText = "Archiving options";

		[LocalizedSetting()]
		static private string lsNoneSelectedValidateMessage = "Monthly, quarterly, and/or yearly backups must be enabled";

		private System.Windows.Forms.DateTimePicker dtpTime;
		private System.Windows.Forms.Label lblBackupTime;

		/// <summary>
		/// The object this panel edits. Nothing reads it until LoadMe, and only SaveMe writes to
		/// it.
		/// </summary>
		private SchOptArchiveDay2 setting;
		private ArchiveDayMonthBasedControl monthlyArchiveDayControl;
        private ArchiveDayMonthBasedControl quarterlyArchiveDayControl;
        private ArchiveDayMonthBasedControl yearlyArchiveDayControl;

		private System.ComponentModel.IContainer components;

		#endregion

		#region Constructors

		/// <summary>
		/// Edits a new default SchOptArchiveDay2 instead of one passed in by the caller.
		/// </summary>
		public ArchiveMonthBasedOptionsControl()
			: this(new SchOptArchiveDay2())
		{
		}

		/// <summary>
		/// The FrequencyType of each child control is fixed here and never changed, so each child
		/// always edits its own period.
		/// </summary>
		public ArchiveMonthBasedOptionsControl(SchOptArchiveDay2 setting)
			: base()
		{
			InitializeComponent();

			// Runs after InitializeComponent, because the TargetedLocalizedSetting attributes name
			// controls and properties, such as lblBackupTime.Text, that must already exist before
			// their text can be replaced.
			LocalizedSettings.LocalizeControl(this, typeof(ArchiveMonthBasedOptionsControl));

			this.HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get(WelmeVio.BA.Help.Keys.Manage.Main.schedule);

			this.monthlyArchiveDayControl.FrequencyType = FrequencyType.Monthly;
            this.quarterlyArchiveDayControl.FrequencyType = FrequencyType.Quarterly;
            this.yearlyArchiveDayControl.FrequencyType = FrequencyType.Yearly;

			this.setting = setting;
		}

		#endregion

		#region Event handlers and their helpers

		private void dtpTime_ValueChanged(object sender, EventArgs e)
		{
			// Only picker edits set HasChanged here. This class does not flag edits made inside
			// the child controls.
			this.HasChanged = true;
		}

		#endregion

		#region Public methods

		public override void LoadMe()
		{
			// The child controls get their settings before base.LoadMe runs, so any loading the
			// base does for them sees the current setting objects.
			this.monthlyArchiveDayControl.Setting = this.setting.Monthly;
            this.quarterlyArchiveDayControl.Setting = this.setting.Quarterly;
            this.yearlyArchiveDayControl.Setting = this.setting.Yearly;

			base.LoadMe();

			// Clearing the time of day first keeps the picker's date and adds the saved BackupTime
			// to midnight. For example, a 22:00 picker value and a 03:30 setting give 03:30 on the
			// same date, not 01:30 the next day.
			this.dtpTime.ValueChanged -= new System.EventHandler(this.dtpTime_ValueChanged);
			this.dtpTime.Value = this.dtpTime.Value.Subtract(this.dtpTime.Value.TimeOfDay);
			this.dtpTime.Value = this.dtpTime.Value.Add(this.setting.BackupTime);
			// The handler is off for the two assignments above and comes back on here. This way,
			// loading the saved time does not mark the panel as changed.
			this.dtpTime.ValueChanged += new System.EventHandler(this.dtpTime_ValueChanged);

			// The enabled flags are applied after base.LoadMe, so they come from the setting and
			// are not overwritten by the base load.
			this.monthlyArchiveDayControl.IsSettingEnabled = this.setting.HasMonthly;
            this.quarterlyArchiveDayControl.IsSettingEnabled = this.setting.HasQuarterly;
            this.yearlyArchiveDayControl.IsSettingEnabled = this.setting.HasYearly;
		}

		public override void SaveMe()
		{
			// Only the time of day is stored. The date part of the picker is ignored.
			this.setting.BackupTime = this.dtpTime.Value.TimeOfDay;

			// These lines mirror the end of LoadMe. Each child's enabled checkbox state becomes
			// the matching Has flag on the setting.
			this.setting.HasMonthly = this.monthlyArchiveDayControl.IsSettingEnabled;
            this.setting.HasQuarterly = this.quarterlyArchiveDayControl.IsSettingEnabled;
            this.setting.HasYearly = this.yearlyArchiveDayControl.IsSettingEnabled;

			// Runs last, after the time and flags are on the setting object.
			base.SaveMe();
		}

		/// <summary>
		/// Saving is refused when monthly, quarterly and yearly are all disabled. At least one must
		/// stay on.
		/// </summary>
		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			// If none are selected
			if (!this.monthlyArchiveDayControl.IsSettingEnabled &&
                !this.quarterlyArchiveDayControl.IsSettingEnabled && 
                !this.yearlyArchiveDayControl.IsSettingEnabled)
			{
				// The message is added, but validation goes on, and abortValidation is left as it
				// was.
				errorStringList.Add(lsNoneSelectedValidateMessage);
			}

			// The check counts every entry in the shared list. An error added earlier by another
			// control also makes this panel report invalid.
			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && errorStringList.Count == 0;
		}

		#endregion

		#region InitializeComponents

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the picker with up-down arrows in time-only format, its label, and the three
		/// period controls stacked at y = 70, 188 and 333.
		/// </summary>
		private void InitializeComponent()
		{
			this.dtpTime = new System.Windows.Forms.DateTimePicker();
			this.lblBackupTime = new System.Windows.Forms.Label();
			this.monthlyArchiveDayControl = new ArchiveDayMonthBasedControl();
            this.quarterlyArchiveDayControl = new ArchiveDayMonthBasedControl();
            this.yearlyArchiveDayControl = new ArchiveDayMonthBasedControl();
			this.titlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.Size = new System.Drawing.Size(514, 31);
			// 
			// dtpTime
			// 
			this.dtpTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.dtpTime.Location = new System.Drawing.Point(169, 37);
			this.dtpTime.Name = "dtpTime";
			this.dtpTime.ShowUpDown = true;
			this.dtpTime.Size = new System.Drawing.Size(105, 24);
			this.dtpTime.TabIndex = 5;
			this.dtpTime.Value = new System.DateTime(2006, 6, 14, 22, 0, 0, 0);
			this.dtpTime.ValueChanged += new System.EventHandler(this.dtpTime_ValueChanged);
			// 
			// lblBackupTime
			// 
			this.lblBackupTime.AutoSize = true;
			this.lblBackupTime.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblBackupTime.Location = new System.Drawing.Point(32, 41);
			this.lblBackupTime.Margin = new System.Windows.Forms.Padding(0, 7, 3, 0);
			this.lblBackupTime.Name = "lblBackupTime";
			this.lblBackupTime.Size = new System.Drawing.Size(118, 17);
			this.lblBackupTime.TabIndex = 6;
			this.lblBackupTime.Text = "Time for backups:";
			// 
			// monthlyArchiveDayControl
			// 
			this.monthlyArchiveDayControl.AllowAutoResize = false;
			this.monthlyArchiveDayControl.BackColor = System.Drawing.Color.Transparent;
			this.monthlyArchiveDayControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.monthlyArchiveDayControl.IsSettingEnabled = false;
			this.monthlyArchiveDayControl.Location = new System.Drawing.Point(30, 70);
			this.monthlyArchiveDayControl.MinSize = 31;
			this.monthlyArchiveDayControl.Name = "monthlyArchiveDayControl";
			this.monthlyArchiveDayControl.ResizeMargin = 0;
			this.monthlyArchiveDayControl.ScrollLocked = false;
			this.monthlyArchiveDayControl.Size = new System.Drawing.Size(463, 111);
			this.monthlyArchiveDayControl.TabIndex = 7;
			// 
			// quarterlyArchiveDayControl
            // 
            this.quarterlyArchiveDayControl.AllowAutoResize = false;
            this.quarterlyArchiveDayControl.BackColor = System.Drawing.Color.Transparent;
            this.quarterlyArchiveDayControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.quarterlyArchiveDayControl.IsSettingEnabled = false;
            this.quarterlyArchiveDayControl.Location = new System.Drawing.Point(30, 188);
            this.quarterlyArchiveDayControl.MinSize = 31;
            this.quarterlyArchiveDayControl.Name = "quarterlyArchiveDayControl";
            this.quarterlyArchiveDayControl.ResizeMargin = 0;
            this.quarterlyArchiveDayControl.ScrollLocked = false;
            this.quarterlyArchiveDayControl.Size = new System.Drawing.Size(463, 138);
            this.quarterlyArchiveDayControl.TabIndex = 7;
            // 
            // yearlyArchiveDayControl
            // 
            this.yearlyArchiveDayControl.AllowAutoResize = false;
            this.yearlyArchiveDayControl.BackColor = System.Drawing.Color.Transparent;
            this.yearlyArchiveDayControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.yearlyArchiveDayControl.IsSettingEnabled = false;
            this.yearlyArchiveDayControl.Location = new System.Drawing.Point(30, 333);
            this.yearlyArchiveDayControl.MinSize = 31;
            this.yearlyArchiveDayControl.Name = "yearlyArchiveDayControl";
            this.yearlyArchiveDayControl.ResizeMargin = 0;
            this.yearlyArchiveDayControl.ScrollLocked = false;
            this.yearlyArchiveDayControl.Size = new System.Drawing.Size(463, 138);
            this.yearlyArchiveDayControl.TabIndex = 7;
            //
			// ArchiveMonthBasedOptionsControl
			// 
            this.Controls.Add(this.dtpTime);
            this.Controls.Add(this.lblBackupTime);
            this.Controls.Add(this.yearlyArchiveDayControl);
            this.Controls.Add(this.quarterlyArchiveDayControl);
            this.Controls.Add(this.monthlyArchiveDayControl);
            this.HelpVisible = true;
			this.Name = "ArchiveMonthBasedOptionsControl";
			this.SeparatorVisible = true;
			this.Size = new System.Drawing.Size(514, 303);
			this.TitleText = "Archiving options";
            this.Controls.SetChildIndex(this.monthlyArchiveDayControl, 0);
            this.Controls.SetChildIndex(this.quarterlyArchiveDayControl, 0);
            this.Controls.SetChildIndex(this.yearlyArchiveDayControl, 0);
			this.Controls.SetChildIndex(this.lblBackupTime, 0);
			this.Controls.SetChildIndex(this.titlePanel, 0);
			this.Controls.SetChildIndex(this.dtpTime, 0);
			this.titlePanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
