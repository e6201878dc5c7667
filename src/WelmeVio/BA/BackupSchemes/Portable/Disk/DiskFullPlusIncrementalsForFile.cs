/*
 * Binds the portable full-plus-incrementals file scheme to hard drives. Each schedule instance is
 * linked to a hard drive named by the medium label and given the scheme's backup file name. The
 * path is not customisable, and the view uses hard-drive images.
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


namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]

    public class DiskFullPlusIncrementalsForFile : PortableFullPlusIncrementalsForFile, IDiskScheme
    {
        public DiskFullPlusIncrementalsForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public DiskFullPlusIncrementalsForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // Every instance gets the same backupFilename; the label only chooses the drive.
            si.BackupPath = backupFilename;
        }

        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }

        public override Control UI_GetViewControl()
        {
            // Built with MediaImagesType.hardDrive instead of UI_MediaIconEnum.
            return new ViewPortableFullPlusIncrementals(MediaImagesType.hardDrive);
        }
    }
}
