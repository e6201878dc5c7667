/*
 * Presents the directory-based rotating full scheme as a daily rotation on removable hard drives.
 * A static constructor hands the type to LocalizedSettings once the default English name,
 * description and recommendation strings are in place, and the UI properties return those static
 * strings. The engine-capabilities constructor passes false for both flags to the base and sets a
 * hard-drive pool size. The deserialization constructor only defers to the base.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Portable.Disk.Controls;
using WelmeVio.Globalization;


namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    [SettingContext("Hard drive scheme: Full daily, used in the wizard and when editing a job", "JS_schd_select_portable_dailyrotating.jpg")]

    public class DailyRotatingFullForDirectory : GenericRotatingFullForDirectory
    {
        /// <summary>
        /// C# runs the static field initializers below before this body, so the defaults already
        /// exist when Load receives the type.
        /// </summary>
        static DailyRotatingFullForDirectory()
        {
            LocalizedSettings.Load(typeof(DailyRotatingFullForDirectory));
        }
        [LocalizedSetting]
        static private string lsName = "Daily rotating full";
        [LocalizedSetting]
        static private string lsDescription = "Daily full backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who only need recent backups";

        public DailyRotatingFullForDirectory(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, false, false)
        {
            // Uses the same (true, false, false) pool flags as the file and imaging daily
            // variants; the daily/weekly/monthly variants use (true, true, true).
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }
        public DailyRotatingFullForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }


        public override Control UI_GetViewControl()
        {
            // A new control is returned on every call. Unlike the file variant, no media icon is
            // passed to the view.
            return new ViewDailyRotatingFull();
        }

        public override string UI_RecommendedFor
        {
            get
            {
                return lsRecommendedFor;
            }
        }

        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        public override string UI_BriefDescription
        {
            get
            {
                return lsDescription;
            }
        }
    }
}
