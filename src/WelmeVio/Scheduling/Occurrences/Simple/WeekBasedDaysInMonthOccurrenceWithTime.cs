/*
 * Adds times of day to the weekday-and-week-of-month occurrence. Dates are checked by the base
 * IsValidDate, and times by an OccurrenceTimes list. After deserialization, data that only had the
 * obsolete single time is upgraded into such a list.
 */
using System;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Occurrences.Simple
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class WeekBasedDaysInMonthOccurrenceWithTime : WeekBasedDaysInMonthOccurrence
    {
        /// <summary>
        /// Only read from older data; OnDeserialization converts it.
        /// </summary>
        [ObsoleteSetting] 
        private TimeSpan time;

        /// <summary>
        /// The times of day; IsValidTime, GetNextTime and ToString all use it.
        /// </summary>
        [Setting] 
        private OccurrenceTimes times;


        public WeekBasedDaysInMonthOccurrenceWithTime(bool[] activeDays, bool[] activeWeeks, TimeSpan[] times) : base(activeDays, activeWeeks)
        {
            this.times = new OccurrenceTimes(times);
        }

        public WeekBasedDaysInMonthOccurrenceWithTime(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Always false, because this occurrence carries times of day.
        /// </summary>
        public override bool IsDateOnly
        {
            get { return false; }
        }

        public override bool IsValidTime(DateTime date, TimeSpan time)
        {
            // True only when the time is in the list and the date matches both the weekday and the
            // week of the month.
            return times.IsValidTime(time) && IsValidDate(date);
        }

        public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
        {
            if (IsValidDate(date))
                return times.GetNextTime(start);

            // A date outside the pattern gives TimeSpan.MinValue, meaning no time that day;
            // otherwise times.GetNextTime answers for the given start.
            return TimeSpan.MinValue;
        }

        public override string ToString()
        {
            // Produces the base description, then " at ", then the text of the times list.
            return string.Format("{0} at {1}", base.ToString(), times.ToString());
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // When times is missing after deserialization, the one legacy time is wrapped as the
            // single entry.
            if (times == null)
            {
                times = new OccurrenceTimes(new[] { time });
            }
        }
    }
}
