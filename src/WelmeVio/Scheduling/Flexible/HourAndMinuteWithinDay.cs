/*
 * Matches times of day by two independent specifications: one for the hour and one for the minute
 * within the hour. A time is valid only when both match. Start is pushed to both specifications so
 * they share one anchor. The next-time search goes to the shared TimeRecurrence helper, with the
 * minute specification listed before the hour specification.
 */
using System;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class HourAndMinuteWithinDay : WithinDay
    {
        public readonly Specification.HourSpecification HourSpecification;
        public readonly Specification.HourMinuteSpecification HourMinuteSpecification;

        public HourAndMinuteWithinDay(Specification.HourSpecification hourSpecification, Specification.HourMinuteSpecification hourMinuteSpecification)
        {
            HourSpecification = hourSpecification;
            HourMinuteSpecification = hourMinuteSpecification;
        }

        /// <summary>
        /// A single hour and minute. For example, (14, 5) matches only 14:05.
        /// </summary>
        public HourAndMinuteWithinDay(int hour, int hourMinute)
                : this(Specification.HourSpecification.CreateSingle(hour), Specification.HourMinuteSpecification.CreateSingle(hourMinute))
        {
        }

        /// <summary>
        /// Every hour, at the minutes the given specification selects.
        /// </summary>
        public HourAndMinuteWithinDay(Specification.HourMinuteSpecification hourMinuteSpecification)
                : this(Specification.HourSpecification.EveryHour, hourMinuteSpecification)
        {
        }

        /// <summary>
        /// Every hour, at one minute. For example, 15 matches 00:15, 01:15, and so on.
        /// </summary>
        public HourAndMinuteWithinDay(int hourMinute)
                : this(Specification.HourSpecification.EveryHour, Specification.HourMinuteSpecification.CreateSingle(hourMinute))
        {
        }

        public override TimeSpan Start
        {
            set
            {
                HourSpecification.Start = value;
                HourMinuteSpecification.Start = value;
            }
        }

        public override bool IsValidTime(TimeSpan time)
        {
            return (HourSpecification.IsValidTime(time) && HourMinuteSpecification.IsValidTime(time));
        }

        public override TimeSpan GetNextTime(TimeSpan start, bool includeStart)
        {
            // The specifications are passed finer first (minute, then hour), in the order the
            // helper takes them.
            return TimeRecurrence.GetNextTime(start, includeStart, HourMinuteSpecification, HourSpecification);
        }

        public override string ToString()
        {
            // Text is the hour specification, a colon, then the minute specification.
            return HourSpecification + ":" + HourMinuteSpecification;
        }
    }
}
