/*
 * Adapts the generic daily-backup, weekly-rotating file scheme to QuikStor cartridges. The
 * instance constructor swaps in a pool-size option once the base has run, and a static constructor
 * passes the type to LocalizedSettings. Each schedule instance gets its own QuikStorCartridge
 * built from the label. The view and the fixed backup path match the directory and imaging
 * variants.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Data;
using WelmeVio.Settings;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// QuikStor daily backup weekly rotating scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    [SettingContext("Quikstor scheme descriptions: daily backups weekly rotating", "JS_schd_select_quikstor_rotatefull.jpg")]
    public class QuikStorDailyBackupWeeklyRotatingForFile : GenericDailyBackupWeeklyRotatingForFile
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorDailyBackupWeeklyRotatingForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) {
            // Runs after GenericDailyBackupWeeklyRotatingForFile's constructor, so it overrides
            // any pool size set there; objects made by the deserialization constructor skip this
            // line.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyBackupWeeklyRotatingForFile(SerializationInfo info, StreamingContext context): base(info, context) { }

        /// <summary>
        /// Executes once, before the first instance or static member is used, handing
        /// LocalizedSettings this type rather than the base.
        /// </summary>
        static QuikStorDailyBackupWeeklyRotatingForFile()
        {
            LocalizedSettings.Load(typeof(QuikStorDailyBackupWeeklyRotatingForFile));
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Creates a separate cartridge object per call and leaves every other field of the
            // instance alone.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region overrides

        public override Control UI_GetViewControl()
        {
            // Uses the QuikStor media images directly instead of reading an inherited icon
            // property.
            return new ViewDailyBackupWeeklyRotating(MediaImagesType.QuikStor);
        }

        /// <summary>
        /// Fixed at false, as in the other QuikStor schemes built on fixed paths.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
        #endregion overrides
    }
}
