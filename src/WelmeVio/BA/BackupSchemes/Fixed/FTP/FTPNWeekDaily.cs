using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    /// <summary>
    /// N-week daily schedule that sends backups to FTP and names each backup file with the engine's
    /// extension.
    /// </summary>
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPNWeekDaily : FixedNWeekDaily, IFTPScheme
    {
        public FTPNWeekDaily(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPNWeekDaily(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The extension is appended to whatever path is already set, e.g. "/bk/mon" with ".bak"
        /// gives "/bk/mon.bak".
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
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
