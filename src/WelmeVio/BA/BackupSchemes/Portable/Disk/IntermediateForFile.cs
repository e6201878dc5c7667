/*
 * Binds the portable intermediate file scheme to hard drives. Each schedule instance is linked to
 * a drive named by the medium label and given the scheme's backup file name. The path is fixed,
 * and the view shows this scheme's media icon.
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

    public class IntermediateForFile : PortableIntermediateForFile, IDiskScheme
    {
        public IntermediateForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public IntermediateForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // The file name is the same for every instance; only the drive differs by label.
            si.BackupPath = backupFilename;
        }

        public override Control UI_GetViewControl()
        {
            return new ViewPortableIntermediate(this.UI_MediaIconEnum);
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
