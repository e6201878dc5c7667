using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupSchemes.Controls;
using System.Windows.Forms;
// Settings schtuff
using WelmeVio.Settings;          // ClassSetting
namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    /// <summary>
    /// Backup scheme to be used only for the Disk Imaging engine
    ///</summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
	public class DiskImagingCustomDailyScheme : PortableCustomDailyScheme
    {
        /// <summary>
        /// Public constructor. Created in the same way as all backup schemes.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public DiskImagingCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialisation constructor.
        /// </summary>
        public DiskImagingCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Disk Imaging backups do not allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            // Always false, so the user is never offered a choice of path for a disk-image job
            // under this scheme.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Overridden to allow the creation of a ScheduleInstance of type 
        /// DestinationHardDrive, which corresponds to a hard drive backup destination.
        /// </summary>
        /// <param name="si">The ScheduleInstance to create.</param>
        /// <param name="mediumLabel">A custom media label the user specifies, i.e. "Drive D".</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each schedule instance is tied to a hard drive named by the user's label; the base
            // method is not called, so the path it may set is skipped here.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
        }
    }
}
