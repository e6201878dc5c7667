/*
 * Enums for backup schemes: backup method and mode, schedule frequency, what to do with a run's
 * report, the kinds of schedule instance and how a backup is executed. ReportAction's combined
 * members add up from three single bits: _sendNew, _collate and _sendPrevious. Enums without
 * explicit numbers take them from declaration order, so inserting a member renumbers every member
 * after it.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    [LocalizedSetting]
    [SettingContext(
        "Different methods of backing up data, shown in the Customize Schedule area", "JS_schd_cust.jpg")]
    public enum BackupMethod
    {
        /// <summary>
        /// Full is 0 and each later member counts up by one, ending with CloudCity at 7.
        /// </summary>
        [Description("Full")]
        Full,
        [Description("Differential")]
        Differential,
        [Description("Incremental")]
        Incremental,
        [Description("Daily")]
        Daily,
        [Description("Copy")]
        Copy,
        [Description("Automatic")]
        Automatic,
        [Description("Transaction log")]
        TLog,
        /// <summary>
        /// A cloud run: the data goes up in chunks, each backup whole.
        /// </summary>
        [Description("Cloud")]
        CloudCity
    }

    [LocalizedSetting]
    [SettingContext(
        "Different methods of backing up data, shown in the Customize Schedule area", "JS_schd_cust.jpg")]
    public enum BackupMode
    {
        [Description("Overwrite")]
        Overwrite,
        [Description("Append")]
        Append,
        [Description("Merge")]
        Merge,
        [Description("Automatic")]
        Automatic
    }

    [LocalizedSetting]
    public enum FrequencyType
    {
        [Description("Specific")]
        Specific = 0,
        [Description("Yearly")]
        Yearly = 1,
        [Description("Quarterly")]
        Quarterly = 2,
        [Description("Monthly")]
        Monthly = 3,
        [Description("Weekly")]
        Weekly = 4,
        [Description("Daily")]
        Daily = 5,
        [Description("Near continuous")]
        NearCDP = 6,
        [Description("Continuous")]
        CDP = 7,
        [Description("Forthnightly")]
        Fortnightly = 8,
        /// <summary>
        /// Values skip from Fortnightly (8) to DailySet (10); no member is 9.
        /// </summary>
        [Description("Daily set")]
        DailySet = 10,
        [Description("Weekly set")]
        WeeklySet = 11,
        [Description("Minutes")]
        Minutes = 12,
    }

    // Use flags so we can perform a bitwise operation to test for a specifc kind of sequence.
    [Flags]
    public enum ReportAction
    {
        //don't send a report at all just do nothing
        DoNothing = 0,
        //send a stand alone report
        SendStandaloneReport = 1 << 0,
        BeginCollatedReport = 0,
        /// <summary>
        /// This is 2, the _collate bit. In the combined members below, + gives the same result as |
        /// because the bits never overlap.
        /// </summary>
        CollateReport = 1 << 1,
        /// <summary>
        /// 1 + 2 = 3, so both (action &amp; _collate) and (action &amp; _sendNew) are non-zero for
        /// this value.
        /// </summary>
        CollateAndSend = (1 << 0) + (1 << 1),
        /// <summary>
        /// 1 + 4 = 5: the _sendNew and _sendPrevious bits, without _collate.
        /// </summary>
        SendHistoryBeginCollatedReportAndSend = (1 << 0) + (1 << 2),
        _sendNew = 1 << 0,
        _collate = 1 << 1,
        _sendPrevious = 1 << 2,
    }

    // The kind of instance of a schedule
    public enum ScheduleInstanceMajorType
    {
        /// <summary>
        /// Numbered in declaration order, from OnceOff (0) to Custom (17).
        /// </summary>
        OnceOff,
        DayOfWeek,
        DayStandalone,
        DayNumbered,
        DayOfWeekNumbered,
        WeekStandalone,
        WeekNumbered,
        MonthOfYear,
        MonthStandalone,
        MonthNumbered,
        QuarterStandalone,
        QuarterNumbered,
        YearStandalone,
        YearNumbered,
        NCDP_Differential,
        NCDP_Incremental,
        DayOfWeekNumberedIncremental,
        Custom
    }

    public enum BackupExecutionType
    {
        FullEngineBackup,
        EmbeddedEngineBackup,
        TestBackup
    }
}
