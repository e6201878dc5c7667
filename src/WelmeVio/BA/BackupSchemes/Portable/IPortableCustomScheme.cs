/*
 * Settings for a custom portable rotation, set out per period: daily, weekly, monthly, quarterly
 * and yearly. Each period has a pool count. From weekly on, each period also has a RotationOptions
 * and matching selections: bool arrays for months, weeks, weekdays, days or ISO weeks, each paired
 * with a read-only count of rotations. Only the yearly period offers ISO weeks.
 */
using System;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    public interface IPortableCustomScheme
    {
        int DailyRotationPool { get; set; }

        int WeeklyRotationPool { get; set; }
        RotationOptions WeeklyRotationOptions { get; set; }
        /// <summary>
        /// Weekly rotation picks a single System.DayOfWeek rather than using a bool array.
        /// </summary>
        DayOfWeek WeeklyRotationDay { get; set; }

        int MonthlyRotationPool { get; set; }
        RotationOptions MonthlyRotationOptions { get; set; }
        bool[] MonthlyRotationWeeks { get; set; }
        bool[] MonthlyRotationWeekdays { get; set; }
        int MonthlyRotationsOnWeeksAndWeekdays { get; }
        bool[] MonthlyRotationDays { get; set; }
        int MonthlyRotationsOnDays { get; }

        int QuarterlyRotationPool { get; set; }
        RotationOptions QuarterlyRotationOptions { get; set; }
        bool[] QuarterlyRotationMonths { get; set; }
        bool[] QuarterlyRotationWeeks { get; set; }
        bool[] QuarterlyRotationWeekdays { get; set; }
        int QuarterlyRotationsOnMonthsWeeksAndWeekdays { get; }
        bool[] QuarterlyRotationDays { get; set; }
        int QuarterlyRotationsOnMonthsAndDays { get; }

        int YearlyRotationPool { get; set; }
        RotationOptions YearlyRotationOptions { get; set; }
        bool[] YearlyRotationMonths { get; set; }
        bool[] YearlyRotationWeeks { get; set; }
        bool[] YearlyRotationWeekdays { get; set; }
        int YearlyRotationsOnMonthsWeeksAndWeekdays { get; }
        bool[] YearlyRotationDays { get; set; }
        int YearlyRotationsOnMonthsAndDays { get; }
        bool[] YearlyRotationISOWeeks { get; set; }
        int YearlyRotationsOnISOWeeksAndWeekdays { get; }
    }

    public enum RotationOptions
    {
        /// <summary>
        /// One option for each shape of selection above; OnSpecifiedISOWeeksAndWeekdays has arrays
        /// only at the yearly level.
        /// </summary>
        AfterEveryBackup,
        OnSpecifiedWeekday,
        OnSpecifiedWeeksAndWeekdays,
        OnSpecifiedDays,
        OnSpecifiedISOWeeksAndWeekdays
    }
}
