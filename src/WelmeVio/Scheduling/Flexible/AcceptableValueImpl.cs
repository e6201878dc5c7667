/*
 * Interfaces that find the next acceptable date or time of day from a start point, optionally
 * counting the start itself, check a single value and, in the Equals variants, compare two values.
 */
using System;

namespace WelmeVio.Scheduling.Flexible {
public interface IGetNextDate {
	DateTime GetNextDate(DateTime start, bool includeStart);
	bool IsValidDate(DateTime date);
}
public interface IGetNextDateEquals : IGetNextDate {
	bool AreEqual(DateTime date1, DateTime date2);
}
public interface IGetNextTime {
	System.TimeSpan GetNextTime(System.TimeSpan start, bool includeStart);
	bool IsValidTime(System.TimeSpan time);
}
public interface IGetNextTimeEquals : IGetNextTime {
	bool AreEqual(System.TimeSpan time1, System.TimeSpan time2);
}
}
