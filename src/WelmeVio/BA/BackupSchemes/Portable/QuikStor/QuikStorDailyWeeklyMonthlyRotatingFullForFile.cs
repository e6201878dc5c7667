using System;

using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
using WelmeVio.BA.BackupSchemes.Controls;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// Daily, weekly and monthly rotating full backups of files onto QuikStor cartridges; new
    /// instances use a hard-drive pool size option with all three flags set.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Quikstor scheme descriptions: daily weekly monthly rotating full", "JS_schd_select_quikstor_dayweekmonth.jpg")]
    public class QuikStorDailyWeeklyMonthlyRotatingFullForFile : GenericRotatingFullForFile
    {
        [LocalizedSetting]
        private static string lsName;
        [LocalizedSetting]
        private static string lsDescription;
        [LocalizedSetting]
        private static string lsRecommendedFor;

        // This constructor is called when a new QuikStor daily weekly monthly rotating full scheme is created
        public QuikStorDailyWeeklyMonthlyRotatingFullForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, true)
        {
            // Replaces whatever pool size the base constructor set, so this scheme always starts
            // with a three-flag hard drive pool.
            poolSize = new SchOptHardDrivePoolSize(true, true, true);
        }

        /// <summary>
        /// Deserialization path: restores saved state through the base and skips the pool size
        /// assignment, so a saved pool size is kept.
        /// </summary>
        public QuikStorDailyWeeklyMonthlyRotatingFullForFile(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        
        /// <summary>
        /// Static defaults are assigned before Load so that, if no localized text is found, the
        /// English strings remain.
        /// </summary>
        static QuikStorDailyWeeklyMonthlyRotatingFullForFile()
        {
            lsName = "Daily + weekly + monthly rotating full";
            lsDescription = "Daily, weekly and monthly full backups on removable hard drives";
            lsRecommendedFor = "Professional organizations who require a large range of backups";
            // The reflected declaring type is this class, so the localized text is looked up under
            // this type's own settings section.
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }


        /// <summary>
        /// Specialized in descendant classes so it can setup an appropriate medium for it's intended scheduling.
        /// </summary>
        /// <param name="si">ScheduleInstance</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each scheduled run is tied to a QuikStor cartridge carrying the given label; the
            // backup path is left as the base set it.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region Overrides

        public override Control UI_GetViewControl()
        {
            // The daily, weekly and monthly settings view, drawn with this scheme's media icon.
            return new ViewDailyWeeklyMonthlyRotatingFull(UI_MediaIconEnum);
        }

        /// <summary>
        /// The backup path is fixed by the scheme, so the UI should not offer to change it.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get { return false; }
        }

        #region Public UI Properties

        // These properties may be used by a calling UI form to automatically show information about the scheme
        // They can be overriden in derivied classes or use the values set when the class is instantiated
        public override string UI_RecommendedFor { get { return lsRecommendedFor; } }
        public override string UI_Name { get { return lsName; } }
        public override string UI_BriefDescription { get { return lsDescription; } }
        #endregion
        
        #endregion

    }
}
