/*
 * Adapts the generic daily-backup, weekly-rotating imaging scheme to QuikStor cartridges. The
 * pool-size option is replaced in the instance constructor, and LocalizedSettings is loaded for
 * this type once in the static constructor. Each schedule instance is linked to a new
 * QuikStorCartridge. ViewDailyBackupWeeklyRotating is shown with the QuikStor image set, and the
 * backup path is reported as not customisable.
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
    public class QuikStorDailyBackupWeeklyRotatingForImaging : GenericDailyBackupWeeklyRotatingForImaging
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorDailyBackupWeeklyRotatingForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities) {
            // Set only on this construction path and after the base constructor, so it takes
            // precedence over a base-assigned option; deserialized objects keep what the base
            // restores.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyBackupWeeklyRotatingForImaging(SerializationInfo info, StreamingContext context): base(info, context) { }

        /// <summary>
        /// Static constructors run once per type, so the Load call happens a single time however
        /// many instances exist.
        /// </summary>
        static QuikStorDailyBackupWeeklyRotatingForImaging()
        {
            LocalizedSettings.Load(typeof(QuikStorDailyBackupWeeklyRotatingForImaging));
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // A new cartridge per call; the backup path is not touched here.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
        }

        #region overrides

        public override Control UI_GetViewControl()
        {
            // Passes MediaImagesType.QuikStor directly instead of an inherited icon property.
            return new ViewDailyBackupWeeklyRotating(MediaImagesType.QuikStor);
        }

        /// <summary>
        /// Always false for this scheme.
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
