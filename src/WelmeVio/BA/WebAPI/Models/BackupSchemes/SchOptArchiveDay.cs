/*
 * Archiving-day options in which weekly, monthly and yearly archiving each have an on/off flag
 * next to their day settings. A day setting applies only when its flag is set.
 */
using System;

namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
/// <summary>
/// Options for advanced archiving day setting
/// </summary>
public class SchOptArchiveDay
{
    public bool HasWeekly { get; set; }
    public DayOfWeek WeeklyArchiveDayOfWeek { get; set; }
    public bool HasMonthly { get; set; }
    public SchOptIndividualArchiveDay Monthly { get; set; }

    public bool HasYearly { get; set; }
    public SchOptIndividualArchiveDay Yearly { get; set; }
}
}
