/*
 * Matches times of day through one minute-of-day specification. Start, validity checks, the
 * next-time search and the text all go straight to that specification. The next-time search uses
 * the single-specification form of the TimeRecurrence helper.
 */
using System;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class MinuteWithinDay : WithinDay
    {
        public readonly Specification.DayMinuteSpecification DayMinuteSpecification;

        public MinuteWithinDay(Specification.DayMinuteSpecification dayMinuteSpecification)
        {
            DayMinuteSpecification = dayMinuteSpecification;
        }

        /// <summary>
        /// Builds a specification that selects only the given minute value.
        /// </summary>
        public MinuteWithinDay(int dayMinute)
        {
            DayMinuteSpecification = Specification.DayMinuteSpecification.CreateSingle(dayMinute);
        }

        public override TimeSpan Start
        {
            set
            {
                DayMinuteSpecification.Start = value;
            }
        }

        public override bool IsValidTime(TimeSpan time)
        {
            return DayMinuteSpecification.IsValidTime(time);
        }

        /// <summary>
        /// Only one specification is passed, unlike the minute-then-hour pair in
        /// HourAndMinuteWithinDay.
        /// </summary>
        public override TimeSpan GetNextTime(TimeSpan start, bool includeStart)
        {
            return TimeRecurrence.GetNextTime(start, includeStart, DayMinuteSpecification);
        }

        public override string ToString()
        {
            return DayMinuteSpecification.ToString();
        }
    }
}
