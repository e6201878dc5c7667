using System;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Flexible;
using WelmeVio.Scheduling.Flexible.Specification;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Scheduling.Occurrences.Simple.TimeBased;
using Xunit;

namespace WelmeVio.Tests.Scheduling
{
	public class OccurrenceTests
	{
		private static readonly TimeSpan TenPm = new TimeSpan(22, 0, 0);

		[Fact]
		public void DailyScheduleRunsLaterTodayOrElseTomorrow()
		{
			Occurrence daily = new WeekBasedOccurrenceWithTime(ScheduleGenerator.AllDays, new[] { TenPm, new TimeSpan(6, 0, 0) });
			var monday = new DateTime(2026, 12, 14);

			Assert.Equal(TenPm, daily.GetNextTime(monday, new TimeSpan(10, 0, 0)));
			Assert.Equal(TimeSpan.MinValue, daily.GetNextTime(monday, new TimeSpan(23, 0, 0)));
			Assert.Equal(monday.AddDays(1), daily.GetNextDate(monday.AddHours(23)));
			Assert.Equal(new[] { new TimeSpan(6, 0, 0), TenPm }, daily.GetTimes(monday.AddDays(1)));
		}

		[Fact]
		public void WeeklyScheduleSkipsToTheNextActiveDayNeverTheStartDay()
		{
			Occurrence weekly = new WeekBasedOccurrenceWithTime(ScheduleGenerator.SingleDay(DayOfWeek.Friday), new[] { TenPm });
			var monday = new DateTime(2026, 12, 14);
			var friday = new DateTime(2026, 12, 18);

			Assert.Equal(friday, weekly.GetNextDate(monday));
			Assert.Equal(friday.AddDays(7), weekly.GetNextDate(friday));
			Assert.Equal(TimeSpan.MinValue, weekly.GetNextTime(monday, TimeSpan.Zero));
			Assert.False(weekly.IsValidTime(friday, new TimeSpan(21, 0, 0)));
		}

		[Fact]
		public void MonthlyScheduleOnThe31stSkipsMonthsWithoutIt()
		{
			var days = new bool[32];
			days[30] = true;
			Occurrence monthly = new MonthlyBaseDayInMonthOccuranceWithTime(days, ScheduleGenerator.AllMonths, new[] { TenPm });

			Assert.Equal(new DateTime(2026, 12, 31), monthly.GetNextDate(new DateTime(2026, 12, 13)));
			Assert.Equal(new DateTime(2027, 3, 31), monthly.GetNextDate(new DateTime(2027, 1, 31)));
			Assert.Equal(new DateTime(2027, 5, 31), monthly.GetNextDate(new DateTime(2027, 3, 31)));
		}

		[Fact]
		public void MonthlyArchiveOnTheFirstOrLastFridayFindsItsNextDate()
		{
			// As a month-based archive scheme makes it when neither a day of the month nor a day
			// counted from its end is chosen.
			Occurrence firstFriday = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(ScheduleGenerator.SingleDay(DayOfWeek.Friday), ScheduleGenerator.AllMonths, new bool[31], 0, true, new[] { TenPm });
			Occurrence lastFriday = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(ScheduleGenerator.SingleDay(DayOfWeek.Friday), ScheduleGenerator.AllMonths, new bool[31], 0, false, new[] { TenPm });

			Assert.Equal(new DateTime(2027, 2, 5), firstFriday.GetNextDate(new DateTime(2027, 1, 1)));
			Assert.Equal(new DateTime(2027, 1, 29), lastFriday.GetNextDate(new DateTime(2027, 1, 1)));
		}

		[Fact]
		public void MonthlyLastDaySlotFollowsTheLengthOfTheMonth()
		{
			var days = new bool[32];
			days[31] = true;
			Occurrence monthly = new MonthlyBaseDayInMonthOccuranceWithTime(days, ScheduleGenerator.AllMonths, new[] { TenPm });

			Assert.Equal(new DateTime(2027, 2, 28), monthly.GetNextDate(new DateTime(2027, 1, 31)));
			Assert.Equal(new DateTime(2028, 2, 29), monthly.GetNextDate(new DateTime(2028, 2, 1)));
		}

