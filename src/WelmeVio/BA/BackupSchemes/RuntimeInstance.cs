/*
 * Represents one run of a backup at a particular scheduled time and turns that time into named
 * text variables (day, month, ISO week, quarter, start and scheduled time, and so on) for other
 * code to substitute. Changing ScheduleTime or StartTime rebuilds that variable set, and every
 * entry passes through OnExecutionDictionaryChanged. UpdateIntraDayInfo walks a series of
 * instances, splits them at a logical day boundary and marks which ones open or close each day. It
 * then picks each instance's ReportAction from those flags. An execution-dictionary instance reads
 * most date values from snapshots taken once when the type is first used, not from its own
 * schedule time.
 */
using WelmeVio.Collections;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace WelmeVio.BA.BackupSchemes
{ 
    [Serializable]
    [ClassSetting(ClassSectionType.Task)]
    [SettingContext("Variables for schedule information, used in the Insert Variable popup in most areas", "JS_scripts_var.jpg")]
    public class RuntimeInstance : BackupInstance
    {
        #region Variable and Replaceable variable Names and Descriptions + Statics

        /// <summary>
        /// Each n-prefixed field is the token name under which GetReplaceableVariables publishes a
        /// value; the d-prefixed fields further down hold the matching descriptions.
        /// </summary>
        [StaticSetting]
        public static string nBackupTime = "TIME";
        [StaticSetting]
        public static string nBackupShortTime = "TIME_SHORT";
        [StaticSetting]
        public static string nDay = "DAY";
        [StaticSetting]
        public static string nWeekDay = "WEEKDAY";
        [StaticSetting]
        public static string nWeekDayLong = "WEEKDAYLONG";
        [StaticSetting]
        public static string nMonth = "MONTH";
        [StaticSetting]
        public static string nYear = "YEAR";
        [StaticSetting]
        public static string nDate = "DATE";

        [StaticSetting]
        public static string nDateDMY = "DATE_DMY";

        [StaticSetting]
        public static string nDateMDY = "DATE_MDY";

        [StaticSetting]
        public static string nFileDate = "FILE_DATE";
        [StaticSetting]
        public static string nFileTime = "FILE_TIME";
        [StaticSetting]
        public static string nHour24 = "HOUR24";

        [StaticSetting]
        public static string nHourtt = "HOURTT";

        [StaticSetting]
        public static string nTime24 = "TIME24";

        [StaticSetting]
        public static string nTimett = "TIMETT";

        [StaticSetting]
        public static string nWeek = "WEEK";
        [StaticSetting]
        public static string nISOWeek = "ISOWEEK";
        [StaticSetting]
        public static string nMonthName = "MONTHNAME";

        [StaticSetting]
        public static string nQuarter = "QUARTER";

        [StaticSetting]
        public static string nStartTime = "START_TIME";
        [StaticSetting]
        public static string nStartDate = "START_DATE";

        [StaticSetting]
        public static string nScheduledTime = "SCHEDULED_TIME";
        [StaticSetting]
        public static string nScheduledDate = "SCHEDULED_DATE";

        [LocalizedSetting]
        private static string dBackupTime = "Time of the backup (as scheduled)";
        [LocalizedSetting]
        private static string dBackupShortTime = "Time of the backup without seconds (as scheduled)";
        [LocalizedSetting]
        private static string dDay = "Day (number 1-31) of the backup";
        [LocalizedSetting]
        private static string dWeekDay = "Week day (Mon - Fri) of the backup";
        [LocalizedSetting]
        private static string dWeekDayLong = "Week day (Monday - Friday) of the backup";
        [LocalizedSetting]
        private static string dMonth = "Month (number 1-12) of the backup";
        [LocalizedSetting]
        private static string dYear = "Year of the backup";


        /// <summary>
        /// Descriptions with a {0} placeholder are given the format string that produced the value,
        /// so FILE_DATE's reads "Date of the backup, in yyyy-MM-dd format".
        /// </summary>
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dDate = "Date of the backup, in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dFileDate = "Date of the backup, in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dFileTime = "Time of the backup (as scheduled), in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dHour24 = "Time of the backup (at runtime), in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dHourtt = "Time of the backup (at runtime), in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dTime24 = "Time of the backup (at runtime), in {0} format";
        [LocalizedSetting]
        [LocalizedSettingVerification(1)]
        private static string dTimett = "Time of the backup (at runtime), in {0} format";

        [LocalizedSetting]
        private static string dWeek = "Week (number 1-5) of the backup";

        [LocalizedSetting]
        private static string dISOWeek = "ISO Week (number 01-52) of the backup";

        [LocalizedSetting]
        private static string dMonthName = "Month name";

        [LocalizedSetting]
        private static string dQuarter = "Quarter number (1 - 4)";

        [LocalizedSetting]
        private static string dStartTime = "Actual backup job start time";
        [LocalizedSetting]
        private static string dStartDate = "Actual backup job start date";

        [LocalizedSetting]
        private static string dScheduledDate = "Date of the backup (as scheduled)";

        /// <summary>
        /// Custom .NET date format strings for the schedule-derived values; FileDateFormat, for
        /// example, gives a four-digit year, two-digit month and two-digit day joined by dashes.
        /// </summary>
        [StaticSetting]
        private static string DayFormat = "dd";
        [StaticSetting]
        private static string WeekDayFormat = "ddd";
        [StaticSetting]
        private static string WeekDayLongFormat = "dddd";

        [StaticSetting]
        private static string MonthFormat = "MM";
        [StaticSetting]
        private static string YearFormat = "yyyy";
        [StaticSetting]
        private static string FileDateFormat = "yyyy-MM-dd";
        [StaticSetting]
        private static string FileTimeFormat = "HH.mm";
        /// <summary>
        /// The leading % lets a lone specifier be read as a custom format rather than a standard
        /// one. At 14:05, Hour24Format yields "14", HourttFormat yields "2" plus the culture's PM
        /// designator, Time24Format yields "1405" and TimettFormat yields "0205" plus the
        /// designator.
        /// </summary>
        [StaticSetting]
        private static string Hour24Format = "%H";

        [StaticSetting]
        private static string HourttFormat = "%htt";

        [StaticSetting]
        private static string Time24Format = "HHmm";

        [StaticSetting]
        private static string TimettFormat = "hhmmtt";

        /// <summary>
        /// Numeric format for the ISO week number, so week 7 becomes "07".
        /// </summary>
        [StaticSetting]
        private static string ISOWeekFormat = "D2";

        /// <summary>
        /// Snapshot strings filled once in the static constructor from the clock at type
        /// initialization; execution-dictionary instances report these instead of values from their
        /// own schedule time.
        /// </summary>
        private static string sBackupTime;
        private static string sBackupShortTime;
        private static string sDay;
        private static string sWeekDay;
        private static string sWeekDayLong;
        private static string sMonth;
        private static string sYear;
        private static string sDate;
        private static string sFileDate;
        private static string sFileTime;
        private static string sHour24;
        private static string sHourtt;
        private static string sTime24;
        private static string sTimett;

        /// <summary>
        /// All snapshots are formatted before StaticSettings.Load runs, so they use the format
        /// fields' initializer values, not any values that call may assign.
        /// </summary>
        static RuntimeInstance()
        {
            sDay = DateTimeEx.Now.ToString(DayFormat);
            sWeekDay = DateTimeEx.Now.ToString(WeekDayFormat);
            sWeekDayLong = DateTimeEx.Now.ToString(WeekDayLongFormat);
            sMonth = DateTimeEx.Now.ToString(MonthFormat);
            sYear = DateTimeEx.Now.ToString(YearFormat);
            sFileDate = DateTimeEx.Now.ToString(FileDateFormat);
            sFileTime = DateTimeEx.Now.ToString(FileTimeFormat);

            sDate = DateTimeEx.Now.ToString(DateTimeFormats.Formats.ShortDateOnly);
            sBackupTime = DateTimeEx.Now.ToString(DateTimeFormats.Formats.LongTimeOnly);
            sBackupShortTime = DateTimeEx.Now.ToString(DateTimeFormats.Formats.ShortTimeOnly);

            sHour24 = DateTimeEx.Now.ToString(Hour24Format);
            sHourtt = DateTimeEx.Now.ToString(HourttFormat);

            sTime24 = DateTimeEx.Now.ToString(Time24Format);
            sTimett = DateTimeEx.Now.ToString(TimettFormat);

            StaticSettings.Load(typeof(RuntimeInstance));
        }
        #endregion // Variable and Replaceable variable Names and Descriptions + Statics

        #region Obsolete variables
        /// <summary>
        /// Builds a new array on every read, listing the 20 older names; the START_* and
        /// SCHEDULED_* names are not in it.
        /// </summary>
        public static string[] HiddenObsoleteVariables
        { 
            get
            {
                return new string[]
                {
                    nBackupTime,
                    nBackupShortTime,
                    nDay,
                    nWeekDay,
                    nWeekDayLong,
                    nMonth,
                    nYear,
                    nDate,
                    nDateDMY,
                    nDateMDY,
                    nFileDate,
                    nFileTime,
                    nHour24,
                    nHourtt,
                    nTime24,
                    nTimett,
                    nWeek,
                    nISOWeek,
                    nMonthName,
                    nQuarter
                };
            }
        }
        #endregion // Obsolete variables

        #region Settings

        /// <summary>
        /// Backing field for ScheduleTime; it starts at DateTime's default value, which equals
        /// DateTime.MinValue.
        /// </summary>
        [Setting]
        private DateTime dateTime = new DateTime();
        public DateTime ScheduleTime
        {
            get { return dateTime; }
            set
            {
                // Assigning the same time again returns early and skips the rebuild.
                if (dateTime == value)
                    return;
                dateTime = value;
                // The returned array is discarded; the call is made for the
                // OnExecutionDictionaryChanged call it makes on each variable.
                GetReplaceableVariables();
            }
        }

        /// <summary>
        /// DateTime.MaxValue means no schedule time is recorded as the day's closing run;
        /// updateInstances also writes it when the day's last instance is flagged as its first.
        /// </summary>
        [Setting]
        private DateTime lastForDayBackupScheduleTime = DateTime.MaxValue;
        public DateTime LastForDayBackupScheduleTime
        {
            get { return lastForDayBackupScheduleTime; }
            set
            {
                if (lastForDayBackupScheduleTime == value)
                    return;
                lastForDayBackupScheduleTime = value;
            }
        }

        [Setting]
        private DateTime actualStartTime = new DateTime();
        public DateTime StartTime
        {
            get { return actualStartTime; }
            // Unlike ScheduleTime, every assignment rebuilds the variables, even with an unchanged
            // value.
            set
            {
                actualStartTime = value;
                GetReplaceableVariables();
            }
        }

        /// <summary>
        /// Holds the first, last and manual flags; the three properties below write straight into
        /// it, and their private setters leave only this class's methods able to change them.
        /// </summary>
        [Setting]
        private IntraDayInfo intraDayInfo = new IntraDayInfo();

        public bool IsFirstForDay
        {
            get { return intraDayInfo.IsFirstForDay; }
            private set { intraDayInfo.IsFirstForDay = value; }
        }

        public bool IsLastForDay
        {
            get { return intraDayInfo.IsLastForDay; }
            private set { intraDayInfo.IsLastForDay = value; }
        }

        public bool IsManualRun
        {
            get { return intraDayInfo.IsManualRun; }
            private set { intraDayInfo.IsManualRun = value; }
        }

        /// <summary>
        /// True only for the closing run of a day with more than one run. For example, runs at
        /// 20:00 and 02:00 before a 06:00 day start both record 02:00, so only the 02:00 instance
        /// qualifies; a lone run keeps MaxValue and never matches.
        /// </summary>
        public bool IsRequiredToCompleteTheDay
        {
            get
            {
                return IsLastForDay && LastForDayBackupScheduleTime == ScheduleTime;
            }
        }

        public void SetIsManualRun()
        {
            // A manual run counts as a whole day on its own; updateReportAction checks IsManualRun
            // before the other flags and maps it to SendHistoryBeginCollatedReportAndSend.
            IsManualRun = true;
            IsFirstForDay = true;
            IsLastForDay = true;
        }

        /// <summary>
        /// Relies on instances being in schedule-time order, because First and Last pick a day's
        /// opening and closing runs by position. Flags are only ever set to true here, never
        /// cleared. With a 06:00 day start and runs at 20:00, 23:00, 02:00 and 07:00, the first
        /// three fall before the boundary and 07:00 after it. 07:00 becomes first for the new day,
        /// 02:00 becomes last, and all three earlier runs record 02:00 as
        /// LastForDayBackupScheduleTime.
        /// </summary>
        public static void UpdateIntraDayInfo(RuntimeInstance[] instances, TimeSpan logicalDayStart)
        {
            if (instances.Length < 1)
                return;

            List<RuntimeInstance> beforeStart = new List<RuntimeInstance>();
            List<RuntimeInstance> afterStart = new List<RuntimeInstance>();

            splitInstances(instances, logicalDayStart, beforeStart, afterStart);

            var totalInstances = beforeStart.Count + afterStart.Count;

            // Both lists are empty when every instance is a manual run, because splitInstances
            // skips those.
            if (totalInstances < 1)
                return;

            // When everything lies on one side of the boundary, the whole list is one day, so it
            // gets both a first and a last run.
            if (beforeStart.Count == 0) //first instance is after start
                updateInstances(afterStart, true);
            else if (afterStart.Count == 0) //last instance is before start
                updateInstances(beforeStart, true);
            else
            {

                // In the mixed case only the first run after the boundary is marked; that list's
                // last run and its LastForDayBackupScheduleTime values are left as they were.
                afterStart.First().IsFirstForDay = true; //first instance after the day start begins a new day

                updateInstances(beforeStart, false); //last instance before the day start completes a day
            }

            // The length test counts manual runs too, so a single-element array keeps whatever
            // ReportAction it already had.
            if (instances.Length < 2)
                return;
            
            foreach (RuntimeInstance instance in instances)
                instance.updateReportAction();
        }


        /// <summary>
        /// The boundary is the first logical day start after instances[0]. With a 06:00 start, a
        /// 20:00 run gives 06:00 the next day and a 05:00 run gives 06:00 the same day. Runs
        /// exactly on the boundary go to after. instances[0] sets the boundary even when it is a
        /// manual run.
        /// </summary>
        private static void splitInstances(RuntimeInstance[] instances, TimeSpan logicalDayStart, List<RuntimeInstance> before, List<RuntimeInstance> after)
        {
            DateTime snapshot = instances[0].ScheduleTime.Date + logicalDayStart;
            if (instances[0].ScheduleTime.TimeOfDay >= logicalDayStart) //instances ar after start, given they are continuous we can assume that all is after start.
                snapshot += TimeSpan.FromDays(1);          

            foreach (RuntimeInstance instance in instances)
            {
                if (instance.IsManualRun)
                    continue;

                if (instance.ScheduleTime < snapshot)
                    before.Add(instance);
                else
                    after.Add(instance);
            }
        }


        /// <summary>
        /// Needs a non-empty list for First and Last; every call from UpdateIntraDayInfo passes a
        /// list already known to hold at least one instance.
        /// </summary>
        private static void updateInstances(IList<RuntimeInstance> instances, bool setFirstDay)
        {
            if (setFirstDay)
                instances.First().IsFirstForDay = true;

            instances.Last().IsLastForDay = true;

            var lastForDay = DateTime.MaxValue;

            // When the last instance is also flagged first, as with a one-element list and
            // setFirstDay true, MaxValue is recorded and IsRequiredToCompleteTheDay stays false
            // for it.
            if (!instances.Last().IsFirstForDay)
                lastForDay = instances.Last().ScheduleTime;

            foreach (var instance in instances)
                instance.LastForDayBackupScheduleTime = lastForDay;
        }

        private void updateReportAction()
        {
            // The checks run in order, so a manual run wins over the day flags. Of several runs in
            // a day, the opening one does nothing, middle ones collate, and the closing one
            // collates and sends; a run that is both first and last sends a standalone report.
            if (IsManualRun)
                this.ReportAction = ReportAction.SendHistoryBeginCollatedReportAndSend;
            else if (IsFirstForDay && IsLastForDay)
                this.ReportAction = ReportAction.SendStandaloneReport;
            else if (IsFirstForDay)
                this.ReportAction = ReportAction.DoNothing;
            else if (IsLastForDay)
                this.ReportAction = ReportAction.CollateAndSend;
            else this.ReportAction = ReportAction.CollateReport;
        }

        #endregion // Settings
        /// <summary>
        /// Only the day's closing run ejects, and only when the base setting also asks for it.
        /// </summary>
        public override bool EjectAfterBackup => IsLastForDay && base.EjectAfterBackup;

        #region Constructors
        /// <summary>
        /// Maps months to quarters by integer division: month 5 gives (4 / 3) + 1 = 2, and month 12
        /// gives (11 / 3) + 1 = 4.
        /// </summary>
        public static int GetQuarter(DateTime dt)
        {
            return ((dt.Month - 1) / 3) + 1;
        }

        protected RuntimeInstance(BackupInstance original)
            : base(original)
        { }
        protected RuntimeInstance(bool isExecutionDictionaryInstance)
            : base(isExecutionDictionaryInstance)
        { }


        public static RuntimeInstance CreateExecutionDictionaryInstance()
        {
            // The true flag marks the instance as the execution dictionary, so
            // GetReplaceableVariables serves the static snapshots for most date values.
            return new RuntimeInstance(true);
        }

        public static RuntimeInstance CreateTestInstance()
        {
            RuntimeInstance instance = new RuntimeInstance(false);
            // Writes the field directly, so the variable rebuild in the ScheduleTime setter does
            // not run.
            instance.dateTime = DateTimeEx.Now;
            return instance;
        }

        private ScheduleInstance scheduleInstance;
        /// <summary>
        /// Hides the base factory with new and keeps the schedule instance for
        /// ShouldSendMediaChangeNotification.
        /// </summary>
        public new static RuntimeInstance CreateFromScheduleInstance(ScheduleInstance scheduleInstance)
        {
            RuntimeInstance instance = new RuntimeInstance(scheduleInstance);
            instance.scheduleInstance = scheduleInstance;
            instance.LinkedGenericMedium = scheduleInstance.LinkedGenericMedium;

            // Year-numbered yearly backups get a space and the year appended to BackupLabel.
            // GetReplaceableVariables(true) skips the base variables. START_DATE comes from
            // StartTime or, when that is MinValue, the current time, in the culture's long date
            // pattern. TryParseExact reads it back with the same "D" pattern and the current
            // culture before the year is taken.
            if (scheduleInstance.FrequencyType == FrequencyType.Yearly && scheduleInstance.MajorId == ScheduleInstanceMajorType.YearNumbered)
            {
                var replaceableVariables = instance.GetReplaceableVariables(true);

                DateTime backupDate = DateTimeEx.Now.Date; //what year should be appended for yearly backups uses occurrence, which is not static

                var startDateVariable = replaceableVariables.FirstOrDefault(v => v.Variable == nStartDate);

                if (startDateVariable != null)
                    DateTime.TryParseExact(startDateVariable.Value, "D", null, DateTimeStyles.None, out backupDate);

                instance.BackupLabel += " " + backupDate.Year.ToString();
            }

            return instance;
        }
        /// <summary>
        /// Asks the stored schedule's occurrence whether this run's schedule time calls for a media
        /// change notice.
        /// </summary>
        public bool ShouldSendMediaChangeNotification => scheduleInstance.Occurrence.ShouldSendMediaChangeNotification(ScheduleTime);

        #endregion // Constructors

        #region ReplaceableVariables
        public RuntimeInstance Clone()
        {
            RuntimeInstance clonedInstance = new RuntimeInstance(this);
            // dateTime is copied into the field first so that the rebuild triggered by the
            // StartTime setter below already sees the copied schedule time; the scheduleInstance
            // reference is not copied.
            clonedInstance.dateTime = dateTime;
            clonedInstance.LinkedGenericMedium = LinkedGenericMedium;
            clonedInstance.StartTime = StartTime;
            return clonedInstance;
        }
        #region Dictionaries

        /// <summary>
        /// Builds 22 date and time entries in a fixed order, then appends the base class's
        /// variables unless dateVarsOnly is set. For an execution-dictionary instance most values
        /// come from the type-load snapshots. ISO week, week of month, month name and quarter
        /// always come from ScheduleTime.
        /// </summary>
        private ReplaceableVariable[] GetReplaceableVariables(bool dateVarsOnly)
        {
            ArrayList dictionaryEntries = new ArrayList();
            bool isExecutionInstance = isExecutionDictionaryInstance;

            string backupTime = isExecutionInstance ? sBackupTime : ScheduleTime.ToString(DateTimeFormats.Formats.LongTimeOnly);
            string backupShortTime = isExecutionInstance ? sBackupShortTime : ScheduleTime.ToString(DateTimeFormats.Formats.ShortTimeOnly);

            string sDay = isExecutionInstance ? RuntimeInstance.sDay : ScheduleTime.ToString(DayFormat);
            string sMonth = isExecutionInstance ? RuntimeInstance.sMonth : ScheduleTime.ToString(MonthFormat);
            string sYear = isExecutionInstance ? RuntimeInstance.sYear : ScheduleTime.ToString(YearFormat);
            string sDate = isExecutionInstance ? RuntimeInstance.sDate : ScheduleTime.ToString(DateTimeFormats.Formats.ShortDateOnly);
            string sFileDate = isExecutionInstance ? RuntimeInstance.sFileDate : ScheduleTime.ToString(FileDateFormat);
            string sFileTime = isExecutionInstance ? RuntimeInstance.sFileTime : ScheduleTime.ToString(FileTimeFormat);
            string sWeekDay = isExecutionInstance ? RuntimeInstance.sWeekDay : ScheduleTime.ToString(WeekDayFormat);
            string sWeekDayLong = isExecutionInstance ? RuntimeInstance.sWeekDayLong : ScheduleTime.ToString(WeekDayLongFormat);
            string sISOWeek = DateTimeEx.GetIso8601WeekOfYear(ScheduleTime).ToString(ISOWeekFormat);
            string sWeek = DateTimeEx.GetWeekOfMonth(ScheduleTime).ToString();
            string sMonthName = ScheduleTime.ToString("MMMM");
            string sQuarters = GetQuarter(ScheduleTime).ToString();

            // HOUR24, HOURTT, TIME24 and TIMETT use the clock at the moment of this call, not
            // ScheduleTime.
            DateTime actualStartTime = DateTimeEx.Now;

            string sHour24 = isExecutionInstance ? RuntimeInstance.sHour24 : actualStartTime.ToString(RuntimeInstance.Hour24Format);
            string sHourtt = isExecutionInstance ? RuntimeInstance.sHourtt : actualStartTime.ToString(RuntimeInstance.HourttFormat);

            string sTime24 = isExecutionInstance ? RuntimeInstance.sTime24 : actualStartTime.ToString(RuntimeInstance.Time24Format);
            string sTimett = isExecutionInstance ? RuntimeInstance.sTimett : actualStartTime.ToString(RuntimeInstance.TimettFormat);

            // An unset StartTime (MinValue, the field's initial value) falls back to the current
            // time.
            DateTime start = StartTime == DateTime.MinValue ? actualStartTime : StartTime;

            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nBackupTime, dBackupTime, backupTime)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nBackupShortTime, dBackupShortTime, backupShortTime)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nDay, dDay, sDay)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nMonth, dMonth, sMonth)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nYear, dYear, sYear)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nDate, string.Format(dDate, DateTimeFormats.Formats.ShortDateOnly), sDate)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nFileDate, string.Format(dFileDate, FileDateFormat), sFileDate)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nFileTime, string.Format(dFileTime, FileTimeFormat), sFileTime)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nWeekDay, dWeekDay, sWeekDay)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nWeekDayLong, dWeekDayLong, sWeekDayLong)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nHour24, string.Format(dHour24, Hour24Format), sHour24)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nHourtt, string.Format(dHourtt, HourttFormat), sHourtt)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nTime24, string.Format(dTime24, Time24Format), sTime24)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nTimett, string.Format(dTimett, TimettFormat), sTimett)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nWeek, dWeek, sWeek)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nISOWeek, dISOWeek, sISOWeek)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nMonthName, dMonthName, sMonthName)));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nQuarter, dQuarter, sQuarters)));

            // TimeSpan's "T" format is the invariant hh:mm:ss form, such as 14:05:00, while the
            // dates use the culture's long date pattern "D".
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nStartTime, dStartTime, start.TimeOfDay.ToString("T"))));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nStartDate, dStartDate, start.Date.ToString("D"))));

            // SCHEDULED_TIME reuses the BackupTime description.
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nScheduledTime, dBackupTime, ScheduleTime.TimeOfDay.ToString("T"))));
            dictionaryEntries.Add(OnExecutionDictionaryChanged(new ReplaceableVariable(nScheduledDate, dScheduledDate, ScheduleTime.Date.ToString("D"))));

            if (!(dateVarsOnly))
                dictionaryEntries.AddRange(base.GetReplaceableVariables());

            // ArrayList.ToArray with the element type returns a typed array, which the cast turns
            // into ReplaceableVariable[].
            return ((ReplaceableVariable[])(dictionaryEntries.ToArray(typeof(ReplaceableVariable))));
        }

        public override ReplaceableVariable[] GetReplaceableVariables()
        {
            return GetReplaceableVariables(false);
        }

        #endregion // Dictionaries

        #endregion // ReplaceableVariables

        #region Serialization

        public RuntimeInstance(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override int CurrentSettingsVersion => 1;

        protected override bool HandleSettingsUpgrade()
        {
            // For settings older than version 1, the start time is seeded from the schedule time;
            // the field is written directly, which skips the rebuild in the StartTime setter.
            base.HandleSettingsUpgrade();

            if (settingsVersion < 1)
            {
                actualStartTime = ScheduleTime;
            }
            return true;
        }
        #endregion

        public override string ToString()
        {
            // Gives the short date, the short time and then the base text, separated by spaces.
            return ScheduleTime.ToShortDateString() + " " + ScheduleTime.ToString(DateTimeFormats.Formats.ShortTimeOnly) + " " + base.ToString();
        }
    }
}
