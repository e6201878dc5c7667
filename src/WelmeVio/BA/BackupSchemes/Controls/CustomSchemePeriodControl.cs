using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Scheduling.Controls;
using WelmeVio.Windows.Forms.BorderedPanels;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Common panel of the monthly, quarterly and yearly sections of a custom scheme: how the
    /// day is chosen (option), the months, the weeks and weekdays, a weekday, the days of the
    /// month, the backup name of named schemes and the disk pool of portable schemes. Each
    /// section loads and saves its own schedule options.
    /// </summary>
    public abstract class CustomSchemePeriodControl : FoldablePanel
    {
        [TargetedLocalizedSetting(new[] { "labelOption", "Text" })]
        static string lsLabelOptionText = "Run:";
        [TargetedLocalizedSetting(new[] { "labelMonths", "Text" })]
        static string lsLabelMonthsText = "Months:";
        [TargetedLocalizedSetting(new[] { "labelWeeks", "Text" })]
        static string lsLabelWeeksText = "Weeks:";
        [TargetedLocalizedSetting(new[] { "labelWeekdays", "Text" })]
        static string lsLabelWeekdaysText = "Weekdays:";
        [TargetedLocalizedSetting(new[] { "labelWeekday", "Text" })]
        static string lsLabelWeekdayText = "Weekday:";
        [TargetedLocalizedSetting(new[] { "labelDays", "Text" })]
        static string lsLabelDaysText = "Days:";
        [TargetedLocalizedSetting(new[] { "labelPool", "Text" })]
        static string lsLabelPoolText = "Pool (disks):";
        [TargetedLocalizedSetting(new[] { "labelBackupName", "Text" })]
        static string lsLabelBackupNameText = "Backup name:";
        [LocalizedSetting]
        static string lsLastDay = "Last";

        private CustomDailyScheme scheme;
        private readonly CustomDailyScheme.BackupType backupType;

        protected EnumPicker optionPicker;
        protected CheckedListBox monthsList;
        protected WeeksOfMonthCheckboxList weeksList;
        protected DaysOfWeekCheckboxList weekdaysList;
        protected DayOfWeekCombobox weekdayPicker;
        protected CheckedListBox daysList;
        protected NumericUpDown udDisks;
        private BackupNameControl backupNameControl1;
        private TableLayoutPanel tableLayoutPanel;
        private Label labelPool;
        private Label labelBackupName;

        protected CustomSchemePeriodControl(CustomDailyScheme.BackupType backupType, string[] monthNames)
        {
            this.backupType = backupType;
            InitializeComponent(monthNames);
            LocalizedSettings.LocalizeControl(this, typeof(CustomSchemePeriodControl));
            weekdaysList.LongItemsName = false;
            weekdaysList.SetRowsCalculateColumns(1);
        }

        public CustomDailyScheme Scheme
        {
            get { return scheme; }
            set
            {
                scheme = value;
                OnSchemeSet();
            }
        }

        /// <summary>The pool of the portable scheme this section edits.</summary>
        protected abstract int RotationPool { get; set; }

        /// <summary>True when the scheme has runs of this section's frequency.</summary>
        protected abstract bool SchemeScheduled { get; }

        /// <summary>Copies this section's schedule options into the controls.</summary>
        protected abstract void LoadSchedule();

        /// <summary>Writes the controls back into this section's schedule options.</summary>
        protected abstract void SaveSchedule();

        protected IPortableCustomScheme PortableScheme
        {
            get { return scheme as IPortableCustomScheme; }
        }

        public override void LoadMe()
        {
            if (scheme != null)
            {
                LoadSchedule();
                if (PortableScheme != null)
                    udDisks.Value = Math.Max(udDisks.Minimum, Math.Min(udDisks.Maximum, RotationPool));
            }
            base.LoadMe();
        }

        public override void SaveMe()
        {
            if (scheme != null)
            {
                SaveSchedule();
                if (PortableScheme != null)
                    RotationPool = Convert.ToInt32(udDisks.Value);
            }
            base.SaveMe();
        }

        protected static void SetChecks(CheckedListBox list, bool[] values)
        {
            for (int i = 0; i < list.Items.Count && i < values.Length; i++)
                list.SetItemChecked(i, values[i]);
        }

        protected static bool[] GetChecks(CheckedListBox list)
        {
            bool[] values = new bool[list.Items.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = list.GetItemChecked(i);
            return values;
        }

        private void OnSchemeSet()
        {
            SuspendLayout();

            bool named = scheme is INamedBackupCustomScheme;
            if (named)
                backupNameControl1.Init(scheme, backupType);
            backupNameControl1.Visible = named;
            labelBackupName.Visible = named;

            bool portable = PortableScheme != null;
            labelPool.Visible = portable;
            udDisks.Visible = portable;

            tableLayoutPanel.AutoSize = true;
            AutoadjustContentPanelHeight();
            tableLayoutPanel.AutoSize = false;

            ResumeLayout();

            // A section the scheme uses opens unfolded.
            if (scheme != null && SchemeScheduled)
                this.IsFolded = false;
        }

        private void changedHandler(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void AddRow(string labelName, string labelText, Control control)
        {
            Label label = new Label();
            label.Name = labelName;
            label.Text = labelText;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            control.Anchor = AnchorStyles.Left;
            int row = tableLayoutPanel.RowCount++;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel.Controls.Add(label, 0, row);
            tableLayoutPanel.Controls.Add(control, 1, row);
            if (labelName == "labelPool")
                labelPool = label;
            if (labelName == "labelBackupName")
                labelBackupName = label;
        }

        private static CheckedListBox CreateCheckedList(string name, string[] items, int columnWidth, int height)
        {
            CheckedListBox checkedList = new CheckedListBox();
            checkedList.Name = name;
            checkedList.CheckOnClick = true;
            checkedList.MultiColumn = true;
            checkedList.ColumnWidth = columnWidth;
            checkedList.Size = new Size(330, height);
            checkedList.Items.AddRange(items);
            return checkedList;
        }

        private void InitializeComponent(string[] monthNames)
        {
            string[] dayNames = new string[32];
            for (int i = 0; i < 31; i++)
                dayNames[i] = (i + 1).ToString();
            dayNames[31] = lsLastDay;

            this.tableLayoutPanel = new TableLayoutPanel();
            this.optionPicker = new EnumPicker();
            this.monthsList = CreateCheckedList("monthsList", monthNames, 80, 64);
            this.weeksList = new WeeksOfMonthCheckboxList();
            this.weekdaysList = new DaysOfWeekCheckboxList();
            this.weekdayPicker = new DayOfWeekCombobox();
            this.daysList = CreateCheckedList("daysList", dayNames, 40, 80);
            this.udDisks = new NumericUpDown();
            this.backupNameControl1 = new BackupNameControl();
            this.pnlContent.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel.ColumnCount = 2;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Dock = DockStyle.Top;
            this.tableLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 0;

            this.optionPicker.DropDownStyle = ComboBoxStyle.DropDownList;
            this.optionPicker.Name = "optionPicker";
            this.optionPicker.Size = new Size(250, 21);
            this.optionPicker.SelectedIndexChanged += new EventHandler(this.changedHandler);
            this.monthsList.ItemCheck += new ItemCheckEventHandler(this.changedHandler);
            this.weeksList.Name = "weeksList";
            this.weeksList.CheckChanged += new EventHandler(this.changedHandler);
            this.weekdaysList.Name = "weekdaysList";
            this.weekdaysList.CheckChanged += new EventHandler(this.changedHandler);
            this.weekdayPicker.DropDownStyle = ComboBoxStyle.DropDownList;
            this.weekdayPicker.Name = "weekdayPicker";
            this.weekdayPicker.SelectedIndexChanged += new EventHandler(this.changedHandler);
            this.daysList.ItemCheck += new ItemCheckEventHandler(this.changedHandler);
            this.udDisks.Minimum = 0;
            this.udDisks.Maximum = 99;
            this.udDisks.Name = "udDisks";
            this.udDisks.Size = new Size(50, 21);
            this.udDisks.ValueChanged += new EventHandler(this.changedHandler);
            this.backupNameControl1.Name = "backupNameControl1";

            AddRow("labelOption", lsLabelOptionText, this.optionPicker);
            AddRow("labelMonths", lsLabelMonthsText, this.monthsList);
            AddRow("labelWeeks", lsLabelWeeksText, this.weeksList);
            AddRow("labelWeekdays", lsLabelWeekdaysText, this.weekdaysList);
            AddRow("labelWeekday", lsLabelWeekdayText, this.weekdayPicker);
            AddRow("labelDays", lsLabelDaysText, this.daysList);
            AddRow("labelPool", lsLabelPoolText, this.udDisks);
            AddRow("labelBackupName", lsLabelBackupNameText, this.backupNameControl1);

            this.pnlContent.Controls.Add(this.tableLayoutPanel);
            this.Name = "CustomSchemePeriodControl";
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.pnlContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// The monthly section of a custom scheme.
    /// </summary>
    public class CustomSchemeMonthlyControl : CustomSchemePeriodControl
    {
        [TargetedLocalizedSetting("lblTitle", "Text")]
        public static string lsLblTitleText = "Monthly backups";

        public CustomSchemeMonthlyControl()
            : base(CustomDailyScheme.BackupType.Monthly, MonthNames())
        {
            this.TitleLabel.Text = lsLblTitleText;
        }

        private static string[] MonthNames()
        {
            string[] names = new string[12];
            for (int i = 0; i < 12; i++)
                names[i] = MonthsOfYear.Long.Get(i);
            return names;
        }

        protected override int RotationPool
        {
            get { return PortableScheme.MonthlyRotationPool; }
            set { PortableScheme.MonthlyRotationPool = value; }
        }

        protected override bool SchemeScheduled
        {
            get { return Scheme.MonthlySchedule.Scheduled; }
        }

        protected override void LoadSchedule()
        {
            SchOptMonthlySchedule s = Scheme.MonthlySchedule;
            optionPicker.SetEnumType(s.Options);
            SetChecks(monthsList, s.Months);
            weeksList.Value = s.Weeks;
            weekdaysList.Value = s.Weekdays;
            weekdayPicker.Value = s.SpecifiedWeekday;
            SetChecks(daysList, s.Days);
        }

        protected override void SaveSchedule()
        {
            SchOptMonthlySchedule s = Scheme.MonthlySchedule;
            s.Options = (SchOptMonthlySchedule.ScheduledOptions)optionPicker.SelectedEnum;
            s.Months = GetChecks(monthsList);
            s.Weeks = weeksList.Value;
            s.Weekdays = weekdaysList.Value;
            s.SpecifiedWeekday = weekdayPicker.Value;
            s.Days = GetChecks(daysList);
        }
    }

    /// <summary>
    /// The quarterly section of a custom scheme; its months are the months of each quarter.
    /// </summary>
    public class CustomSchemeQuarterlyControl : CustomSchemePeriodControl
    {
        [TargetedLocalizedSetting("lblTitle", "Text")]
        public static string lsLblTitleText = "Quarterly backups";

        [LocalizedSetting]
        private static string lsFirstMonth = "First month";
        [LocalizedSetting]
        private static string lsSecondMonth = "Second month";
        [LocalizedSetting]
        private static string lsThirdMonth = "Third month";

        public CustomSchemeQuarterlyControl()
            : base(CustomDailyScheme.BackupType.Quarterly, new string[] { lsFirstMonth, lsSecondMonth, lsThirdMonth })
        {
            this.TitleLabel.Text = lsLblTitleText;
        }

        protected override int RotationPool
        {
            get { return PortableScheme.QuarterlyRotationPool; }
            set { PortableScheme.QuarterlyRotationPool = value; }
        }

        protected override bool SchemeScheduled
        {
            get { return Scheme.QuarterlySchedule.Scheduled; }
        }

        protected override void LoadSchedule()
        {
            SchOptQuarterlySchedule s = Scheme.QuarterlySchedule;
            optionPicker.SetEnumType(s.Options);
            SetChecks(monthsList, s.Months);
            weeksList.Value = s.Weeks;
            weekdaysList.Value = s.Weekdays;
            weekdayPicker.Value = s.SpecifiedWeekday;
            SetChecks(daysList, s.Days);
        }

        protected override void SaveSchedule()
        {
            SchOptQuarterlySchedule s = Scheme.QuarterlySchedule;
            s.Options = (SchOptQuarterlySchedule.ScheduledOptions)optionPicker.SelectedEnum;
            s.Months = GetChecks(monthsList);
            s.Weeks = weeksList.Value;
            s.Weekdays = weekdaysList.Value;
            s.SpecifiedWeekday = weekdayPicker.Value;
            s.Days = GetChecks(daysList);
        }
    }

    /// <summary>
    /// The yearly section of a custom scheme (its ISO weeks are kept as they are).
    /// </summary>
    public class CustomSchemeYearlyControl : CustomSchemePeriodControl
    {
        [TargetedLocalizedSetting("lblTitle", "Text")]
        public static string lsLblTitleText = "Yearly backups";

        public CustomSchemeYearlyControl()
            : base(CustomDailyScheme.BackupType.Yearly, MonthNames())
        {
            this.TitleLabel.Text = lsLblTitleText;
        }

        private static string[] MonthNames()
        {
            string[] names = new string[12];
            for (int i = 0; i < 12; i++)
                names[i] = MonthsOfYear.Long.Get(i);
            return names;
        }

        protected override int RotationPool
        {
            get { return PortableScheme.YearlyRotationPool; }
            set { PortableScheme.YearlyRotationPool = value; }
        }

        protected override bool SchemeScheduled
        {
            get { return Scheme.YearlySchedule.Scheduled; }
        }

        protected override void LoadSchedule()
        {
            SchOptYearlySchedule s = Scheme.YearlySchedule;
            optionPicker.SetEnumType(s.Options);
            SetChecks(monthsList, s.Months);
            weeksList.Value = s.Weeks;
            weekdaysList.Value = s.Weekdays;
            weekdayPicker.Value = s.SpecifiedWeekday;
            SetChecks(daysList, s.Days);
        }

        protected override void SaveSchedule()
        {
            SchOptYearlySchedule s = Scheme.YearlySchedule;
            s.Options = (SchOptYearlySchedule.ScheduledOptions)optionPicker.SelectedEnum;
            s.Months = GetChecks(monthsList);
            s.Weeks = weeksList.Value;
            s.Weekdays = weekdaysList.Value;
            s.SpecifiedWeekday = weekdayPicker.Value;
            s.Days = GetChecks(daysList);
        }
    }
}
