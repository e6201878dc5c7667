/*
 * Adapts the intermediate fixed scheme to FTP. Each schedule instance it customises is linked to a
 * new FTPLocation, and the engine's backup file extension is appended to its backup path. The user
 * may change the backup path.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPIntermediate : FixedIntermediate, IFTPScheme
    {
        public FTPIntermediate(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPIntermediate(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            // This overwrites any medium already linked. The path suffix is taken from
            // engineCapabilities, so monthly with .bak becomes monthly.bak.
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
