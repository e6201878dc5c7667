/*
 * Sets up the imaging rotating full scheme to rotate daily, weekly and monthly images on removable
 * hard drives. Localized display strings are loaded once per type into static fields. The main
 * constructor passes true, true to the base with every hard-drive pool flag enabled, and the
 * backup path is reported as not customisable.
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

    public class DailyWeeklyMonthlyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        static DailyWeeklyMonthlyRotatingFullForImaging()
        {
            // The running static constructor's DeclaringType is this class, so Load receives the
            // same type typeof would give.
            LocalizedSettings.Load(MethodBase.GetCurrentMethod().DeclaringType);
        }
        [LocalizedSetting]
        static private string lsName = "Daily + Weekly + Monthly Rotating";
        [LocalizedSetting]
        static private string lsDescription = "Daily, weekly and monthly backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Professional organizations a range of images";
        public DailyWeeklyMonthlyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, true)
        {
            poolSize = new SchOptHardDrivePoolSize(true, true, true);
        }
        /// <summary>
        /// No poolSize assignment here; a restored instance depends on the base constructor for it.
        /// </summary>
        public DailyWeeklyMonthlyRotatingFullForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            return new ViewDailyWeeklyMonthlyRotatingFull();
        }

        /// <summary>
        /// Fixed at false, like the other imaging variants in this folder, whereas the directory
        /// and file variants inherit the base value.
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
