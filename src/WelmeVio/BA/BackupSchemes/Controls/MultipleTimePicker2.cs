using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// Edits the list of times a day a schedule runs at, and whether its logical day start
	/// applies (times before it then count toward the day before).
	/// </summary>
	public class MultipleTimePicker2 : AutosizingSettingContainer, ISaveLoadableEndPoint
	{
		[TargetedLocalizedSetting(new string[] { "btnAdd", "Text" })]
		private static string lsBtnAddText = "Add";
		[TargetedLocalizedSetting(new string[] { "btnRemove", "Text" })]
		private static string lsBtnRemoveText = "Remove";
		[TargetedLocalizedSetting(new string[] { "chkLogicalDay", "Text" })]
		private static string lsChkLogicalDayText = "Times before the logical day start belong to the day before";
		[LocalizedSetting]
		private static string lsNoTimes = "Add at least one backup time.";
		[LocalizedSetting]
		private static string lsFollowingMorning = "{0} (the following morning)";

		private SchOptDailySchedule schedule;
		private bool multiTimeDaysRunShifted;

		public MultipleTimePicker2()
		{
			InitializeComponent();
			LocalizedSettings.LocalizeControl(this, typeof(MultipleTimePicker2));
		}

		/// <summary>
		/// The schedule edited; setting it shows its times.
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

		/// <summary>
		/// The times in the list, earliest first.
		/// </summary>
		public TimeSpan[] TimeSpans
		{
			get
			{
				List<TimeSpan> times = new List<TimeSpan>();
				foreach (TimeItem item in lstTimes.Items)
					times.Add(item.Time);
				times.Sort();
				return times.ToArray();
			}
			set
			{
				lstTimes.Items.Clear();
				List<TimeSpan> times = new List<TimeSpan>(value);
				times.Sort();
				foreach (TimeSpan time in times)
					lstTimes.Items.Add(new TimeItem(this, time));
			}
		}

		public bool LogicalDayApplied
		{
			get { return chkLogicalDay.Checked; }
			set { chkLogicalDay.Checked = value; }
		}

		/// <summary>
		/// Marks the times before the logical day start as run the following morning.
		/// </summary>
		public bool MultiTimeDaysRunShifted
		{
			get { return multiTimeDaysRunShifted; }
			set
			{
				multiTimeDaysRunShifted = value;
				lstTimes.Refresh();
			}
		}

		public override void LoadMe()
		{
			if (schedule != null)
			{
				this.TimeSpans = schedule.BackupTimes;
				this.LogicalDayApplied = schedule.IsDayShifted;
				this.MultiTimeDaysRunShifted = schedule.IsDayShifted;
			}
			base.LoadMe();
		}

		public override void SaveMe()
		{
			if (schedule != null)
			{
				schedule.BackupTimes = this.TimeSpans;
				schedule.IsDayShifted = this.LogicalDayApplied;
			}
			base.SaveMe();
		}

		public override bool ValidateMe(List<string> errorStringList, ref bool abortValidation, ref bool disableBypass)
		{
			if (lstTimes.Items.Count == 0)
				errorStringList.Add(lsNoTimes);
			return base.ValidateMe(errorStringList, ref abortValidation, ref disableBypass);
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			TimeSpan time = new TimeSpan(timePicker.Value.Hour, timePicker.Value.Minute, 0);
			foreach (TimeItem item in lstTimes.Items)
			{
				if (item.Time == time)
					return;
			}
			List<TimeSpan> times = new List<TimeSpan>(this.TimeSpans);
			times.Add(time);
			this.TimeSpans = times.ToArray();
			this.HasChanged = true;
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			if (lstTimes.SelectedItem == null)
				return;
			lstTimes.Items.Remove(lstTimes.SelectedItem);
			this.HasChanged = true;
		}

		private void chkLogicalDay_CheckedChanged(object sender, EventArgs e)
		{
			this.MultiTimeDaysRunShifted = chkLogicalDay.Checked;
			this.HasChanged = true;
		}

		/// <summary>
		/// One time of the list, shown short and, when shifted, marked as the following morning.
		/// </summary>
		private class TimeItem
		{
			private readonly MultipleTimePicker2 owner;
			public readonly TimeSpan Time;

			public TimeItem(MultipleTimePicker2 owner, TimeSpan time)
			{
				this.owner = owner;
				this.Time = time;
			}

			public override string ToString()
			{
				string text = DateTime.Today.Add(Time).ToShortTimeString();
				if (owner.multiTimeDaysRunShifted && owner.schedule != null && Time < owner.schedule.ShiftedDayStart)
					return string.Format(lsFollowingMorning, text);
				return text;
			}
		}

		private DateTimePicker timePicker;
		private Button btnAdd;
		private Button btnRemove;
		private ListBox lstTimes;
		private CheckBox chkLogicalDay;

		private void InitializeComponent()
		{
			this.timePicker = new DateTimePicker();
			this.btnAdd = new Button();
			this.btnRemove = new Button();
			this.lstTimes = new ListBox();
			this.chkLogicalDay = new CheckBox();
			this.SuspendLayout();
			// 
			// timePicker
			// 
			this.timePicker.Format = DateTimePickerFormat.Time;
			this.timePicker.ShowUpDown = true;
			this.timePicker.Location = new System.Drawing.Point(10, 10);
			this.timePicker.Name = "timePicker";
			this.timePicker.Size = new System.Drawing.Size(100, 21);
			this.timePicker.TabIndex = 0;
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(120, 9);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "Add";
			this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
			// 
			// lstTimes
			// 
			this.lstTimes.Location = new System.Drawing.Point(10, 40);
			this.lstTimes.Name = "lstTimes";
			this.lstTimes.Size = new System.Drawing.Size(185, 200);
			this.lstTimes.TabIndex = 2;
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(205, 40);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.TabIndex = 3;
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
			// 
			// chkLogicalDay
			// 
			this.chkLogicalDay.AutoSize = true;
			this.chkLogicalDay.Location = new System.Drawing.Point(10, 250);
			this.chkLogicalDay.Name = "chkLogicalDay";
			this.chkLogicalDay.TabIndex = 4;
			this.chkLogicalDay.Text = "Times before the logical day start belong to the day before";
			this.chkLogicalDay.CheckedChanged += new EventHandler(this.chkLogicalDay_CheckedChanged);
			// 
			// MultipleTimePicker2
			// 
			this.Controls.Add(this.timePicker);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lstTimes);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.chkLogicalDay);
			this.Name = "MultipleTimePicker2";
			this.Size = new System.Drawing.Size(390, 280);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
