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
    /// Daily, weekly and monthly rotating full disk-image backups onto QuikStor cartridges.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Quikstor scheme descriptions: daily weekly monthly rotating full", "JS_schd_select_quikstor_dayweekmonth.jpg")]
    public class QuikStorDailyWeeklyMonthlyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        [LocalizedSetting]
        private static string lsName;
        [LocalizedSetting]
        private static string lsDescription;
        [LocalizedSetting]
        private static string lsRecommendedFor;

        // This constructor is called when a new QuikStor daily weekly monthly rotating full scheme is created
        public QuikStorDailyWeeklyMonthlyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, true)
        {
            // Overrides the base pool size for new instances only; deserialized instances keep
            // their stored value.
            poolSize = new SchOptHardDrivePoolSize(true, true, true);
        }

        /// <summary>
        /// Deserialization constructor; the pool size comes from the saved data.
        /// </summary>
        public QuikStorDailyWeeklyMonthlyRotatingFullForImaging(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        static QuikStorDailyWeeklyMonthlyRotatingFullForImaging()
        {
            lsName = "Daily + weekly + monthly rotating full";
            lsDescription = "Daily, weekly and monthly full backups on removable hard drives";
            lsRecommendedFor = "Professional organizations who require a large range of backups";
            // Must run after the defaults are assigned so localized values replace them, and the
            // defaults stay when none exist.
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }


        #region Overrides

        public override Control UI_GetViewControl()
        {
            return new ViewDailyWeeklyMonthlyRotatingFull(UI_MediaIconEnum);
        }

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
        
		/// <summary>
        /// Specialized in descendant classes so it can setup an appropriate medium for it's intended scheduling.
        /// </summary>
        /// <param name="si">ScheduleInstance</param>
		protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Unlike the file variant, image runs force both mode and method to Automatic before
            // the cartridge is attached.
            si.Mode = BackupMode.Automatic;
            si.Method = BackupMethod.Automatic;
            // No backup path is set here, so image runs keep the path chosen by the base scheme.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }
        #endregion
    }
}
