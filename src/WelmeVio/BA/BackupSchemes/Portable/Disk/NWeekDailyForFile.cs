/*
 * Binds the portable N-week daily file scheme to hard drives. Each schedule instance is linked to
 * a drive named by its medium label and given the scheme's backup file name. The path is fixed,
 * and the view receives this scheme's media icon.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    public class NWeekDailyForFile : PortableNWeekDailyForFile, IDiskScheme
    {
        public NWeekDailyForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public NWeekDailyForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // backupFilename is shared by every instance; the label alone decides the drive.
            si.BackupPath = backupFilename;
        }

        public override Control UI_GetViewControl()
        {
            return new ViewPortableNWeekDaily(this.UI_MediaIconEnum);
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
