/*
 * Provides a manual FTP backup scheme that attaches a new FTPLocation to each backup instance it
 * customises. Unlike the scheduled FTP schemes in this folder, it does not append a file extension
 * to the path. It reports the default path and media label descriptions from ManualBackupScheme,
 * allows a custom backup path, and loads its localized settings in the static constructor before
 * the type is first used.
 */
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Core;
using WelmeVio.Settings;
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes.Fixed.FTP
{
    [Serializable]
    [ClassSetting(ClassSectionType.Backup)]
    [SettingContext("Defaults for running a manual ftp backup", "")]
    public class FTPManualScheme : ManualBackupScheme
    {
        public FTPManualScheme(EngineCapabilities engineCapabilities) : base(false, engineCapabilities)
        {
        }

        public FTPManualScheme(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static FTPManualScheme()
        {
            Globalization.LocalizedSettings.Load(typeof(FTPManualScheme));
        }

        protected override void CustomiseBackupInstance(BackupInstance si, String mediumLabel)
        {
            FTPLocation ftpLocation = new FTPLocation();
            // Any medium already linked to the instance is replaced. The path is left unchanged.
            si.LinkedGenericMedium = ftpLocation;
        }

        public override String BackupPathDescription
        {
            get { return ManualBackupScheme.lsDefaultBackupPath; }
        }
        public override String MediaLabelDescription
        {
            get { return ManualBackupScheme.lsDefaultMediaLabel; }
        }
        public override bool AllowCustomiseBackupPath
        {
            get { return true; }

        }

    }
}
