/*
 * Adapts the basic fixed scheme to FTP. Each schedule instance it customises is linked to a new
 * FTPLocation, and its backup path gets the engine's backup file extension appended. The user may
 * customise the backup path.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPBasic : FixedBasic, IFTPScheme
    {
        public FTPBasic(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPBasic(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            // This replaces any medium already linked. The append that follows turns a path such
            // as nightly with extension .bak into nightly.bak.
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
