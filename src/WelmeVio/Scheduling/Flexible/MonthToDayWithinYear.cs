/*
 * Selects dates within a year by a month specification combined with a rule inside the month. The
 * rule is either a day-of-month rule (DayWithinMonth) or a week-of-month plus weekday rule
 * (WeekAndDayWithinMonth). Overloads that give no month default to every month, and overloads with
 * an int month select that single month. A date is valid only when both parts accept it. Start is
 * pushed to both parts. The next-date search hands the inner rule and then the month specification
 * to the shared DateRecurrence helper. ItemScheduleRetriever tells monthly schedule types apart by
 * which WithinMonth kind is stored here.
 */
using System;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class MonthToDayWithinYear : WithinYear
    {
        public readonly Specification.MonthSpecification MonthSpecification;
        /// <summary>
        /// Assigned once by each public constructor. The private constructors leave it null, so
        /// they are only used through chaining.
        /// </summary>
        public readonly WithinMonth WithinMonth;

        /// <summary>
        /// The default for overloads that name no month.
        /// </summary>
        private MonthToDayWithinYear()
        {
            MonthSpecification = Specification.MonthSpecification.EveryMonth;
        }

        private MonthToDayWithinYear(Specification.MonthSpecification monthSpecification)
        {
            MonthSpecification = monthSpecification;
        }

        public MonthToDayWithinYear(Specification.MonthSpecification monthSpecification, WithinMonth withinMonth)
            : this(monthSpecification)
        {
            WithinMonth = withinMonth;
        }

        public MonthToDayWithinYear(Specification.MonthSpecification monthSpecification, Specification.MonthDaySpecification monthDaySpecification)
            : this(monthSpecification)
        {
            WithinMonth = new DayWithinMonth(monthDaySpecification);
        }

        public MonthToDayWithinYear(Specification.MonthSpecification monthSpecification, Specification.MonthWeekSpecification monthWeekSpecification, Specification.WeekDaySpecification weekDaySpecification)
                : this(monthSpecification)
        {
            WithinMonth = new WeekAndDayWithinMonth(monthWeekSpecification, weekDaySpecification);
        }

        /// <summary>
        /// A single month and day. For example, (3, 15) selects month 3 and month day 15.
        /// </summary>
        public MonthToDayWithinYear(int month, int monthday)
                : this(Specification.MonthSpecification.CreateSingle(month))
        {
            WithinMonth = new DayWithinMonth(monthday);
        }

        public MonthToDayWithinYear(int month, int monthweek, DayOfWeek weekday)
                : this(Specification.MonthSpecification.CreateSingle(month))
        {
            WithinMonth = new WeekAndDayWithinMonth(monthweek, weekday);
        }

        public MonthToDayWithinYear(int month, int monthweek, int weekday)
                : this(Specification.MonthSpecification.CreateSingle(month))
        {
            WithinMonth = new WeekAndDayWithinMonth(monthweek, weekday);
        }

        /// <summary>
        /// The dayNum-th day of dayType within a single month.
        /// </summary>
        public MonthToDayWithinYear(int month, DayType dayType, int dayNum)
                : this(Specification.MonthSpecification.CreateSingle(month))
        {
            WithinMonth = new DayWithinMonth(dayType, dayNum);
        }

        public MonthToDayWithinYear(WithinMonth withinMonth)
            : this()
        {
            WithinMonth = withinMonth;
        }

        public MonthToDayWithinYear(Specification.MonthDaySpecification monthDaySpecification)
            : this()
        {
            WithinMonth = new DayWithinMonth(monthDaySpecification);
        }

        public MonthToDayWithinYear(Specification.MonthWeekSpecification monthWeekSpecification, Specification.WeekDaySpecification weekDaySpecification)
                : this()
        {
            WithinMonth = new WeekAndDayWithinMonth(monthWeekSpecification, weekDaySpecification);
        }

        public MonthToDayWithinYear(int monthday)
            : this()
        {
            WithinMonth = new DayWithinMonth(monthday);
        }

        public MonthToDayWithinYear(int monthweek, DayOfWeek weekday)
            : this()
        {
            WithinMonth = new WeekAndDayWithinMonth(monthweek, weekday);
        }

        public MonthToDayWithinYear(DayType dayType, int dayNum)
            : this()
        {
            WithinMonth = new DayWithinMonth(dayType, dayNum);
        }

        public override DateTime Start
        {
            set
            {
                MonthSpecification.Start = value;
                // Both parts receive the same anchor, so their regular selections count from the
                // same date.
                WithinMonth.Start = value;
            }
        }

        public override bool IsValidDate(DateTime date)
        {
            return (MonthSpecification.IsValidDate(date) && WithinMonth.IsValidDate(date));
        }

        public override DateTime GetNextDate(DateTime start, bool includeStart)
        {
            // The inner rule is passed before the month specification, in finer-then-coarser
            // order.
            return DateRecurrence.GetNextDate(start, includeStart, WithinMonth, MonthSpecification);
        }

        public override string ToString()
        {
            return MonthSpecification + ", " + WithinMonth;
        }
    }
}
