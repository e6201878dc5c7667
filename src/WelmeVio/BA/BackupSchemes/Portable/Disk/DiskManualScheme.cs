/*
 * Supplies defaults for manual backups to a hard drive. A localized media-label caption is loaded
 * once per type, and each backup instance is linked to a hard drive built from the label. The
 * backup path description falls back to the shared manual default.
 */
using System;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Globalization;
using System.Runtime.Serialization;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Portable.Disk
{
    [Serializable]
    [ClassSetting(ClassSectionType.Persistent)]
    [SettingContext("Defaults for running a manual disk backup", "")]

    public class DiskManualScheme : ManualBackupScheme
    {
        static DiskManualScheme()
        {
            LocalizedSettings.Load(typeof(DiskManualScheme));
        }

        /// <summary>
        /// Public static caption, returned by MediaLabelDescription.
        /// </summary>
        [LocalizedSetting]
        static public string lsMediaLabel = "Hard drive label";

        public DiskManualScheme(EngineCapabilities engineCapabilities)
            : base(true, engineCapabilities)
        {
        }
        public DiskManualScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region BackupScheme members **************
        /// <summary>
        /// Only the medium is set here. Unlike the scheduled file schemes in this folder,
        /// BackupPath is not assigned.
        /// </summary>
        protected override void CustomiseBackupInstance(BackupInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
        }
        public override string BackupPathDescription
        {
            get { return ManualBackupScheme.lsDefaultBackupPath; }
        }
        public override string MediaLabelDescription
        {
            get
            {
                return lsMediaLabel;
            }
        }
        /// <summary>
        /// True, unlike the schemes here that override this to false.
        /// </summary>
        public override bool AllowCustomiseBackupPath
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
