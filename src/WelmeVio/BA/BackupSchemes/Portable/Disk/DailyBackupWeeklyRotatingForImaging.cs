using System;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations.Portable;
using System.Runtime.Serialization;
using WelmeVio.BA.Images;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using System.Windows.Forms;
// Settings shtuff
using WelmeVio.Settings;          // ClassSetting
using WelmeVio.Globalization;     // LocalizedSettings

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    /// <summary>
    /// 'Direct Daily Backup and 5 Week Rotating' disk backup scheme.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)] 
    public class DailyBackupWeeklyRotatingForImaging : GenericDailyBackupWeeklyRotatingForImaging
    {
        /// <summary>
        /// Creates: <see cref="GenericDailyBackupWeeklyRotatingForImaging"/>
        /// </summary>
        /// <param name="engineCapabilities">How to use this backup scheme.</param>
        public DailyBackupWeeklyRotatingForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            // Set only for newly created schemes; the deserialisation constructor keeps whatever
            // pool size was saved.
            this.poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// De-serialisation constructor.
        /// </summary>
        public DailyBackupWeeklyRotatingForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Localized settings load once per type, before any instance or static member is used.
        /// </summary>
        static DailyBackupWeeklyRotatingForImaging() {
            LocalizedSettings.Load(typeof(DailyBackupWeeklyRotatingForImaging));
        }

        /// <summary>
        /// Disk Imaging backups do not allow you to customise the backup location.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                // Always false, so disk-image jobs under this scheme never offer a custom backup
                // path.
                return false;
            }
        }

        /// <summary>
        /// Returns the UI control, complete with correct media icons, for the Data Manager.
        /// </summary>
        /// <returns>The UI control.</returns>
        public override Control UI_GetViewControl()
        {
            // For hard drive, the hardDrive icon type is shown rather than the scheme's own media type.
            return new ViewDailyBackupWeeklyRotating(MediaImagesType.hardDrive);
        }
    }
}
