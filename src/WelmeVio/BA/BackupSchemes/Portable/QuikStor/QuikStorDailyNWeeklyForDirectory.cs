/*
 * Binds the portable daily and N-weekly directory scheme to QuikStor cartridges. Schedule building
 * stays in PortableDailyNWeeklyForDirectory. This subclass attaches a new QuikStorCartridge and
 * the inherited backupDirectory to each schedule instance, supplies ViewPortableDailyNWeekly, and
 * reports the backup path as fixed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Disk;
using WelmeVio.BA.BackupSchemes.Portable.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.QuikStor
{
    /// <summary>
    /// Portable scheme: Daily and N weekly, directory based backups
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.UserSetting)]
    public class QuikStorDailyNWeeklyForDirectory : PortableDailyNWeeklyForDirectory
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public QuikStorDailyNWeeklyForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialization constructor.  Place any initialization in the OnDeserialized method.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public QuikStorDailyNWeeklyForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each call builds its own cartridge from the label it receives.
            si.LinkedGenericMedium = new QuikStorCartridge(mediumLabel);
            // All instances share the one inherited directory value as their path, so labels
            // differ but paths do not.
            si.BackupPath = backupDirectory;
        }
        public override Control UI_GetViewControl()
        {
            // The icon set comes from the inherited UI_MediaIconEnum and is not fixed in this
            // class.
            return new ViewPortableDailyNWeekly(UI_MediaIconEnum);
        }

        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
    }
}
