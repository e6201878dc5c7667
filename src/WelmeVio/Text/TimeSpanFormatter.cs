using System;
using WelmeVio.Globalization;

namespace WelmeVio.Text
{
    /// <summary>
    /// Formats a TimeSpan to a readable string
    /// </summary>
    [Serializable]
    public static class TimeSpanFormatter
    {
        /// <summary>
        /// Each text is a format string whose {0} receives the unit's count, e.g. "{0}d" turns 3
        /// into "3d".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string durationDaysText = "{0}d";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string durationHoursText = "{0}h";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string durationMinutesText = "{0}m";

        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        static string durationSecondsText = "{0}s";

        public static string DurationDaysText { get { return durationDaysText; } }

        public static string DurationHoursText { get { return durationHoursText; } }

        public static string DurationMinutesText { get { return durationMinutesText; } }

        public static string DurationSecondsText { get { return durationSecondsText; } }

        static DateTimeFormats dateTimeFormats = DateTimeFormats.Formats;

        /// <summary>
        /// Formats the time span to a human readable string.
        /// </summary>
        /// <param name="timeSpan">The amount of time that has passed.</param>
        /// <returns>Returns a human readable string representation of the time, e.g. "3:50:02" for 3 hours, 50 minutes and 2 seconds. Note that hours can wrap over 24, as it's total hours here, rather than actual time.</returns>
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Days are folded into hours, so 1 day 2 h 5 min 3 s gives "26:05:03". Negative spans
            // put a sign on each part, e.g. -90 s gives "0:-01:-30".
            return string.Format("{0}:{1:D2}:{2:D2}", 
                timeSpan.Days * 24 + timeSpan.Hours, 
                timeSpan.Minutes, 
                timeSpan.Seconds);
        }

        /// <summary>
        /// Format the specified duration into a "short" time string appropriate for 
        ///   representing a duration. Will format the time into hours and minutes,
        ///   leaving out any whole days
        /// </summary>
        /// <param name="duration">The duration to format</param>
        /// <returns>The formatted time string</returns>
        public static string FormatTimeSpanShort(TimeSpan duration)
        {
            // Whole days are dropped and custom TimeSpan formats print no sign, so 1 day 2 h 5 min
            // gives "2:05" and -90 min gives "1:30".
            return duration.ToString(@"h\:mm");
        }

        /// <summary>
        /// Format the specified duration into a "short" time string appropriate for 
        ///   representing a duration. Will format the time into time hours and minutes
        /// </summary>
        /// <param name="duration">The duration to format</param>
        /// <returns>The formatted time string</returns>
        public static string FormatTimeSpanShortWithOptionalDaysOrSeconds(TimeSpan duration)
        {
            //if under a minute, give the seconds only
            if (duration.TotalMinutes < 1)
            {
                // Milliseconds are dropped, so 59.9 s gives "59s". Every negative span also lands
                // here and shows only its seconds part.
                return string.Format(durationSecondsText, duration.Seconds);
            }
            //if under an hour, give the hours and minutes only
            if (duration.TotalHours < 1)
            {
                // Seconds are dropped, so 45 min 30 s gives "0:45".
                return FormatTimeSpanShort(duration);
            }

            //if under a day, show only the hours/minutes
            if (duration.TotalDays < 1)
            {
                // Under a day, 2 h 5 min gives "2:05". From one day on, the days text is prefixed,
                // so 1 day 2 h 5 min gives "1d 2:05".
                return FormatTimeSpanShort(duration);
            }
            
            //return format days + minutes for readability
            return string.Format(durationDaysText, duration.Days) + " " + FormatTimeSpanShort(duration);
        }

        /// <summary>
        /// Format the specified duration into a "long" time string appropriate for 
        ///   representing a duration. Will include only numerical values that are 
        ///   greater than 0 and are larger than the days
        /// </summary>
        /// <param name="duration">The duration to format</param>
        /// <returns>The formatted time string</returns>
        public static string FormatTimeSpanLong(TimeSpan duration)
        {
            //if under a minute, give the seconds only
            if (duration.TotalMinutes < 1)
            {
                return string.Format(durationSecondsText, duration.Seconds);
            }
            //if under an hour, give the minutes and seconds only
            if (duration.TotalHours < 1)
            {
                // Units below the largest one are printed even when zero, so 1 min 0 s gives "1m
                // 0s".
                return string.Format(durationMinutesText, duration.Minutes) + " " + string.Format(durationSecondsText, duration.Seconds);
            }
            //if under a day, give the hours, minutes and seconds only
            if (duration.TotalDays < 1)
            {
                // 1 h 0 min 5 s gives "1h 0m 5s". Past a day all four units appear, e.g. "1d 0h 0m
                // 0s".
                return string.Format(durationHoursText, duration.Hours) + " " + string.Format(durationMinutesText, duration.Minutes) + " " + string.Format(durationSecondsText, duration.Seconds);
            }

            //include all the time units
            return 
                string.Format(durationDaysText, duration.Days) + " " + 
                string.Format(durationHoursText, duration.Hours) + " " + 
                string.Format(durationMinutesText, duration.Minutes) + " " + 
                string.Format(durationSecondsText, duration.Seconds);
        }
    }
}
