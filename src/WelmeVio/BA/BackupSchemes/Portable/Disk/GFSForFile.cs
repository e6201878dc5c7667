using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes;
using System.Runtime.Serialization;
using System.Windows.Forms;
// Settings shtuff
using WelmeVio.Settings;          // ClassSetting
using WelmeVio.BA.Images;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{	/// <summary>
    /// 'Grandfather, Father, Son Rotation - Copy Files' GFS scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
    public class GFSForFile : PortableGFSForFile, IDiskScheme
    {
		/// <summary>
        /// Public constructor. Created in the same way as all backup schemes.
        /// </summary>
        /// <param name="engineCapabilities"></param>
        public GFSForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// Deserialisation constructor.
        /// </summary>
        public GFSForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Overridden to allow the creation of a ScheduleInstance of type 
        /// DestinationHardDrive, which corresponds to a hard drive backup destination.
        /// </summary>
        /// <param name="si">The ScheduleInstance to create.</param>
        /// <param name="mediumLabel">A custom media label the user specifies, i.e. "Drive D".</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Every GFS instance is linked to a hard drive named by the user's label.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // All instances share backupFilename, since this scheme gives no choice of path.
            si.BackupPath = backupFilename;
        }

        /// <summary>
        /// Used ONLY in the DataBackupWizard to display the appropriate UI control.
        /// </summary>
        /// <returns>A UI control for the wizard.</returns>
        public override Control UI_GetViewControl()
        {
            // The GFS view receives the scheme's media icon so its pools show the correct medium.
            return new ViewPortableGFS(base.UI_MediaIconEnum);
        }

        /// <summary>
        /// File backups do not allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // Always false, matching the fixed path set in CustomiseScheduleInstance.
                return false;
            }
        }
    }
}
