using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes;
using System.Runtime.Serialization;
using WelmeVio.BA.Images;
using System.Windows.Forms;
// Settings shtuff
using WelmeVio.Settings;          // ClassSetting
namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    /// <summary>
    /// 'Folder backup' based scheme.
    ///</summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
    public class DiskDirectoryBasedCustomDailyScheme : PortableDirectoryBasedCustomDailyScheme
    {
        /// <summary>
        /// Public constructor. Created in the same way as all backup schemes.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public DiskDirectoryBasedCustomDailyScheme(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialisation constructor.
        /// </summary>
        public DiskDirectoryBasedCustomDailyScheme(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Directory backups allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // True, so the wizard lets the user choose the folder for this scheme.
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
            // The hard drive medium is set before the base call, so the base customisation sees an
            // instance that already has its medium.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            base.CustomiseScheduleInstance(si, mediumLabel);

        }
    }
}
