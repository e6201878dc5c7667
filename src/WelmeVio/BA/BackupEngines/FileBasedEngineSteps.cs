/*
 * Holds the activity texts the monitor shows while a file-based job runs, one public static string
 * per step. Each string is marked with LocalizedSetting and loaded through LocalizedSettings when
 * the type is first used. The strings written here are the English defaults that exist before that
 * load runs.
 */
using WelmeVio.Globalization;
using WelmeVio.Settings;
using System;

namespace WelmeVio.BA.BackupEngines
{
    /// <summary>
    /// File-based engines steps.
    /// </summary>
    [Serializable]
    [SettingContext("Activity descriptions, displayed in the monitor when running an ntbackup job", "MC_tm_mo_ntrun_w_sql.jpg")]
    public class FileBasedEngineSteps
    {
        #region Constructor
        /// <summary>
        /// C# runs the static field initializers immediately before this body. So the defaults are
        /// already assigned when Load runs, and both steps finish before any field is first read.
        /// </summary>
        static FileBasedEngineSteps()
        {
            LocalizedSettings.Load(typeof(FileBasedEngineSteps));
        }
        #endregion

        /// <summary>
        /// These are writable static fields, not constants. A const would be compiled into calling
        /// code, while a field is read at run time, so readers always see whatever value it
        /// currently holds.
        /// </summary>
        [LocalizedSetting]
        public static string CheckingDestination = "Check destination";

        [LocalizedSetting]
        public static string RansomwareScan = "CryptoSafeGuard™ scan";

        [LocalizedSetting]
        public static string CollectForensics = "Collect forensic data";

        [LocalizedSetting]
        public static string Copy = "Copy backup file";

        [LocalizedSetting]
        public static string FTP = "FTP backup file";

        [LocalizedSetting]
        public static string Rsync = "Remote sync (rsync) backup file";

        [LocalizedSetting]
        public static string PrepareForFileBackup = "Prepare for file backup";

        [LocalizedSetting]
        public static string EjectMedia = "Eject media";

        [LocalizedSetting]
        public static string NTFSAttributeSet = "Set NTFS attributes";

        [LocalizedSetting]
        public static string CompileMediaUsageReport = "Compile usage report";

        [LocalizedSetting]
        public static string SnapshotStart = "Activate open file manager";

        [LocalizedSetting]
        public static string CacheActivate = "Activate backup cache";

        [LocalizedSetting]
        public static string CacheDeactivate = "Deactivate backup cache";

        [LocalizedSetting]
        public static string CreateQuickRestorePoints = "Create quick restore points";
    }
}
