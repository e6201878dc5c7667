using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.DB
{
    /// <summary>
    /// Types of database backups, not currently shown anywhere
    /// </summary>
    [LocalizedSetting, SettingContext("Types of database backups, not currently shown anywhere", "")]
    public enum BackupType : int
    {
        /// <summary>
        /// No Backup
        /// </summary>
        [Description("No Backup")]
        None = 0,

        /// <summary>
        /// Full Backup
        /// </summary>
        [Description("Full Backup")]
        Full = 1,

        /// <summary>
        /// Differential Backup
        /// </summary>
        [Description("Differential Backup")]
        Differential = 2,

        /// <summary>
        /// Backup Transaction Logs
        /// </summary>
        [Description("Backup Transaction Logs")]
        TransactionLog = 3
    }

    /// <summary>
    /// Kind of a database file; the numeric values are fixed, so keep them when storing or
    /// comparing.
    /// </summary>
    public enum DatabaseFileType
    {
        /// <summary>
        /// Zero is the default, so an unset value reads as a data file.
        /// </summary>
        Data = 0,
        Log = 1
    }

    /// <summary>
    /// Categories of databases, not currently shown anywhere
    /// </summary>
    [Flags]
    [LocalizedSetting, SettingContext("Categories of databases, not currently shown anywhere", "")]
    public enum DatabaseTypes : int
    {
        /// <summary>
        /// An enum value that is not a database.
        /// </summary>

        None = 0,

        /// <summary>
        /// General SQL system databases that would not exist in a database that an ERP runs. 
        /// </summary>
        System = 1,

        /// <summary>
        /// Databases that are not system databases.
        /// </summary>
        User = 2,

        /// <summary>
        /// All databases.
        /// </summary>
        All = System | User
    }

    /// <summary>
    /// Kinds of database restore. PointInTime is the only one that needs a target time as well as
    /// the backup files.
    /// </summary>
    [LocalizedSetting, SettingContext("Types of database restores, not currently shown anywhere", "")]
    public enum RestoreType : int
    {
        /// <summary>
        /// No Restore
        /// </summary>
        [Description("No Restore")]
        None = 0,

        /// <summary>
        /// Full Restore
        /// </summary>
        [Description("Full Restore")]
        Full = 1,

        /// <summary>
        /// Differential Restore
        /// </summary>
        [Description("Differential Restore")]
        Differential = 2,

        /// <summary>
        /// Point-in-time Restore
        /// </summary>
        [Description("Point-in-time Restore")]
        PointInTime = 3
    }

    /// <summary>
    /// Severity of a message reported by the server. Values rise with seriousness, so Critical (3)
    /// compares greater than Informational (0).
    /// </summary>
    [LocalizedSetting]
    public enum SqlMessageSeverity : int
    {
        [Description("Informational")]
        Informational = 0,

        [Description("Warning")]
        Warning = 1,

        [Description("Error")]
        Error = 2,

        [Description("Critical")]
        Critical = 3,
    }
    /// <summary>
    /// Flags for where to look for servers. All is Local | Remote, i.e. 1 | 2 = 3. InstalledLocal
    /// (4) is a separate bit and is not part of All.
    /// </summary>
    [Flags]
    public enum ServerLocation
    {
        None = 0,
        Local = 1,
        Remote = 2,
        All = Local | Remote,
        /// <summary>
        /// This bit must be combined explicitly; asking for All does not include it.
        /// </summary>
        InstalledLocal = 4
    }
}
