/*
 * An occurrence that is valid on every date in a DateRange, with an optional time-of-day
 * recurrence repeated on each of those dates. The constructors turn a date pair, a date range, a
 * duration or a day count into one range. When a date pair is given, one day is added to its end.
 * With no time recurrence the occurrence is date-only, and time queries throw
 * InvalidOperationException. A static constructor loads the localized "daily" word used by
 * ToString.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Settings;

namespace WelmeVio.Scheduling.Flexible
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public class RangeOccurrence : Occurrence
    {
        [Setting]
        public DateRange DateRange;
        [Setting]
        public FullTimeRecurrence Time;

        [LocalizedSetting]
        private static string lsDaily = "daily";

        /// <summary>
        /// With confirmEndDate false, one day is added to endDate. For example, 1 March to 5 March
        /// is stored as From 1 March, To 6 March. With true, the dates are stored as given.
        /// </summary>
        private RangeOccurrence(DateTime startDate, DateTime endDate, FullTimeRecurrence time, bool confirmEndDate)
        {
            if (confirmEndDate)
            {
                DateRange = new DateRange(startDate, endDate);
            }
            else
            {
                DateRange = new DateRange(startDate, endDate.AddDays(1));
            }
            Time = time;
        }

        /// <summary>
        /// Uses confirmEndDate true, so the range is kept as it is.
        /// </summary>
        public RangeOccurrence(DateRange range, FullTimeRecurrence time)
            : this(range.From, range.To, time, true)
        {
        }

        public RangeOccurrence(DateTime startDate, DateTime endDate, FullTimeRecurrence time)
            : this(startDate, endDate, time, false)
        {
        }

        public RangeOccurrence(DateTime startDate, DateTime endDate)
            : this(startDate, endDate, null, false)
        {
        }

        /// <summary>
        /// End is startDate plus duration via DateTimeEx.SafeAdd, with no extra day. For example, 7
        /// days from 1 March gives To 8 March.
        /// </summary>
        public RangeOccurrence(DateTime startDate, TimeSpan duration, FullTimeRecurrence time)
            : this(startDate, DateTimeEx.SafeAdd(startDate, duration), time, true)
        {
        }

        public RangeOccurrence(DateTime startDate, TimeSpan duration)
            : this(startDate, duration, null)
        {
        }

        public RangeOccurrence(DateTime startDate, int days, FullTimeRecurrence time)
            : this(startDate, new TimeSpan(days, 0, 0, 0), time)
        {
        }

        public RangeOccurrence(DateTime startDate, int days)
            : this(startDate, new TimeSpan(days, 0, 0, 0))
        {
        }

        /// <summary>
        /// Loads the localized settings (lsDaily among them) before the type is first used.
        /// </summary>
        static RangeOccurrence()
        {
            LocalizedSettings.Load(typeof(RangeOccurrence));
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
            return DateRange.IsInRange(date);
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

        /// <summary>
        /// Returns the day after start's date. If that day is before the range, DateRange.From is
        /// returned instead; if it is past the range, TimeSpan's counterpart DateTime.MinValue
        /// means no next date. For example, with a range of 1 to 6 March, a start of 10 February
        /// gives 1 March.
        /// </summary>
        public override DateTime GetNextDate(DateTime start)
        {
            DateTime nextDate = start.Date.AddDays(1);
            if (nextDate < DateRange.From)
                return DateRange.From;

            if (!DateRange.IsInRange(nextDate))
                return DateTime.MinValue;
            else return nextDate;
        }

        /// <summary>
        /// Returns TimeSpan.MinValue for a date outside the range. Otherwise the time recurrence is
        /// searched with includeStart false, so the result is strictly after start.
        /// </summary>
        public override TimeSpan GetNextTime(DateTime date, TimeSpan start)
        {
            if (IsDateOnly)
                throw new InvalidOperationException();

            if (!IsValidDate(date))
                return TimeSpan.MinValue;

            return Time.GetNextTime(start, false);
        }

        public override string ToString()
        {
            // A timed occurrence reads as its time, the localized "daily", then the range.
            if (Time != null)
                return Time + " " + lsDaily + ", " + DateRange;
            return DateRange.ToString();
        }

        #region Serialization related code

        /// <summary>
        /// Defers entirely to the base serialization constructor.
        /// </summary>
        public RangeOccurrence(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
