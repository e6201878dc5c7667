/*
 * Enums used by backup reporting: how severe a condition is, how a job finished, what a ransomware
 * scan found, which kind of data was selected, when e-mail goes out, which HTML reports exist, the
 * licence state and how backups are replicated. On enums marked LocalizedSetting, each member's
 * Description gives its display text. SettingContext adds a sentence of context and an image file
 * name, which is empty for some enums. Every member has an explicit number, so reordering members
 * leaves their values unchanged.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupReporting
{
    [LocalizedSetting]
    [SettingContext("Severity indicators used in the reports", "")]
    public enum BackupConditionSeverity
    {
        /// <summary>
        /// Values rise with severity in the order of the descriptions, from Information (0) to
        /// UltraCritical (4), so a larger number means a more serious condition.
        /// </summary>
        [Description("Information")]
        Information = 0,
        [Description("Minor Warning")]
        MinorWarning = 1,
        [Description("Major Warning")]
        MajorWarning = 2,
        [Description("Critical error")]
        Critical = 3,
        [Description("Ultra critical error")]
        UltraCritical = 4,
    }

    [LocalizedSetting]
    [SettingContext("Job completion status messages appearing in the report", "MC_tm_rep_warning.jpg")]
    public enum BackupReportStatus
    {
        [Description("None")]
        None = 0,
        [Description("Unknown")]
        Unknown = 1,
        [Description("Skipped")]
        Skipped = 2,
        /// <summary>
        /// Success (3), MinorWarnings (4), MajorWarnings (5) and Errors (6) form a run that grows
        /// with severity; the statuses numbered before and after it are outside that run.
        /// </summary>
        [Description("Successful")]
        Success = 3,
        [Description("Minor warnings")]
        MinorWarnings = 4,
        [Description("Major warnings")]
        MajorWarnings = 5,
        [Description("Errors occurred")]
        Errors = 6,
        [Description("Cancelled")]
        Cancelled = 7,
        [Description("In progress")]
        InProgress = 8,
        [Description("Missing")]
        Missing = 9,
        [Description("Checking schedule")]
        CheckingSchedule = 10,
    }

    [Serializable]
    public enum CryptoSafeGuardResult
    {
        None = 0,
        Cancelled = 1,
        Skipped = 2,
        Clear = 3,
        PossibleDetection = 4,
        Detection = 5,
        Error = 6,
        PossibleDetectionDuringGracePeriod = 7,
        DetectionDuringGracePeriod = 8,
        UnlikelyDetection = 9,
        SkippedDueToParentJobScan = 10,
    }

    [LocalizedSetting]
    [SettingContext("Type of data being selected for backup", "MC_tm_rep_networksel.jpg")]
    public enum DataType
    {
        Unknown = 0,
        [Description("Local files")]
        LocalFiles = 1,
        [Description("Network files")]
        NetworkFiles = 2,
        [Description("Exchange Server")]
        ExchangeServer = 3,
        [Description("SQL Server")]
        SqlServer = 4,
        [Description("System State")]
        SystemState = 5,
        [Description("Automated System Recovery backup")]
        ASR = 6,
    }

    public enum EmailSendPolicy
    {
        All = 0,
        WarningsOrErrors = 1,
        Errors = 2,
    }

    [LocalizedSetting]
    [SettingContext("Guest status appearing in Hyper-V report section", "")]
    public enum GuestStatus
    {
        [Description("Unknown")]
        Unknown = 0,
        [Description("Failed")]
        Failed = 1,
        [Description("Warnings")]
        Warnings = 2,
        [Description("Succeeded")]
        Succeeded = 3,
    }

    public enum HtmlReportType
    {
        /// <summary>
        /// No member is 0, so default(HtmlReportType) names no report. Safe and Unsafe match the
        /// bits of HtmlReportTypes, but casting Summary (3) to HtmlReportTypes gives All, not
        /// SummaryOnly (4).
        /// </summary>
        Safe = 1,
        Unsafe = 2,
        Summary = 3,
    }

    [Flags]
    public enum HtmlReportTypes
    {
        None = 0,
        SafeOnly = 1,
        UnsafeOnly = 2,
        /// <summary>
        /// All is 1 | 2 = 3 and leaves out SummaryOnly, so a value holding every report type is All
        /// | SummaryOnly = 7.
        /// </summary>
        All = SafeOnly | UnsafeOnly,
        SummaryOnly = 4,
    }

    public enum LicenseCheckState
    {
        None = 0,
        Trial = 1,
        Licensed = 2,
    }

    public enum ReplicationType
    {
        Copy = 0,
        Burn = 1,
        FTP = 2,
    }
}
