/*
 * Binds the portable month-based imaging archive scheme to hard drives. Localized settings load
 * once per type, and each schedule instance is linked to a drive made from its medium label. Path
 * customisation is reported as off.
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

    public class MonthBasedArchiveForImaging : PortableMonthBasedArchiveForImaging
    {
        /// <summary>
        /// Passes its own type, found through the running static constructor.
        /// </summary>
        static MonthBasedArchiveForImaging() { LocalizedSettings.Load(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); }
        public MonthBasedArchiveForImaging(EngineCapabilities engineCapabilities) : base(engineCapabilities) { }
        public MonthBasedArchiveForImaging(SerializationInfo info, StreamingContext context) : base(info, context) { }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Only the medium is set; BackupPath keeps the value the instance already carries.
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
