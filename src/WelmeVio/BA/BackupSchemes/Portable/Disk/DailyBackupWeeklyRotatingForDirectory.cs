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
    [SettingContext("Hard drive scheme: Full daily/weekly/monthly, used in the wizard and when editing a job", "JS_schd_select_portable_dayweekmonth.jpg")]
    [Serializable]
    [ClassSetting(ClassSectionType.DestinationScheme)] 
    public class DailyBackupWeeklyRotatingForDirectory : GenericDailyBackupWeeklyRotatingForDirectory
    {
        /// <summary>
        /// Creates: <see cref="GenericDailyBackupWeeklyRotatingForDirectory"/>
        /// </summary>
        /// <param name="engineCapabilities">How to use this backup scheme.</param>
        public DailyBackupWeeklyRotatingForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            // The pool size is created after the base constructor, so it replaces any pool size
            // the base sets; deserialised instances skip this and keep the stored value.
            this.poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }

        /// <summary>
        /// De-serialisation constructor.
        /// </summary>
        public DailyBackupWeeklyRotatingForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The static constructor loads localized settings for this type once, before first use, so
        /// the SettingContext strings are in place before the view appears.
        /// </summary>
        static DailyBackupWeeklyRotatingForDirectory() {
            LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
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
