/*
 * Professional schedule that sends backups to FTP: each schedule instance gets a new FTP location,
 * and the engine's file extension is added to the end of its backup path.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.Core;

using WelmeVio.BA.BackupDestinations.Fixed;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.Backup)]
    public class FTPProfessional : FixedProfessional, IFTPScheme
    {
        public FTPProfessional(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities) { }

        public FTPProfessional(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The extension is concatenated onto the existing path, e.g. "/bk/full" with ".bak" gives
        /// "/bk/full.bak".
        /// </summary>
        protected override void CustomiseScheduleInstance(ScheduleInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            si.LinkedGenericMedium = ftpLocation;

            // add file extension to actual backup file path
            si.BackupPath = si.BackupPath + engineCapabilities.BackupFileExtension;

        }

        /// <summary>
        /// Lets the user edit the backup path for this scheme.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get { return true; }
        }
    }
}
