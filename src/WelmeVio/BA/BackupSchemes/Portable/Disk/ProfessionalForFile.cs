/*
 * Binds the portable professional file scheme to hard drives. Every schedule instance is linked to
 * a drive made from its medium label and given the scheme's backup file name. Customising the path
 * is reported as off, and the view shows this scheme's media icon.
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

    public class ProfessionalForFile : PortableProfessionalForFile, IDiskScheme
    {
        public ProfessionalForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public ProfessionalForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // The same file name goes to every instance regardless of its label.
            si.BackupPath = backupFilename;
        }

        public override Control UI_GetViewControl()
        {
            return new ViewPortableProfessional(this.UI_MediaIconEnum);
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
