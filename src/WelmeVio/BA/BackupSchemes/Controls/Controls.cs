/*
 * A time control edits a daily schedule: it holds a time of day, takes schedule values and raises
 * LogicalDayChanged. It also reports whether it is set to run once or several times daily.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes.Controls
{
    public interface ITimeControl
	{
		TimeSpan Time { get; set; }
		SchOptDailySchedule Schedule { get; }
		event System.EventHandler<LogicalDayStartChangedEventArgs> LogicalDayChanged;
		void SetScheduleValues(SchOptDailySchedule schedule);
		TimeModeType TimeModeType { get; }
    }

    [LocalizedSetting]
    public enum TimeModeType
    {
        [Description("Once daily")]
        SingleTimeDaily,
        [Description("Multiple times daily")]
        MultipleTimesDaily
    }
}
