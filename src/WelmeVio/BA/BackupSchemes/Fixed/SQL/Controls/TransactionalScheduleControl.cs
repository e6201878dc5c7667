/*
 * Edits a SchOptNearCDPSchedule held in the setting field: backup days, a start and finish time of
 * day, and a whole-minute interval between backups. LoadMe copies the schedule into the controls,
 * and SaveMe copies the controls back before calling the base. ValidateMe checks the start and
 * finish pair against setting.RequiresDayShift without writing to the schedule. Every editor's
 * change handler sets HasChanged, and the two time pickers also refresh a caption naming the day
 * each time falls on.
 */
using WelmeVio.Globalization;
using WelmeVio.Scheduling.Controls;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls
{
	/// <summary>
	/// Contains options controlling the timing of an SQL backup
	/// </summary>
	[SettingContext("Options allowing user to set up the timing for the " +
		"transactional sql backups", "JS_schd_sql.jpg")]
	public class TransactionalScheduleControl : WelmeVio.Windows.Forms.Components.ExpandableSettingControl
	{
		private DateTimePicker dtpStartTime;
		private Label label1;
		private DateTimePicker dtpFinishTime;
		private Label label2;
		private Label label3;
		private NumericUpDown nupTimeBetweenBackups;
		private Label label4;
		private TableLayoutPanel tableLayoutPanel1;
		private Label label5;
		/// <summary>
		/// The schedule being edited; the load, validate and caption methods read it, and only
		/// SaveMe writes to it.
		/// </summary>
		private SchOptNearCDPSchedule setting;
		private DaysOfWeekCheckboxList daysOfWeekCheckboxList1;
		private Label lblBackupDays;
		private Label lblStartInfo;
		private Label lblFinishInfo;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Constructs a schedule control
		/// </summary>
		public TransactionalScheduleControl()
			: base()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(TransactionalScheduleControl));

			// The schedule overload skips this LoadMe call and only expands the panel.
			setting = new SchOptNearCDPSchedule();
			LoadMe();
		}

		/// <summary>
		/// Constructs a Schedule Control initialised from the given schedule
		/// </summary>
		/// <param name="schedule">A SchOptNearCDPSchedule to initialise
		/// the control from</param>
		public TransactionalScheduleControl(SchOptNearCDPSchedule schedule)
			: base()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(TransactionalScheduleControl));

			setting = schedule;
			Expanded = true;
		}

		/// <summary>
		/// Loads the settings into the control
		/// </summary>
		public override void LoadMe()
		{
			// InitializeComponent sets Enabled to false, so the panel stays disabled until the
			// first load.
			Enabled = true;
			base.LoadMe();

			daysOfWeekCheckboxList1.Value = setting.BackupDays;
			// The picker needs a full DateTime, so the stored time of day is added to today's
			// date; only the time part is shown, and SaveMe reads back just TimeOfDay.
			dtpStartTime.Value = DateTimeEx.Today + setting.StartTime;
			dtpFinishTime.Value = DateTimeEx.Today + setting.EndTime;
			// Fractional minutes are dropped, so 90 seconds loads as 1. The result must lie within
			// the spinner's Minimum of 5 and Maximum of 720, or assigning Value throws
			// ArgumentOutOfRangeException.
			nupTimeBetweenBackups.Value = (decimal) Math.Floor(setting.TimeBetweenBackups.TotalMinutes);
		}

		/// <summary>
		/// Saves the a current settings from the control into
		/// the backup Scheme
		/// </summary>
		public override void SaveMe()
		{
			setting.BackupDays = daysOfWeekCheckboxList1.Value;
			setting.StartTime = dtpStartTime.Value.TimeOfDay;
			setting.EndTime = dtpFinishTime.Value.TimeOfDay;
			setting.TimeBetweenBackups = TimeSpan.FromMinutes((double) nupTimeBetweenBackups.Value);

			base.SaveMe();
		}


		/// <summary>
		/// Validates the controls contents
		/// </summary>
		/// <param name="errorStringList">A list of strings that
		/// describes the errors on the current wizard page</param>
		/// <param name="abortValidation">True if further validations should be skipped</param>
		/// <param name="disableBypass">True if the ability to bypass errors should be
		/// disabled</param>
		/// <returns>True if the page is valid</returns>
		/// <remarks>Errors that prevent moving onto the next page have entries
		/// in the errorStringList. Warnings (which allow a user to proceed to the next page
		/// by clicking again ignoring the warning) continue to be valid but generate
		/// entries in the errorStringList</remarks>
		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			TimeSpan start = dtpStartTime.Value.TimeOfDay;
			TimeSpan finish = dtpFinishTime.Value.TimeOfDay;
			// These read the pickers, not the saved schedule, so the check covers what is entered
			// before SaveMe runs.
			bool startOnDayShift = setting.RequiresDayShift(start);
			bool finishOnDayShift = setting.RequiresDayShift(finish);
			bool timeRangeValid = true;

			// Three cases pass: the start needs no day shift but the finish does, whatever the
			// clock times; neither needs one and start is earlier; or both need one and start is
			// earlier. If 22:00 needs no shift and 02:00 does, 22:00 to 02:00 passes, while a
			// shifted start with an unshifted finish always fails.
			if (!((!startOnDayShift) && finishOnDayShift) &&
				!(!startOnDayShift && !finishOnDayShift && start < finish) &&
				!(startOnDayShift && finishOnDayShift && start < finish))
			{
				// The day start goes onto today's date only so it can be formatted as a short
				// time.
				errorStringList.Add(String.Format(vsInvalidTimeRangeFormat,
					(DateTimeEx.Today + setting.DayStart).ToString(DateTimeFormats.Formats.ShortTimeOnly)));
				timeRangeValid = false;
			}

			// The time range error makes the page invalid; the base validation still runs.
			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass) && timeRangeValid;
		}


		#region Designer Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer defaults before any load: start 06:00, finish 00:00, a 15-minute interval in
		/// steps of 5 within 5 to 720, no day checked, and the whole control disabled.
		/// </summary>
		private void InitializeComponent()
		{
			this.daysOfWeekCheckboxList1 = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
			this.lblBackupDays = new System.Windows.Forms.Label();
			this.lblStartInfo = new System.Windows.Forms.Label();
			this.lblFinishInfo = new System.Windows.Forms.Label();
			this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.dtpFinishTime = new System.Windows.Forms.DateTimePicker();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.nupTimeBetweenBackups = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.nupTimeBetweenBackups)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// titlePanel
			// 
			this.titlePanel.Size = new System.Drawing.Size(438, 31);
			this.titlePanel.TabIndex = 5;
			// 
			// daysOfWeekCheckboxList1
			// 
			this.daysOfWeekCheckboxList1.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
			this.tableLayoutPanel1.SetColumnSpan(this.daysOfWeekCheckboxList1, 2);
			this.daysOfWeekCheckboxList1.Location = new System.Drawing.Point(141, 3);
			this.daysOfWeekCheckboxList1.Name = "daysOfWeekCheckboxList1";
			this.daysOfWeekCheckboxList1.Size = new System.Drawing.Size(96, 143);
			this.daysOfWeekCheckboxList1.TabIndex = 1;
			this.daysOfWeekCheckboxList1.Value = new bool[7];
			this.daysOfWeekCheckboxList1.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList1_CheckChanged);
			// 
			// lblBackupDays
			// 
			this.lblBackupDays.AutoSize = true;
			this.lblBackupDays.ForeColor = System.Drawing.Color.DarkBlue;
			this.lblBackupDays.Location = new System.Drawing.Point(3, 3);
			this.lblBackupDays.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.lblBackupDays.MaximumSize = new System.Drawing.Size(150, 0);
			this.lblBackupDays.Name = "lblBackupDays";
			this.lblBackupDays.Size = new System.Drawing.Size(131, 13);
			this.lblBackupDays.TabIndex = 0;
			this.lblBackupDays.Text = "Perform daily backups on:";
			// 
			// lblStartInfo
			// 
			this.lblStartInfo.AutoSize = true;
			this.lblStartInfo.Location = new System.Drawing.Point(293, 221);
			this.lblStartInfo.Name = "lblStartInfo";
			this.lblStartInfo.Size = new System.Drawing.Size(0, 13);
			this.lblStartInfo.TabIndex = 4;
			// 
			// lblFinishInfo
			// 
			this.lblFinishInfo.AutoSize = true;
			this.lblFinishInfo.Location = new System.Drawing.Point(293, 247);
			this.lblFinishInfo.Name = "lblFinishInfo";
			this.lblFinishInfo.Size = new System.Drawing.Size(0, 13);
			this.lblFinishInfo.TabIndex = 4;
			// 
			// dtpStartTime
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.dtpStartTime, 2);
			this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.dtpStartTime.Location = new System.Drawing.Point(141, 177);
			this.dtpStartTime.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.dtpStartTime.Name = "dtpStartTime";
			this.dtpStartTime.ShowUpDown = true;
			this.dtpStartTime.Size = new System.Drawing.Size(108, 21);
			this.dtpStartTime.TabIndex = 7;
			this.dtpStartTime.Value = new System.DateTime(2006, 6, 14, 6, 0, 0, 0);
			this.dtpStartTime.ValueChanged += new System.EventHandler(this.dtpStartTime_ValueChanged);
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 182);
			this.label1.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "Start from:";
			// 
			// dtpFinishTime
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.dtpFinishTime, 2);
			this.dtpFinishTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.dtpFinishTime.Location = new System.Drawing.Point(141, 201);
			this.dtpFinishTime.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.dtpFinishTime.Name = "dtpFinishTime";
			this.dtpFinishTime.ShowUpDown = true;
			this.dtpFinishTime.Size = new System.Drawing.Size(108, 21);
			this.dtpFinishTime.TabIndex = 9;
			this.dtpFinishTime.Value = new System.DateTime(2006, 6, 14, 0, 0, 0, 0);
			this.dtpFinishTime.ValueChanged += new System.EventHandler(this.dtpFinishTime_ValueChanged);
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 206);
			this.label2.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Finish at:";
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(15, 231);
			this.label3.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 13);
			this.label3.TabIndex = 10;
			this.label3.Text = "Time between backups:";
			// 
			// nupTimeBetweenBackups
			// 
			this.nupTimeBetweenBackups.Increment = new decimal(new int[] {
        5,
        0,
        0,
        0});
			this.nupTimeBetweenBackups.Location = new System.Drawing.Point(141, 227);
			this.nupTimeBetweenBackups.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
			this.nupTimeBetweenBackups.Maximum = new decimal(new int[] {
        720,
        0,
        0,
        0});
			this.nupTimeBetweenBackups.Minimum = new decimal(new int[] {
        5,
        0,
        0,
        0});
			this.nupTimeBetweenBackups.Name = "nupTimeBetweenBackups";
			this.nupTimeBetweenBackups.Size = new System.Drawing.Size(53, 21);
			this.nupTimeBetweenBackups.TabIndex = 11;
			this.nupTimeBetweenBackups.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nupTimeBetweenBackups.Value = new decimal(new int[] {
        15,
        0,
        0,
        0});
			this.nupTimeBetweenBackups.ValueChanged += new System.EventHandler(this.nupTimeBetweenBackups_ValueChanged);
			// 
			// label4
			// 
			this.label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(200, 231);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(44, 13);
			this.label4.TabIndex = 12;
			this.label4.Text = "minutes";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label5.ForeColor = System.Drawing.Color.DarkBlue;
			this.label5.Location = new System.Drawing.Point(3, 164);
			this.label5.Margin = new System.Windows.Forms.Padding(3, 15, 3, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(89, 13);
			this.label5.TabIndex = 13;
			this.label5.Text = "Protection Period";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.lblBackupDays, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.label4, 2, 4);
			this.tableLayoutPanel1.Controls.Add(this.label5, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.nupTimeBetweenBackups, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.daysOfWeekCheckboxList1, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.dtpFinishTime, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.dtpStartTime, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.label2, 0, 3);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(30, 40);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(380, 275);
			this.tableLayoutPanel1.TabIndex = 14;
			// 
			// TransactionalScheduleControl
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.lblFinishInfo);
			this.Controls.Add(this.lblStartInfo);
			this.Enabled = false;
			this.Name = "TransactionalScheduleControl";
			this.Size = new System.Drawing.Size(438, 318);
			this.TitleText = "Schedule options";
			this.Controls.SetChildIndex(this.titlePanel, 0);
			this.Controls.SetChildIndex(this.lblStartInfo, 0);
			this.Controls.SetChildIndex(this.lblFinishInfo, 0);
			this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
			((System.ComponentModel.ISupportInitialize)(this.nupTimeBetweenBackups)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		#endregion

		/// <summary>
		/// Changes the text of the 'when' lable depending whether the selected
		/// time until requires a day shift
		/// </summary>
		private void DisplayCaptionStartTime()
		{
			// Follows unsaved picker edits; it runs only from the picker's ValueChanged handler.
			if (setting.RequiresDayShift(dtpStartTime.Value.TimeOfDay))
			{
				lblStartInfo.Text = lsOnMorningAfterScheduledDay;
			}
			else
			{
				lblStartInfo.Text = lsOnScheduledDay;
			}
		}

		/// <summary>
		/// Changes the text of the 'when' label depending whether the selected
		/// time until requires a day shift
		/// </summary>
		private void DisplayCaptionFinishTime()
		{
			if (setting.RequiresDayShift(dtpFinishTime.Value.TimeOfDay))
			{
				lblFinishInfo.Text = lsOnMorningAfterScheduledDay;
			}
			else
			{
				lblFinishInfo.Text = lsOnScheduledDay;
			}
		}

		/// <summary>
		/// Each default matches the designer text of the control property named in its attribute,
		/// or of TitleText.
		/// </summary>
		[TargetedLocalizedSetting(new string[] { "lblBackupDays", "Text" })]
		protected static string lsLblBackupDaysText = "Perform daily backups on:";
		[TargetedLocalizedSetting(new string[] { "label1", "Text" })]
		protected static string lsLabel1Text = "Start from:";
		[TargetedLocalizedSetting(new string[] { "label2", "Text" })]
		protected static string lsLabel2Text = "Finish at:";
		[TargetedLocalizedSetting(new string[] { "label3", "Text" })]
		protected static string lsLabel3Text = "Time between backups:";
		[TargetedLocalizedSetting(new string[] { "label4", "Text" })]
		protected static string lsLabel4Text = "minutes";
		[TargetedLocalizedSetting(new string[] { "label5", "Text" })]
		protected static string lsLabel5Text = "Protection Period";
		[TargetedLocalizedSetting(new string[] { "TitleText" })]
		protected static string lsTitleText = "Schedule options";
		/// <summary>
		/// ValidateMe formats this with one argument, so a translation may use {0} but no higher
		/// index, or String.Format throws FormatException.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		public static string vsInvalidTimeRangeFormat = "Invalid time range specified. The start time must be before the finish time, taking into account that the start of day is {0}";
		[LocalizedSetting]
		private static string lsOnScheduledDay = "on the scheduled day";
		[LocalizedSetting]
		private static string lsOnMorningAfterScheduledDay = "on the morning after the scheduled day";

		private void daysOfWeekCheckboxList1_CheckChanged(object sender, EventArgs e)
		{
			HasChanged = true;
		}
		/// <summary>
		/// LoadMe's assignment raises this event when the value differs, which fills the caption
		/// and sets HasChanged during loading.
		/// </summary>
		private void dtpStartTime_ValueChanged(object sender, EventArgs e)
		{
			HasChanged = true;
			DisplayCaptionStartTime();
		}
		private void dtpFinishTime_ValueChanged(object sender, EventArgs e)
		{
			HasChanged = true;
			DisplayCaptionFinishTime();
		}
		private void nupTimeBetweenBackups_ValueChanged(object sender, EventArgs e)
		{
			HasChanged = true;
		}
	}
}
