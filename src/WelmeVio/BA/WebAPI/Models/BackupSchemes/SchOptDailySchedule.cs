using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
/// <summary>
/// Variable options for backup daily schedule
/// </summary>
public class SchOptDailySchedule
{
    /// <summary>
    /// Day flags and time strings for the daily schedule. Their layout and format are set by
    /// whoever builds and reads this model.
    /// </summary>
    public IEnumerable<bool> BackupDays { get; set; }
    public IEnumerable<string> BackupTimes { get; set; }

    /// <summary>
    /// Value indicating whether intra-day scheduling options are supported
    /// </summary>
    public bool IntraDaySchedulingSupported { get; set; }
}
}
