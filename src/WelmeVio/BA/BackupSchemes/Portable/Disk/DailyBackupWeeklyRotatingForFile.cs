/*
 * Specialises the generic daily-backup weekly-rotating file scheme for hard drives. It hands the
 * type to LocalizedSettings once, sets the drive pool options at construction and builds its view
 * with hard-drive images.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.Images;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    [SettingContext("Hard drive scheme: Full daily, used in the wizard and when editing a job", "JS_schd_select_portable_dailyrotating.jpg")]

    public class DailyBackupWeeklyRotatingForFile : GenericDailyBackupWeeklyRotatingForFile
    {
        static DailyBackupWeeklyRotatingForFile()
        {
            LocalizedSettings.Load(typeof(DailyBackupWeeklyRotatingForFile));
        }

        public DailyBackupWeeklyRotatingForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            // Overwrites the pool size the base constructor set up, using the same (true, false,
            // false) flags as the other daily rotating hard-drive schemes in this folder.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }
        /// <summary>
        /// Used for deserialization. poolSize is not reassigned here, so it keeps whatever value
        /// the base constructor gives it.
        /// </summary>
        public DailyBackupWeeklyRotatingForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            return new ViewDailyBackupWeeklyRotating(MediaImagesType.hardDrive);
        }
    }
}
