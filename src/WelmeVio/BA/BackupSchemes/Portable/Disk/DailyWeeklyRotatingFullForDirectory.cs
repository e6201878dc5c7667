/*
 * Configures the directory-based rotating full scheme for daily plus weekly rotation on removable
 * hard drives. Static localized strings, loaded once per type, feed the name, description and
 * recommendation properties. The main constructor passes true, false to the base, and the view
 * control is built with this scheme's media icon.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
using System.Reflection;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    [SettingContext("Hard drive scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_portable_dayweek.jpg")]

    public class DailyWeeklyRotatingFullForDirectory : GenericRotatingFullForDirectory
    {
        static DailyWeeklyRotatingFullForDirectory()
        {
            // Field initializers below run first, so the defaults are in place when the type is
            // handed to Load.
            LocalizedSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
        }
        [LocalizedSetting]
        static private string lsName = "Daily + weekly rotating full";
        [LocalizedSetting]
        static private string lsDescription = "Daily and weekly full backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who require backups going back a number of weeks";

        /// <summary>
        /// Unlike the daily and daily/weekly/monthly variants, nothing assigns poolSize here, so it
        /// keeps whatever value the base constructor sets.
        /// </summary>
        public DailyWeeklyRotatingFullForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, false)
        {
        }
        public DailyWeeklyRotatingFullForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            // UI_MediaIconEnum is passed through, unlike the directory daily and
            // daily/weekly/monthly views, which take no arguments.
            return new ViewDailyWeeklyRotatingFull(UI_MediaIconEnum);
        }

        public override string UI_RecommendedFor
        {
            get
            {
                return lsRecommendedFor;
            }
        }

        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        public override string UI_BriefDescription
        {
            get
            {
                return lsDescription;
            }
        }
    }
}
