/*
 * Edits the weekly part of a CustomDailyScheme in a foldable panel: first- and second-week weekday
 * checkboxes and, for portable schemes, a disk pool size, a rotation mode and a rotation day.
 * Assigning Scheme shows or hides rows to match the interfaces the scheme implements and redoes
 * the layout. LoadMe then copies scheme values into the controls and SaveMe writes them back; both
 * act only when Scheme is set. Change handlers set HasChanged, and the checkbox and pool handlers
 * also refresh the title's boldness from Scheduled. Checking first-week days narrows the
 * rotation-day picker to those days.
 */
using WelmeVio.BA.BackupSchemes.Portable;
using WelmeVio.Globalization;
using WelmeVio.Scheduling.Controls;
using WelmeVio.Windows.Forms.BorderedPanels;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public class CustomSchemeWeeklyControl : FoldablePanel
    {
        public CustomSchemeWeeklyControl()
        {
            // InitializeComponent runs first so the controls named by the TargetedLocalizedSetting
            // fields exist when LocalizeControl is called.
            InitializeComponent();
            this.LocalizeControl(typeof(CustomSchemeWeeklyControl));

            // Overrides the designer's long day names with the compact form, laid out in a single
            // row.
            daysOfWeekCheckboxList.LongItemsName = false;
            daysOfWeekCheckboxList.SetRowsCalculateColumns(1);         
        }

        /// <summary>
        /// Chains to the default constructor, so the Scheme setter runs on fully built controls and
        /// can toggle their visibility.
        /// </summary>
        public CustomSchemeWeeklyControl(CustomDailyScheme s)
            : this() 
        {
            this.Scheme = s;
        }

        /// <summary>
        /// Public, unlike the other label strings; its default matches the text the designer gives
        /// lblTitle.
        /// </summary>
        [TargetedLocalizedSetting("lblTitle", "Text")]
        public static string lsLblTitleText = "Weekly backups";

        #region properties
        /// <summary>
        /// Null until assigned; every reader either checks for null or type-tests it, and a type
        /// test is false for null.
        /// </summary>
        private CustomDailyScheme scheme;
        public CustomDailyScheme Scheme
        {
            get { return scheme; }
            // Setting the scheme, null included, immediately refreshes which rows are visible and
            // the layout. It does not load values; LoadMe does that.
            set 
            {
                scheme = value;
                OnSchemeSet();
            }
        }

        /// <summary>
        /// Computed from the controls rather than from the scheme, so it reflects unsaved edits;
        /// DisplayTitle reads it to choose the title weight.
        /// </summary>
        public bool Scheduled
        {
            get
            {
                // A portable scheme with no disks in its pool counts as unscheduled even when
                // weekdays are checked, so the title stays regular.
                if (Scheme is IPortableCustomScheme && udDisks.Value < 1)
                {
                    return false;
                }

                // Either week's list is enough to count as scheduled.
                if (this.daysOfWeekCheckboxList.Value.Where(i => i).Count() > 0
                    || this.daysOfSecondWeekCheckboxList.Value.Where(i => i).Count() > 0)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region control behavior

        /// <summary>
        /// Default English texts, each tied by its attribute to the designer control of that name.
        /// </summary>
        [TargetedLocalizedSetting("labelWeeklyPool", "Text")]
        private static string lsLabelWeeklyPoolText = "Weekly pool:";

        [TargetedLocalizedSetting("labelSecondWeek", "Text")]
        private static string lsLabelSecondWeekText = "Second week:";

        [TargetedLocalizedSetting("labelWeekdays", "Text")]
        private static string lsLabelWeekdaysText = "Weekdays:";

        [TargetedLocalizedSetting("radioRotateFortnightly", "Text")]
        private static string lsRadioRotateFortnightlyText = "fortnightly";

        [TargetedLocalizedSetting("radioRotateAfterEachBackup", "Text")]
        private static string lsRadioRotateAfterEachBackupText = "after each backup";

        [TargetedLocalizedSetting("radioRotateOnceWeek", "Text")]
        private static string lsRadioRotateOnceWeekText = "once a week on:";

        [TargetedLocalizedSetting("labelDisksRotation", "Text")]
        private static string lsLabelDisksRotationText = "Rotate media:";

        [TargetedLocalizedSetting("labelDisks", "Text")]
        private static string lsLabelDisksText = "disk(s)";

        [TargetedLocalizedSetting("labelBackupName", "Text")]
        private static string lsLabelBackupNameText = "Backup name:";

        /// <summary>
        /// Copies the scheme into the controls. With a null Scheme, only the base load runs.
        /// </summary>
        public override void LoadMe()
        {
            if (this.Scheme != null)
            {
                this.daysOfWeekCheckboxList.Value = this.Scheme.WeeklySchedule.Weekdays;
                this.daysOfSecondWeekCheckboxList.Value = this.Scheme.WeeklySchedule.SecondWeekdays;

                var portableScheme = this.Scheme as IPortableCustomScheme;
                if (portableScheme != null)
                {
                    // NumericUpDown throws ArgumentOutOfRangeException when Value is set outside
                    // Minimum..Maximum; the designer leaves the default range of 0 to 100, with 2
                    // as the start value.
                    this.udDisks.Value = portableScheme.WeeklyRotationPool;
                    RotationOptions options = portableScheme.WeeklyRotationOptions;
                    // Only OnSpecifiedWeekday selects the weekday radio. Every other option shows
                    // as "after each backup", so SaveMe writes such a scheme back as
                    // AfterEveryBackup.
                    switch (options)
                    {
                        case RotationOptions.OnSpecifiedWeekday:
                            {
                                this.radioRotateOnceWeek.Checked = true;
                                break;
                            }
                        default:
                            {
                                this.radioRotateAfterEachBackup.Checked = true;
                                break;
                            }
                    }

                    // The rotation day is loaded whatever the option, so it is kept when the user
                    // switches options.
                    rotationDay.Value = portableScheme.WeeklyRotationDay;
                }
            }
            // Runs after the copy whether or not Scheme is set.
            base.LoadMe();
        }

        /// <summary>
        /// Writes the controls back into the scheme, the reverse of LoadMe. A non-portable scheme
        /// only gets its weekdays.
        /// </summary>
        public override void SaveMe()
        {

            if (this.Scheme != null)
            {
                this.Scheme.WeeklySchedule.Weekdays = this.daysOfWeekCheckboxList.Value;
                this.Scheme.WeeklySchedule.SecondWeekdays = this.daysOfSecondWeekCheckboxList.Value;

                var portableScheme = this.Scheme as IPortableCustomScheme;
                if (portableScheme != null)
                {
                    // Convert.ToInt32 rounds the decimal to the nearest whole number rather than
                    // truncating it.
                    portableScheme.WeeklyRotationPool = Convert.ToInt32(this.udDisks.Value);
                    // Anything other than the once-a-week radio, including no radio checked, is
                    // saved as AfterEveryBackup.
                    if (radioRotateOnceWeek.Checked)
                    {
                        portableScheme.WeeklyRotationOptions = RotationOptions.OnSpecifiedWeekday;
                    }
                    else
                    {
                        portableScheme.WeeklyRotationOptions = RotationOptions.AfterEveryBackup;
                    }

                    // The day is stored even when rotation follows each backup.
                    portableScheme.WeeklyRotationDay = rotationDay.Value;
                }
            }

            base.SaveMe();
        }

        private void daysOfWeekCheckboxList_CheckChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            DisplayTitle();
            // Only the first-week list drives the rotation-day choices, so the second-week handler
            // leaves them alone.
            UpdateRotationOptions();
        }

        private void daysOfSecondWeekCheckboxList_CheckChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            DisplayTitle();
        }

        /// <summary>
        /// The pool count affects Scheduled only for portable schemes, but the title is refreshed
        /// for any scheme.
        /// </summary>
        private void udDisks_ValueChanged(object sender, EventArgs e)
        {
            HasChanged = true;
            DisplayTitle();
        }

        /// <summary>
        /// The three rotation radios share this handler.
        /// </summary>
        private void radioRotateOnceWeek_CheckedChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// Only marks a change; SaveMe reads the chosen day back from rotationDay.Value.
        /// </summary>
        private void rotationDay_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        /// <summary>
        /// A new Font is built only when the bold state actually flips, so repeated check events do
        /// not keep replacing the title font.
        /// </summary>
        private void DisplayTitle()
        {
            bool bold = this.TitleLabel.Font.Bold;
            bool newBold = this.Scheduled;

            if (bold != newBold)
            {
                // The Font(Font, FontStyle) constructor keeps the family and size and swaps only
                // the style. For example, checking Monday on an empty list makes Scheduled true
                // and the title bold; unchecking it makes the title regular again.
                this.TitleLabel.Font = new Font(this.TitleLabel.Font, newBold ? FontStyle.Bold : FontStyle.Regular);
            }
        }

        private void OnSchemeSet()
        {
            // Suspending layout lets the batch of visibility changes below be laid out once when
            // ResumeLayout runs.
            this.SuspendLayout();

            // The name row appears only for schemes that carry a backup name. Init runs only in
            // that case, since it needs such a scheme.
            bool defined = this.Scheme is INamedBackupCustomScheme;
            if (defined)
            {   
                // The Weekly backup type is passed so the name control works on the weekly backup
                // of the scheme.
                backupNameControl1.Init(this.Scheme, CustomDailyScheme.BackupType.Weekly);
            }
            backupNameControl1.Visible = defined;
            this.labelBackupName.Visible = defined;

            // The disk pool and rotation controls apply only to portable schemes. A null Scheme
            // hides both the name row and these controls.
            var portableScheme = this.Scheme as IPortableCustomScheme;
            defined = portableScheme != null;

            this.labelWeeklyPool.Visible = defined;
            this.udDisks.Visible = defined;

            this.labelDisks.Visible = defined;
            this.labelDisksRotation.Visible = defined;
            this.panelRotationOptions.Visible = defined;
            this.rotationDay.Visible = defined;

            // AutoSize is switched on just long enough for the content panel to take the table's
            // natural height after the visibility changes, then off again so the table keeps that
            // size afterwards.
            this.tableLayoutPanel.AutoSize = true;
            AutoadjustContentPanelHeight();
            this.tableLayoutPanel.AutoSize = false;

            this.ResumeLayout();

            // Unfolding happens after layout resumes, so a scheme with a weekly schedule opens
            // expanded. Other schemes keep their fold state.
            if (this.Scheme != null && this.Scheme.WeeklySchedule.Scheduled)
            {
                this.IsFolded = false;
            }
        }

        /// <summary>
        /// Points the rotation-day picker at the first-week days only. The loop leaves the last
        /// checked day selected: with Mon and Thu checked, Thursday ends up chosen. With no day
        /// checked, the previous Value stays as it was.
        /// </summary>
        private void UpdateRotationOptions()
        {
            rotationDay.VisibleDays = this.daysOfWeekCheckboxList.Value;
            // Indices 0 to 6 are cast straight to DayOfWeek, so index 0 is Sunday; with Sunday and
            // Saturday checked, Saturday ends up selected.
            for (int i = 0; i < 7; i++)
            {
                if (rotationDay.VisibleDays[i])
                {
                    rotationDay.Value = (DayOfWeek)i;                    
                }
            }
        }
        #endregion

        #region Designer
        /// <summary>
        /// Designer-created controls; their names match the TargetedLocalizedSetting targets and
        /// the handlers wired in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Label labelDisks;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Label labelBackupName;
        private WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList daysOfWeekCheckboxList;
        private System.Windows.Forms.Label labelWeeklyPool;
        private BackupNameControl backupNameControl1;
        private System.Windows.Forms.NumericUpDown udDisks;
        private System.Windows.Forms.Label labelDisksRotation;
        private WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList daysOfSecondWeekCheckboxList;
        private System.Windows.Forms.RadioButton radioRotateOnceWeek;
        private System.Windows.Forms.RadioButton radioRotateAfterEachBackup;
        private System.Windows.Forms.RadioButton radioRotateFortnightly;
        private System.Windows.Forms.Label labelWeekdays;
        private System.Windows.Forms.Label labelSecondWeek;
        private System.Windows.Forms.Panel panelRotationOptions;
        private WelmeVio.Scheduling.Controls.DayOfWeekCombobox rotationDay;
        /// <summary>
        /// InitializeComponent does not assign it, so it stays null and Dispose passes straight to
        /// base.Dispose.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Standard dispose pattern: components is released only on an explicit Dispose, where
        /// disposing is true, and the base always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a five-column, five-row table inside pnlContent. Row 0 holds the weekdays, row 1
        /// holds the second week (zero height, with its label and list hidden), row 2 the backup
        /// name, row 3 the disk pool, and row 4 the rotation radios at column 1 with the day picker
        /// at column 3. The three radios share one CheckedChanged handler, and the fortnightly
        /// radio starts hidden. The backup name control starts disabled and udDisks starts at 2.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.udDisks = new System.Windows.Forms.NumericUpDown();
            this.labelDisks = new System.Windows.Forms.Label();
            this.labelBackupName = new System.Windows.Forms.Label();
            this.daysOfWeekCheckboxList = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
            this.labelWeeklyPool = new System.Windows.Forms.Label();
            this.backupNameControl1 = new WelmeVio.BA.BackupSchemes.Controls.BackupNameControl();
            this.labelWeekdays = new System.Windows.Forms.Label();
            this.panelRotationOptions = new System.Windows.Forms.Panel();
            this.radioRotateOnceWeek = new System.Windows.Forms.RadioButton();
            this.radioRotateAfterEachBackup = new System.Windows.Forms.RadioButton();
            this.radioRotateFortnightly = new System.Windows.Forms.RadioButton();
            this.labelSecondWeek = new System.Windows.Forms.Label();
            this.daysOfSecondWeekCheckboxList = new WelmeVio.Scheduling.Controls.DaysOfWeekCheckboxList();
            this.labelDisksRotation = new System.Windows.Forms.Label();
            this.rotationDay = new WelmeVio.Scheduling.Controls.DayOfWeekCombobox();
            this.pnlContent.SuspendLayout();
            this.pnlTitle.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDisks)).BeginInit();
            this.panelRotationOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Size = new System.Drawing.Size(84, 13);
            this.lblTitle.Text = "Weekly backups";
            // 
            // chkFold
            // 
            this.chkFold.FlatAppearance.BorderSize = 0;
            this.chkFold.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.chkFold.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.chkFold.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            // 
            // pnlContent
            // 
            this.pnlContent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.pnlContent.Controls.Add(this.tableLayoutPanel);
            this.pnlContent.Size = new System.Drawing.Size(421, 252);
            // 
            // pnlTitle
            // 
            this.pnlTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.pnlTitle.Size = new System.Drawing.Size(421, 24);
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 5;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel.Controls.Add(this.udDisks, 1, 3);
            this.tableLayoutPanel.Controls.Add(this.labelDisks, 2, 3);
            this.tableLayoutPanel.Controls.Add(this.labelBackupName, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.daysOfWeekCheckboxList, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.labelWeeklyPool, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.backupNameControl1, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.labelWeekdays, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.panelRotationOptions, 1, 4);
            this.tableLayoutPanel.Controls.Add(this.labelSecondWeek, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.daysOfSecondWeekCheckboxList, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.labelDisksRotation, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.rotationDay, 3, 4);
            this.tableLayoutPanel.Location = new System.Drawing.Point(23, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 5;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 0F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.Size = new System.Drawing.Size(397, 249);
            this.tableLayoutPanel.TabIndex = 6;
            // 
            // udDisks
            // 
            this.udDisks.Location = new System.Drawing.Point(80, 184);
            this.udDisks.Margin = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.udDisks.Name = "udDisks";
            this.udDisks.Size = new System.Drawing.Size(41, 21);
            this.udDisks.TabIndex = 31;
            this.udDisks.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.udDisks.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.udDisks.ValueChanged += new System.EventHandler(this.udDisks_ValueChanged);
            // 
            // labelDisks
            // 
            this.labelDisks.AutoSize = true;
            this.labelDisks.Location = new System.Drawing.Point(124, 187);
            this.labelDisks.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.labelDisks.Name = "labelDisks";
            this.labelDisks.Size = new System.Drawing.Size(38, 13);
            this.labelDisks.TabIndex = 32;
            this.labelDisks.Text = "disk(s)";
            // 
            // labelBackupName
            // 
            this.labelBackupName.AutoSize = true;
            this.labelBackupName.Location = new System.Drawing.Point(3, 146);
            this.labelBackupName.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.labelBackupName.Name = "labelBackupName";
            this.labelBackupName.Size = new System.Drawing.Size(74, 13);
            this.labelBackupName.TabIndex = 20;
            this.labelBackupName.Text = "Backup name:";
            // 
            // daysOfWeekCheckboxList
            // 
            this.daysOfWeekCheckboxList.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList.AllowCheckItems = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfWeekCheckboxList.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan(this.daysOfWeekCheckboxList, 4);
            this.daysOfWeekCheckboxList.Location = new System.Drawing.Point(80, 0);
            this.daysOfWeekCheckboxList.LongItemsName = true;
            this.daysOfWeekCheckboxList.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.daysOfWeekCheckboxList.Name = "daysOfWeekCheckboxList";
            this.daysOfWeekCheckboxList.Size = new System.Drawing.Size(86, 140);
            this.daysOfWeekCheckboxList.TabIndex = 11;
            this.daysOfWeekCheckboxList.Value = new bool[7];
            this.daysOfWeekCheckboxList.CheckChanged += new System.EventHandler(this.daysOfWeekCheckboxList_CheckChanged);
            // 
            // labelWeeklyPool
            // 
            this.labelWeeklyPool.AutoSize = true;
            this.labelWeeklyPool.Location = new System.Drawing.Point(3, 187);
            this.labelWeeklyPool.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this.labelWeeklyPool.Name = "labelWeeklyPool";
            this.labelWeeklyPool.Size = new System.Drawing.Size(69, 13);
            this.labelWeeklyPool.TabIndex = 30;
            this.labelWeeklyPool.Text = "Weekly pool:";
            // 
            // backupNameControl1
            // 
            this.backupNameControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tableLayoutPanel.SetColumnSpan(this.backupNameControl1, 4);
            this.backupNameControl1.Enabled = false;
            this.backupNameControl1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.backupNameControl1.Location = new System.Drawing.Point(80, 143);
            this.backupNameControl1.Margin = new System.Windows.Forms.Padding(0, 0, 3, 4);
            this.backupNameControl1.Name = "backupNameControl1";
            this.backupNameControl1.ScrollLocked = false;
            this.backupNameControl1.Size = new System.Drawing.Size(314, 37);
            this.backupNameControl1.TabIndex = 21;
            // 
            // labelWeekdays
            // 
            this.labelWeekdays.AutoSize = true;
            this.labelWeekdays.Location = new System.Drawing.Point(3, 0);
            this.labelWeekdays.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.labelWeekdays.Name = "labelWeekdays";
            this.labelWeekdays.Size = new System.Drawing.Size(61, 13);
            this.labelWeekdays.TabIndex = 34;
            this.labelWeekdays.Text = "Weekdays:";
            // 
            // panelRotationOptions
            // 
            this.panelRotationOptions.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan(this.panelRotationOptions, 2);
            this.panelRotationOptions.Controls.Add(this.radioRotateOnceWeek);
            this.panelRotationOptions.Controls.Add(this.radioRotateAfterEachBackup);
            this.panelRotationOptions.Controls.Add(this.radioRotateFortnightly);
            this.panelRotationOptions.Location = new System.Drawing.Point(80, 208);
            this.panelRotationOptions.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.panelRotationOptions.Name = "panelRotationOptions";
            this.panelRotationOptions.Size = new System.Drawing.Size(113, 36);
            this.panelRotationOptions.TabIndex = 35;
            // 
            // radioRotateOnceWeek
            // 
            this.radioRotateOnceWeek.AutoSize = true;
            this.radioRotateOnceWeek.Location = new System.Drawing.Point(1, 19);
            this.radioRotateOnceWeek.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.radioRotateOnceWeek.Name = "radioRotateOnceWeek";
            this.radioRotateOnceWeek.Size = new System.Drawing.Size(104, 17);
            this.radioRotateOnceWeek.TabIndex = 20;
            this.radioRotateOnceWeek.TabStop = true;
            this.radioRotateOnceWeek.Text = "once a week on:";
            this.radioRotateOnceWeek.UseVisualStyleBackColor = true;
            this.radioRotateOnceWeek.CheckedChanged += new System.EventHandler(this.radioRotateOnceWeek_CheckedChanged);
            // 
            // radioRotateAfterEachBackup
            // 
            this.radioRotateAfterEachBackup.AutoSize = true;
            this.radioRotateAfterEachBackup.Location = new System.Drawing.Point(1, 0);
            this.radioRotateAfterEachBackup.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.radioRotateAfterEachBackup.Name = "radioRotateAfterEachBackup";
            this.radioRotateAfterEachBackup.Size = new System.Drawing.Size(112, 17);
            this.radioRotateAfterEachBackup.TabIndex = 10;
            this.radioRotateAfterEachBackup.TabStop = true;
            this.radioRotateAfterEachBackup.Text = "after each backup";
            this.radioRotateAfterEachBackup.UseVisualStyleBackColor = true;
            this.radioRotateAfterEachBackup.CheckedChanged += new System.EventHandler(this.radioRotateOnceWeek_CheckedChanged);
            // 
            // radioRotateFortnightly
            // 
            this.radioRotateFortnightly.AutoSize = true;
            this.radioRotateFortnightly.Location = new System.Drawing.Point(1, 7);
            this.radioRotateFortnightly.Margin = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.radioRotateFortnightly.Name = "radioRotateFortnightly";
            this.radioRotateFortnightly.Size = new System.Drawing.Size(75, 17);
            this.radioRotateFortnightly.TabIndex = 2;
            this.radioRotateFortnightly.TabStop = true;
            this.radioRotateFortnightly.Text = "fortnightly";
            this.radioRotateFortnightly.UseVisualStyleBackColor = true;
            this.radioRotateFortnightly.Visible = false;
            this.radioRotateFortnightly.CheckedChanged += new System.EventHandler(this.radioRotateOnceWeek_CheckedChanged);
            // 
            // labelSecondWeek
            // 
            this.labelSecondWeek.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSecondWeek.AutoSize = true;
            this.labelSecondWeek.Location = new System.Drawing.Point(3, 143);
            this.labelSecondWeek.Name = "labelSecondWeek";
            this.labelSecondWeek.Size = new System.Drawing.Size(74, 1);
            this.labelSecondWeek.TabIndex = 35;
            this.labelSecondWeek.Text = "Second week:";
            this.labelSecondWeek.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.labelSecondWeek.Visible = false;
            // 
            // daysOfSecondWeekCheckboxList
            // 
            this.daysOfSecondWeekCheckboxList.AllowCheckDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfSecondWeekCheckboxList.AllowCheckItems = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.daysOfSecondWeekCheckboxList.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan(this.daysOfSecondWeekCheckboxList, 4);
            this.daysOfSecondWeekCheckboxList.ColumnWidth = 45;
            this.daysOfSecondWeekCheckboxList.Location = new System.Drawing.Point(81, 143);
            this.daysOfSecondWeekCheckboxList.LongItemsName = true;
            this.daysOfSecondWeekCheckboxList.Margin = new System.Windows.Forms.Padding(1, 0, 3, 3);
            this.daysOfSecondWeekCheckboxList.Name = "daysOfSecondWeekCheckboxList";
            this.daysOfSecondWeekCheckboxList.RowHeight = 20;
            this.daysOfSecondWeekCheckboxList.Size = new System.Drawing.Size(86, 1);
            this.daysOfSecondWeekCheckboxList.TabIndex = 13;
            this.daysOfSecondWeekCheckboxList.Value = new bool[7];
            this.daysOfSecondWeekCheckboxList.Visible = false;
            this.daysOfSecondWeekCheckboxList.CheckChanged += new System.EventHandler(this.daysOfSecondWeekCheckboxList_CheckChanged);
            // 
            // labelDisksRotation
            // 
            this.labelDisksRotation.AutoSize = true;
            this.labelDisksRotation.Location = new System.Drawing.Point(0, 211);
            this.labelDisksRotation.Margin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.labelDisksRotation.Name = "labelDisksRotation";
            this.labelDisksRotation.Size = new System.Drawing.Size(75, 13);
            this.labelDisksRotation.TabIndex = 32;
            this.labelDisksRotation.Text = "Rotate media:";
            this.labelDisksRotation.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // rotationDay
            // 
            this.tableLayoutPanel.SetColumnSpan(this.rotationDay, 2);
            this.rotationDay.Location = new System.Drawing.Point(199, 225);
            this.rotationDay.Margin = new System.Windows.Forms.Padding(3, 17, 3, 3);
            this.rotationDay.Name = "rotationDay";
            this.rotationDay.Size = new System.Drawing.Size(128, 21);
            this.rotationDay.TabIndex = 40;
            this.rotationDay.VisibleDays = new bool[] {
        true,
        true,
        true,
        true,
        true,
        true,
        true};
            this.rotationDay.SelectedIndexChanged += new System.EventHandler(this.rotationDay_SelectedIndexChanged);
            // 
            // CustomSchemeWeeklyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "CustomSchemeWeeklyControl";
            this.Size = new System.Drawing.Size(421, 276);
            this.pnlContent.ResumeLayout(false);
            this.pnlContent.PerformLayout();
            this.pnlTitle.ResumeLayout(false);
            this.pnlTitle.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.udDisks)).EndInit();
            this.panelRotationOptions.ResumeLayout(false);
            this.panelRotationOptions.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
