/*
 * Binds the portable month-based directory archive scheme to hard drives. Localized settings are
 * loaded once per type, and each schedule instance is linked to a drive from its medium label. The
 * backup path cannot be customised.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]

    public class MonthBasedArchiveForDirectory : PortableMonthBasedArchiveForDirectory
    {
        static MonthBasedArchiveForDirectory() { LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); }
        public MonthBasedArchiveForDirectory(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public MonthBasedArchiveForDirectory(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Unlike the file variant, BackupPath is not assigned here, so it keeps whatever the
            // schedule instance already holds.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
        }

        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return false;
            }
        }
    }
}
