/*
 * Offers the file-based rotating full scheme as a daily rotation on removable hard drives. The
 * localized name, description and recommendation sit in static fields that are handed to
 * LocalizedSettings once per type, and the UI properties read them back. The engine-capabilities
 * constructor passes false, false to the base and fixes the hard-drive pool flags. The view
 * control is built with this scheme's media icon.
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

    public class DailyRotatingFullForFile : GenericRotatingFullForFile
    {
        /// <summary>
        /// The static field initializers have already assigned the English defaults by the time
        /// this runs.
        /// </summary>
        static DailyRotatingFullForFile()
        {
            LocalizedSettings.Load(typeof(DailyRotatingFullForFile));
        }
        [LocalizedSetting]
        static private string lsName = "Daily rotating full";
        [LocalizedSetting]
        static private string lsDescription = "Daily full backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who only need recent backups";

        public DailyRotatingFullForFile(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, false, false)
        {
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }
        /// <summary>
        /// Does not set poolSize, so a deserialized instance gets it only from the base
        /// constructor.
        /// </summary>
        public DailyRotatingFullForFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override Control UI_GetViewControl()
        {
            // Passes UI_MediaIconEnum, so the view gets the icon this scheme reports; the
            // directory variant omits it.
            return new ViewDailyRotatingFull(UI_MediaIconEnum);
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
