/*
 * Lets the user choose the day for the monthly or yearly archive: the first or last scheduled
 * backup day, or the first or last occurrence of a weekday picked in a combo box. The constructor
 * sets the captions for the given frequency and binds a SchOptIndividualArchiveDay. LoadMe copies
 * that setting into the radio buttons and combo boxes, SaveMe copies the choice back, and each
 * edit sets HasChanged. A weekday combo box is enabled only while its own radio button is checked.
 */
#region using
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Data;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling.Controls;
using WelmeVio.BA.BackupSchemes;
#endregion using

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
    [SettingContext("Option section appearing for some schemes for portable destinations, allowing user to customise the monthly and yearly backups in the schedule", "JS_schd_arch.jpg")]
    public sealed class ArchiveDayControl : AutosizingSettingContainer, ISaveLoadableEndPoint
    {
        [LocalizedSetting()] static string lsMonthly_lblPerform = "Perform monthly archives on:";
        [LocalizedSetting()] static string lsMonthly_radFirstScheduled = "The first scheduled backup day of the month";
        [LocalizedSetting()] static string lsMonthly_radFirstSpecific = "The first specific day of the month:";
        [LocalizedSetting()] static string lsMonthly_radLastScheduled = "The last scheduled backup day of the month";
        [LocalizedSetting()] static string lsMonthly_radLastSpecific = "The last specific day of the month:";
        [LocalizedSetting()] static string lsYearly_lblPerform = "Perform yearly archives on:";
        [LocalizedSetting()] static string lsYearly_radFirstScheduled = "The first scheduled backup day of the year";
        [LocalizedSetting()] static string lsYearly_radFirstSpecific = "The first specific day of the year:";
        [LocalizedSetting()] static string lsYearly_radLastScheduled = "The last scheduled backup day of the year";
        [LocalizedSetting()] static string lsYearly_radLastSpecific = "The last specific day of the year:";

        static ArchiveDayControl() { LocalizedSettings.Load(typeof(ArchiveDayControl)); }
        /// <summary>
        /// The parameterless form builds a fresh setting and shows the monthly captions.
        /// </summary>
        public ArchiveDayControl() : this(new SchOptArchiveDay.SchOptIndividualArchiveDay(), FrequencyType.Monthly) { }
        public ArchiveDayControl(SchOptArchiveDay.SchOptIndividualArchiveDay setting, FrequencyType archiveType)
        {
            InitializeComponent();
            // Any other FrequencyType leaves the label and radio buttons with the designer's text,
            // and the designer sets none.
            if (archiveType == FrequencyType.Monthly)
            {
                lblPerform.Text = lsMonthly_lblPerform;
                radFirstScheduled.Text = lsMonthly_radFirstScheduled;
                radFirstSpecific.Text = lsMonthly_radFirstSpecific;
                radLastScheduled.Text = lsMonthly_radLastScheduled;
                radLastSpecific.Text = lsMonthly_radLastSpecific;
            }
            else if (archiveType == FrequencyType.Yearly)
            {
                lblPerform.Text = lsYearly_lblPerform;
                radFirstScheduled.Text = lsYearly_radFirstScheduled;
                radFirstSpecific.Text = lsYearly_radFirstSpecific;
                radLastScheduled.Text = lsYearly_radLastScheduled;
                radLastSpecific.Text = lsYearly_radLastSpecific;
            }
            this.setting = setting;
            // Needed because the designer checks radFirstSpecific before attaching
            // RadioCheckedChanged, so that handler never ran for the default state.
            UpdatedEnabledControls();
        }

        /// <summary>
        /// The bound setting, read by LoadMe and written by SaveMe; it is assigned only in the
        /// constructor.
        /// </summary>
        private SchOptArchiveDay.SchOptIndividualArchiveDay setting;

        public override void LoadMe()
        {
            // Checking a radio raises CheckedChanged, so RadioCheckedChanged also marks HasChanged
            // and updates which combo box is enabled. An ArchiveDay value not handled here leaves
            // the current radio checked.
            switch (setting.ArchiveDay)
            {
                case Scheduling.ArchiveDayEnum.FirstScheduled:
                    radFirstScheduled.Checked = true;
                    break;
                case Scheduling.ArchiveDayEnum.FirstSpecific:
                    radFirstSpecific.Checked = true;
                    break;
                case Scheduling.ArchiveDayEnum.LastScheduled:
                    radLastScheduled.Checked = true;
                    break;
                case Scheduling.ArchiveDayEnum.LastSpecific:
                    radLastSpecific.Checked = true;
                    break;
            }
            // Both combo boxes show the one stored weekday, because the setting keeps a single
            // ArchiveDayOfWeek for whichever specific option is active.
            cboFirst.Value = setting.ArchiveDayOfWeek;
            cboLast.Value = setting.ArchiveDayOfWeek;
            base.LoadMe();
        }

        public override void SaveMe()
        {
            // The radios share one container, so at most one of these checks matches.
            if (radFirstScheduled.Checked)
            {
                setting.ArchiveDay = Scheduling.ArchiveDayEnum.FirstScheduled;
            }

            if (radFirstSpecific.Checked)
            {
                setting.ArchiveDay = Scheduling.ArchiveDayEnum.FirstSpecific;
                // Only the specific options store a weekday, so choosing a scheduled option leaves
                // the previously stored ArchiveDayOfWeek as it was.
                setting.ArchiveDayOfWeek = cboFirst.Value;
            }

            if (radLastScheduled.Checked)
            {
                setting.ArchiveDay = Scheduling.ArchiveDayEnum.LastScheduled;
            }

            if (radLastSpecific.Checked)
            {
                setting.ArchiveDay = Scheduling.ArchiveDayEnum.LastSpecific;
                // The last-day choice takes its weekday from cboLast. The two combo boxes can
                // differ on screen, but only the one beside the checked radio is saved.
                setting.ArchiveDayOfWeek = cboLast.Value;
            }

            base.SaveMe();
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.Label lblPerform;
        private DayOfWeekCombobox cboLast;
        private DayOfWeekCombobox cboFirst;
        private System.Windows.Forms.RadioButton radLastScheduled;
        private System.Windows.Forms.RadioButton radLastSpecific;
        private System.Windows.Forms.RadioButton radFirstScheduled;
        private System.Windows.Forms.RadioButton radFirstSpecific;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPerform = new System.Windows.Forms.Label();
            this.cboLast = new DayOfWeekCombobox();
            this.cboFirst = new DayOfWeekCombobox();
            this.radLastScheduled = new System.Windows.Forms.RadioButton();
            this.radLastSpecific = new System.Windows.Forms.RadioButton();
            this.radFirstScheduled = new System.Windows.Forms.RadioButton();
            this.radFirstSpecific = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // lblPerform
            // 
            this.lblPerform.AutoSize = true;
            this.lblPerform.ForeColor = System.Drawing.Color.DarkBlue;
            this.lblPerform.Location = new System.Drawing.Point(0, 0);
            this.lblPerform.Name = "lblPerform";
            this.lblPerform.Size = new System.Drawing.Size(0, 13);
            this.lblPerform.TabIndex = 20;
            // 
            // cboLast
            // 
            this.cboLast.Location = new System.Drawing.Point(255, 60);
            this.cboLast.Name = "cboLast";
            this.cboLast.Size = new System.Drawing.Size(105, 21);
            this.cboLast.TabIndex = 5;
            this.cboLast.Value = System.DayOfWeek.Monday;
            this.cboLast.VisibleDays = new bool[] { true, true, true, true, true, true, true };
            this.cboLast.SelectedIndexChanged += new System.EventHandler(this.cboLast_SelectedIndexChanged);
            // 
            // cboFirst
            // 
            this.cboFirst.Location = new System.Drawing.Point(255, 14);
            this.cboFirst.Name = "cboFirst";
            this.cboFirst.Size = new System.Drawing.Size(105, 21);
            this.cboFirst.TabIndex = 2;
            this.cboFirst.Value = System.DayOfWeek.Monday;
            this.cboFirst.VisibleDays = new bool[] { true, true, true, true, true, true, true };
            this.cboFirst.SelectedIndexChanged += new System.EventHandler(this.cboFirst_SelectedIndexChanged);
            // 
            // radLastScheduled
            // 
            this.radLastScheduled.AutoSize = true;
            this.radLastScheduled.Location = new System.Drawing.Point(15, 87);
            this.radLastScheduled.Name = "radLastScheduled";
            this.radLastScheduled.Size = new System.Drawing.Size(14, 13);
            this.radLastScheduled.TabIndex = 6;
            this.radLastScheduled.UseVisualStyleBackColor = true;
            this.radLastScheduled.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
            // 
            // radLastSpecific
            // 
            this.radLastSpecific.AutoSize = true;
            this.radLastSpecific.Location = new System.Drawing.Point(15, 64);
            this.radLastSpecific.Name = "radLastSpecific";
            this.radLastSpecific.Size = new System.Drawing.Size(14, 13);
            this.radLastSpecific.TabIndex = 4;
            this.radLastSpecific.UseVisualStyleBackColor = true;
            this.radLastSpecific.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
            // 
            // radFirstScheduled
            // 
            this.radFirstScheduled.AutoSize = true;
            this.radFirstScheduled.Location = new System.Drawing.Point(15, 41);
            this.radFirstScheduled.Name = "radFirstScheduled";
            this.radFirstScheduled.Size = new System.Drawing.Size(14, 13);
            this.radFirstScheduled.TabIndex = 3;
            this.radFirstScheduled.UseVisualStyleBackColor = true;
            this.radFirstScheduled.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
            // 
            // radFirstSpecific
            // 
            this.radFirstSpecific.AutoSize = true;
            this.radFirstSpecific.Checked = true;
            this.radFirstSpecific.Location = new System.Drawing.Point(15, 18);
            this.radFirstSpecific.Name = "radFirstSpecific";
            this.radFirstSpecific.Size = new System.Drawing.Size(14, 13);
            this.radFirstSpecific.TabIndex = 1;
            this.radFirstSpecific.TabStop = true;
            this.radFirstSpecific.UseVisualStyleBackColor = true;
            this.radFirstSpecific.CheckedChanged += new System.EventHandler(this.RadioCheckedChanged);
            // 
            // ArchiveDayControl
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblPerform);
            this.Controls.Add(this.cboLast);
            this.Controls.Add(this.cboFirst);
            this.Controls.Add(this.radLastScheduled);
            this.Controls.Add(this.radLastSpecific);
            this.Controls.Add(this.radFirstScheduled);
            this.Controls.Add(this.radFirstSpecific);
            this.Name = "ArchiveDayControl";
            this.Size = new System.Drawing.Size(463, 118);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private void cboLast_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }

        private void cboFirst_SelectedIndexChanged(object sender, EventArgs e)
        {
            HasChanged = true;
        }
        private void UpdatedEnabledControls()
        {
            // Each combo box is editable only beside its own specific-day radio.
            cboFirst.Enabled = radFirstSpecific.Checked;
            cboLast.Enabled = radLastSpecific.Checked;
        }

        private void RadioCheckedChanged(object sender, EventArgs e)
        {
            // Runs for both the radio being unchecked and the one being checked, so one click can
            // set HasChanged twice.
            HasChanged = true;
            UpdatedEnabledControls();
        }
    }
}
