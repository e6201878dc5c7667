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
    /// File variant of the daily and weekly rotating full scheme; no pool size is set here, unlike
    /// the monthly schemes.
    /// </summary>
    [Serializable, ClassSetting(ClassSectionType.detailed)]
    [SettingContext("Quikstor scheme descriptions: daily weekly rotating full", "JS_schd_select_quikstor_dayweek.jpg")]
    public class QuikStorDailyWeeklyRotatingFullForFile : GenericRotatingFullForFile
    {
        [LocalizedSetting]
        private static string lsName;
        [LocalizedSetting]
        private static string lsDescription;
        [LocalizedSetting]
        private static string lsRecommendedFor;

        // This constructor is called when a new Quikstor daily weekly rotating full scheme is created
        public QuikStorDailyWeeklyRotatingFullForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, true, false)
        { }

        /// <summary>
        /// Deserialization constructor; all state is restored by the base.
        /// </summary>
        public QuikStorDailyWeeklyRotatingFullForFile(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        static QuikStorDailyWeeklyRotatingFullForFile()
        {
            lsName = "Daily + weekly rotating full";
            lsDescription = "Daily and weekly full backups on removable hard drives";
            lsRecommendedFor = "Organiations who require backups going back a number of weeks";
            // The defaults above stand unless localized settings for this type supply
            // replacements.
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }


        #region Overrides
        /// <summary>
        /// Specialized in descendant classes so it can setup an appropriate medium for it's intended scheduling.
        /// </summary>
        /// <param name="si">ScheduleInstance</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Attaches a labelled QuikStor cartridge; the backup path is left unchanged.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        public override Control UI_GetViewControl()
        {
            // Shares the daily and weekly view with the folder and image variants.
            return new ViewDailyWeeklyRotatingFull(UI_MediaIconEnum);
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
        
        #endregion

    }
}
