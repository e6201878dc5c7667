/*
 * Adds times of day to the week-based cycle occurrence. A date qualifies through the base class's
 * IsValidDate, and time checks and next-time lookups are handed to an OccurrenceTimes list. After
 * deserialization, data that only held the obsolete single time is wrapped into such a list.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class WeekBasedCycleOccurrenceWithTime : WeekBasedCycleOccurrence
    {
        /// <summary>
        /// Read only from older data; OnDeserialization turns it into the times list.
        /// </summary>
        [ObsoleteSetting] 
        private TimeSpan time;

        /// <summary>
        /// Every time of day this occurrence uses; IsValidTime, GetNextTime and ToString all
        /// dereference it.
        /// </summary>
        [Setting] 
        private OccurrenceTimes times;


        public WeekBasedCycleOccurrenceWithTime(bool[] activeDays, DateTime startDate, int cycleLength, int offset, TimeSpan[] times) : base(activeDays, startDate, cycleLength, offset)
        {
            this.times = new OccurrenceTimes(times);
        }

        public WeekBasedCycleOccurrenceWithTime(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Always false, because this type adds times of day to the date pattern.
        /// </summary>
        public override bool IsDateOnly
        {
            get { return false; }
        }

        public override bool IsValidTime(DateTime date, TimeSpan time)
        {
            // Both conditions must hold: the time must be in the list and the date must fit the
            // cycle.
            return times.IsValidTime(time) && IsValidDate(date);
        }

        public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
        {
            if (IsValidDate(date))
                return times.GetNextTime(start);

            // A date outside the cycle gives TimeSpan.MinValue, meaning no time on that day.
            return TimeSpan.MinValue;
        }

        public override string ToString()
        {
            return string.Format("{0} at {1}", base.ToString(), times.ToString());
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // If nothing filled times during deserialization, the obsolete single time becomes its
            // only entry, so later calls find a list.
            if (times == null)
            {
                times = new OccurrenceTimes(new[] { time });
            }
        }
    }
}
