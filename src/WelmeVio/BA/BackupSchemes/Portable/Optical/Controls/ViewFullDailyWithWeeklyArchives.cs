/*
 * Shows a preview of the daily-with-weekly-archives optical scheme. After the designer layout is
 * built, localization replaces the label, the headings and the daily item names, and the weekly
 * date items stay as they are. Both pools are then redrawn so the new text shows.
 */
namespace WelmeVio.BA.BackupSchemes.Portable.Optical.Controls {
	/// <summary>
	/// Summary description for ViewFullDailyWithWeeklyArchives.
	/// </summary>
    [global::WelmeVio.Settings.SettingContext("Optical scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_optical_dailyweekly.jpg")]
	public partial class ViewFullDailyWithWeeklyArchives : global::WelmeVio.BA.BackupSchemes.Controls.ViewGenericBackupScheme2 {
		public ViewFullDailyWithWeeklyArchives() 
		{
			
			InitializeComponent();
            global::WelmeVio.Globalization.LocalizedSettings.LocalizeControl( this, typeof( ViewFullDailyWithWeeklyArchives ) );

			poolControl1.RedrawMe();
			poolControl2.RedrawMe();
		}
	}
}
