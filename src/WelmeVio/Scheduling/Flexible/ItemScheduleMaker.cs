/*
 * Builds Occurrence objects for daily, weekly, monthly and specific-date schedules from simple
 * parameters. Each schedule pairs a single time of day, made from a TimeSpan's hours and minutes,
 * with either a date recurrence inside a RecurringOccurrence or a date range inside a
 * RangeOccurrence. ItemScheduleRetriever reads these same shapes back, so changes to how values
 * are encoded here must be matched there. The parts are built into static fields and then
 * returned, so the fields only hold whatever the most recent call built.
 */
using System;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class ItemScheduleMaker
    {
        /// <summary>
        /// Shared by all calls and reassigned by each method before it is read, so no method
        /// depends on an earlier value.
        /// </summary>
        private static FullTimeRecurrence timeRecurrence;
        private static FullDateRecurrence dateRecurrence;
        private static RecurringOccurrence recurrence;

        /// <summary>
        /// Every frequency-th day, from a regular year-day selection built as CreateRegular(1,
        /// frequency). GetFrequency reads that frequency back.
        /// </summary>
        public static Occurrence GetDailyOccurrence(int frequency, TimeSpan time)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByDay(Specification.YearDaySpecification.CreateRegular(1, frequency));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        public static Occurrence GetWeeklyOccurrence(int frequency, TimeSpan time, params int[] daysOfTheWeek)
        {
            // Adds 1 to each entry in place, so the caller's own array changes. For example, {1,
            // 3} becomes {2, 4}. GetWeekDays subtracts 1 when reading weekdays back.
            for (var i = 0; i < daysOfTheWeek.Length; i++)
            {
                daysOfTheWeek[i] = daysOfTheWeek[i] + 1;
            }
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByWeek(Specification.YearWeekSpecification.CreateRegular(1, frequency),
                                                                              new Specification.WeekDaySpecificationCollection(daysOfTheWeek));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        /// <summary>
        /// Here no +1 shift is applied; the DayOfWeek values go directly to the collection's
        /// DayOfWeek constructor.
        /// </summary>
        public static Occurrence GetWeeklyOccurrence(int frequency, TimeSpan time, params DayOfWeek[] daysOfTheWeek)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByWeek(Specification.YearWeekSpecification.CreateRegular(1, frequency),
                                                                              new Specification.WeekDaySpecificationCollection(daysOfTheWeek));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        /// <summary>
        /// Every frequency-th month, on the single weekday in the single week-of-month number
        /// MonthWeek. GetDayNumber returns MonthWeek, and GetDayOfWeek returns the weekday.
        /// </summary>
        public static Occurrence GetMonthlyOccurrence(int frequency, TimeSpan time, int MonthWeek, DayOfWeek dayOfWeek)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByMonth(Specification.MonthSpecification.CreateRegular(1, frequency), Specification.MonthWeekSpecification.CreateSingle(MonthWeek), Specification.WeekDaySpecification.CreateSingle(dayOfWeek));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        /// <summary>
        /// weekDay true selects DayType.Weekday and false selects DayType.Weekend, with dayNumber
        /// counted within that day type. GetMonthlyScheduleType maps these back to WorkingDay and
        /// NonWorkingDay.
        /// </summary>
        public static Occurrence GetMonthlyOccurrence(int frequency, TimeSpan time, int dayNumber, bool weekDay)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            if (weekDay)
                dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByMonth(Specification.MonthSpecification.CreateRegular(1, frequency), Specification.MonthDaySpecification.CreateSingle(DayType.Weekday, dayNumber));
            else
                dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByMonth(Specification.MonthSpecification.CreateRegular(1, frequency), Specification.MonthDaySpecification.CreateSingle(DayType.Weekend, dayNumber));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        /// <summary>
        /// Every frequency-th month, on the single month-day value dayNumber.
        /// </summary>
        public static Occurrence GetMonthlyOccurrence(int frequency, TimeSpan time, int dayNumber)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            dateRecurrence = FullDateRecurrence.CreateInstanceEveryYearByMonth(Specification.MonthSpecification.CreateRegular(1, frequency), Specification.MonthDaySpecification.CreateSingle(dayNumber));
            recurrence = new RecurringOccurrence(dateRecurrence, timeRecurrence);

            return (Occurrence)recurrence;
        }

        /// <summary>
        /// The date range is passed on as is, and RangeOccurrence keeps its end.
        /// </summary>
        public static RangeOccurrence GetSpecificOccurrence(DateRange dateRange, TimeSpan time)
        {
            timeRecurrence = FullTimeRecurrence.CreateInstanceSingleByHour(time);
            return new RangeOccurrence(dateRange, timeRecurrence);
        }

        /// <summary>
        /// The ranges are added in array order. An empty array gives an empty collection, and a
        /// null array throws at the foreach.
        /// </summary>
        public static Occurrence GetSpecificOccurrence(RangeOccurrence[] rangeOccurenceList)
        {
            OccurrenceCollection occurrences = new OccurrenceCollection(false);

            foreach (var item in rangeOccurenceList)
            {
                occurrences.Add(item);
            }
            return occurrences;
        }
    }
}
