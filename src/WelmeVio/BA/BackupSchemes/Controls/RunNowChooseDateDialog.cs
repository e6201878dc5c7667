/*
 * A banner dialog in which the user picks a date on a calendar control so that a scheduled run
 * happens now, using the settings of that date. The calendar control holds the scheme and the
 * selected runtime instance: the dialog passes the scheme into it and reads the choice back
 * through RuntimeInstance. The second radio button switches the calendar between past dates and
 * dates from today on. The calendar's ValidDateSelectedChanged event decides whether Run is
 * enabled. ApplyTestRestoreLabels overwrites the texts that the constructor localized, so it has
 * to be called after construction.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	/// <summary>
	/// The standard run now dialog, allowing user to select the characteristics of the backup by selecting the relevant date, so the backup runs using the settings that would run on that date
	/// </summary>
	[SettingContext("The standard run now dialog, allowing user to select the characteristics of the backup by selecting the relevant date, so the backup runs using the settings that would run on that date", "MC_runnow.jpg")]
    public partial class RunNowChooseDateDialog : WelmeVio.Windows.Forms.Components.BannerForm.BannerForm
    {
        /// <summary>
        /// Each attribute names a control and one of its properties, and each default repeats the
        /// designer's text; the constructor applies them through LocalizeControl.
        /// </summary>
        [Globalization.TargetedLocalizedSettingAttribute("chkRunFuture", "Text")]
        protected static string lsChkRunFutureText = "Run the normal scheduled backup on this date as well.";

        [Globalization.TargetedLocalizedSettingAttribute("lblText1", "Text")]
        protected static string lsLblText1Text = "What sort of backup would you like to run?";

        [Globalization.TargetedLocalizedSettingAttribute("lblRunFuture", "Text")]
        protected static string lsLblRunFutureText = "Also run on scheduled date";

        [Globalization.TargetedLocalizedSettingAttribute("radioButton1", "Text")]
        protected static string lsRadioButton1Text = "Rerun a past backup";

        [Globalization.TargetedLocalizedSettingAttribute("radioButton2", "Text")]
        protected static string lsRadioButton2Text = "Run a future backup now";

        [Globalization.TargetedLocalizedSettingAttribute("radioButton3", "Text")]
        protected static string lsRadioButton3Text = "Run a once off backup now";

        [Globalization.TargetedLocalizedSettingAttribute("Description")]
        protected static string lsDescription = "Select a past or future date to run now";

        [Globalization.TargetedLocalizedSettingAttribute("OKButtonText")]
        protected static string lsOKButtonText = "&Run";

        [Globalization.TargetedLocalizedSettingAttribute("Text")]
        protected static string lsText = "PrineRex - Run now";
        
        [Globalization.TargetedLocalizedSettingAttribute("Title")]
        protected static string lsTitle = "Run a scheduled backup now";

        /// <summary>
        /// These test restore strings have no target control, so in this class they reach the
        /// screen only through ApplyTestRestoreLabels.
        /// </summary>
        [Globalization.LocalizedSetting()]
        private static string lsTRTitle = "Run a scheduled test restore now";

        [Globalization.LocalizedSetting()]
        private static string lsTRLblText1Text = "What sort of test restore would you like to run?";

        [Globalization.LocalizedSetting()]
        private static string lsTRRadioButton1Text = "Rerun a past test restore";

        [Globalization.LocalizedSetting()]
        private static string lsTRRadioButton2Text = "Run a future test restore now";

        [Globalization.LocalizedSetting()]
        private static string lsTRRadioButton3Text = "Run a once off test restore now";

        [Globalization.LocalizedSetting()]
        private static string lsTRChkRunFutureText = "Run the normal scheduled test restore on this date as well.";

        /// <summary>
        /// The setter writes this field, but the BackupScheme getter reads from the calendar
        /// control and not from here.
        /// </summary>
        private BackupScheme scheme;

        public RunNowChooseDateDialog()
        {
            InitializeComponent();

            Globalization.LocalizedSettings.LocalizeControl(this, typeof(RunNowChooseDateDialog));
            // Past mode, with radioButton1 checked by default, limits the calendar to yesterday
            // and earlier, so today is not offered.
            runNowChooseDateCalendarControl.MaxDate = DateTimeEx.Now.Date.AddDays(-1);
            // The designer leaves ValidDateSelected false, so Run starts disabled; the
            // ValidDateSelectedChanged handler keeps it in step after that.
            OKButtonEnabled = this.runNowChooseDateCalendarControl.ValidDateSelected;
        }

        public BackupScheme BackupScheme
        {
            get
            {
                return this.runNowChooseDateCalendarControl.BackupScheme;
            }
            set
            {
                this.scheme = value;
                this.runNowChooseDateCalendarControl.BackupScheme = value;
            }
        }

        public string Notes
        {
            get
            {
                return this.txtReason.Text;
            }
        }
        
        #region Test restore

        /// <summary>
        /// Only stored here; ApplyTestRestoreLabels sets the calendar's own flag and does not
        /// change this property.
        /// </summary>
        public bool IsTestRestore
        {
            get;
            set;
        }

        /// <summary>
        /// Call this before showing the dialog, because LocalizeControl in the constructor has
        /// already set the backup texts that these lines replace.
        /// </summary>
        public void ApplyTestRestoreLabels()
        {
            this.Title = lsTRTitle;
            lblText1.Text = lsTRLblText1Text;
            radioButton1.Text = lsTRRadioButton1Text;
            radioButton2.Text = lsTRRadioButton2Text;
            radioButton3.Text = lsTRRadioButton3Text;
            chkRunFuture.Text = lsTRChkRunFutureText;

            this.runNowChooseDateCalendarControl.IsTestRestore = true;
            this.runNowChooseDateCalendarControl.ApplyTestRestoreLabels();
        }
        
        #endregion
    
        #region Form items

        /// <summary>
        /// This runs both when radioButton2 becomes checked and when it is cleared by selecting
        /// radioButton1, so each change of mode resets the range. Future mode runs from today to
        /// the picker maximum, and past mode runs from the picker minimum to yesterday, which
        /// places today in the future range only.
        /// </summary>
        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            // Only the enabled state changes; the checkbox stays checked by default, so in past
            // mode DisableRunFutureBackup still returns false unless the user unchecked the box
            // while in future mode.
            lblRunFuture.Enabled = radioButton2.Checked;
            chkRunFuture.Enabled = radioButton2.Checked;

            if (radioButton2.Checked)
            {
                this.runNowChooseDateCalendarControl.SetCalendarRange(DateTimeEx.Now.Date, DateTimePicker.MaximumDateTime);
            }
            else
            {
                this.runNowChooseDateCalendarControl.SetCalendarRange(DateTimePicker.MinimumDateTime, DateTimeEx.Now.Date.AddDays(-1));
            }

            this.runNowChooseDateCalendarControl.DisplaySelectedDateDetails(true, radioButton2.Checked);

            runNowChooseDateCalendarControl.BoldReset();
        }
        

        /// <summary>
        /// The calendar and the instance control overlap at almost the same position, so exactly
        /// one of them is shown.
        /// </summary>
        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            backupInstanceControl1.Visible = radioButton3.Checked;
            runNowChooseDateCalendarControl.Visible = !radioButton3.Checked;
        }

        private void runNowChooseDateCalendarControl_ValidDateSelectedChanged(object sender, EventArgs e)
        {
            this.OKButtonEnabled = this.runNowChooseDateCalendarControl.ValidDateSelected;
        }

        /// <summary>
        /// The form keeps a 26 pixel margin around the calendar: the designer's 488 pixel calendar
        /// gives a 514 pixel wide form.
        /// </summary>
        private void runNowChooseDateCalendarControl_Resize(object sender, EventArgs e)
        {
            this.Width = this.runNowChooseDateCalendarControl.Width + 26;
        }

        #endregion

        /// <summary>
        /// The meaning is inverted: the box is checked by default, which gives false.
        /// </summary>
        public bool DisableRunFutureBackup
        {
            get
            {
                return !chkRunFuture.Checked;
            }
        }

        /// <summary>
        /// The designer starts this at null, so callers should check it even after OK.
        /// </summary>
        public RuntimeInstance RuntimeInstance
        {
            get
            {
                return this.runNowChooseDateCalendarControl.SelectedRuntimeInstance;
            }
        }
    }

}
