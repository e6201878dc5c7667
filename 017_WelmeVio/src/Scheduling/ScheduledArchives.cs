namespace WelmeVio.Scheduling {
public enum ArchiveDayEnum { None, FirstSpecificDayOfWeek, FirstActiveDayOfWeek, LastSpecificDayOfWeek,
	LastActiveDayOfWeek, DayNumberOfMonth, LastDayOfMonth, MonthNumberOfYear }
[WelmeVio.Globalization.LocalizedSetting]
public enum DayType { 
	[WelmeVio.Globalization.Description("Weekdays")] Weekday, [WelmeVio.Globalization.Description("Weekend days")] Weekend 
}
}
