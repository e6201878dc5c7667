/*
 * Adapts the imaging rotating full scheme to daily plus weekly rotation on removable hard drives.
 * The localized name, description and recommendation come from static fields loaded once per type.
 * The main constructor passes true, false to the base, the view receives this scheme's media icon,
 * and the backup path is reported as fixed.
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
    public class DailyWeeklyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        static DailyWeeklyRotatingFullForImaging()
        {
            LocalizedSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
        }
        [LocalizedSetting]
        static private string lsName = "Daily + Weekly Rotating";
        [LocalizedSetting]
        static private string lsDescription = "Daily and weekly backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who need backups that go back a number of weeks";
        /// <summary>
        /// Leaves poolSize as the base constructor sets it; only the daily and daily/weekly/monthly
        /// variants assign their own flags.
        /// </summary>
        public DailyWeeklyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, false)
        {
        }
        public DailyWeeklyRotatingFullForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            // Passes the media icon, unlike the other two imaging variants here, whose views take
            // no argument.
            return new ViewDailyWeeklyRotatingFull(UI_MediaIconEnum);
        }

        /// <summary>
        /// Hard-coded to false whatever the instance state.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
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
