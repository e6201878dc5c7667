/*
 * Adapts the GFS fixed scheme to FTP. Every schedule instance it customises is pointed at a fresh
 * FTPLocation, and the engine's backup file extension is appended to the instance's backup path.
 * Customising the backup path is allowed.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPGFS : FixedGFS, IFTPScheme
    {
        public FTPGFS(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPGFS(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            // Any earlier medium is replaced. The extension is then concatenated with no separator
            // added, so weekly plus .bak gives weekly.bak.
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
