using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using WelmeVio.Globalization;
using WelmeVio.Text;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    /// <summary>
    /// Container to add add-ons around an ITimeControl, for showing in BackupSchemeCreationWizard
    /// </summary>
    public class TimeControlWizardContainer : AutosizingSettingContainer, ITimeControl
    {
        private ITimeControl timeControl;
        private Label logicalDayDescriptionLabel;
        private IContainer components;

        /// <summary>
        /// Replaces the label's designer text at localization; the handler below overwrites it once
        /// the wrapped editor raises LogicalDayChanged.
        /// </summary>
        [TargetedLocalizedSetting("logicalDayDescriptionLabel", "Text")]
        private static string lsLogicalDayDescriptionLabelText = "Jobs scheduled between midnight and 6am will run on the morning following the scheduled day (eg Mondays job will run on Tuesday morning)";

        /// <summary>
        /// The {0} placeholder takes the logical day start formatted by TimeSpanFormatter, so a
        /// translation must keep exactly one argument.
        /// </summary>
        [LocalizedSetting,
         LocalizedSettingVerification(1)]
        private static string lsLogicalDayDescription = "Backups scheduled between midnight and {0} will run on the morning following the scheduled day (eg Monday's backup will run on Tuesday morning)";

        [LocalizedSetting]
        private static string lsNoLogicalDayDescription = "Backups will always run on the scheduled day.  E.g. a backup run early Monday morning will be considered Monday's backup (rather than a late run of Tuesday's backup)";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timeControl">The control for which to create a Container</param>
        public TimeControlWizardContainer(ITimeControl timeControl)
        {
            InitializeComponent();

            // Localization runs after InitializeComponent so the designer text on the description
            // label is replaced by the localized setting targeted at that label.
            LocalizedSettings.LocalizeControl(this, typeof(TimeControlWizardContainer));

            // Set the member variable
            this.timeControl = timeControl;

            // Wire up event to toggle the appearance of the container
            timeControl.LogicalDayChanged += new EventHandler<LogicalDayStartChangedEventArgs>(timeControl_LogicalDayChanged);

            // Add subject into this container
            Control control = timeControl as Control;
            // The wrapped editor must also be a Control; if it is not, the cast gives null and
            // this line throws.
            control.Dock = DockStyle.Top;
            Controls.Add(control);
            // Both children dock to the top; sending the editor to the back makes it dock first,
            // so it sits above the description label.
            control.SendToBack();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.logicalDayDescriptionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // logicalDayDescriptionLabel
            // 
            this.logicalDayDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.logicalDayDescriptionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logicalDayDescriptionLabel.ForeColor = System.Drawing.Color.DimGray;
            this.logicalDayDescriptionLabel.Location = new System.Drawing.Point(8, 8);
            this.logicalDayDescriptionLabel.Margin = new System.Windows.Forms.Padding(0);
            this.logicalDayDescriptionLabel.Name = "logicalDayDescriptionLabel";
            this.logicalDayDescriptionLabel.Size = new System.Drawing.Size(417, 40);
            this.logicalDayDescriptionLabel.TabIndex = 1;
            this.logicalDayDescriptionLabel.Text = "Jobs scheduled between midnight and 6am will run on the morning following the scheduled day (eg Mondays job will run on Tuesday morning)";
            // 
            // TimeControlWizardContainer
            // 
            this.AllowAutoResize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.logicalDayDescriptionLabel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TimeControlWizardContainer";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.Size = new System.Drawing.Size(433, 60);
            this.ResumeLayout(false);
        }

        #endregion

        #region ITimeControl Members

        /// <summary>
        /// Get or set the time
        /// </summary>
        public TimeSpan Time
        {
            // Time, Schedule, schedule values and mode all pass straight through to the wrapped
            // editor; this container adds only the description label.
            get { return this.timeControl.Time; }
            set { this.timeControl.Time = value; }
        }

        /// <summary>
        /// Get the Schedule for this time
        /// </summary>
        public SchOptDailySchedule Schedule
        {
            get { return this.timeControl.Schedule; }
        }

        /// <summary>
        /// Set the values for the given schedule
        /// </summary>
        /// <param name="schedule">The schedule for which to set the values</param>
        public void SetScheduleValues(SchOptDailySchedule schedule)
        {
            timeControl.SetScheduleValues(schedule);
        }

        /// <summary>
        /// Get the time mode type being used by this control
        /// </summary>
        public TimeModeType TimeModeType
        {
            get { return this.timeControl.TimeModeType; }
        }

        #endregion

        #region Fire LogicalDayChanged Event
        /// <summary>
        /// Fire the LogicalDayChanged event, if there is an eventhandler for it
        /// </summary>
        private void OnLogicalDayChanged(bool logicalDayApplied, TimeSpan logicalDayStart)
        {
            // Nothing in this class calls this method, so LogicalDayChanged is never raised here;
            // the wrapped editor's event only updates the label.
            if (this.LogicalDayChanged != null)
                this.LogicalDayChanged(this, new LogicalDayStartChangedEventArgs(logicalDayApplied, logicalDayStart));
        }
        #endregion

        #region Event Implementations

        /// <summary>
        /// Event that is raised when the 'logical day' setting has changed
        /// </summary>
        public event EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;

        /// <summary>
        /// Handler to toggle the appearance of this container when the 'logical day' changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timeControl_LogicalDayChanged(object sender, LogicalDayStartChangedEventArgs e)
        {
            // Update the description label appropriately
            if (e.LogicalDayApplied)
            {
                // Example: a logical day starting at 06:00 gives "Backups scheduled between
                // midnight and" followed by that time in short form.
                this.logicalDayDescriptionLabel.Text = string.Format(lsLogicalDayDescription, TimeSpanFormatter.FormatTimeSpanShort(e.LogicalDayStart));
            }
            else
            {
                this.logicalDayDescriptionLabel.Text = lsNoLogicalDayDescription;
            }
        }

        #endregion
    }
}
