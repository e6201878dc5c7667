/*
 * Edits which days of the week a daily schedule runs on, and hosts a nested schedule editor in
 * panel1. The parameterless constructor works on a new SchOptDailySchedule and loads it at once.
 * The other constructor wraps a given schedule, expands the section and adds an editor from
 * ScheduleEditorProvider, but leaves LoadMe to the caller. LoadMe and SaveMe move BackupDays
 * between the setting and the checkbox list and pass the call on to the base and panel1, and any
 * edit in either child sets HasChanged.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Windows.Forms.Menus;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Controls
{
	[SettingContext("Standard day-of-week selection for daily backups", "JS_schd_timecontroller.jpg")]
	public sealed partial class DailyScheduleControl : 
		ExpandableSettingControl, 
		ISaveLoadableEndPoint
	{
		private SchOptDailySchedule setting;

		/// <summary>
		/// Loads the localized strings for this type once, before the first instance calls
		/// LocalizeControl.
		/// </summary>
		static DailyScheduleControl()
		{
			Globalization.LocalizedSettings.Load(typeof(DailyScheduleControl));
		}

		public DailyScheduleControl() 
			: base()
		{
			InitializeComponent();
			
			Globalization.LocalizedSettings.LocalizeControl(this, this.GetType());
			// Replaces the help link that the designer assigned with the one from the help
			// dictionary.
			HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( Help.Keys.Manage.Main.schedule );
			setting = new SchOptDailySchedule();
			LoadMe();
		}
		
		/// <summary>
		/// Creates a control for editing the week day schedule
		/// </summary>
		/// <param name="schedule">the daily schedule whose days of the week are edited</param>
		public DailyScheduleControl(
			SchOptDailySchedule schedule) 
			: base()
		{
			InitializeComponent();
			
			Globalization.LocalizedSettings.LocalizeControl(this, this.GetType());
			HelpLink = WelmeVio.Help.HelpFactory.GetHelpDictionary().Get( Help.Keys.Manage.Main.schedule );
			setting = schedule;
			
			Expanded = true;
			
			// The cast throws if the provider returns anything other than a SettingContainer; the
			// editor's menu clicks are re-raised from this control through OnMenuItemClicked.
			SettingContainer sc = (SettingContainer)ScheduleEditorProvider.GetScheduleEditor ( schedule, false);
			sc.MenuItemClicked += new MenuItemClickedEvent.MenuItemClickedEventHandler(ScheduleControl_MenuItemClicked);
			panel1.Add ( sc );
		}
		
		private void ScheduleControl_MenuItemClicked(object sender, MenuItemClickedEventArgs args) {
			OnMenuItemClicked(sender, args);
		}
		/// <summary>
		/// Hides the title panel and moves the layout panel up to take its place
		/// </summary>
		public void HideTitlePanel ()
		{
			SuspendLayout();

			this.titlePanel.Hide();
			// rt keeps the right-hand gap; with the designer sizes it is 559 - (35 + 516) = 8, so
			// the table moves to x 8 and gets width 559 - 8 - 8 = 543.
			int rt = Width - this.tableLayoutPanel1.Right;

			this.tableLayoutPanel1.Location = new System.Drawing.Point(8, 10);
			this.tableLayoutPanel1.Width = this.Width - 8 - rt;
			ResumeLayout();
		}

		/// <summary>
		/// Loads the control from the settings
		/// </summary>
		public override void LoadMe()
		{
			// The designer leaves the control disabled, so it stays disabled until this runs.
			Enabled = true;
			daysOfWeekCheckboxList1.Value = setting.BackupDays;
			base.LoadMe();
			this.panel1.LoadMe();
		}

		public override void SaveMe()
		{
			// Saves in the reverse order of LoadMe: the nested editor first, then the days, then
			// the base.
			this.panel1.SaveMe();
			setting.BackupDays = daysOfWeekCheckboxList1.Value;
			base.SaveMe();
		}

		private void daysOfWeekCheckboxList1_CheckChanged(object sender, EventArgs e)
		{
			this.HasChanged = true;
		}

		private void panel1_HasChangedChanged(object sender, EventArgs e)
		{
			this.HasChanged = true;
		}
		
		#region Localization-Only Strings
		[Globalization.TargetedLocalizedSetting ("lblBackupDays","Text")]
		static string lsLblBackupDaysText = "Run job on:";
		
		[Globalization.TargetedLocalizedSetting("TitleText")]
		static string lsTitleText = "Schedule options";
		
		[Globalization.IgnoreTargetedLocalizedSetting("HelpLink")]
		static string lsHelpLink = "/content/html/basics/modifyjobs/scheduling/basics_modify_nt_scheduling_1schedopt.html";
		
		#endregion
	}
}
