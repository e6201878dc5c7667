using System;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Edits the single daily backup time of a schedule (the days are edited elsewhere).
	/// </summary>
	public sealed class BasicSchemeTimeControl : SettingContainer, ITimeControl, ISaveLoadableEndPoint
	{
		[TargetedLocalizedSetting(new string[] { "timeLabel", "Text" })]
		private static string lsTimeLabelText = "Run the backup at";

		private SchOptDailySchedule schedule;

		public event EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;

		public BasicSchemeTimeControl()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(BasicSchemeTimeControl));
		}

		public BasicSchemeTimeControl(SchOptDailySchedule schedule)
			: this()
		{
			this.Schedule = schedule;
		}

		/// <summary>
		/// The schedule whose backup time this control edits; setting it shows its time.
		/// </summary>
		public SchOptDailySchedule Schedule
		{
			get { return schedule; }
			set
			{
				schedule = value;
				if (schedule != null)
					LoadMe();
			}
		}

		public TimeSpan Time
		{
			get { return timePicker.Value.TimeOfDay; }
			set { timePicker.Value = DateTimeEx.Now.Date.Add(value); }
		}

		public TimeModeType TimeModeType
		{
			get { return TimeModeType.SingleTimeDaily; }
		}

		public override void LoadMe()
		{
			if (schedule != null)
				this.Time = schedule.BackupTime;
			base.LoadMe();
		}

		public override void SaveMe()
		{
			if (schedule != null)
				schedule.BackupTime = this.Time;
			base.SaveMe();
		}

		/// <summary>
		/// Takes the settings of another schedule; of its times only the first is kept.
		/// </summary>
		public void SetScheduleValues(SchOptDailySchedule schedule)
		{
			this.schedule.CopySettingsFrom(schedule, false);
			this.schedule.BackupTime = schedule.BackupTime;
			LoadMe();
		}

		private void timePicker_ValueChanged(object sender, EventArgs e)
		{
			this.HasChanged = true;
			if (schedule != null && LogicalDayChanged != null)
				LogicalDayChanged(this, new LogicalDayStartChangedEventArgs(schedule.RequiresDayShift(this.Time), schedule.DayStart));
		}

		private Label timeLabel;
		private DateTimePicker timePicker;

		private void InitializeComponent()
		{
			this.timeLabel = new Label();
			this.timePicker = new DateTimePicker();
			this.SuspendLayout();
			// 
			// timeLabel
			// 
			this.timeLabel.AutoSize = true;
			this.timeLabel.Location = new System.Drawing.Point(3, 6);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Text = "Run the backup at";
			// 
			// timePicker
			// 
			this.timePicker.Format = DateTimePickerFormat.Time;
			this.timePicker.ShowUpDown = true;
			this.timePicker.Location = new System.Drawing.Point(110, 3);
			this.timePicker.Name = "timePicker";
			this.timePicker.Size = new System.Drawing.Size(90, 21);
			this.timePicker.TabIndex = 1;
			this.timePicker.ValueChanged += new EventHandler(this.timePicker_ValueChanged);
			// 
			// BasicSchemeTimeControl
			// 
			this.Controls.Add(this.timeLabel);
			this.Controls.Add(this.timePicker);
			this.Name = "BasicSchemeTimeControl";
			this.Size = new System.Drawing.Size(300, 28);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
