/*
 * Combines a date recurrence with an optional time-of-day recurrence. With no time recurrence the
 * occurrence is date-only, and time queries throw InvalidOperationException. A date-and-time pair
 * is valid only when the date passes and then the time passes. Next-date and next-time searches go
 * to the two recurrences with includeStart false, so results are strictly after the given start.
 * An invalid date makes the next-time search return TimeSpan.MinValue.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class RecurringOccurrence : Occurrence
    {
        [Setting]
        public FullDateRecurrence Date;
        [Setting]
        public FullTimeRecurrence Time;

        public RecurringOccurrence(FullDateRecurrence date, FullTimeRecurrence time)
        {
            Date = date;
            Time = time;
        }

        /// <summary>
        /// A date-only occurrence: Time is null, so IsDateOnly is true.
        /// </summary>
        public RecurringOccurrence(FullDateRecurrence date)
            : this(date, null)
        {
        }

        public override bool IsDateOnly
        {
            get
            {
                return (Time == null);
            }
        }

        public override bool IsValidDate(DateTime date)
        {
            return Date.IsValidDate(date);
        }

        public override bool IsValidTime(DateTime date, TimeSpan time)
        {
            if (IsDateOnly)
                throw new InvalidOperationException();

            if (!IsValidDate(date))
            {
                return false;
            }

            return Time.IsValidTime(time);
        }

        public override string ToString()
        {
            if (Time != null)
                return Date + " at " + Time;
            return Date.ToString();
        }

        /// <summary>
        /// Strictly after start, because includeStart is false.
        /// </summary>
        public override DateTime GetNextDate(DateTime start)
        {
            return Date.GetNextDate(start, false);
        }

        public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
        {
            if (IsDateOnly)
                throw new InvalidOperationException();

            // A date the date recurrence rejects has no times, and TimeSpan.MinValue signals that.
            if (!IsValidDate(date))
                return TimeSpan.MinValue;

            return Time.GetNextTime(start, false);
        }

        #region Serialization related code

        /// <summary>
        /// Defers entirely to the base serialization constructor.
        /// </summary>
        public RecurringOccurrence(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
