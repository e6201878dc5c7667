/*
 * Shows the grandfather/father/son fixed-destination scheme as four pools: daily, weekly, monthly
 * and yearly. The constructor first chains to the base to store the extension. It then builds the
 * pools, localizes their names, appends the extension and repaints each pool.
 */
using System.Windows.Forms;
using WelmeVio.BA.BackupSchemes.Controls.Helpers;
using WelmeVio.Globalization;
using WelmeVio.Settings;
namespace WelmeVio.BA.BackupSchemes.Fixed.Controls
{
    [SettingContext("Grandfather/father/son (GFS) fixed destination scheme, used in the wizard and when editing a job", "JS_schd_select_fixed_gfs.jpg")]
    public partial class ViewFixedGFS : ViewFixedBackupScheme
    {
        /// <summary>
        /// Index 1 of the first three pools is the "." filler, so it has no setting here and is
        /// also skipped when the extension is added.
        /// </summary>
        [TargetedLocalizedSetting("poolControl1", "MediaItems", 0)]
        protected static string lsPoolControl1MediaItems_0 = "Tuesday";

        [TargetedLocalizedSetting("poolControl1", "MediaItems", 2)]
        protected static string lsPoolControl1MediaItems_2 = "Friday";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 0)]
        protected static string lsPoolControl2MediaItems_0 = "Week 2";

        [TargetedLocalizedSetting("poolControl2", "MediaItems", 2)]
        protected static string lsPoolControl2MediaItems_2 = "Week 5";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 0)]
        protected static string lsPoolControl3MediaItems_0 = "February";

        [TargetedLocalizedSetting("poolControl3", "MediaItems", 2)]
        protected static string lsPoolControl3MediaItems_2 = "December";

        [TargetedLocalizedSetting("poolControl4", "MediaItems", 0)]
        protected static string lsPoolControl4MediaItems_0 = "Year";

        public ViewFixedGFS(string backupFileExtension)
            : base(backupFileExtension)
        {
            InitializeComponent();
            LocalizedSettings.LocalizeControl(this, typeof(ViewFixedGFS));
            // Follows LocalizeControl, so the localized names are the ones given the extension.
            LabelMediaPoolsWithFileExtension(this);
            // RedrawMe repaints each pool with its renamed items.
            poolControl1.RedrawMe();
            poolControl2.RedrawMe();
            poolControl3.RedrawMe();
            poolControl4.RedrawMe();
        }
    }
}
