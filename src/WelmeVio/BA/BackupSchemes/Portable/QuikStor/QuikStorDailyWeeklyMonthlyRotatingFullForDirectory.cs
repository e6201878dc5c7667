/*
 * Provides the daily, weekly and monthly rotating full scheme for directory backups on QuikStor
 * cartridges. The static constructor gives three static [LocalizedSetting] strings English
 * defaults and then calls LocalizedSettings.Load with this class's type, found by reflection. The
 * UI_ properties return those strings. Instances pass true, true to
 * GenericRotatingFullForDirectory and set an all-true pool-size option, where the daily rotating
 * full schemes use false. Each schedule instance gets a new QuikStorCartridge, and the view is
 * ViewDailyWeeklyMonthlyRotatingFull.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// QuikStor daily weekly monthly rotating scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    [SettingContext("Quikstor scheme descriptions: daily weekly monthly rotating full", "JS_schd_select_quikstor_dayweekmonth.jpg")]
    public class QuikStorDailyWeeklyMonthlyRotatingFullForDirectory : GenericRotatingFullForDirectory
    {
        /// <summary>
        /// Shared by every instance and returned by UI_Name.
        /// </summary>
        [LocalizedSetting]
        static string lsName;

        /// <summary>
        /// Shared by every instance and returned by UI_BriefDescription.
        /// </summary>
        [LocalizedSetting]
        static string lsDescription;

        /// <summary>
        /// Shared by every instance and returned by UI_RecommendedFor.
        /// </summary>
        [LocalizedSetting]
        static string lsRecommendedFor;

        /// <summary>
        /// Passes true, true where the daily rotating full variants pass false, false.
        /// </summary>
        public QuikStorDailyWeeklyMonthlyRotatingFullForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities, true, true)
        {
            // All three flags are true here, unlike the true, false, false option of the
            // daily-only schemes; set after the base constructor, so it takes precedence.
            poolSize = new SchOptHardDrivePoolSize(true, true, true);
        }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyWeeklyMonthlyRotatingFullForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static QuikStorDailyWeeklyMonthlyRotatingFullForDirectory()
        {
            // Written before the Load call, so a value Load stores into these fields replaces
            // them.
            lsName = "Daily + weekly + monthly rotating full";
            lsDescription = "Daily, weekly and monthly full backups on removable hard drives";
            lsRecommendedFor = "Professional organizations who require a large range of backups";

            // Inside this static constructor GetCurrentMethod returns the constructor itself,
            // whose DeclaringType is this class, so Load receives the same Type that typeof would
            // give.
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // A new cartridge per call; the path is left as set elsewhere.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region overrides

        public override Control UI_GetViewControl()
        {
            // Icon set comes from the inherited UI_MediaIconEnum.
            return new ViewDailyWeeklyMonthlyRotatingFull(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }

        public override string UI_RecommendedFor
        {
            // Returns the static field, identical for all instances.
            get { return lsRecommendedFor; }
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_BriefDescription
        {
            get { return lsDescription; }
        }

        #endregion overrides
    }
}
