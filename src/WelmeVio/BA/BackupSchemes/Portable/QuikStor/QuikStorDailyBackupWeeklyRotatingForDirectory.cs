/*
 * Adapts the generic daily-backup, weekly-rotating directory scheme to QuikStor cartridges. The
 * instance constructor replaces the pool-size option after the base has run, and the static
 * constructor hands the type to LocalizedSettings once. CustomiseScheduleInstance attaches a new
 * QuikStorCartridge to each schedule instance. The overrides fix the view to the QuikStor icon set
 * and turn off backup-path customisation.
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
    [SettingContext("Quikstor scheme descriptions: daily backups", "JS_schd_select_quikstor_rotatefull.jpg")]
    public class QuikStorDailyBackupWeeklyRotatingForDirectory : GenericDailyBackupWeeklyRotatingForDirectory
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorDailyBackupWeeklyRotatingForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) {
            // Assigned after the base constructor has finished, so this value replaces any the
            // base set; the deserialization constructor does not repeat the assignment.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyBackupWeeklyRotatingForDirectory(SerializationInfo info, StreamingContext context): base(info, context) { }

        /// <summary>
        /// A static constructor runs once per type before first use, so Load receives this exact
        /// type rather than the generic base.
        /// </summary>
        static QuikStorDailyBackupWeeklyRotatingForDirectory()
        {
            LocalizedSettings.Load(typeof(QuikStorDailyBackupWeeklyRotatingForDirectory));
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Only the medium is set; the path is left as it is.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region overrides

        public override Control UI_GetViewControl()
        {
            // The media type is given explicitly as MediaImagesType.QuikStor, where the portable
            // basic schemes pass the inherited UI_MediaIconEnum.
            return new ViewDailyBackupWeeklyRotating(MediaImagesType.QuikStor);
        }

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
