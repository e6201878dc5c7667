/*
 * Adapts the imaging rotating full scheme to a daily rotation on removable hard drives. Its
 * display strings are static localized settings loaded once per type. The main constructor passes
 * false, false to the base and sets the hard-drive pool flags, and the backup path is reported as
 * not customisable.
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

    public class DailyRotatingFullForImaging : GenericRotatingFullForImaging
    {
        /// <summary>
        /// Static field initializers run before this body, so Load sees the English defaults
        /// already assigned.
        /// </summary>
        static DailyRotatingFullForImaging()
        {
            LocalizedSettings.Load(typeof(DailyRotatingFullForImaging));
        }
        [LocalizedSetting]
        static private string lsName = "Daily rotating";
        [LocalizedSetting]
        static private string lsDescription = "Daily backups on removable hard drives";
        [LocalizedSetting]
        private static string lsRecommendedFor = "Organizations who require daily images";

        public DailyRotatingFullForImaging(EngineCapabilities engineCapabilities)
            : base(engineCapabilities, false, false)
        {
            // The (true, false, false) flags match the directory and file daily variants.
            poolSize = new SchOptHardDrivePoolSize(true, false, false);
        }
        public DailyRotatingFullForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Returns a new control on every call, built without a media icon.
        /// </summary>
        public override Control UI_GetViewControl()
        {
            return new ViewDailyRotatingFull();
        }

        /// <summary>
        /// Fixed at false regardless of state. The directory and file daily variants do not
        /// override this and inherit the base value.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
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
