/*
 * Adds times of day to the plain weekday occurrence. A date qualifies through the base class's
 * IsValidDate, and OccurrenceTimes decides valid times and the next time from a start. After
 * deserialization, older data holding only the obsolete single TimeSpan is converted into a
 * one-entry list.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class WeekBasedOccurrenceWithTime : WeekBasedOccurrence
    {
        /// <summary>
        /// Used only to read older data; OnDeserialization wraps it into times.
        /// </summary>
        [ObsoleteSetting] 
        private TimeSpan time;

        /// <summary>
        /// The times of day used by IsValidTime, GetNextTime and ToString.
        /// </summary>
        [Setting] 
        private OccurrenceTimes times;


        public WeekBasedOccurrenceWithTime()
        {
            // The parameterless instance starts with one time, TimeSpan.Zero, which is midnight.
            times = new OccurrenceTimes(new[] { TimeSpan.Zero });
        }

        public WeekBasedOccurrenceWithTime(bool[] activeDays, TimeSpan[] times) : base(activeDays)
        {
            this.times = new OccurrenceTimes(times);
        }

        public WeekBasedOccurrenceWithTime(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Always false, since this occurrence carries times of day.
        /// </summary>
        public override bool IsDateOnly
        {
            get { return false; }
        }

        public override bool IsValidTime(DateTime date, TimeSpan time)
        {
            // Both the time list and the weekday pattern must accept the values.
            return times.IsValidTime(time) && IsValidDate(date);
        }

        public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
        {
            if (IsValidDate(date))
                return times.GetNextTime(start);

            // TimeSpan.MinValue means the date itself is not an active day.
            return TimeSpan.MinValue;
        }

        public override string ToString()
        {
            return string.Format("{0} at {1}", base.ToString(), times.ToString());
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // If deserialization left times empty, the single legacy time becomes its only entry,
            // so later calls find a list.
            if (times == null)
            {
                times = new OccurrenceTimes(new[] { time });
            }
        }
    }
}
