/*
 * Configures the file-based rotating full scheme for daily plus weekly rotation on removable hard
 * drives. Display strings are static localized settings, loaded once per type and returned by the
 * UI properties. The main constructor passes true, false to the base, and the view shows this
 * scheme's media icon.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
using System.Reflection;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    [SettingContext("Hard drive scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_portable_dayweek.jpg")]

    public class DailyWeeklyRotatingFullForFile : GenericRotatingFullForFile
    {
        static DailyWeeklyRotatingFullForFile()
        {
            // Runs before the type is first used. The English defaults below are already assigned,
            // since C# executes static field initializers ahead of the static constructor body.
            LocalizedSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
        }
        [LocalizedSetting]
        static private string lsName = "Daily + weekly rotating full";
        [LocalizedSetting]
        static private string lsDescription = "Daily and weekly full backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who require backups going back a number of weeks";

        /// <summary>
        /// No poolSize is set, so the base constructor's value stands; the file daily and
        /// daily/weekly/monthly variants overwrite it.
        /// </summary>
        public DailyWeeklyRotatingFullForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, false)
        {
        }
        public DailyWeeklyRotatingFullForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            // A fresh view on each call, given this scheme's media icon.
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
