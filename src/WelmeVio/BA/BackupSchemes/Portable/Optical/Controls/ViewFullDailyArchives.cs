/*
 * Shows a preview of the full daily archives optical scheme. The constructor builds the designer
 * layout and applies the localized heading and media item strings to its controls. It then redraws
 * the pool so the localized items appear.
 */
namespace WelmeVio.BA.BackupSchemes.Portable.Optical.Controls {
	/// <summary>
	/// Summary description for ViewFullDailyArchives.
	/// </summary>
    [global::WelmeVio.Settings.SettingContext("Optical scheme: Full daily archives, used in the wizard and when editing a job", "JS_schd_select_optical_full.jpg")]
	public partial class ViewFullDailyArchives : global::WelmeVio.BA.BackupSchemes.Controls.ViewGenericBackupScheme2 {
		public ViewFullDailyArchives() 
		{
			InitializeComponent();
            global::WelmeVio.Globalization.LocalizedSettings.LocalizeControl( this, typeof( ViewFullDailyArchives ) );
			poolControl1.RedrawMe();
		}
	}
}
