/*
 * A Windows Forms control that edits a near-CDP schedule: a daily time window and the number of
 * minutes between backups inside it. LoadMe copies the schedule into the two time pickers and the
 * minutes spinner, and SaveMe writes them back, putting the earlier time first. SetScheduleValues
 * converts a daily schedule into this form and then calls LoadMe, so the controls show the
 * converted values. The Time property reads and writes only the end-time picker.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using WelmeVio.BA.BackupSchemes;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	// Summary:
	//     Represents a single time field.
	public sealed class TransactionSchemeTimeControl : SettingContainer, ITimeControl, ISaveLoadableEndPoint
	{
		[TargetedLocalizedSetting(new string[] { "everyLabel2", "Text" })]
		private static string lsEveryLabel2Text = "minutes";

		[TargetedLocalizedSetting(new string[] { "everyLabel", "Text" })]
		private static string lsEveryLabelText = "Run every";

		[TargetedLocalizedSetting(new string[] { "toLabel", "Text" })]
		private static string lsToLabelText = "and";

		[TargetedLocalizedSetting(new string[] { "fromLabel", "Text" })]
		private static string lsFromLabelText = "Protect between";

		private SchOptNearCDPSchedule schedule;

		public TransactionSchemeTimeControl(SchOptNearCDPSchedule schedule)
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(TransactionSchemeTimeControl));

			this.schedule = schedule;
		}

		public override void SaveMe()
		{
			// Only the time-of-day part of each picker is kept, so the date the pickers carry has
			// no effect on the schedule.
			TimeSpan t1 = fromUpDown.Value.TimeOfDay;
			TimeSpan t2 = toUpDown.Value.TimeOfDay;

			// put the times in the correct order
			if (t1 > t2)
			{
				// For example, from 19:00 and to 08:00 are stored as start 08:00 and end 19:00.
				t1 = toUpDown.Value.TimeOfDay;
				t2 = fromUpDown.Value.TimeOfDay;
			}

			schedule.StartTime = t1;
			schedule.EndTime = t2;
			// The spinner counts whole minutes, so a value of 15 becomes a 15-minute interval; the
			// int cast drops any fraction.
			schedule.TimeBetweenBackups = new TimeSpan(0, (int)everyUpDown.Value, 0);

			base.SaveMe();
		}

		public override void LoadMe()
		{
			// Today's date is added because the picker needs a full DateTime; SaveMe reads back
			// only the time part.
			fromUpDown.Value = DateTimeEx.Now.Date.Add(schedule.StartTime);
			toUpDown.Value = DateTimeEx.Now.Date.Add(schedule.EndTime);
			decimal d = (decimal)schedule.TimeBetweenBackups.TotalMinutes;
			// NumericUpDown throws when Value is outside Minimum..Maximum, so the stored interval
			// is clamped to 5..720 first: 1000 minutes loads as 720 and 2 loads as 5.
			d = (d > everyUpDown.Maximum) ? everyUpDown.Maximum : d;
			d = (d < everyUpDown.Minimum) ? everyUpDown.Minimum : d;
			everyUpDown.Value = d;

			base.LoadMe();
		}

		/// <summary>Set the schedule thats used by this instance from another schedule</summary>
		/// <remarks>Takes care of differences between the schedules.</remarks>
		/// <param name="schedule">A schedule to copy the settings from.</param>
		public void SetScheduleValues(SchOptDailySchedule schedule)
		{
			this.schedule.BackupDays = schedule.BackupDays;        // this will not get applied, as we are NearCDP
			this.schedule.CopySettingsFrom(schedule, true);      // for the settings that dont match, they keep their current value

			// if we have more than one backup time, assume that the difference between all the times is the same
			if (schedule.BackupTimes.Length > 1)
			{
				this.schedule.StartTime = schedule.BackupTimes[0];
				this.schedule.EndTime = schedule.BackupTimes[schedule.BackupTimes.Length - 1];

				// The gap between the first two times is used as the interval. For example, 08:00,
				// 08:30 and 09:00 give start 08:00, end 09:00 and a 30-minute interval. With one
				// or no times, only the copied settings change.
				TimeSpan diff = schedule.BackupTimes[1] - schedule.BackupTimes[0];
				this.schedule.TimeBetweenBackups = diff;
			}

			// LoadMe refreshes the pickers, so an interval above 720 minutes is shown as 720
			// there.
			LoadMe();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Label everyLabel2;
		private System.Windows.Forms.NumericUpDown everyUpDown;
		private System.Windows.Forms.Label everyLabel;
		private System.Windows.Forms.DateTimePicker toUpDown;
		private System.Windows.Forms.Label toLabel;
		private System.Windows.Forms.DateTimePicker fromUpDown;
		private System.Windows.Forms.Label fromLabel;
		private System.Windows.Forms.Label lblStartInfo;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.everyLabel2 = new System.Windows.Forms.Label();
			this.everyUpDown = new System.Windows.Forms.NumericUpDown();
			this.everyLabel = new System.Windows.Forms.Label();
			this.toUpDown = new System.Windows.Forms.DateTimePicker();
			this.toLabel = new System.Windows.Forms.Label();
			this.fromUpDown = new System.Windows.Forms.DateTimePicker();
			this.fromLabel = new System.Windows.Forms.Label();
			this.lblStartInfo = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.everyUpDown)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// everyLabel2
			// 
			this.everyLabel2.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.everyLabel2.AutoSize = true;
			this.everyLabel2.Location = new System.Drawing.Point(59, 7);
			this.everyLabel2.Name = "everyLabel2";
			this.everyLabel2.Size = new System.Drawing.Size(44, 13);
			this.everyLabel2.TabIndex = 22;
			this.everyLabel2.Text = "minutes";
			// 
			// everyUpDown
			// 
			this.everyUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.everyUpDown.Location = new System.Drawing.Point(3, 3);
			this.everyUpDown.Maximum = new decimal(new int[] {
            720,
            0,
            0,
            0});
			this.everyUpDown.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.everyUpDown.Name = "everyUpDown";
			this.everyUpDown.Size = new System.Drawing.Size(50, 21);
			this.everyUpDown.TabIndex = 21;
			this.everyUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.everyUpDown.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
			// 
			// everyLabel
			// 
			this.everyLabel.AutoSize = true;
			this.everyLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.everyLabel.Location = new System.Drawing.Point(3, 31);
			this.everyLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.everyLabel.Name = "everyLabel";
			this.everyLabel.Size = new System.Drawing.Size(57, 13);
			this.everyLabel.TabIndex = 20;
			this.everyLabel.Text = "Run every";
			// 
			// toUpDown
			// 
			this.toUpDown.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.toUpDown.Location = new System.Drawing.Point(228, 3);
			this.toUpDown.Name = "toUpDown";
			this.toUpDown.ShowUpDown = true;
			this.toUpDown.Size = new System.Drawing.Size(95, 21);
			this.toUpDown.TabIndex = 19;
			this.toUpDown.Value = new System.DateTime(2006, 6, 14, 19, 0, 0, 0);
			// 
			// toLabel
			// 
			this.toLabel.AutoSize = true;
			this.toLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toLabel.Location = new System.Drawing.Point(197, 6);
			this.toLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.toLabel.Name = "toLabel";
			this.toLabel.Size = new System.Drawing.Size(25, 13);
			this.toLabel.TabIndex = 18;
			this.toLabel.Text = "and";
			// 
			// fromUpDown
			// 
			this.fromUpDown.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.fromUpDown.Location = new System.Drawing.Point(96, 3);
			this.fromUpDown.Name = "fromUpDown";
			this.fromUpDown.ShowUpDown = true;
			this.fromUpDown.Size = new System.Drawing.Size(95, 21);
			this.fromUpDown.TabIndex = 17;
			this.fromUpDown.Value = new System.DateTime(2006, 6, 14, 8, 0, 0, 0);
			this.fromUpDown.ValueChanged += new System.EventHandler(this.fromUpDown_ValueChanged);
			// 
			// fromLabel
			// 
			this.fromLabel.AutoSize = true;
			this.fromLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.fromLabel.Location = new System.Drawing.Point(3, 6);
			this.fromLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.fromLabel.Name = "fromLabel";
			this.fromLabel.Size = new System.Drawing.Size(87, 13);
			this.fromLabel.TabIndex = 16;
			this.fromLabel.Text = "Protect between";
			// 
			// lblStartInfo
			// 
			this.lblStartInfo.AutoSize = true;
			this.lblStartInfo.Location = new System.Drawing.Point(330, 23);
			this.lblStartInfo.Name = "lblStartInfo";
			this.lblStartInfo.Size = new System.Drawing.Size(0, 13);
			this.lblStartInfo.TabIndex = 15;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Left)
						| AnchorStyles.Right))));
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.fromLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.fromUpDown, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.everyLabel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.toLabel, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.toUpDown, 3, 0);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 1);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 10);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(390, 50);
			this.tableLayoutPanel1.TabIndex = 23;
			// 
			// flowLayoutPanel1
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 3);
			this.flowLayoutPanel1.Controls.Add(this.everyUpDown);
			this.flowLayoutPanel1.Controls.Add(this.everyLabel2);
			this.flowLayoutPanel1.Location = new System.Drawing.Point(93, 25);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(200, 25);
			this.flowLayoutPanel1.TabIndex = 23;
			// 
			// TransactionSchemeTimeControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblStartInfo);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "TransactionSchemeTimeControl";
			this.Size = new System.Drawing.Size(420, 75);
			((System.ComponentModel.ISupportInitialize)(this.everyUpDown)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void fromUpDown_ValueChanged(object sender, EventArgs e)
		{
			// This keeps the end from falling before the start. For example, moving from to 20:00
			// while to is 19:00 sets to to 20:00. The comparison uses the full DateTime, including
			// the date.
			if (toUpDown.Value < fromUpDown.Value)
				toUpDown.Value = fromUpDown.Value;
		}

		public TimeModeType TimeModeType
		{
			get
			{
				return TimeModeType.SingleTimeDaily;
			}
		}

		public TimeSpan Time
		{
			get
			{
				return toUpDown.Value.TimeOfDay;
			}
			set
			{
				toUpDown.Value = DateTimeEx.Today.Add(value);
			}
		}

		public SchOptDailySchedule Schedule
		{
			get
			{
				return new SchOptDailySchedule();
			}
			set
			{
			}
		}

		#region Events

		public event EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;

		private void OnLogicalDayChanged(bool logicalDayApplied, TimeSpan logicalDayStart)
		{
			if (LogicalDayChanged != null)
				LogicalDayChanged(this, new LogicalDayStartChangedEventArgs(logicalDayApplied, logicalDayStart));
		}

		#endregion
	}
}
