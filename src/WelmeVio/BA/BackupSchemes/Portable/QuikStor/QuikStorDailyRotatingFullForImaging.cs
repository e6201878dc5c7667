/*
 * Provides the daily rotating full scheme for imaging backups on QuikStor cartridges. The static
 * constructor seeds three static [LocalizedSetting] strings with English defaults and then calls
 * LocalizedSettings.Load, and the UI_ name, description and recommendation properties return those
 * strings. The instance constructor passes false, false to GenericRotatingFullForImaging and
 * replaces the pool-size option. CustomiseScheduleInstance gives each instance its own
 * QuikStorCartridge, and ViewDailyRotatingFull is the view.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// QuikStor daily rotating full scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    [SettingContext("Quikstor scheme descriptions: daily backups", "JS_schd_select_quikstor_rotatefull.jpg")]
    public class QuikStorDailyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        /// <summary>
        /// Static and shared by all instances; read by UI_Name.
        /// </summary>
        [LocalizedSetting]
        static string lsName;

        /// <summary>
        /// Static and shared by all instances; read by UI_BriefDescription.
        /// </summary>
        [LocalizedSetting]
        static string lsDescription;

        /// <summary>
        /// Static and shared by all instances; read by UI_RecommendedFor.
        /// </summary>
        [LocalizedSetting]
        static string lsRecommendedFor;

        /// <summary>
        /// The false, false flags match those in the directory and file variants.
        /// </summary>
        public QuikStorDailyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, false, false)
        {
            // Runs after the base constructor, so this option is the one in effect for newly built
            // instances.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyRotatingFullForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        static QuikStorDailyRotatingFullForImaging()
        {
            // Assigned before Load so that anything Load stores replaces these English defaults.
            lsName = "Daily rotating full";
            lsDescription = "Daily full backups on removable hard drives";
            lsRecommendedFor = "Organizations who only need recent backups";

            // Executes a single time per type.
            LocalizedSettings.Load(typeof(QuikStorDailyRotatingFullForImaging));
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // One new cartridge per call, with no change to the path.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }


        #region overrides

        public override Control UI_GetViewControl()
        {
            return new ViewDailyRotatingFull(UI_MediaIconEnum);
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
            // Returns the shared static value, so every instance reports the same text.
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
