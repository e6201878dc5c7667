/*
 * Shows the Daily and N Weekly fixed-destination scheme as a daily pool and a weekly pool, whose
 * localized names get the backup extension.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    [SettingContext("Fixed destination scheme: Daily and 'N' Weekly, used in the wizard and when editing a job", "JS_schd_select_fixed_dailynweek.jpg")]
    public partial class ViewFixedDailyNWeekly : ViewFixedBackupScheme
    {
        public ViewFixedDailyNWeekly(string backupFileExtension)
            : base(backupFileExtension)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewFixedDailyNWeekly));
            // Runs after LocalizeControl, so the localized names are the ones given the extension.
            LabelMediaPoolsWithFileExtension(this);
            poolControl1.RedrawMe();
            poolControl2.RedrawMe();
        }
    }
}
