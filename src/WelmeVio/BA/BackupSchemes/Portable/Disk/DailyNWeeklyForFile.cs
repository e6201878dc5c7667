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
    /// 'Disk drive files - daily with weekly roll over' backup scheme for data backups.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)]
    public class DailyNWeeklyForFile : PortableDailyNWeeklyForFile, IDiskScheme
    {
        /// <summary>
        /// Creates: <see cref="PortableDailyNWeeklyForFile"/>
        /// </summary>
        /// <param name="engineCapabilities">How to use this backup scheme.</param>
        public DailyNWeeklyForFile(EngineCapabilities engineCapabilities) : base(engineCapabilities) {}

        /// <summary>
        /// De-serialisation constructor.
        /// </summary>
        public DailyNWeeklyForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Overridden to allow the creation of a ScheduleInstance of type 
        /// DestinationHardDrive, which corresponds to a hard drive backup destination.
        /// </summary>
        /// <param name="si">The ScheduleInstance to create.</param>
        /// <param name="mediumLabel">A custom media label the user specifies, i.e. "Drive D".</param>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // The label the user enters becomes the hard drive's name, for example "Drive D".
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
            // The path is always the scheme's backupFilename, consistent with
            // AllowCustomiseBackupPath returning false.
            si.BackupPath = backupFilename;
        }

        /// <summary>
        /// Used ONLY in the DataBackupWizard to display the appropriate UI control.
        /// </summary>
        /// <returns>A UI control for the wizard.</returns>
        public override Control UI_GetViewControl()
        {
            // The scheme's own media icon is passed on, so the view matches the destination type.
            return new ViewPortableDailyNWeekly(UI_MediaIconEnum);
        }

        /// <summary>
        /// File backups do not allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // Always false; the path assigned in CustomiseScheduleInstance cannot be changed
                // by the user.
                return false;
            }
        }
    }
}
