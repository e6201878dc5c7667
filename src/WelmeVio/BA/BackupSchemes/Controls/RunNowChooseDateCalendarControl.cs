/*
 * Lets the user pick the date of a scheduled backup or test-restore run from a month calendar.
 * Side fields show the media label or path, method, mode and scheduled time of that day's run.
 * Each date change looks up the day's runs in the assigned BackupScheme, fills the fields, and
 * sets SelectedRuntimeInstance and ValidDateSelected, which raises ValidDateSelectedChanged when
 * its value changes. SetupCalendar bolds every day with a run over a 13-month window, and
 * BoldReset forces it to run again. Nothing is shown or bolded until BackupScheme is set, and
 * SetCalendarRange clears the bolded dates so that the next rebuild can write them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public class RunNowChooseDateCalendarControl : UserControl
    {
        /// <summary>
        /// Each attribute pairs a default string with a child control name and property, such as
        /// groupBox1 and Text.
        /// </summary>
        [TargetedLocalizedSetting("groupBox1", "Text")]
        protected static string lsGroupBox1Text = "Select the date of the backup you would like to run";

        [TargetedLocalizedSetting("lblSchedule", "Text")]
        protected static string lsLblScheduleText = "Backup scheduled to run at:";

        [TargetedLocalizedSetting("lblMethod", "Text")]
        protected static string lsLblMethodText = "Method:";

        [TargetedLocalizedSetting("lblMode", "Text")]
        protected static string lsLblModeText = "Mode:";

        [TargetedLocalizedSetting("lblMediaLabel", "Text")]
        protected static string lsLblMediaLabelText = "Media label:";

        /// <summary>
        /// These test-restore texts name no target control; in this class they are applied only by
        /// ApplyTestRestoreLabels.
        /// </summary>
        [LocalizedSetting()]
        private static string lsTRGroupBox1Text = "Select the date of the test restore you would like to run";

        [LocalizedSetting()]
        private static string lsTRLblScheduleText = "Test restore scheduled to run at:";

        private TableLayoutPanel tableLayoutPanel1;
        private Panel dockingPanel;
        private Panel detailPanel;
        /// <summary>
        /// Holds the run whose details are on screen, or null when the selected day has no run.
        /// </summary>
        private RuntimeInstance selectedRuntimeInstance;
        private bool validDateSelected;
        private BackupScheme scheme;
        private GroupBox groupBox1;
        private Label lblSchedule;
        private Label lblMethod;
        private Label lblMode;
        private TextBox txtMode;
        private TextBox txtMethod;
        private TextBox txtScheduledTime;
        private MonthCalendar calDate;
        private TextBox txtMediaLabel;
        private Label lblMediaLabel;
        private IContainer components;
        /// <summary>
        /// Holds the year*100+month of the selection when bolded dates were last collected. Its
        /// starting value of int.MaxValue makes the first SetupCalendar rebuild, because under
        /// default unchecked arithmetic int.MaxValue + 4 wraps to a negative number.
        /// </summary>
        private int boldedYearMonth = int.MaxValue;

        public RunNowChooseDateCalendarControl()
        {
            // InitializeComponent runs first because it creates the controls that localization and
            // the colour change below work on.
            this.InitializeComponent();

            LocalizedSettings.LocalizeControl(this, typeof(RunNowChooseDateCalendarControl));
            this.calDate.BackColor = System.Drawing.Color.FromArgb(255, 255, 202);
        }

        public RunNowChooseDateCalendarControl(DateTime MaxDate, DateTime MinDate)
            : this()
        {
            // After this(), BackupScheme is still null, so this call returns at once; the details
            // appear only after the scheme is set and a later refresh runs.
            CalendarUtil.TrySetDatesRange(this.calDate, MinDate, MaxDate);
            this.DisplaySelectedDateDetails();
        }

        /// <summary>
        /// The setter only stores the scheme; the fields and bolded dates change at the next
        /// refresh, such as Load, a date change or BoldReset.
        /// </summary>
        public BackupScheme BackupScheme
        {
            get 
            {
                return scheme;
            }
            set
            {
                scheme = value;
            }
        }

        public DateTime MaxDate
        {
            get { return this.calDate.MaxDate; }
            // Unlike MinDate, setting MaxDate does not refresh the detail fields.
            set 
            {
                CalendarUtil.TrySetMaxDate(this.calDate, value);
            }
        }

        public DateTime MinDate
        {
            get { return this.calDate.MinDate; }
            set
            {
                CalendarUtil.TrySetMinDate(this.calDate, value);                
                this.DisplaySelectedDateDetails();
            }
        }

        public bool ValidDateSelected
        {
            get
            {
                return this.validDateSelected;
            }
            set
            {
                // Setting the same value returns early, so ValidDateSelectedChanged fires only on
                // a real change.
                if (value == this.validDateSelected)
                {
                    return;
                }
                this.validDateSelected = value;
                this.OnValidDateSelectedChanged();
            }
        }

        public RuntimeInstance SelectedRuntimeInstance
        {
            get { return this.selectedRuntimeInstance; }
            set { this.selectedRuntimeInstance = value; }
        }

        public bool IsTestRestore
        { get; set; }


        /// <summary>
        /// Only the group box title and the schedule label change; the method, mode and media
        /// labels keep their text.
        /// </summary>
        public void ApplyTestRestoreLabels() {
            this.groupBox1.Text = RunNowChooseDateCalendarControl.lsTRGroupBox1Text;
            this.lblSchedule.Text = RunNowChooseDateCalendarControl.lsTRLblScheduleText;
        }

        /// <summary>
        /// Example: 15 March 2024 gives 2024 * 100 + 3 = 202403.
        /// </summary>
        private static int GetYearMonth(DateTime date)
        {
            return date.Year * 100 + date.Month;
        }

        private void SetupCalendar()
        {
            // MaxSelectionCount is 1, so SelectionStart is the single selected day.
            DateTime d = this.calDate.SelectionStart;
            var boldedDates = new List<DateTime>();

            var c = GetYearMonth(d);
            // Skips the rebuild while the selected month lies within 3 months of the month last
            // used to bold dates. Example: with boldedYearMonth 202405, selections from 202402 to
            // 202408 return early. The test compares year*100+month values, so across a year
            // boundary the window is narrower, and int.MaxValue or 32767 always forces a rebuild.
            if (c < this.boldedYearMonth + 4 && c > this.boldedYearMonth - 4)
            {
                return;
            }

            // Collects run dates for 13 months, from six months before to six months after the
            // selected month.
            for (int i = -6; i < 7; ++i)
            {
                // GetBoldedDates moves each date to the 1st of its month, so the selected day of
                // month does not matter. Example: 31 January 2024 plus one month gives 29
                // February, which still covers all of February.
                this.GetBoldedDates(boldedDates, d.AddMonths(i));
            }

            // The month is stored before the checks below, so a later selection within the 3-month
            // window skips the rebuild even when nothing was written here.
            this.boldedYearMonth = c;

            var currentBoldedDates = new List<DateTime>(this.calDate.BoldedDates);
            // Leaves the calendar as it is when every collected date is already bolded.
            if (boldedDates.TrueForAll((dt) => currentBoldedDates.Contains(dt)))
            {
                return;
            }

            // Bolded dates are only written while the calendar has none; SetCalendarRange clears
            // them to an empty array, so the next rebuild after that applies them.
            if (currentBoldedDates.Count == 0)
            {
                this.calDate.BoldedDates = boldedDates.ToArray();
                this.calDate.UpdateBoldedDates();
            }
        }

        private void GetBoldedDates(List<DateTime> boldedDates, DateTime dateToBold)
        {
            // Without a scheme, no dates are added.
            if (this.BackupScheme == null)
            {
                return;
            }
            // Moves to the first day of the month and drops the time, so the loop starts at
            // midnight on the 1st.
            DateTime d = dateToBold.AddDays(-dateToBold.Day + 1).Date;
            // Day count of that month, taken as the last day of the month. Example: February 2024
            // gives 29.
            int n = d.AddMonths(1).AddDays(-1).Day;
            // The loop runs once per day of the month, stepping i forward one day at a time while
            // n counts down to zero.
            for (DateTime i = d; n > 0; --n, i = i.AddDays(1))
            {
                // Days outside the calendar's MinDate and MaxDate are never bolded.
                if (i < this.MinDate || this.MaxDate < i)
                {
                    continue;
                }

                // This is the same lookup the detail methods use, so a bolded day is one that
                // shows run details when selected.
                if (this.scheme.GetRuntimeInstancesForLogicalDay(i, true, false, false).Length > 0)
                {
                    boldedDates.Add(i);
                }
            }
        }

        /// <summary>
        /// Starting at the selected date, searches up to 30 days forwards or backwards for the
        /// nearest day with a scheduled run and selects it. skipInvalid is not read here.
        /// </summary>
        public void DisplaySelectedDateDetails(bool skipInvalid, bool skipForwards)
        {
            if (this.BackupScheme == null)
            {
                return;
            }
            // The search starts with the selected day itself, so a day that has a run is kept.
            DateTime d = this.calDate.SelectionStart;
            // At most 30 days are checked: the selected day plus 29 steps. A hit on the first
            // check leaves n at 29.
            int n = 30;
            // Example: with skipForwards false and no run on 10 May but one on 8 May, the loop
            // checks 10, 9 and 8 May and stops on 8 May.
            int na = skipForwards ? 1 : -1;
            RuntimeInstance[] rinstances = null;
            while (n-- > 0)
            {
                rinstances = this.scheme.GetRuntimeInstancesForLogicalDay(d, true, false, false);
                if (rinstances != null && rinstances.Length > 0)
                {
                    break;
                }
                d = d.AddDays(na);
            }
            // After 30 days with no runs, n ends at -1, and the details are refreshed for the date
            // that is still selected.
            if (n < 0)
            {
                this.DisplaySelectedDateDetails();
                return;
            }
            // Changing SelectionStart raises DateChanged, and that handler refreshes the details,
            // so they are only filled in directly when the date stays the same.
            if (this.calDate.SelectionStart != d)
            {
                this.calDate.SelectionStart = d;
            }
            else
            {
                // The date did not move, so DateChanged will not fire, and the found runs are
                // shown here.
                this.DisplaySelectedDateDetails(rinstances);
            }
        }

        /// <summary>
        /// Shows the details for the selected date, or clears them when that date has no run. Does
        /// nothing until BackupScheme is set.
        /// </summary>
        public void DisplaySelectedDateDetails()
        {
            if (this.BackupScheme == null)
            {
                return;
            }
            DateTime d = this.calDate.SelectionStart;
            // The flags match the ones used for bolding and for the forward or backward search.
            RuntimeInstance[] rinstances = this.scheme.GetRuntimeInstancesForLogicalDay(d, true, false, false);

            this.DisplaySelectedDateDetails(rinstances);
        }

        /// <summary>
        /// runtimeInstances must not be null. When a day has several runs, the last one in the
        /// array is shown and becomes SelectedRuntimeInstance.
        /// </summary>
        public void DisplaySelectedDateDetails(RuntimeInstance[] runtimeInstances)
        {
            if (runtimeInstances.Length > 0)
            {
                RuntimeInstance ri = runtimeInstances[runtimeInstances.Length - 1];
                // Portable media show their label, and every other destination shows the backup
                // path.
                if (ri.LinkedGenericMedium is WelmeVio.BA.BackupDestinations.Portable.PortableMedium)
                {
                    this.txtMediaLabel.Text = ((WelmeVio.BA.BackupDestinations.Portable.PortableMedium)ri.LinkedGenericMedium).Label;
                }
                else
                {
                    this.txtMediaLabel.Text = ri.BackupPath;
                }
                // Method and Mode are shown as localized enum text, not as raw enum names.
                this.txtMethod.Text = LocalizedEnums.ToString(ri.Method);
                this.txtMode.Text = LocalizedEnums.ToString(ri.Mode);
                // Only the chosen run's time is shown, even when the day has several runs.
                this.txtScheduledTime.Text = ri.ScheduleTime.ToString(DateTimeFormats.Formats.LongDateTime);
                this.selectedRuntimeInstance = ri;
                // This is set last, so ValidDateSelectedChanged handlers already see the new
                // fields and SelectedRuntimeInstance.
                this.ValidDateSelected = true;
            }
            else
            {
                // ValidDateSelected is cleared first, so ValidDateSelectedChanged handlers still
                // see the previous SelectedRuntimeInstance.
                this.ValidDateSelected = false;
                this.selectedRuntimeInstance = null;
                string s;
                this.txtMediaLabel.Text = s = this.txtMethod.Text = this.txtMode.Text = this.txtScheduledTime.Text = string.Empty;
            }
        }

        private void calDate_DateChanged(object sender, DateRangeEventArgs e)
        {
            this.DisplaySelectedDateDetails();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.SetupCalendar();
        }

        public void BoldReset()
        {
            // Any value far from a real year*100+month value makes the next SetupCalendar rebuild
            // the bolded dates.
            this.boldedYearMonth = 32767;
            // SetupCalendar writes dates only when BoldedDates is empty. After a reset, the
            // calendar keeps its existing bolded dates unless SetCalendarRange has cleared them.
            this.SetupCalendar();
        }

        /// <summary>
        /// Does not rebuild the bolded dates itself; they come back on the next SetupCalendar, for
        /// example through a date change or BoldReset.
        /// </summary>
        public void SetCalendarRange(DateTime minDate, DateTime maxDate)
        {
            // Clears the bolded dates so that SetupCalendar is allowed to write them again for the
            // new range.
            this.calDate.BoldedDates = new DateTime[0];
            CalendarUtil.TrySetDatesRange(this.calDate, minDate, maxDate);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the calendar docked left in dockingPanel, with detailPanel filling the rest. It
        /// wires DateChanged to calDate_DateChanged_1, Load to
        /// RunNowChooseDateCalendarControl_Load, and detailPanel.LocationChanged to the width
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dockingPanel = new System.Windows.Forms.Panel();
            this.detailPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblMediaLabel = new System.Windows.Forms.Label();
            this.lblMethod = new System.Windows.Forms.Label();
            this.txtMode = new System.Windows.Forms.TextBox();
            this.lblMode = new System.Windows.Forms.Label();
            this.txtMethod = new System.Windows.Forms.TextBox();
            this.txtMediaLabel = new System.Windows.Forms.TextBox();
            this.lblSchedule = new System.Windows.Forms.Label();
            this.txtScheduledTime = new System.Windows.Forms.TextBox();
            this.calDate = new System.Windows.Forms.MonthCalendar();
            this.groupBox1.SuspendLayout();
            this.dockingPanel.SuspendLayout();
            this.detailPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dockingPanel);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.ForeColor = System.Drawing.Color.DarkBlue;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(501, 200);
            this.groupBox1.TabIndex = 2007;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select the date of the backup you would like to run";
            // 
            // dockingPanel
            // 
            this.dockingPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dockingPanel.Controls.Add(this.detailPanel);
            this.dockingPanel.Controls.Add(this.calDate);
            this.dockingPanel.Location = new System.Drawing.Point(10, 25);
            this.dockingPanel.Name = "dockingPanel";
            this.dockingPanel.Size = new System.Drawing.Size(485, 165);
            this.dockingPanel.TabIndex = 14;
            // 
            // detailPanel
            // 
            this.detailPanel.Controls.Add(this.tableLayoutPanel1);
            this.detailPanel.Controls.Add(this.lblSchedule);
            this.detailPanel.Controls.Add(this.txtScheduledTime);
            this.detailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.detailPanel.Location = new System.Drawing.Point(227, 0);
            this.detailPanel.Name = "detailPanel";
            this.detailPanel.Size = new System.Drawing.Size(258, 165);
            this.detailPanel.TabIndex = 14;
            this.detailPanel.LocationChanged += new System.EventHandler(this.detailPanel_LocationChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.lblMediaLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblMethod, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtMode, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblMode, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtMethod, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtMediaLabel, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(10, 50);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(245, 80);
            this.tableLayoutPanel1.TabIndex = 14;
            // 
            // lblMediaLabel
            // 
            this.lblMediaLabel.AutoSize = true;
            this.lblMediaLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblMediaLabel.Location = new System.Drawing.Point(0, 6);
            this.lblMediaLabel.Margin = new System.Windows.Forms.Padding(0, 6, 3, 6);
            this.lblMediaLabel.Name = "lblMediaLabel";
            this.lblMediaLabel.Size = new System.Drawing.Size(64, 13);
            this.lblMediaLabel.TabIndex = 8;
            this.lblMediaLabel.Text = "Media label:";
            // 
            // lblMethod
            // 
            this.lblMethod.AutoSize = true;
            this.lblMethod.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblMethod.Location = new System.Drawing.Point(0, 32);
            this.lblMethod.Margin = new System.Windows.Forms.Padding(0, 6, 3, 6);
            this.lblMethod.Name = "lblMethod";
            this.lblMethod.Size = new System.Drawing.Size(46, 13);
            this.lblMethod.TabIndex = 10;
            this.lblMethod.Text = "Method:";
            // 
            // txtMode
            // 
            this.txtMode.BackColor = System.Drawing.Color.White;
            this.txtMode.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMode.Cursor = System.Windows.Forms.Cursors.Default;
            this.txtMode.ForeColor = System.Drawing.Color.DimGray;
            this.txtMode.Location = new System.Drawing.Point(70, 58);
            this.txtMode.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.txtMode.Name = "txtMode";
            this.txtMode.ReadOnly = true;
            this.txtMode.Size = new System.Drawing.Size(160, 13);
            this.txtMode.TabIndex = 13;
            this.txtMode.TabStop = false;
            // 
            // lblMode
            // 
            this.lblMode.AutoSize = true;
            this.lblMode.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblMode.Location = new System.Drawing.Point(0, 58);
            this.lblMode.Margin = new System.Windows.Forms.Padding(0, 6, 3, 6);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new System.Drawing.Size(37, 13);
            this.lblMode.TabIndex = 12;
            this.lblMode.Text = "Mode:";
            // 
            // txtMethod
            // 
            this.txtMethod.BackColor = System.Drawing.Color.White;
            this.txtMethod.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMethod.Cursor = System.Windows.Forms.Cursors.Default;
            this.txtMethod.ForeColor = System.Drawing.Color.DimGray;
            this.txtMethod.Location = new System.Drawing.Point(70, 32);
            this.txtMethod.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.txtMethod.Name = "txtMethod";
            this.txtMethod.ReadOnly = true;
            this.txtMethod.Size = new System.Drawing.Size(160, 13);
            this.txtMethod.TabIndex = 11;
            this.txtMethod.TabStop = false;
            // 
            // txtMediaLabel
            // 
            this.txtMediaLabel.BackColor = System.Drawing.Color.White;
            this.txtMediaLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtMediaLabel.Cursor = System.Windows.Forms.Cursors.Default;
            this.txtMediaLabel.ForeColor = System.Drawing.Color.DimGray;
            this.txtMediaLabel.Location = new System.Drawing.Point(70, 6);
            this.txtMediaLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.txtMediaLabel.Name = "txtMediaLabel";
            this.txtMediaLabel.ReadOnly = true;
            this.txtMediaLabel.Size = new System.Drawing.Size(160, 13);
            this.txtMediaLabel.TabIndex = 9;
            this.txtMediaLabel.TabStop = false;
            // 
            // lblSchedule
            // 
            this.lblSchedule.AutoSize = true;
            this.lblSchedule.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSchedule.Location = new System.Drawing.Point(10, 10);
            this.lblSchedule.Margin = new System.Windows.Forms.Padding(3, 8, 3, 0);
            this.lblSchedule.Name = "lblSchedule";
            this.lblSchedule.Size = new System.Drawing.Size(141, 13);
            this.lblSchedule.TabIndex = 6;
            this.lblSchedule.Text = "Backup scheduled to run at:";
            // 
            // txtScheduledTime
            // 
            this.txtScheduledTime.BackColor = System.Drawing.Color.White;
            this.txtScheduledTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtScheduledTime.Cursor = System.Windows.Forms.Cursors.Default;
            this.txtScheduledTime.ForeColor = System.Drawing.Color.DimGray;
            this.txtScheduledTime.Location = new System.Drawing.Point(15, 30);
            this.txtScheduledTime.Name = "txtScheduledTime";
            this.txtScheduledTime.ReadOnly = true;
            this.txtScheduledTime.Size = new System.Drawing.Size(225, 13);
            this.txtScheduledTime.TabIndex = 7;
            this.txtScheduledTime.TabStop = false;
            // 
            // calDate
            // 
            this.calDate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(202)))));
            this.calDate.Dock = System.Windows.Forms.DockStyle.Left;
            this.calDate.FirstDayOfWeek = System.Windows.Forms.Day.Sunday;
            this.calDate.Location = new System.Drawing.Point(0, 0);
            this.calDate.MaxSelectionCount = 1;
            this.calDate.Name = "calDate";
            this.calDate.ShowToday = false;
            this.calDate.ShowTodayCircle = false;
            this.calDate.TabIndex = 5;
            this.calDate.DateChanged += new System.Windows.Forms.DateRangeEventHandler(this.calDate_DateChanged_1);
            // 
            // RunNowChooseDateCalendarControl
            // 
            this.Controls.Add(this.groupBox1);
            this.Name = "RunNowChooseDateCalendarControl";
            this.Size = new System.Drawing.Size(501, 200);
            this.Load += new System.EventHandler(this.RunNowChooseDateCalendarControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.dockingPanel.ResumeLayout(false);
            this.detailPanel.ResumeLayout(false);
            this.detailPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The designer wires DateChanged to this handler, so each date change refreshes the
        /// details and the bolded dates.
        /// </summary>
        private void calDate_DateChanged_1(object sender, DateRangeEventArgs e)
        {
            // Also runs when DisplaySelectedDateDetails(bool, bool) moves SelectionStart, so a
            // date found by the search is shown and the bolding is rebuilt.
            this.ResetCalendar();
        }

        private void ResetCalendar()
        {
            // Details come first, so the fields and ValidDateSelected reflect the new date before
            // the bolded dates are rebuilt.
            this.DisplaySelectedDateDetails();
            this.BoldReset();
        }

        private void RunNowChooseDateCalendarControl_Load(object sender, EventArgs e)
        {
            // Bolds dates first, then moves the selection back to the nearest earlier day with a
            // scheduled run.
            this.SetupCalendar();
            // Passing skipForwards as false makes the search go back at most 29 days; if no run is
            // found, the current date's details are shown, which leaves the fields empty.
            this.DisplaySelectedDateDetails(true, false);
        }

        /// <summary>
        /// Raised by the ValidDateSelected setter and by OnValidDateSelectedChanged.
        /// </summary>
        public event EventHandler ValidDateSelectedChanged;

        /// <summary>
        /// Public, so callers can raise the event themselves. It passes this control as sender with
        /// empty EventArgs, and does nothing when no handler is attached.
        /// </summary>
        public void OnValidDateSelectedChanged()
        {
            if (this.ValidDateSelectedChanged != null) {
                this.ValidDateSelectedChanged(this, new EventArgs());
            }
        }

        private void detailPanel_LocationChanged(object sender, EventArgs e)
        {
            // Resizes the control so it ends 10 pixels to the right of the detail panel whenever
            // that panel moves.
            this.Width = detailPanel.Right + 10;
        }
    }
}
