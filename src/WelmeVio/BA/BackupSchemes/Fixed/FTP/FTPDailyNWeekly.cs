/*
 * Adapts the daily-and-weekly fixed scheme to FTP. Each schedule instance it customises gets a new
 * FTPLocation as its medium, and the engine's backup file extension is added to the end of its
 * backup path. The backup path stays customisable.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPDailyNWeekly : FixedDailyNWeekly, IFTPScheme
    {
        public FTPDailyNWeekly(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPDailyNWeekly(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            // The new location replaces any existing medium. The path is then extended in place,
            // so daily plus .bak becomes daily.bak.
            si.LinkedGenericMedium = ftpLocation;

            // add file extension to actual backup file path
            si.BackupPath = si.BackupPath + engineCapabilities.BackupFileExtension;
        }

        public override bool AllowCustomiseBackupPath
        {
            get { return true; }
        }

    }
}
