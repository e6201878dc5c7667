/*
 * Binds the portable month-based file archive scheme to hard drives. Each schedule instance gets a
 * drive from its medium label plus the scheme's backup file name. The path is fixed, and the view
 * uses this scheme's media icon.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;


namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]

    public class MonthBasedArchiveForFile : PortableMonthBasedArchiveForFile, IDiskScheme
    {
        public MonthBasedArchiveForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public MonthBasedArchiveForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // Sets the same backupFilename on every instance, which the directory and imaging
            // month-based variants do not do.
            si.BackupPath = backupFilename;
        }

        public override Control UI_GetViewControl()
        {
            return new ViewPortableMonthBasedArchive(this.UI_MediaIconEnum);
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
