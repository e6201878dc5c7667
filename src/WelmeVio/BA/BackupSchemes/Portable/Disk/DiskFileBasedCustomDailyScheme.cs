using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.Images;
// Settings shtuff
using WelmeVio.Settings;          // ClassSetting
namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    /// <summary>
    /// 'File backup' based scheme.
    ///</summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
	public class DiskFileBasedCustomDailyScheme : PortableFileBasedCustomDailyScheme
    {
        /// <summary>
        /// Public constructor. Created in the same way as all backup schemes.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public DiskFileBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialisation constructor.
        /// </summary>
        public DiskFileBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// File backups do allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // True, so the user may choose the destination of file backups made with this
                // scheme.
                return true;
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
            // Medium assignment comes first so the base method works on an instance already linked
            // to the labelled hard drive.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            base.CustomiseScheduleInstance(si, mediumLabel);
        }
    }
}
