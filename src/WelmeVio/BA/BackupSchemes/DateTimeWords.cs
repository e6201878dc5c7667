using System;
using WelmeVio.Globalization;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// The localized words the schemes label their schedule instances (and so their media) with,
    /// e.g. "Year", "Week 2", "Quarter 3".
    /// </summary>
    public static class DateTimeWords
    {
        [LocalizedSetting]
        private static string lsYear = "Year";
        [LocalizedSetting]
        private static string lsQuarter = "Quarter";
        [LocalizedSetting]
        private static string lsMonth = "Month";
        [LocalizedSetting]
        private static string lsWeek = "Week";
        [LocalizedSetting]
        private static string lsDaily = "Daily";

        /// <summary>Word followed by a number, e.g. "Week 2".</summary>
        [LocalizedSettingVerification(2)]
        [LocalizedSetting]
        private static string lsNumbered = "{0} {1}";

        static DateTimeWords()
        {
            LocalizedSettings.Load(typeof(DateTimeWords));
        }

        public static string Year
        {
            get { return lsYear; }
        }

        public static string Quarter
        {
            get { return lsQuarter; }
        }

        public static string Month
        {
            get { return lsMonth; }
        }

        public static string Week
        {
            get { return lsWeek; }
        }

        public static string YearN(int n)
        {
            return string.Format(lsNumbered, lsYear, n);
        }

        public static string QuarterN(int n)
        {
            return string.Format(lsNumbered, lsQuarter, n);
        }

        public static string MonthN(int n)
        {
            return string.Format(lsNumbered, lsMonth, n);
        }

        public static string WeekN(int n)
        {
            return string.Format(lsNumbered, lsWeek, n);
        }

        public static string DailyN(int n)
        {
            return string.Format(lsNumbered, lsDaily, n);
        }
    }
}
