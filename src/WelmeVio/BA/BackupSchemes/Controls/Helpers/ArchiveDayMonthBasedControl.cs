/*
 * Edits the day on which monthly, quarterly or yearly archive backups run, using one of four
 * rules: a day number of the month, the first given weekday, the last Nth day, or the last given
 * weekday. Setting must be assigned before LoadMe or SaveMe, because both dereference it.
 * FrequencyType creates the quarter or month picker that they use. checkBoxPerform gates the other
 * inputs through UpdatedEnabledControls, and each radio, picker or number change sets HasChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls.Helpers
{
	/// <summary>
	/// Customised per backup archive
	/// </summary>
	[SettingContext("Option section appearing for some schemes for portable destinations, allowing user to customise archive backups in the schedule", "JS_schd_arch.jpg")]
    public sealed partial class ArchiveDayMonthBasedControl :
        AutosizingSettingContainer
        , ISaveLoadableEndPoint
    {
        static ArchiveDayMonthBasedControl()
        {
            LocalizedSettings.Load(typeof(ArchiveDayMonthBasedControl));
        }

        public ArchiveDayMonthBasedControl()
            : this(FrequencyType.Monthly)
        {

        }

        /// <summary>
        /// Builds and localizes only the designer controls; the layout for a period is applied when
        /// the FrequencyType property is set.
        /// </summary>
        public ArchiveDayMonthBasedControl(FrequencyType frequencyType)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, this.GetType());
        }


        public SchOptArchiveDay2.SchOptIndividualArchiveDay Setting { set { setting = value; } }

		/// <summary>
		/// Sets the heading and layout for the period: quarterly and yearly add a month picker at
		/// (14, 19), just below the checkbox, and any other value closes that slot instead.
		/// </summary>
		public FrequencyType FrequencyType { 
			set {
				SuspendLayout();
				
				frequencyType = value;
				
				Point startloc = new Point ( 14, 19);
				
				switch (frequencyType) {
					case FrequencyType.Quarterly:
						checkBoxPerform.Text = lsQuarterly_lblPerform;

						quarterCombobox = new Scheduling.Controls.QuarterCombobox();
						quarterCombobox.Location = startloc;
						quarterCombobox.Name = "lblPerform";
						quarterCombobox.TabIndex = 31;
						quarterCombobox.SelectedIndexChanged += new EventHandler(somethingChanged);
						this.Controls.Add(quarterCombobox);
						
						break;
					case FrequencyType.Yearly:
						checkBoxPerform.Text = lsYearly_lblPerform;

						monthOfYearCombobox = new Scheduling.Controls.MonthOfYearCombobox();
						monthOfYearCombobox.Location = startloc;
						monthOfYearCombobox.Name = "lblPerform";
						monthOfYearCombobox.TabIndex = 31;
						monthOfYearCombobox.SelectedIndexChanged += new EventHandler(somethingChanged);
						this.Controls.Add(monthOfYearCombobox);

						break;
					default:
						checkBoxPerform.Text = lsMonthly_lblPerform;

						// Moves every control below y 19 up by the height of the unused slot, 48 -
						// 19 = 29, so radFirstSpecific goes from 48 to 19 and
						// numericUpDown_LastNthDay from 116 to 87, while checkBoxPerform at 0
						// stays put.
						int offset = radFirstSpecific.Location.Y - startloc.Y;

						foreach (Control c in this.Controls) {
							if (c.Location.Y > startloc.Y) {
								c.Location = new Point(c.Location.X, c.Location.Y - offset);
							}
						}
						break;
				}
				
				// The four rule texts use the monthly strings for every period.
				radDayNumberOfMonth.Text = lsMonthly_radDayNumberOfMonth;
				radFirstSpecific.Text = lsMonthly_radFirstSpecific;
				radLastNthDay.Text = lsMonthly_radLastNthDay;
				radLastSpecific.Text = lsMonthly_radLastSpecific;
				
				ResumeLayout(false);
				PerformLayout();
			}
		}
		
		public bool IsSettingEnabled {
			get { return checkBoxPerform.Checked; }
			// Also called here because assigning an unchanged Checked value raises no
			// CheckedChanged.
			set {
				checkBoxPerform.Checked = value;
				UpdatedEnabledControls();
			}
		}

		public override void LoadMe()
		{
			// An ArchiveDay outside these four cases leaves the current radio selection as it is.
			switch (setting.ArchiveDay) {
				case ArchiveDayEnum.DayNumberOfMonth:
					radDayNumberOfMonth.Checked = true;
					break;
				case ArchiveDayEnum.FirstSpecificDay:
					radFirstSpecific.Checked = true;
					break;
				case ArchiveDayEnum.LastNthDayOfMonth:
					radLastNthDay.Checked = true;
					break;
				case ArchiveDayEnum.LastSpecificDay:
					radLastSpecific.Checked = true;
					break;
			}
						
			// Only one weekday is stored, so both weekday pickers show it; NumericUpDown.Value
			// throws if DayOfMonth is outside 1 to 31 or LastDayOfMonth is outside 1 to 15.
			cboFirst.Value = setting.ArchiveDayOfWeek;
			cboLast.Value = setting.ArchiveDayOfWeek;
			numericUpDown_DayNumber.Value = setting.DayOfMonth;
			numericUpDown_LastNthDay.Value = setting.LastDayOfMonth;
			
			if (frequencyType == FrequencyType.Quarterly && quarterCombobox != null) {
				quarterCombobox.MonthOfQuarter = setting.MonthOfQuarter;
			}
			
			if (frequencyType == FrequencyType.Yearly && monthOfYearCombobox != null) {
				monthOfYearCombobox.MonthOfYear = setting.MonthOfYear;
			}
			
			base.LoadMe();
			// Runs after every value is loaded, so the enabled inputs match the loaded radio and
			// the checkbox.
			UpdatedEnabledControls();
		}

		public override void SaveMe()
		{
			// Radios in one container exclude each other, so at most one ArchiveDay branch
			// applies. Both numbers are saved whatever rule is chosen, but the weekday comes only
			// from the picker of the checked rule: radLastSpecific with cboLast on Friday stores
			// LastSpecificDay and Friday and ignores cboFirst.
			if (radDayNumberOfMonth.Checked) {
				setting.ArchiveDay = ArchiveDayEnum.DayNumberOfMonth;
			}

			setting.DayOfMonth = (int)numericUpDown_DayNumber.Value;

			if (radFirstSpecific.Checked) {
				setting.ArchiveDay = ArchiveDayEnum.FirstSpecificDay;
				setting.ArchiveDayOfWeek = cboFirst.Value;
			}

			if (radLastNthDay.Checked) {
				setting.ArchiveDay = ArchiveDayEnum.LastNthDayOfMonth;
			}

			setting.LastDayOfMonth = (int)numericUpDown_LastNthDay.Value;

			if (radLastSpecific.Checked) {
				setting.ArchiveDay = ArchiveDayEnum.LastSpecificDay;
				setting.ArchiveDayOfWeek = cboLast.Value;
			}
			
			if (frequencyType == FrequencyType.Quarterly && quarterCombobox != null) {
				setting.MonthOfQuarter = quarterCombobox.MonthOfQuarter;
			}
			
			if (frequencyType == FrequencyType.Yearly && monthOfYearCombobox != null) {
				setting.MonthOfYear = monthOfYearCombobox.MonthOfYear;
			}
			
			base.SaveMe();
		}
		
		private void checkBoxPerform_CheckedChanged(object sender, EventArgs e)
		{
			UpdatedEnabledControls();
			this.HasChanged = true;
		}

		/// <summary>
		/// Radios and period pickers follow the checkbox alone, while each value input also needs
		/// its own radio; with the checkbox on and radLastNthDay chosen, numericUpDown_LastNthDay
		/// is the only value input enabled.
		/// </summary>
		private void UpdatedEnabledControls()
		{
			radDayNumberOfMonth.Enabled = IsSettingEnabled;
			radFirstSpecific.Enabled = IsSettingEnabled;
			radLastNthDay.Enabled = IsSettingEnabled;
			radLastSpecific.Enabled = IsSettingEnabled;
			
			if (quarterCombobox != null) {
				quarterCombobox.Enabled = IsSettingEnabled;
			}
			
			if (monthOfYearCombobox != null) {
				monthOfYearCombobox.Enabled = IsSettingEnabled;
			}
			
			cboFirst.Enabled = IsSettingEnabled && radFirstSpecific.Checked;
			cboLast.Enabled = IsSettingEnabled && radLastSpecific.Checked;
			numericUpDown_LastNthDay.Enabled = IsSettingEnabled && radLastNthDay.Checked;
			numericUpDown_DayNumber.Enabled = IsSettingEnabled && radDayNumberOfMonth.Checked;
		}

		private void RadioCheckedChanged(object sender, EventArgs e)
		{
			HasChanged = true;
			UpdatedEnabledControls();
		}

		private void somethingChanged(object sender, System.EventArgs e)
		{
			this.HasChanged = true;
		}

		#region Localization Strings
		[LocalizedSetting()]
		static string lsMonthly_lblPerform = "Perform monthly archives on:";
		[LocalizedSetting()]
		static string lsMonthly_radDayNumberOfMonth = "The day number of the month";
		[LocalizedSetting()]
		static string lsMonthly_radFirstSpecific = "The first specific day of the month:";
		[LocalizedSetting()]
		static string lsMonthly_radLastNthDay = "The last Nth day of the month";
		[LocalizedSetting()]
		static string lsMonthly_radLastSpecific = "The last specific day of the month:";
		
		[LocalizedSetting()]
		static string lsQuarterly_lblPerform = "Perform quarterly archives on:";
		
		[LocalizedSetting()]
		static string lsYearly_lblPerform = "Perform yearly archives on:";
		

		/// <summary>
		/// The designer's placeholder text is replaced by one of the lblPerform strings whenever
		/// FrequencyType is set, so it is not localized.
		/// </summary>
		[IgnoreTargetedLocalizedSetting("checkBoxPerform", "Text")]
		static string lsCheckBoxPerformText = "checkBoxPerform TBD";
		

		#endregion
    }
}
