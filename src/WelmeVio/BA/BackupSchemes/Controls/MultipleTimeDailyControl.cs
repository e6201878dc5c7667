/*
 * Edits a daily backup schedule in either a single-time mode (one time picker) or a multiple-times
 * mode (a label listing the times, plus a Change button that opens a dialog). All edits go to a
 * working copy, tempSchedule, while scheduleSetting keeps the caller's object: LoadMe copies
 * scheduleSetting into the working copy and redraws, and SaveMe copies it back. UpdateUI picks the
 * mode from the number of BackupTimes, fills the controls and resizes the layout twice, once at
 * once and once through a posted callback. Mode switches and dialog results change tempSchedule,
 * set HasChanged and may raise LogicalDayChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Windows.Forms.Components.SettingContainers;
using WelmeVio.SupportedApplications;
using WelmeVio.Text;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// TimeModeType reports MultipleTimesDaily even while the single-time row is shown.
    /// </summary>
    public class MultipleTimeDailyControl : AutosizingSettingContainer, ITimeControl, ISaveLoadableEndPoint
    {
        /// <summary>
        /// Raised after the time dialog closes with OK, and after switching to single-time mode. It
        /// carries tempSchedule.IsDayShifted and DayStart.
        /// </summary>
        public event EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;

        [TargetedLocalizedSetting("incrementalImageLinkLabel", "Text")]
        private static string lsIncrementalImageLinkLabelText = "Incremental imaging enabled...";
        [TargetedLocalizedSetting("incrementalImageLinkLabel", "LinkText")]
        private static string lsIncrementalImageLinkLabelLinkText = "enabled...";
        [TargetedLocalizedSetting("setButton", "Text")]
        private static string lsSetButtonText = "Change...";
        [TargetedLocalizedSetting("logicalDayShortDescLabel", "Text")]
        private static string lsLogicalDayShortDescLabelText = "on the scheduled day";
        /// <summary>
        /// The text of multipleTimeLabel is replaced by GetMultipleTimeString whenever UpdateUI
        /// runs in multiple-times mode.
        /// </summary>
        [IgnoreTargetedLocalizedSetting("multipleTimeLabel", "Text")]
        private static string lsMultipleTimeLabelText = "6AM, 12PM, 6PM";
        [TargetedLocalizedSetting("atLabel", "Text")]
        private static string lsAtLabelText = "at:";
        [TargetedLocalizedSetting("backupLabel", "Text")]
        private static string lsBackupLabelText = "Back up";
        /// <summary>
        /// Placed between times followed by a space. GetMultipleTimeString trims only this string's
        /// first character and spaces from the end of its result.
        /// </summary>
        [LocalizedSetting]
        private static string TIMES_SEPARATOR = ",";
        [LocalizedSetting]
        public static string ON_SCHEDULED_DAY = "on the scheduled day";
        [LocalizedSetting]
        public static string ON_FOLLOWING_DAY = "the following morning";
        /// <summary>
        /// UpdateUI picks this text or lsDISABLED from WbadminGlobalSettings.BackupType.
        /// </summary>
        [LocalizedSetting]
        private static string lsENABLED = "Incremental imaging is <l>enabled...</l>";
        [LocalizedSetting]
        private static string lsDISABLED = "Incremental imaging is <l>disabled...</l>";

        private LinkLabelWithLocalization incrementalImageLinkLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private EnumPicker enumPicker1;
        private Label atLabel;
        private DateTimePicker dateTimePicker1;
        private Label logicalDayShortDescLabel;
        private Button setButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label multipleTimeLabel;
        private Label backupLabel;
        private IContainer components = null;

        /// <summary>
        /// This is the working copy that every UI edit writes to. It is created here so that the
        /// parameterless constructor can set Time before any schedule is assigned.
        /// </summary>
        private SchOptDailySchedule tempSchedule = new SchOptDailySchedule();
        /// <summary>
        /// This is the object that SaveMe writes into and LoadMe reads from. It stays null after
        /// the parameterless constructor until Schedule is set, so it must be assigned before
        /// either call.
        /// </summary>
        private SchOptDailySchedule scheduleSetting;
        /// <summary>
        /// Set by SetMultipleTimeVisible and SetSingleTimeVisible. ConstrainMultipleTimeLabelWidth
        /// reserves label height only while it is true.
        /// </summary>
        private bool _isMultiTimeMode = false;

        /// <summary>
        /// These two fields remember the last multiple-times choice, so switching to single mode
        /// and back restores it. They are refreshed by LoadMe and by a dialog OK.
        /// </summary>
        private bool dayShiftActivatedForMultipleTimesSelection = true;
        private TimeSpan[] timesForMultipleTimeSelection = new TimeSpan[0];

        /// <summary>
        /// Loads the localized values into the static string fields before any instance localizes
        /// its controls with them.
        /// </summary>
        static MultipleTimeDailyControl()
        {
            LocalizedSettings.Load(typeof(MultipleTimeDailyControl));
        }

        #region constructor

        /// <summary>
        /// Starts with a time of zero on a new working schedule. Outside the designer, the mode
        /// list is filled from the TimeModeType enum.
        /// </summary>
        public MultipleTimeDailyControl()
        {
            this.InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(MultipleTimeDailyControl));

            this.InitDateTimePicker();
            this.Time = new TimeSpan();

            if (!InDesigner)
            {
                this.enumPicker1.SetEnumType(TimeModeType.SingleTimeDaily);
            }
        }

        /// <summary>
        /// Keeps the given object as the save target and builds the working copy from it. Nothing
        /// is drawn from the schedule until LoadMe or SetScheduleValues calls UpdateUI.
        /// </summary>
        public MultipleTimeDailyControl(SchOptDailySchedule schedule)
        {
            this.InitializeComponent();
            WelmeVio.Globalization.LocalizedSettings.LocalizeControl(this, typeof(MultipleTimeDailyControl));

            this.InitDateTimePicker();

            this.scheduleSetting = schedule;
            this.tempSchedule = new SchOptDailySchedule(schedule);

            if (!this.InDesigner)
            {
                this.enumPicker1.SetEnumType(TimeModeType.SingleTimeDaily);
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Reads and writes tempSchedule.BackupTime directly. It does not refresh the UI.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return this.tempSchedule.BackupTime;
            }
            set
            {
                this.tempSchedule.BackupTime = value;
            }
        }

        /// <summary>
        /// The getter returns the working copy, so unsaved edits are visible through it. The setter
        /// replaces the save target and copies its settings into the existing working copy without
        /// redrawing.
        /// </summary>
        public SchOptDailySchedule Schedule
        {
            get
            {
                return this.tempSchedule;
            }
            set
            {
                this.scheduleSetting = value;
                this.tempSchedule.CopySettingsFrom(value, true);
            }
        }

        public TimeModeType TimeModeType
        {
            get { return TimeModeType.MultipleTimesDaily; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Commits the working copy into the caller's schedule before the base class finishes the
        /// save.
        /// </summary>
        public override void SaveMe()
        {
            this.scheduleSetting.CopySettingsFrom(this.tempSchedule, true);
            base.SaveMe();
        }

        /// <summary>
        /// Discards unsaved edits and reseeds the remembered multiple-times values before UpdateUI.
        /// For example, if the loaded schedule has a single time, the remembered array has length
        /// 1, so a later switch to multiple-times mode falls back to DEFAULT_BACKUP_TIMES.
        /// </summary>
        public override void LoadMe()
        {
            this.tempSchedule.CopySettingsFrom(this.scheduleSetting, true);

            this.timesForMultipleTimeSelection = this.tempSchedule.BackupTimes;
            this.dayShiftActivatedForMultipleTimesSelection = this.tempSchedule.IsDayShifted;

            this.UpdateUI();

            base.LoadMe();
        }

        /// <summary>
        /// Copies into the working copy only. It leaves scheduleSetting and the remembered
        /// multiple-times values untouched.
        /// </summary>
        public void SetScheduleValues(SchOptDailySchedule schedule)
        {
            this.tempSchedule.CopySettingsFrom(schedule, true);
            this.UpdateUI();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Replaces the designer's Time format with the short time-only custom format.
        /// </summary>
        private void InitDateTimePicker()
        {
            this.dateTimePicker1.CustomFormat = DateTimeFormats.Formats.ShortTimeOnly;
            this.dateTimePicker1.Format = DateTimePickerFormat.Custom;
        }

        /// <summary>
        /// Before any work, the flow panel and label size limits are reset to 0,0, which means no
        /// limit, so a previous width constraint does not carry over.
        /// </summary>
        private void UpdateUI()
        {
            if (this.tempSchedule == null || this.tempSchedule.BackupTimes == null)
            {
                return;
            }

            tableLayoutPanel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.MaximumSize = new Size(0, 0);
            this.flowLayoutPanel1.MinimumSize = new Size(0, 0);
            this.multipleTimeLabel.MaximumSize = new Size(0, 0);

            // More than one time selects multiple-times mode. ConstrainMultipleTimeLabelWidth runs
            // before the text is set, to apply the column's width, and again after, to size the
            // height for the new text.
            if (this.tempSchedule.BackupTimes.Length > 1)
            {
                this.enumPicker1.SelectedEnum = TimeModeType.MultipleTimesDaily;
                this.SetMultipleTimeVisible(true);
                this.SetSingleTimeVisible(false);
                this.ConstrainMultipleTimeLabelWidth();
                this.multipleTimeLabel.Text = this.GetMultipleTimeString(this.tempSchedule.BackupTimes);
                this.ConstrainMultipleTimeLabelWidth();
                this.flowLayoutPanel1.PerformLayout();
            }
            else
            {
                this.enumPicker1.SelectedEnum = TimeModeType.SingleTimeDaily;
                this.SetMultipleTimeVisible(false);
                this.SetSingleTimeVisible(true);

                // Puts the stored time on today's date and clamps it to the picker's range.
                // Setting Value can raise ValueChanged, which writes the time of day back into
                // tempSchedule.
                DateTime time = DateTimeEx.Now.Date.Add(this.tempSchedule.BackupTime);
                if (time < this.dateTimePicker1.MinDate)
                {
                    this.dateTimePicker1.Value = this.dateTimePicker1.MinDate;
                }
                else if (time > this.dateTimePicker1.MaxDate)
                {
                    this.dateTimePicker1.Value = this.dateTimePicker1.MaxDate;
                }
                else
                {
                    this.dateTimePicker1.Value = time;
                }

                this.UpdateLogicalDayLabel();
            }

            if (WbadminGlobalSettings.BackupType == BackupType.incremental)
            {
                this.incrementalImageLinkLabel.Text = lsENABLED;
            }
            else
            {
                this.incrementalImageLinkLabel.Text = lsDISABLED;
            }

            // The layout is resumed before resizing so that the auto-resize measures the updated
            // controls. The deferred pass runs again once pending layout has settled the column
            // widths.
            flowLayoutPanel1.ResumeLayout(true);
            tableLayoutPanel1.ResumeLayout(true);
            this.DoAutoResize(true);
            this.OnAutoResize();
            this.ScheduleDeferredResize();
        }

        /// <summary>
        /// Column 4 holds flowLayoutPanel1, and the method acts only when that column is wider than
        /// 100 px. For example, a 300 px column with a 79 px button and no horizontal margin leaves
        /// 300 - 79 - 6 = 215 px for the label text. In multiple-times mode, the panel's minimum
        /// height becomes the wrapped label's preferred height plus its vertical margin, so that
        /// wrapped lines stay inside the row.
        /// </summary>
        private void ConstrainMultipleTimeLabelWidth()
        {
            int[] columnWidths = this.tableLayoutPanel1.GetColumnWidths();
            if (columnWidths.Length < 5)
            {
                return;
            }

            int maxWidth = columnWidths[4];
            if (maxWidth > 100)
            {
                this.flowLayoutPanel1.MaximumSize = new Size(maxWidth, 0);
                int buttonReserve = this.setButton.Width + this.setButton.Margin.Horizontal;
                int textMaxWidth = maxWidth - buttonReserve - 6;

                this.multipleTimeLabel.MaximumSize = new Size(textMaxWidth, 0);
                this.multipleTimeLabel.AutoSize = true;

                if (this._isMultiTimeMode && !string.IsNullOrEmpty(this.multipleTimeLabel.Text))
                {
                    Size pref = this.multipleTimeLabel.GetPreferredSize(new Size(textMaxWidth, 0));
                    int labelHeight = pref.Height + this.multipleTimeLabel.Margin.Vertical;

                    this.flowLayoutPanel1.MinimumSize = new Size(0, labelHeight);
                }
            }
        }

        /// <summary>
        /// Reads the picker's value rather than BackupTime, so a clamped value is described as
        /// shown.
        /// </summary>
        private void UpdateLogicalDayLabel()
        {
            if (this.tempSchedule.RequiresDayShift(this.dateTimePicker1.Value.TimeOfDay))
            {
                this.logicalDayShortDescLabel.Text = ON_FOLLOWING_DAY;
            }
            else
            {
                this.logicalDayShortDescLabel.Text = ON_SCHEDULED_DAY;
            }
        }

        /// <summary>
        /// BeginInvoke posts the work to the message loop, so it runs after the current layout
        /// completes. It needs a created handle, hence the guard.
        /// </summary>
        private void ScheduleDeferredResize()
        {
            if (IsHandleCreated && !IsDisposed)
            {
                this.BeginInvoke((Action)(() =>
                {
                    // Make sure the child flow has the desired max width and see it relayout text.
                    this.ConstrainMultipleTimeLabelWidth();
                    this.flowLayoutPanel1.PerformLayout();
                    this.tableLayoutPanel1.PerformLayout();
                    this.DoAutoResize(true);
                    this.OnAutoResize();
                }));
            }
        }

        /// <summary>
        /// Lists the times that need no day shift first and the shifted ones after, each group in
        /// input order. For example, with 06:00, 01:00 and 12:00, where only 01:00 is shifted, the
        /// order is 06:00, 12:00, 01:00. The trailing separator is trimmed, and an empty array
        /// gives an empty string.
        /// </summary>
        private string GetMultipleTimeString(TimeSpan[] times)
        {
            if (times == null)
            {
                return string.Empty;
            }

            StringBuilder s = new StringBuilder();
            StringBuilder sShifted = new StringBuilder();
            foreach (TimeSpan t in times)
            {
                if (this.tempSchedule.RequiresDayShift(t))
                {
                    sShifted.Append(TimeSpanFormatter.FormatTimeSpanShort(t));
                    sShifted.Append(TIMES_SEPARATOR + " ");
                }
                else
                {
                    s.Append(TimeSpanFormatter.FormatTimeSpanShort(t));
                    s.Append(TIMES_SEPARATOR + " ");
                }
            }
            s.Append(sShifted);

            return s.ToString().TrimEnd(new char[] { TIMES_SEPARATOR[0], ' ' });
        }

        /// <summary>
        /// The dialog receives the working copy itself, and after OK the results are read back from
        /// tempSchedule. On any other result, nothing here changes.
        /// </summary>
        private void OpenTimePicker()
        {
            if (this.InDesigner)
            {
                return;
            }

            using (MultipleTimePickerForm f = new MultipleTimePickerForm(this.tempSchedule))
            {
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    this.dayShiftActivatedForMultipleTimesSelection = this.tempSchedule.IsDayShifted;
                    this.timesForMultipleTimeSelection = this.tempSchedule.BackupTimes;

                    this.UpdateUI();

                    this.OnLogicalDayChanged(this.tempSchedule.IsDayShifted, this.tempSchedule.DayStart);
                    this.HasChanged = true;
                }
            }
        }

        /// <summary>
        /// Columns are restyled only when showing. Column 5, the day description, then takes the
        /// remaining width while column 4 autosizes. Callers hide one mode before showing the
        /// other, so the shown mode's column styles are the ones that remain.
        /// </summary>
        private void SetSingleTimeVisible(bool visible)
        {
            this.logicalDayShortDescLabel.Visible = this.dateTimePicker1.Visible = visible;

            if (visible)
            {
                this._isMultiTimeMode = false;
                this.tableLayoutPanel1.ColumnStyles[4] = new ColumnStyle();
                this.tableLayoutPanel1.ColumnStyles[5] = new ColumnStyle(SizeType.Percent, 100F);
            }
        }

        /// <summary>
        /// The link is shown only when the platform supports incremental imaging and multiple-times
        /// mode is on. Giving column 4 the remaining width lets ConstrainMultipleTimeLabelWidth
        /// read a usable width from it.
        /// </summary>
        private void SetMultipleTimeVisible(bool visible)
        {
            this.incrementalImageLinkLabel.Visible = WindowsInfo.Instance.IsIncrementalImagingSupported & visible;
            this.setButton.Visible = this.multipleTimeLabel.Visible = visible;
            if (visible)
            {
                this._isMultiTimeMode = true;
                this.tableLayoutPanel1.ColumnStyles[4] = new ColumnStyle(SizeType.Percent, 100F);
                this.tableLayoutPanel1.ColumnStyles[5] = new ColumnStyle();
            }
        }

        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 0 holds columns 0 to 5, and those indexes are used elsewhere: column 4 is the flow
        /// panel and column 5 is the day label. Row 1 holds the link label spanning all six
        /// columns.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.backupLabel = new Label();
            this.enumPicker1 = new EnumPicker();
            this.atLabel = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.dateTimePicker1 = new DateTimePicker();
            this.multipleTimeLabel = new Label();
            this.setButton = new Button();
            this.logicalDayShortDescLabel = new Label();
            this.incrementalImageLinkLabel = new LinkLabelWithLocalization();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 6;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.backupLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.enumPicker1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.atLabel, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.dateTimePicker1, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.logicalDayShortDescLabel, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.incrementalImageLinkLabel, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(570, 46);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.SizeChanged += new EventHandler(this.tableLayoutPanel1_SizeChanged);
            // 
            // backupLabel
            // 
            this.backupLabel.Anchor = AnchorStyles.Left;
            this.backupLabel.AutoSize = true;
            this.backupLabel.ForeColor = Color.Navy;
            this.backupLabel.Location = new Point(0, 7);
            this.backupLabel.Margin = new Padding(0, 4, 0, 0);
            this.backupLabel.Name = "backupLabel";
            this.backupLabel.Size = new Size(44, 13);
            this.backupLabel.TabIndex = 1;
            this.backupLabel.Text = "Back up";
            // 
            // enumPicker1
            // 
            this.enumPicker1.Anchor = AnchorStyles.Left;
            this.enumPicker1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.enumPicker1.FormattingEnabled = true;
            this.enumPicker1.Location = new Point(47, 1);
            this.enumPicker1.Margin = new Padding(3, 2, 0, 3);
            this.enumPicker1.Name = "enumPicker1";
            this.enumPicker1.Size = new Size(115, 21);
            this.enumPicker1.TabIndex = 0;
            this.enumPicker1.SelectedIndexChanged += new EventHandler(this.enumPicker1_SelectedIndexChanged);
            // 
            // atLabel
            // 
            this.atLabel.Anchor = AnchorStyles.Left;
            this.atLabel.AutoSize = true;
            this.atLabel.Location = new Point(165, 7);
            this.atLabel.Margin = new Padding(3, 4, 1, 0);
            this.atLabel.Name = "atLabel";
            this.atLabel.Size = new Size(21, 13);
            this.atLabel.TabIndex = 1;
            this.atLabel.Text = "at:";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.multipleTimeLabel);
            this.flowLayoutPanel1.Controls.Add(this.setButton);
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.Location = new Point(187, 0);
            this.flowLayoutPanel1.Margin = new Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(273, 25);
            this.flowLayoutPanel1.TabIndex = 2;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Anchor = AnchorStyles.Left;
            this.dateTimePicker1.Format = DateTimePickerFormat.Time;
            this.dateTimePicker1.Location = new Point(3, 2);
            this.dateTimePicker1.Margin = new Padding(3, 2, 3, 3);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.ShowUpDown = true;
            this.dateTimePicker1.Size = new Size(95, 21);
            this.dateTimePicker1.TabIndex = 3;
            this.dateTimePicker1.Value = new DateTime(2007, 3, 7, 22, 0, 0, 0);
            this.dateTimePicker1.ValueChanged += new EventHandler(this.dateTimePicker1_ValueChanged);
            // 
            // multipleTimeLabel
            // 
            this.multipleTimeLabel.Anchor = AnchorStyles.Left;
            this.multipleTimeLabel.AutoSize = true;
            this.multipleTimeLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.multipleTimeLabel.ForeColor = Color.Black;
            this.multipleTimeLabel.Location = new Point(101, 7);
            this.multipleTimeLabel.Margin = new Padding(0, 4, 3, 0);
            this.multipleTimeLabel.Name = "multipleTimeLabel";
            this.multipleTimeLabel.Size = new Size(88, 13);
            this.multipleTimeLabel.TabIndex = 2;
            this.multipleTimeLabel.Text = "6AM, 12PM, 6PM";
            this.multipleTimeLabel.Visible = false;
            // 
            // setButton
            // 
            this.setButton.Anchor = AnchorStyles.Left;
            this.setButton.AutoSize = true;
            this.setButton.BackColor = Color.FromArgb(0, 240, 240, 240);
            this.setButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.setButton.ForeColor = SystemColors.ControlText;
            this.setButton.Location = new Point(192, 1);
            this.setButton.Margin = new Padding(0, 2, 0, 3);
            this.setButton.MaximumSize = new Size(0, 21);
            this.setButton.Name = "setButton";
            this.setButton.Size = new Size(79, 21);
            this.setButton.TabIndex = 4;
            this.setButton.Text = "Change...";
            this.setButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.setButton.UseVisualStyleBackColor = true;
            this.setButton.Visible = false;
            this.setButton.Click += new EventHandler(this.setButton_Click);
            // 
            // logicalDayShortDescLabel
            // 
            this.logicalDayShortDescLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.logicalDayShortDescLabel.AutoSize = false;
            this.logicalDayShortDescLabel.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.logicalDayShortDescLabel.ForeColor = Color.Black;
            this.logicalDayShortDescLabel.Location = new Point(460, 7);
            this.logicalDayShortDescLabel.Margin = new Padding(0, 0, 0, 0);
            this.logicalDayShortDescLabel.Name = "logicalDayShortDescLabel";
            this.logicalDayShortDescLabel.Size = new Size(110, 26);
            this.logicalDayShortDescLabel.TabIndex = 2;
            this.logicalDayShortDescLabel.Text = "on the scheduled day";
            this.logicalDayShortDescLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.logicalDayShortDescLabel.Visible = false;
            // 
            // incrementalImageLinkLabel
            // 
            this.incrementalImageLinkLabel.Anchor = AnchorStyles.Left;
            this.incrementalImageLinkLabel.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.incrementalImageLinkLabel, 6);
            this.incrementalImageLinkLabel.LinkArea = new LinkArea(20, 10);
            this.incrementalImageLinkLabel.LinkText = "enabled...";
            this.incrementalImageLinkLabel.Location = new Point(15, 28);
            this.incrementalImageLinkLabel.Margin = new Padding(15, 3, 3, 0);
            this.incrementalImageLinkLabel.Name = "incrementalImageLinkLabel";
            this.incrementalImageLinkLabel.Size = new Size(160, 18);
            this.incrementalImageLinkLabel.TabIndex = 5;
            this.incrementalImageLinkLabel.TabStop = true;
            this.incrementalImageLinkLabel.Text = "Incremental imaging enabled...";
            this.incrementalImageLinkLabel.UseCompatibleTextRendering = true;
            this.incrementalImageLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.incrementalImageLinkLabel_LinkClicked);
            // 
            // MultipleTimeDailyControl
            // 
            this.AutoSize = true;
            this.BackColor = Color.White;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new Padding(0);
            this.Name = "MultipleTimeDailyControl";
            this.Size = new Size(570, 75);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region event handlers

        /// <summary>
        /// After the menu event is raised for the WindowsInfo target, UpdateUI redraws the enabled
        /// or disabled text from the current global backup type.
        /// </summary>
        private void incrementalImageLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.OnMenuItemClicked(this, new WelmeVio.Windows.Forms.Menus.MenuItemClickedEventArgs(MenuTargetType.WindowsInfo, string.Empty));
            this.UpdateUI();
        }

        private void setButton_Click(object sender, EventArgs e)
        {
            this.OpenTimePicker();
        }

        /// <summary>
        /// Switching to single mode replaces a multi-time list with DEFAULT_BACKUP_TIME, forces the
        /// day shift on and raises LogicalDayChanged. Switching to multiple mode keeps an existing
        /// list of two or more times. Otherwise it restores the remembered list, or uses the
        /// defaults when that list has fewer than two times. The multiple-times branch raises no
        /// event. HasChanged is set for every selection.
        /// </summary>
        private void enumPicker1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.InDesigner)
            {
                return;
            }

            switch ((TimeModeType)this.enumPicker1.SelectedEnum)
            {
                case TimeModeType.SingleTimeDaily:

                    this.SetMultipleTimeVisible(false);
                    this.SetSingleTimeVisible(true);

                    if (this.tempSchedule.BackupTimes.Length > 1)
                    {
                        this.tempSchedule.BackupTime = SchOptDailySchedule.DEFAULT_BACKUP_TIME;
                    }
                    this.tempSchedule.IsDayShifted = true;
                    this.UpdateUI();

                    this.OnLogicalDayChanged(this.tempSchedule.IsDayShifted, this.tempSchedule.DayStart);
                    break;

                case TimeModeType.MultipleTimesDaily:
                    this.SetSingleTimeVisible(false);
                    this.SetMultipleTimeVisible(true);

                    if (this.tempSchedule.BackupTimes.Length < 2)
                    {
                        if (this.timesForMultipleTimeSelection.Length < 2)
                        {
                            this.tempSchedule.BackupTimes = SchOptDailySchedule.DEFAULT_BACKUP_TIMES;
                            this.timesForMultipleTimeSelection = SchOptDailySchedule.DEFAULT_BACKUP_TIMES;
                            this.dayShiftActivatedForMultipleTimesSelection = true;
                        }
                        else
                        {
                            this.tempSchedule.BackupTimes = this.timesForMultipleTimeSelection;
                        }
                    }
                    this.tempSchedule.IsDayShifted = this.dayShiftActivatedForMultipleTimesSelection;
                    this.UpdateUI();
                    break;
            }

            this.HasChanged = true;
        }

        /// <summary>
        /// Stores only the time of day, and sets the day label with the same test that
        /// UpdateLogicalDayLabel uses.
        /// </summary>
        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            this.tempSchedule.BackupTime = this.dateTimePicker1.Value.TimeOfDay;

            if (this.tempSchedule.RequiresDayShift(this.dateTimePicker1.Value.TimeOfDay))
            {
                this.logicalDayShortDescLabel.Text = ON_FOLLOWING_DAY;
            }
            else
            {
                this.logicalDayShortDescLabel.Text = ON_SCHEDULED_DAY;
            }

            this.HasChanged = true;
        }

        /// <summary>
        /// Applies the width constraint at once, then posts a second pass that runs after the new
        /// column widths settle.
        /// </summary>
        private void tableLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            this.ConstrainMultipleTimeLabelWidth();
            this.DoAutoResize(true);
            this.ScheduleDeferredResize();
        }

        #endregion

        #region event fire methods

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnLogicalDayChanged(bool logicalDayApplied, TimeSpan logicalDayStart)
        {
            if (this.LogicalDayChanged != null)
            {
                this.LogicalDayChanged(this, new LogicalDayStartChangedEventArgs(logicalDayApplied, logicalDayStart));
            }
        }

        #endregion
    }
}
