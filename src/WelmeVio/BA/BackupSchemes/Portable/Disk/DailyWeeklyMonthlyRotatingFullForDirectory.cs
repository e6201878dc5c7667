/*
 * Configures the directory-based rotating full scheme for daily, weekly and monthly rotation on
 * removable hard drives. Static localized strings supply the name, description and recommendation
 * shown in the UI, loaded once through a static constructor. The main constructor passes true,
 * true to the base and turns on all three hard-drive pool flags. The daily-only variant instead
 * passes false, false and (true, false, false).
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
    [SettingContext("Hard drive scheme: Full daily/weekly/monthly, used in the wizard and when editing a job", "JS_schd_select_portable_dayweekmonth.jpg")]

    public class DailyWeeklyMonthlyRotatingFullForDirectory : GenericRotatingFullForDirectory
    {
        static DailyWeeklyMonthlyRotatingFullForDirectory()
        {
            // GetCurrentMethod inside a static constructor yields that constructor, so
            // DeclaringType is this class, the same as
            // typeof(DailyWeeklyMonthlyRotatingFullForDirectory).
            LocalizedSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
        }
        [LocalizedSetting]
        static private string lsName = "Daily + weekly + monthly rotating full";
        [LocalizedSetting]
        static private string lsDescription = "Daily, weekly and monthly full backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Professional organizations who require a large range of backups";

        public DailyWeeklyMonthlyRotatingFullForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, true)
        {
            poolSize = new SchOptHardDrivePoolSize(true, true, true);
        }
        /// <summary>
        /// Leaves poolSize to the base constructor rather than setting (true, true, true).
        /// </summary>
        public DailyWeeklyMonthlyRotatingFullForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            // A new view on each call, with no media icon argument.
            return new ViewDailyWeeklyMonthlyRotatingFull();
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
