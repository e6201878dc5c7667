using System;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.BA.BackupSchemes;
using System.Runtime.Serialization;
using System.Windows.Forms;
// Settings shtuff
using WelmeVio.Settings;          // ClassSetting
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    /// <summary>
    /// 'Move File Only' disk scheme for data backups
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
    public class BasicForFile : PortableBasicForFile, IDiskScheme
    {
        /// <summary>
        /// Creates: <see cref="PortableBasicForFile"/>
        /// </summary>
        /// <param name="engineCapabilities">How to use this backup scheme.</param>
        public BasicForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        /// <summary>
        /// De-serialisation constructor.
        /// </summary>
        public BasicForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Overridden to allow the creation of a ScheduleInstance of type 
        /// DestinationHardDrive, which corresponds to a hard drive backup destination.
        /// </summary>
        /// <param name="si">The ScheduleInstance to create.</param>
        /// <param name="mediumLabel">A custom media label the user specifies, i.e. "Drive D".</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The medium is a hard drive carrying the user's label, for example "Drive D".
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // Every instance writes to the scheme's backupFilename, since the user is not allowed
            // to pick a path here.
            si.BackupPath = backupFilename;
        }

        /// <summary>
        /// Used ONLY in the DataBackupWizard to display the appropriate UI control.
        /// </summary>
        /// <returns>A UI control for the wizard.</returns>
        public override Control UI_GetViewControl()
        {
            // Uses the shared portable basic view, passing the scheme's own media icon rather than
            // a fixed hard drive icon.
            return new ViewPortableBasic(base.UI_MediaIconEnum);
        }

        /// <summary>
        /// File backups do not allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // Always false, which matches the fixed backupFilename assigned in
                // CustomiseScheduleInstance.
                return false;
            }
        }
    }
}
