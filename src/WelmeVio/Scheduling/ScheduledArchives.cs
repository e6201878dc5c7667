/*
 * Enumerations for choosing the day an archive falls on and for sorting days into weekdays and
 * weekend days. ArchiveDayEnum has twelve distinct values, None (0) through
 * OneDayWeeklyNoWeeklyArchives (11), and every later name shares one of those numbers.
 */
namespace WelmeVio.Scheduling {
public enum ArchiveDayEnum { None, FirstSpecificDayOfWeek, FirstActiveDayOfWeek, LastSpecificDayOfWeek,
	LastActiveDayOfWeek, DayNumberOfMonth, LastDayOfMonth, MonthNumberOfYear,
	// The weekly archive choices of the intermediate and professional schemes.
	EveryDay, EveryDayNoWeeklyArchives, OneDayWeekly, OneDayWeeklyNoWeeklyArchives,
	// Other names the schemes and their controls use for the values above.
	FirstSpecific = FirstSpecificDayOfWeek, FirstSpecificDay = FirstSpecificDayOfWeek, FirstDayOfWeek = FirstSpecificDayOfWeek, WeekDayInMonth = FirstSpecificDayOfWeek,
	/// <summary>
	/// LastDayMonth and LastWeekDayMonth take 2 and 4, the values of the active-day entries;
	/// because aliases are equal, two of them cannot be separate case labels in one switch.
	/// </summary>
	FirstScheduled = FirstActiveDayOfWeek, FirstBackupDay = FirstActiveDayOfWeek, LastDayMonth = FirstActiveDayOfWeek,
	LastSpecific = LastSpecificDayOfWeek, LastSpecificDay = LastSpecificDayOfWeek, LastDayOfWeek = LastSpecificDayOfWeek, WeekEndInMonth = LastSpecificDayOfWeek,
	LastScheduled = LastActiveDayOfWeek, LastBackupDay = LastActiveDayOfWeek, LastWeekDayMonth = LastActiveDayOfWeek,
	Day = DayNumberOfMonth, SpecificDayOfMonth = DayNumberOfMonth, LastNthDayOfMonth = LastDayOfMonth }
[WelmeVio.Globalization.LocalizedSetting]
public enum DayType { 
	[WelmeVio.Globalization.Description("Weekdays")] Weekday, [WelmeVio.Globalization.Description("Weekend days")] Weekend 
}
}