		[Fact]
		public void NthWeekdayOfTheMonthCountsFromTheFirstOfTheMonth()
		{
			var weeks = new bool[5];
			weeks[4] = true;
			Occurrence fifthFriday = new WeekBasedMonthlyWeekdayOccuranceWithTime(ScheduleGenerator.SingleDay(DayOfWeek.Friday), weeks, ScheduleGenerator.AllMonths, new[] { TenPm });

			// January 2027 has a fifth Friday (29th); February and March do not, April has the 30th.
			Assert.Equal(new DateTime(2027, 1, 29), fifthFriday.GetNextDate(new DateTime(2027, 1, 1)));
			Assert.Equal(new DateTime(2027, 4, 30), fifthFriday.GetNextDate(new DateTime(2027, 1, 29)));
		}

		[Fact]
		public void MonthlyOnTheThirdWeekdayCountsItsWeekdaysFromTheFirstOfTheMonth()
		{
			Occurrence thirdWeekday = ItemScheduleMaker.GetMonthlyOccurrence(1, TenPm, 3, true);

			// January 2027 starts on a Friday: its weekdays are the 1st, 4th and 5th; February's the 1st to the 3rd.
			Assert.Equal(new DateTime(2027, 1, 5), thirdWeekday.GetNextDate(new DateTime(2027, 1, 4)));
			Assert.Equal(new DateTime(2027, 2, 3), thirdWeekday.GetNextDate(new DateTime(2027, 1, 5)));
		}

		[Fact]
		public void WeeklyCycleRunsInTheOffsetWeekOnly()
		{
			// Every second week, the week after the one holding the start date.
			var everyOtherWeek = new WeekBasedCycleOccurrenceWithTime(ScheduleGenerator.SingleDay(DayOfWeek.Monday), new DateTime(2026, 12, 16), 2, 1, new[] { TenPm });

			Assert.Equal(new DateTime(2026, 12, 21), everyOtherWeek.GetNextDate(new DateTime(2026, 12, 14)));
			Assert.Equal(new DateTime(2027, 1, 4), everyOtherWeek.GetNextDate(new DateTime(2026, 12, 21)));
		}

		[Fact]
		public void WorkdayRecurrenceGoesFromFridayToTheNextMonday()
		{
			// The work schedule of UserPrefs: every week, Monday to Friday, on the hour from 9 to 16.
			Occurrence workdays = new RecurringOccurrence(FullDateRecurrence.CreateInstanceEveryYearByWeek(YearWeekSpecification.EveryWeek, WeekDaySpecification.CreateRange(DayOfWeek.Monday, DayOfWeek.Friday)),
				FullTimeRecurrence.CreateInstanceByHour(HourSpecification.CreateRange(9, 16), HourMinuteSpecification.CreateSingle(0)));

			Assert.Equal(new DateTime(2026, 12, 21), workdays.GetNextDate(new DateTime(2026, 12, 18)));
			Assert.Equal(new DateTime(2027, 3, 8), workdays.GetNextDate(new DateTime(2027, 3, 5)));
			Assert.Equal(new TimeSpan(11, 0, 0), workdays.GetNextTime(new DateTime(2027, 3, 8), new TimeSpan(10, 30, 0)));
		}

		[Fact]
		public void RotatingMonthlySlotsTakeTurns()
		{
			var first = new bool[32];
			first[0] = true;
			// A pool of three; each monthly run goes to the next slot, starting from slot 0 in January.
			Occurrence second = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(first, ScheduleGenerator.AllMonths, new DateTime(2027, 1, 1), 3, 1, new[] { TenPm }, ScheduleGenerator.AllMonths, first);

			Assert.Equal(new DateTime(2027, 2, 1), second.GetNextDate(new DateTime(2027, 1, 1)));
			Assert.Equal(new DateTime(2027, 5, 1), second.GetNextDate(new DateTime(2027, 2, 1)));
			Assert.False(second.IsValidTime(new DateTime(2027, 3, 1), TenPm));
		}
	}
}
