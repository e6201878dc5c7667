/*
 * Provides a manual CryptoSafeGuard scan scheme that links each backup instance to a newly created
 * local directory location. It reuses the default path and media label descriptions from
 * ManualBackupScheme and lets the user customise the backup path. The static constructor loads the
 * type's localized settings once, before the type is first used.
 */
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Core;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Fixed.CryptoSafeGuard
{
    [Serializable]
    [ClassSetting(ClassSectionType.Backup)]
    [SettingContext("Defaults for running a CryptoSafeGuard scan", "")]
    public class CryptoSafeGuardManualScheme : ManualBackupScheme
    {
        public CryptoSafeGuardManualScheme(EngineCapabilities engineCapabilities) : base(false, engineCapabilities)
        {
        }

        public CryptoSafeGuardManualScheme(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        static CryptoSafeGuardManualScheme()
        {
            LocalizedSettings.Load(typeof(CryptoSafeGuardManualScheme));
        }

        protected override void CustomiseBackupInstance(BackupInstance si, String mediumLabel)
        {
            LocalDirectoryLocation loc = new LocalDirectoryLocation();
            // Each call links a new LocalDirectoryLocation, replacing any medium already set on
            // the instance.
            si.LinkedGenericMedium = loc;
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
