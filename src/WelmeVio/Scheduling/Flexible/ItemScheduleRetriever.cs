/*
 * Reads schedule parameters back out of Occurrence objects shaped the way ItemScheduleMaker builds
 * them. Each method tests the occurrence's concrete types (RecurringOccurrence, then the
 * WithinYear and WithinMonth kinds) and unwraps single or regular selections to get plain values.
 * Failure is reported differently depending on the method: TimeSpan.Zero, -1, null,
 * MonthlyScheduleType.Error, or an exception. Weekday numbers are stored one higher than
 * DayOfWeek, so the methods that return a DayOfWeek subtract 1.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class ItemScheduleRetriever
    {
        /// <summary>
        /// Returns TimeSpan.Zero when the rule is not hour-and-minute or when either part is not a
        /// single selection. That result looks the same as midnight. For example, hour item 8 and
        /// minute item 45 give 08:45.
        /// </summary>
        public static TimeSpan GetSingleTime(FullTimeRecurrence time)
        {
            HourAndMinuteWithinDay item = time.WithinDay as HourAndMinuteWithinDay;
            if (item == null)
            {
                return TimeSpan.Zero;
            }

            Specification.Selections.SingleSelection s = item.HourSpecification.Selection as Specification.Selections.SingleSelection;
            if (s == null)
            {
                return TimeSpan.Zero;
            }

            int hours = s.Item;

            s = item.HourMinuteSpecification.Selection as Specification.Selections.SingleSelection;
            if (s == null)
            {
                return TimeSpan.Zero;
            }
            int minutes = s.Item;

            return new TimeSpan(hours, minutes, 0);

        }

        /// <summary>
        /// Only RecurringOccurrence is read. Any other type, including RangeOccurrence, and null
        /// give TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetSingleTime(Occurrence occurrence)
        {
            RecurringOccurrence recurring = occurrence as RecurringOccurrence;
            if (recurring != null)
            {
                return GetSingleTime(recurring.Time);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Picks the regular selection that carries the repeat step from the WithinYear kind: the
        /// week specification for week-and-day, the day specification for day-of-year, and the
        /// month specification for month-to-day. Any other kind falls back to the year
        /// specification. Returns -1 for a non-recurring occurrence or for a selection that is not
        /// regular.
        /// </summary>
        public static int GetFrequency(Occurrence occurrence)
        {
            RecurringOccurrence recurring = occurrence as RecurringOccurrence;

            if (recurring != null)
            {
                Specification.Selections.RegularSelection rs = null;

                if (recurring.Date.WithinYear is WeekAndDayWithinYear)
                {

                    rs = ((WeekAndDayWithinYear)(recurring.Date.WithinYear)).YearWeekSpecification.Selection as Specification.Selections.RegularSelection;
                }
                else if (recurring.Date.WithinYear is DayWithinYear)
                {
                    rs = ((DayWithinYear)(recurring.Date.WithinYear)).YearDaySpecification.Selection as Specification.Selections.RegularSelection;
                }
                else if (recurring.Date.WithinYear is MonthToDayWithinYear)
                {
                    rs = ((MonthToDayWithinYear)(recurring.Date.WithinYear)).MonthSpecification.Selection as Specification.Selections.RegularSelection;
                }
                else
                {
                    rs = recurring.Date.YearSpecification.Selection as Specification.Selections.RegularSelection;
                }

                if (rs == null)
                {
                    return -1;
                }

                return rs.Frequency;
            }
            return -1;
        }

        /// <summary>
        /// Requires a RecurringOccurrence; otherwise recurring is null and reading Date throws.
        /// Returns null when the rule is not week-and-day, and throws ArgumentException when the
        /// weekday specification is not a collection.
        /// </summary>
        public static DayOfWeek[] GetWeekDays(Occurrence occurrence)
        {
            RecurringOccurrence recurring = occurrence as RecurringOccurrence;

            WeekAndDayWithinYear item = recurring.Date.WithinYear as WeekAndDayWithinYear;
            if (item != null)
            {
                ArrayList weekdays = new ArrayList();
                if (!(item.WeekDaySpecification is Specification.WeekDaySpecificationCollection))
                {
                    throw new ArgumentException();
                }

                foreach (Specification.WeekDaySpecification wds in (Specification.WeekDaySpecificationCollection)item.WeekDaySpecification)
                {
                    // Each entry must hold a single selection, or the cast throws. The stored item
                    // minus 1 becomes the DayOfWeek, so a stored 2 becomes Monday.
                    int i = ((Specification.Selections.SingleSelection)(wds.Selection)).Item - 1;
                    weekdays.Add((DayOfWeek)i);
                }

                return (DayOfWeek[])weekdays.ToArray(typeof(DayOfWeek));
            }
            return null;
        }

        /// <summary>
        /// Requires a RecurringOccurrence. For a day-within-month rule it returns that rule's
        /// single item, and the cast throws if the item is not single. For week-and-day it returns
        /// the week-of-month number, or -1 if that is not single. Any other shape gives -1.
        /// </summary>
        public static int GetDayNumber(Occurrence occurrence)
        {
            RecurringOccurrence recurring = occurrence as RecurringOccurrence;

            MonthToDayWithinYear item = recurring.Date.WithinYear as MonthToDayWithinYear;

            if (item == null)
            {
                return -1;
            }

            if (item.WithinMonth is DayWithinMonth)
            {
                DayWithinMonth dwithinmonth = item.WithinMonth as DayWithinMonth;
                if (dwithinmonth == null)
                {
                    return -1;
                }
                return ((Specification.Selections.SingleSelection)(dwithinmonth.MonthDaySpecification.Selection)).Item;
            }
            else if (item.WithinMonth is WeekAndDayWithinMonth)
            {
                WeekAndDayWithinMonth wwithinmonth = item.WithinMonth as WeekAndDayWithinMonth;
                if (wwithinmonth == null)
                {
                    return -1;
                }

                if (!(wwithinmonth.MonthWeekSpecification.Selection is Specification.Selections.SingleSelection))
                {
                    return -1;
                }
                return ((Specification.Selections.SingleSelection)(wwithinmonth.MonthWeekSpecification.Selection)).Item;
            }
            return -1;
        }

        /// <summary>
        /// Requires a RecurringOccurrence. A rule that is not month-based gives Error. For a
        /// day-within-month rule, IsEveryDay gives DayInMonth, DayType.Weekday gives WorkingDay,
        /// and anything else gives NonWorkingDay. Every other WithinMonth kind is reported as
        /// DayInWeek.
        /// </summary>
        public static MonthlyScheduleType GetMonthlyScheduleType(Occurrence occurrence)
        {
            RecurringOccurrence recurringoccurrence = occurrence as RecurringOccurrence;

            MonthToDayWithinYear mtdywithinyear = recurringoccurrence.Date.WithinYear as MonthToDayWithinYear;

            if (mtdywithinyear == null)
            {
                return MonthlyScheduleType.Error;
            }

            if (mtdywithinyear.WithinMonth is DayWithinMonth)
            {
                DayWithinMonth dwithinmonth = mtdywithinyear.WithinMonth as DayWithinMonth;
                if (dwithinmonth == null)
                {
                    return MonthlyScheduleType.Error;
                }

                if (dwithinmonth.MonthDaySpecification.IsEveryDay)
                {
                    return MonthlyScheduleType.DayInMonth;
                }

                if (dwithinmonth.MonthDaySpecification.DayType == DayType.Weekday)
                {
                    return MonthlyScheduleType.WorkingDay;
                }

                return MonthlyScheduleType.NonWorkingDay;
            }
            else
            {
                return MonthlyScheduleType.DayInWeek;
            }
        }

        /// <summary>
        /// Only for month-based week-and-day rules with a single weekday; every other shape throws
        /// ArgumentException. The stored item minus 1 is the DayOfWeek, so a stored 3 becomes
        /// Tuesday.
        /// </summary>
        public static DayOfWeek GetDayOfWeek(Occurrence occurrence)
        {
            RecurringOccurrence recurringoccurrence = occurrence as RecurringOccurrence;

            MonthToDayWithinYear mtdywithinyear = recurringoccurrence.Date.WithinYear as MonthToDayWithinYear;

            if (mtdywithinyear == null)
            {
                throw new ArgumentException();
            }

            WeekAndDayWithinMonth wwithinmonth = mtdywithinyear.WithinMonth as WeekAndDayWithinMonth;
            if (wwithinmonth == null)
            {
                throw new ArgumentException();
            }

            Specification.Selections.SingleSelection s = wwithinmonth.WeekDaySpecification.Selection as Specification.Selections.SingleSelection;
            if (s == null)
            {
                throw new ArgumentException();
            }

            return (DayOfWeek)(s.Item - 1);

        }
    }
}
