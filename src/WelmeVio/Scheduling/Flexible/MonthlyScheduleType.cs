/*
 * Kinds of monthly schedule rule, plus an Error value, numbered 0 to 4.
 */
namespace WelmeVio.Scheduling.Flexible {
public enum MonthlyScheduleType { WorkingDay, NonWorkingDay, DayInWeek, DayInMonth, Error }
}
