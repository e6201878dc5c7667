/*
 * Defines a time-of-day recurrence: a within-day rule (hour plus minute, or minute of the day)
 * that only applies inside a relevance window. The static factories build the within-day rule, and
 * the private constructors attach the window and anchor the rule's Start at the window's start. A
 * time is valid only when it lies in the window and also matches the rule. To find the next time,
 * the start is first moved into the window, and the search is then handed to the base class helper
 * together with the within-day rule.
 */
using System;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    public class FullTimeRecurrence : TimeRecurrence
    {
        /// <summary>
        /// The window of times of day in which the rule applies. The default, Zero to MaxValue, is
        /// what ToString treats as having no window.
        /// </summary>
        public readonly TimeRange Relevance;
        public readonly WithinDay WithinDay;

        /// <summary>
        /// Sets withinDay.Start on the object that was passed in, so the rule is anchored at
        /// relevance.From. A WithinDay instance given to two recurrences keeps the Start set by the
        /// later one.
        /// </summary>
        private FullTimeRecurrence(WithinDay withinDay, TimeRange relevance)
        {
            WithinDay = withinDay;
            WithinDay.Start = relevance.From;
            Relevance = relevance;
        }

        /// <summary>
        /// Uses a window from Zero to TimeSpan.MaxValue, so only the within-day rule limits which
        /// times are valid.
        /// </summary>
        private FullTimeRecurrence(WithinDay withinDay)
            : this(withinDay, new TimeRange(TimeSpan.Zero, TimeSpan.MaxValue))
        {
        }

        public static FullTimeRecurrence CreateInstanceByHour(Specification.HourSpecification hourSpecification, Specification.HourMinuteSpecification minuteSpecification, TimeRange relevance)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(hourSpecification, minuteSpecification), relevance);
        }

        public static FullTimeRecurrence CreateInstanceByHour(Specification.HourSpecification hourSpecification, Specification.HourMinuteSpecification minuteSpecification)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(hourSpecification, minuteSpecification));
        }

        public static FullTimeRecurrence CreateInstanceEveryHour(Specification.HourMinuteSpecification minuteSpecification, TimeRange relevance)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.EveryHour, minuteSpecification), relevance);
        }

        public static FullTimeRecurrence CreateInstanceEveryHour(Specification.HourMinuteSpecification minuteSpecification)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.EveryHour, minuteSpecification));
        }

        /// <summary>
        /// Accepts exactly one hour and one minute. For example, (9, 30) gives a single hour 9 and
        /// a single minute 30, so 09:30 is the only valid time.
        /// </summary>
        public static FullTimeRecurrence CreateInstanceSingleByHour(int hour, int minute, TimeRange relevance)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.CreateSingle(hour), Specification.HourMinuteSpecification.CreateSingle(minute)), relevance);
        }

        public static FullTimeRecurrence CreateInstanceSingleByHour(int hour, int minute)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.CreateSingle(hour), Specification.HourMinuteSpecification.CreateSingle(minute)));
        }

        /// <summary>
        /// Reads only time.Hours and time.Minutes. Days, seconds and fractions are dropped, so
        /// 1.02:15:40 becomes hour 2, minute 15.
        /// </summary>
        public static FullTimeRecurrence CreateInstanceSingleByHour(TimeSpan time, TimeRange relevance)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.CreateSingle(time.Hours), Specification.HourMinuteSpecification.CreateSingle(time.Minutes)), relevance);
        }

        public static FullTimeRecurrence CreateInstanceSingleByHour(TimeSpan time)
        {
            return new FullTimeRecurrence(new HourAndMinuteWithinDay(Specification.HourSpecification.CreateSingle(time.Hours), Specification.HourMinuteSpecification.CreateSingle(time.Minutes)));
        }

        /// <summary>
        /// Selects by one minute-of-day specification instead of a separate hour and minute.
        /// </summary>
        public static FullTimeRecurrence CreateInstanceByMinute(Specification.DayMinuteSpecification minuteSpecification, TimeRange relevance)
        {
            return new FullTimeRecurrence(new MinuteWithinDay(minuteSpecification), relevance);
        }

        public static FullTimeRecurrence CreateInstanceByMinute(Specification.DayMinuteSpecification minuteSpecification)
        {
            return new FullTimeRecurrence(new MinuteWithinDay(minuteSpecification));
        }

        public static FullTimeRecurrence CreateInstanceSingleByMinute(int minute, TimeRange relevance)
        {
            return new FullTimeRecurrence(new MinuteWithinDay(Specification.DayMinuteSpecification.CreateSingle(minute)), relevance);
        }

        public static FullTimeRecurrence CreateInstanceSingleByMinute(int minute)
        {
            return new FullTimeRecurrence(new MinuteWithinDay(Specification.DayMinuteSpecification.CreateSingle(minute)));
        }

        /// <summary>
        /// Only re-anchors the within-day rule. Relevance is left unchanged, so after this call the
        /// anchor can differ from Relevance.From.
        /// </summary>
        public override TimeSpan Start
        {
            set
            {
                WithinDay.Start = value;
            }
        }

        public override bool IsValidTime(TimeSpan time)
        {
            return (Relevance.IsInRange(time) && WithinDay.IsValidTime(time));
        }

        /// <summary>
        /// When MoveToWithinRange returns TimeSpan.MinValue, that value is passed straight back as
        /// the "no next time" result. Otherwise the moved start and WithinDay go to the base
        /// helper.
        /// </summary>
        public override TimeSpan GetNextTime(TimeSpan start, bool includeStart)
        {
            TimeSpan relevance = Relevance.MoveToWithinRange(start);
            if (relevance == TimeSpan.MinValue)
                return relevance;
            return GetNextTime(relevance, includeStart, WithinDay);
        }

        public override string ToString()
        {
            // A window of exactly Zero to MaxValue counts as having none, so only the rule's text
            // is shown.
            if (Relevance.From == TimeSpan.Zero && Relevance.To == TimeSpan.MaxValue)
                return WithinDay.ToString();
            return WithinDay + " - " + Relevance;
        }
    }
}
