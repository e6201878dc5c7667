/*
 * Builds the default set of backup schedule instances from the scheme's yearly, quarterly,
 * monthly, weekly and daily settings. CreateDefaultSchedule calls one private builder per period
 * whose Scheduled flag is set, in order from yearly down to daily, and concatenates their lists.
 * Each builder turns its settings into Occurrence objects, wraps each one in a DayShiftOccurrence
 * using CalculateDayShift, creates a ScheduleInstance with the engine's default backup method and
 * mode, and passes the instance through CustomiseScheduleInstance. The combined list is then
 * handed to ScheduleInstanceCollection.UpdateList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;

namespace WelmeVio.BA.BackupSchemes.Fixed
{
    /// <summary>
    /// Abstract base for fixed custom daily schemes. Every instance it creates takes its backup
    /// method and mode from engineCapabilities and uses ReportAction.SendStandaloneReport, so only
    /// the occurrence, labels, major type, index and frequency differ between instances.
    /// </summary>
    [Serializable]
    [WelmeVio.Settings.ClassSetting(WelmeVio.Settings.ClassSectionType.NoAttribute)]
    public abstract class FixedCustomDailyScheme : CustomDailyScheme
    {
        #region Constructors
        /// <summary>
        /// Passes the engine capabilities to the base class, which the builders below read through
        /// this.engineCapabilities for the default backup method and mode.
        /// </summary>
        public FixedCustomDailyScheme(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
        }

        /// <summary>
        /// This is the constructor shape used when a serialized scheme is rebuilt. It adds no state
        /// of its own and forwards everything to the base class.
        /// </summary>
        public FixedCustomDailyScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Create default schedules
        /// <summary>
        /// Creates the daily part of the default schedule
        /// </summary>
        /// <returns>The daily schedule instances</returns>
        private ArrayList CreateDefaultSchedule_Daily()
        {
            // Stays empty when no remaining day is selected, and that empty list is returned as
            // is.
            ArrayList schedule_Instances = new ArrayList();

            #region Daily Backup if Daily not scheduled [Mon-Sun] (This is on top of Weekly and monthly)

            // The clone lets days be cleared without changing the daily settings themselves.
            // Clearing this.schedule.BackupDays directly would drop those days from the saved
            // schedule and from the union that the monthly, quarterly and yearly "scheduled day"
            // cases build later.
            bool[] busyDays = (bool[])this.schedule.BackupDays.Clone();
            // Removes every weekday that already has a weekly backup, so a day never gets both a
            // daily and a weekly instance. For example, daily Mon–Sun with weekly on Fri leaves
            // six days here, and Friday is covered only by the weekly instance.
            for (int i = 0; i < busyDays.Length; i++)
                if (WeeklySchedule.Weekdays[i])
                    busyDays[i] = false;

            // Makes one instance per remaining day, not one instance for all of them, so each
            // weekday carries its own label and index.
            for (int i = 0; i < 7; i++)
            {
                if (busyDays[i])
                {
                    // The long day name is used as both names of the instance and is also passed
                    // to CustomiseScheduleInstance.
                    string shortForm = DaysOfWeek.Long.Get(i);

                    // The occurrence covers only this single day index, paired with all of the
                    // schedule's backup times.
                    bool[] days = ScheduleGenerator.SingleDay(i);
                    Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.WeekBasedOccurrenceWithTime(days, this.schedule.BackupTimes);

                    // The shift is applied as a wrapper, and the instance keeps the wrapper rather
                    // than the inner occurrence. Every builder in this class repeats this step.
                    occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                    // Major type DayOfWeek with index i ties the instance to its weekday position
                    // in the BackupDays array.
                    ScheduleInstance s = new ScheduleInstance(
                        ScheduleInstanceMajorType.DayOfWeek,
                        i,
                        shortForm,
                        shortForm,
                        this.engineCapabilities.DefaultBackupMethod,
                        this.engineCapabilities.DefaultBackupMode,
                        FrequencyType.Daily,
                        true,
                        true,
                        occurrence,
                        true,
                        ReportAction.SendStandaloneReport);

                    // Called after construction and before the instance is added, so whatever it
                    // sets is already present when the list reaches UpdateList.
                    CustomiseScheduleInstance(s, shortForm);

                    schedule_Instances.Add(s);
                }
            }
            #endregion
            return schedule_Instances;
        }

        /// <summary>
        /// Creates the weekly part of the default schedule
        /// </summary>
        /// <returns>The weekly schedule instances</returns>
        private ArrayList CreateDefaultSchedule_Weekly()
        {
            ArrayList schedule_Instances = new ArrayList();

            // FirstWeekActiveDays decides whether weekly labels are numbered. Values above 1 give
            // numbered labels, and 0 or 1 give the plain label.
            int weeklyFirstWeekActiveDays = this.WeeklySchedule.FirstWeekActiveDays;
            // Copied so that the loop reads a stable snapshot of the weekly days rather than the
            // live settings array.
            bool[] weeklyWeekdays = (bool[])this.WeeklySchedule.Weekdays.Clone();

            #region Weekly scheduled [Mon,Wed,Fri]
            // The counter starts at 1 and advances only when a weekday produces an instance, so
            // the numbers are consecutive. For example, Mon, Wed and Fri with FirstWeekActiveDays
            // 3 give WeekN(1), WeekN(2) and WeekN(3).
            int weeklyCounter = 1;
            for (int i = 0; i < 7; i++)
            {
                if (weeklyWeekdays[i])
                {
                    // When only one weekly day is active, the plain Week label is used, so a
                    // single weekly backup carries no number.
                    string longForm = (weeklyFirstWeekActiveDays > 1)
                                    ? DateTimeWords.WeekN(weeklyCounter)
                                    : DateTimeWords.Week;

                    bool[] days = ScheduleGenerator.SingleDay(i);
                    // One occurrence per weekday, with the same backup times as the daily part.
                    Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.WeekBasedOccurrenceWithTime(days, this.Schedule.BackupTimes);

                    occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                    // The instance index is the weekday position i, not weeklyCounter. The weekly
                    // instance is the only builder in this class that passes false for the
                    // argument just before the report action.
                    ScheduleInstance s = new ScheduleInstance(
                        ScheduleInstanceMajorType.WeekStandalone,
                        i,
                        longForm,
                        longForm,
                        this.engineCapabilities.DefaultBackupMethod,
                        this.engineCapabilities.DefaultBackupMode,
                        FrequencyType.Weekly,
                        true,
                        true,
                        occurrence,
                        false,
                        ReportAction.SendStandaloneReport);

                    CustomiseScheduleInstance(s, longForm);

                    schedule_Instances.Add(s);

                    // Incremented after the instance is added, so the next selected weekday gets
                    // the next number.
                    weeklyCounter++;
                }//weeklyWeekdays[i]
            }
            #endregion

            return schedule_Instances;
        }

        /// <summary>
        /// Creates the monthly part of the default schedule
        /// </summary>
        /// <returns>The monthly schedule instances</returns>
        private ArrayList CreateDefaultSchedule_Monthly()
        {
            ArrayList schedule_Instances = new ArrayList();

            // Read here because the "scheduled day" cases include the weekly weekdays only when
            // this value is above zero.
            int weeklyFirstWeekActiveDays = this.WeeklySchedule.FirstWeekActiveDays;

            // The monthly settings' own array is passed on without a copy in this method.
            bool[] monthlyMonths = this.MonthlySchedule.Months;
            SchOptMonthlySchedule.ScheduledOptions monthlyOptions = this.MonthlySchedule.Options;

            #region Monthly scheduled
            // There is no default branch, so an option value that matches no case yields an empty
            // list.
            switch (monthlyOptions)
            {
                case SchOptMonthlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
                case SchOptMonthlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
                    #region Scheduled by specified weekday in the month
                    {
                        string longForm = DateTimeWords.Month;
                        // One flag serves both paired options. It is true only for
                        // OnFirstSpecifiedWeekday, and the occurrence uses it to pick the first or
                        // the last matching weekday of each selected month.
                        bool first = (this.MonthlySchedule.Options == SchOptMonthlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday);

                        // The weekday comes from MonthlySchedule.SpecifiedWeekday, and the months
                        // come from MonthlySchedule.Months.
                        bool[] days = ScheduleGenerator.SingleDay(this.MonthlySchedule.SpecifiedWeekday);
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, monthlyMonths, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        // Exactly one instance is created here, with index 0, because the weekday
                        // and month choice sit inside the single occurrence.
                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.MonthOfYear,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Monthly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptMonthlySchedule.ScheduledOptions.OnFirstScheduled:
                case SchOptMonthlySchedule.ScheduledOptions.OnLastScheduled:
                    #region Scheduled on first/last scheduled day in the month
                    {
                        string longForm = DateTimeWords.Month;
                        // Same first/last pairing as above, but applied to the days that already
                        // have backups rather than to a named weekday.
                        bool first = (this.MonthlySchedule.Options == SchOptMonthlySchedule.ScheduledOptions.OnFirstScheduled);

                        // The array starts all false. It becomes the union of the weekly weekdays
                        // (only when FirstWeekActiveDays > 0) and the daily BackupDays.
                        bool[] days = new bool[7];
                        // With FirstWeekActiveDays at 0, the weekly Weekdays array is ignored even
                        // if entries in it are set.
                        if (weeklyFirstWeekActiveDays > 0)
                            days = (bool[])this.WeeklySchedule.Weekdays.Clone();
                        // Adds the daily days to the union. For example, weekly Fri plus daily
                        // Mon–Thu gives Mon–Fri, so the monthly backup lands on the first or last
                        // of those days in the month.
                        for (int i = 0; i < 7; i++)
                            if (this.Schedule.BackupDays[i])
                                days[i] = true;
                        // The occurrence receives the whole union at once, so this option still
                        // yields a single instance.
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, monthlyMonths, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.MonthOfYear,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Monthly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptMonthlySchedule.ScheduledOptions.WeeksAndWeekdays:
                    #region Scheduled on weeks and weekdays
                    {

                        // The product of active weeks and active weekdays is the number of
                        // instances this case will create. It is used only to decide whether
                        // labels are numbered.
                        int activeWeeks = this.MonthlySchedule.ActiveWeeks * this.MonthlySchedule.ActiveWeekdays;
                        int counter = 0;
                        // Week indexes run from 0 to 4, so weekly positions within a month are
                        // bounded at five.
                        for (int week = 0; week < 5; week++)
                        {
                            if (this.MonthlySchedule.Weeks[week])
                            {
                                // Each instance gets its own five-entry week mask with only the
                                // current week set, so every (week, weekday) pair becomes a
                                // separate occurrence.
                                bool[] weeks = new bool[5]; weeks[week] = true;
                                for (int weekday = 0; weekday < 7; weekday++)
                                {
                                    if (this.MonthlySchedule.Weekdays[weekday])
                                    {
                                        // The cast maps index 0 to DayOfWeek.Sunday through
                                        // DayOfWeek.Saturday, so MonthlySchedule.Weekdays is read
                                        // in that order here.
                                        bool[] days = ScheduleGenerator.SingleDay((DayOfWeek)weekday);
                                        // Numbering is week-major. For example, weeks 0 and 2 with
                                        // Mon and Fri give 1 = week 0 Mon, 2 = week 0 Fri, 3 =
                                        // week 2 Mon and 4 = week 2 Fri.
                                        counter++;

                                        // A label is numbered whenever the product above exceeds
                                        // 1. One week with one weekday keeps the plain Month
                                        // label.
                                        string longForm = (activeWeeks > 1)
                                                   ? DateTimeWords.MonthN(counter)
                                                   : DateTimeWords.Month;

                                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.WeekBasedMonthlyWeekdayOccuranceWithTime(days, weeks, monthlyMonths, this.Schedule.BackupTimes);

                                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                        // MonthNumbered with the counter as index distinguishes
                                        // the several monthly instances that this case can
                                        // produce.
                                        ScheduleInstance s = new ScheduleInstance(
                                            ScheduleInstanceMajorType.MonthNumbered,
                                            counter,
                                            longForm,
                                            longForm,
                                            this.engineCapabilities.DefaultBackupMethod,
                                            this.engineCapabilities.DefaultBackupMode,
                                            FrequencyType.Monthly,
                                            true,
                                            true,
                                            occurrence,
                                            true,
                                            ReportAction.SendStandaloneReport);

                                        CustomiseScheduleInstance(s, longForm);

                                        schedule_Instances.Add(s);
                                    }//days[weekday]
                                }// for day
                            }
                        }//weeks[week]

                    }
                    #endregion
                    break;

                case SchOptMonthlySchedule.ScheduledOptions.Days:
                    #region Scheduled on days
                    {
                        // As in the weekday case, the count only chooses between numbered and
                        // plain labels.
                        int activeDays = this.MonthlySchedule.ActiveDays;
                        int counter = 0;
                        // The loop runs over the full length of Days, so the number of selectable
                        // days is set by the settings array, not by this code.
                        for (int day = 0; day < this.MonthlySchedule.Days.Length; day++)
                        {
                            if (this.MonthlySchedule.Days[day])
                            {
                                // A mask of the same length with only this day set gives each
                                // selected day its own occurrence and instance.
                                bool[] days = new bool[this.MonthlySchedule.Days.Length];
                                days[day] = true;
                                counter++;

                                // For example, days 1 and 15 selected give MonthN(1) and
                                // MonthN(2). A single selected day gives Month.
                                string longForm = (activeDays > 1)
                                    ? DateTimeWords.MonthN(counter)
                                    : DateTimeWords.Month;

                                // The months filter is still the monthly settings' array, shared
                                // by every instance from this case.
                                Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.MonthlyBaseDayInMonthOccuranceWithTime(days, monthlyMonths, this.Schedule.BackupTimes);

                                occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                ScheduleInstance s = new ScheduleInstance(
                                    ScheduleInstanceMajorType.MonthNumbered,
                                    counter,
                                    longForm,
                                    longForm,
                                    this.engineCapabilities.DefaultBackupMethod,
                                    this.engineCapabilities.DefaultBackupMode,
                                    FrequencyType.Monthly,
                                    true,
                                    true,
                                    occurrence,
                                    true,
                                    ReportAction.SendStandaloneReport);

                                CustomiseScheduleInstance(s, longForm);

                                schedule_Instances.Add(s);
                            }//day
                        }//for day
                    }
                    #endregion
                    break;
            }//switch
            #endregion

            // Holds whichever case ran; it is empty if the option matched none.
            return schedule_Instances;
        }

        /// <summary>
        /// Creates the quarterly part of the default schedule
        /// </summary>
        /// <returns>The quarterly schedule instances</returns>
        private ArrayList CreateDefaultSchedule_Quarterly()
        {
            ArrayList schedule_Instances = new ArrayList();
            // Used only by the two "scheduled day" cases below.
            int weeklyFirstWeekActiveDays = this.WeeklySchedule.FirstWeekActiveDays;

            SchOptQuarterlySchedule.ScheduledOptions quarterlyOptions = this.QuarterlySchedule.Options;
            
            #region Quarterly scheduled
            switch (quarterlyOptions)
            {
                case SchOptQuarterlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
                    #region Scheduled by specified weekday in the month
                    {
                        string longForm = DateTimeWords.Quarter;
                        bool first = true;

                        // Indexes 0, 3, 6 and 9 select the first month of each quarter. Together
                        // with first = true, this gives the first matching weekday of January,
                        // April, July and October.
                        bool[] months = new bool[] { true, false, false, true, false, false, true, false, false, true, false, false };
                        // The weekday is taken from MonthlySchedule, not from QuarterlySchedule,
                        // so changing that monthly setting also moves this quarterly backup.
                        bool[] days = ScheduleGenerator.SingleDay(this.MonthlySchedule.SpecifiedWeekday);
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        // QuarterStandalone with index 0 marks the single quarterly instance this
                        // option produces.
                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.QuarterStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Quarterly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
                    #region Scheduled by specified weekday in the month
                    {
                        string longForm = DateTimeWords.Quarter;
                        bool first = false;

                        // Indexes 2, 5, 8 and 11 select the last month of each quarter. With first
                        // = false, the backup falls on the last matching weekday of March, June,
                        // September and December.
                        bool[] months = new bool[] { false, false, true, false, false, true, false, false, true, false, false, true };
                        // This case also reads its weekday from MonthlySchedule.
                        bool[] days = ScheduleGenerator.SingleDay(this.MonthlySchedule.SpecifiedWeekday);
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.QuarterStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Quarterly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.OnFirstScheduled:
                    #region Scheduled on first/last scheduled day in the month
                    {
                        string longForm = DateTimeWords.Quarter;
                        bool first = true;

                        // Same first-month mask as the first-specified-weekday case, combined
                        // below with the union of days that already have backups.
                        bool[] months = new bool[] { true, false, false, true, false, false, true, false, false, true, false, false };

                        // Built the same way as the monthly union: weekly weekdays only when
                        // FirstWeekActiveDays > 0, plus every daily BackupDays entry.
                        bool[] days = new bool[7];
                        if (weeklyFirstWeekActiveDays > 0)
                            days = (bool[])this.WeeklySchedule.Weekdays.Clone();
                        for (int i = 0; i < 7; i++)
                            if (this.Schedule.BackupDays[i])
                                days[i] = true;
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.QuarterStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Quarterly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.OnLastScheduled:
                    #region Scheduled on first/last scheduled day in the month
                    {
                        string longForm = DateTimeWords.Quarter;
                        bool first = false;

                        // Last-month mask, so the backup is the last day in March, June, September
                        // and December that has a weekly or daily backup.
                        bool[] months = new bool[] { false, false, true, false, false, true, false, false, true, false, false, true };

                        bool[] days = new bool[7];
                        if (weeklyFirstWeekActiveDays > 0)
                            days = (bool[])this.WeeklySchedule.Weekdays.Clone();
                        for (int i = 0; i < 7; i++)
                            if (this.Schedule.BackupDays[i])
                                days[i] = true;
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.QuarterStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Quarterly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.WeeksAndWeekdays:
                    #region Scheduled on weeks and weekdays
                    {
                        // The three entries of QuarterlySchedule.Months choose a month position
                        // within a quarter, and the loop repeats them across the year. For
                        // example, {false, false, true} enables March, June, September and
                        // December.
                        bool[] months = new bool[12];
                        for (int i = 0; i < 12; i += 3)
                        {
                            months[i] = this.QuarterlySchedule.Months[0];
                            months[i + 1] = this.QuarterlySchedule.Months[1];
                            months[i + 2] = this.QuarterlySchedule.Months[2];
                        }

                        // As in the monthly case, the product only decides whether the Quarter
                        // labels are numbered.
                        int activeWeeks = this.QuarterlySchedule.ActiveWeeks * this.QuarterlySchedule.ActiveWeekdays;

                        int counter = 0;
                        for (int week = 0; week < 5; week++)
                        {
                            if (this.QuarterlySchedule.Weeks[week])
                            {
                                bool[] weeks = new bool[5]; weeks[week] = true;
                                for (int weekday = 0; weekday < 7; weekday++)
                                {
                                    if (this.QuarterlySchedule.Weekdays[weekday])
                                    {
                                        // Same Sunday-first cast as the monthly weekday case,
                                        // applied to QuarterlySchedule.Weekdays.
                                        bool[] days = ScheduleGenerator.SingleDay((DayOfWeek)weekday);
                                        counter++;

                                        string longForm = (activeWeeks > 1)
                                                   ? DateTimeWords.QuarterN(counter)
                                                   : DateTimeWords.Quarter;

                                        // Each occurrence gets one week, one weekday and the
                                        // expanded twelve-month mask.
                                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.WeekBasedMonthlyWeekdayOccuranceWithTime(days, weeks, months, this.Schedule.BackupTimes);

                                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                        // QuarterNumbered with the running counter as index,
                                        // numbered week-major as in the monthly case.
                                        ScheduleInstance s = new ScheduleInstance(
                                            ScheduleInstanceMajorType.QuarterNumbered,
                                            counter,
                                            longForm,
                                            longForm,
                                            this.engineCapabilities.DefaultBackupMethod,
                                            this.engineCapabilities.DefaultBackupMode,
                                            FrequencyType.Quarterly,
                                            true,
                                            true,
                                            occurrence,
                                            true,
                                            ReportAction.SendStandaloneReport);

                                        CustomiseScheduleInstance(s, longForm);

                                        schedule_Instances.Add(s);
                                    }//days[weekday]
                                }// for day
                            }
                        }//weeks[week]

                    }
                    #endregion
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.Days:
                    #region Scheduled on days
                    {
                        // Same three-to-twelve month expansion as the weeks-and-weekdays case.
                        bool[] months = new bool[12];
                        for (int i = 0; i < 12; i += 3)
                        {
                            months[i] = this.QuarterlySchedule.Months[0];
                            months[i + 1] = this.QuarterlySchedule.Months[1];
                            months[i + 2] = this.QuarterlySchedule.Months[2];
                        }

                        int activeDays = this.QuarterlySchedule.ActiveDays;
                        int counter = 0;
                        // One instance per selected entry of QuarterlySchedule.Days, each with a
                        // single-entry mask of the same length.
                        for (int day = 0; day < this.QuarterlySchedule.Days.Length; day++)
                        {
                            if (this.QuarterlySchedule.Days[day])
                            {
                                bool[] days = new bool[this.QuarterlySchedule.Days.Length];
                                days[day] = true;
                                counter++;

                                // For example, two selected days give QuarterN(1) and QuarterN(2),
                                // and one selected day gives Quarter.
                                string longForm = (activeDays > 1)
                                    ? DateTimeWords.QuarterN(counter)
                                    : DateTimeWords.Quarter;

                                Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.MonthlyBaseDayInMonthOccuranceWithTime(days, months, this.Schedule.BackupTimes);

                                occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                ScheduleInstance s = new ScheduleInstance(
                                    ScheduleInstanceMajorType.QuarterNumbered,
                                    counter,
                                    longForm,
                                    longForm,
                                    this.engineCapabilities.DefaultBackupMethod,
                                    this.engineCapabilities.DefaultBackupMode,
                                    FrequencyType.Quarterly,
                                    true,
                                    true,
                                    occurrence,
                                    true,
                                    ReportAction.SendStandaloneReport);

                                CustomiseScheduleInstance(s, longForm);

                                schedule_Instances.Add(s);
                            }//day
                        }//for day
                    }
                    #endregion
                    break;
            }//switch
            #endregion
            return schedule_Instances;
        }

        /// <summary>
        /// Creates the yearly part of the default schedule
        /// </summary>
        /// <returns>The yearly schedule instances</returns>
        private ArrayList CreateDefaultSchedule_Yearly()
        {
            ArrayList schedule_Instances = new ArrayList();
            // Used only by the two "scheduled" yearly cases that build a union of backup days.
            int weeklyFirstWeekActiveDays = this.WeeklySchedule.FirstWeekActiveDays;

            SchOptYearlySchedule.ScheduledOptions yearlyOptions = this.YearlySchedule.Options;
            #region Yearly scheduled
            // No default branch here either, so an unmatched yearly option adds nothing.
            switch (yearlyOptions)
            {
                case SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear:
                case SchOptYearlySchedule.ScheduledOptions.OnLastSpecifiedWeekdayOfYear:
                    #region Scheduled by specified weekday in the first/last month of the year
                    {
                        string longForm = DateTimeWords.Year;
                        // True only for OnFirstSpecifiedWeekdayOfYear, which also decides the
                        // month chosen below.
                        bool first = (this.YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear);

                        bool[] months;

                        months = new bool[12];
                        // Only January (index 0) is enabled for the first option and only December
                        // (index 11) for the last, so the result is the first matching weekday of
                        // the year or the last one.
                        months[(first) ? 0 : 11] = true;

                        // Unlike the quarterly cases, this reads the weekday from YearlySchedule.
                        bool[] days = ScheduleGenerator.SingleDay(this.YearlySchedule.SpecifiedWeekday);
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        // This case uses YearNumbered with index 0, while the other
                        // single-instance yearly cases use YearStandalone.
                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.YearNumbered,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Yearly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear:
                case SchOptYearlySchedule.ScheduledOptions.OnLastScheduledOfYear:
                    #region Scheduled on first/last scheduled day of the year
                    {
                        string longForm = DateTimeWords.Year;
                        bool first = (this.YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear);

                        bool[] months;

                        months = new bool[12];
                        // As above, January for first and December for last, so this picks the
                        // first or last day of the year that has a weekly or daily backup.
                        months[(first) ? 0 : 11] = true;

                        // Same union as the monthly and quarterly "scheduled" cases: weekly
                        // weekdays when FirstWeekActiveDays > 0, plus all daily BackupDays.
                        bool[] days = new bool[7];
                        if (weeklyFirstWeekActiveDays > 0)
                            days = (bool[])this.WeeklySchedule.Weekdays.Clone();
                        for (int i = 0; i < 7; i++)
                            if (this.Schedule.BackupDays[i])
                                days[i] = true;
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.YearStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Yearly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.FirstSpecifiedWeekdayOfMonth:
                case SchOptYearlySchedule.ScheduledOptions.LastSpecifiedWeekdayOfMonth:
                    #region Scheduled on first/last weekday of the month
                    {
                        string longForm = DateTimeWords.Year;
                        // Unlike the "OfYear" options, this one keeps every month in
                        // YearlySchedule.Months. The result is the first or last matching weekday
                        // in each selected month, held in one instance.
                        bool first = (this.YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.FirstSpecifiedWeekdayOfMonth);

                        bool[] days = ScheduleGenerator.SingleDay(this.YearlySchedule.SpecifiedWeekday);
                        // The yearly months array is passed directly, without a mask built here.
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, this.YearlySchedule.Months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.YearStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Yearly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.FirstScheduledOfMonth:
                case SchOptYearlySchedule.ScheduledOptions.LastScheduledOfMonth:
                    #region Scheduled on first/last scheduled day of the month
                    {
                        string longForm = DateTimeWords.Year;
                        // Same per-month behaviour as the previous case, but applied to the union
                        // of days that already have backups.
                        bool first = (this.YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.FirstScheduledOfMonth);

                        // The union is built the same way as in the other "scheduled" cases.
                        bool[] days = new bool[7];
                        if (weeklyFirstWeekActiveDays > 0)
                            days = (bool[])this.WeeklySchedule.Weekdays.Clone();
                        for (int i = 0; i < 7; i++)
                            if (this.Schedule.BackupDays[i])
                                days[i] = true;

                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ArchiveMonthOccurrenceWithTime(days, this.YearlySchedule.Months, first, this.Schedule.BackupTimes);

                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.YearStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Yearly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.MonthsWeeksAndWeekdays:
                    #region Scheduled on weeks and weekdays
                    {
                        // The product of active weeks and active weekdays again only decides
                        // between numbered YearN labels and the plain Year label.
                        int activeWeeks = this.YearlySchedule.ActiveWeeks * this.YearlySchedule.ActiveWeekdays;

                        int counter = 0;
                        // Week-major numbering: every selected week is visited, and within it
                        // every selected weekday (Sunday first) adds one instance.
                        for (int week = 0; week < 5; week++)
                        {
                            if (this.YearlySchedule.Weeks[week])
                            {
                                bool[] weeks = new bool[5]; weeks[week] = true;
                                for (int weekday = 0; weekday < 7; weekday++)
                                {
                                    if (this.YearlySchedule.Weekdays[weekday])
                                    {
                                        bool[] days = ScheduleGenerator.SingleDay((DayOfWeek)weekday);
                                        counter++;

                                        string longForm = (activeWeeks > 1)
                                                   ? DateTimeWords.YearN(counter)
                                                   : DateTimeWords.Year;

                                        // Every instance shares YearlySchedule.Months as its month
                                        // filter, with its own one-week mask and one-day mask.
                                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.WeekBasedMonthlyWeekdayOccuranceWithTime(days, weeks, this.YearlySchedule.Months, this.Schedule.BackupTimes);

                                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                        ScheduleInstance s = new ScheduleInstance(
                                            ScheduleInstanceMajorType.YearNumbered,
                                            counter,
                                            longForm,
                                            longForm,
                                            this.engineCapabilities.DefaultBackupMethod,
                                            this.engineCapabilities.DefaultBackupMode,
                                            FrequencyType.Yearly,
                                            true,
                                            true,
                                            occurrence,
                                            true,
                                            ReportAction.SendStandaloneReport);

                                        CustomiseScheduleInstance(s, longForm);

                                        schedule_Instances.Add(s);
                                    }//days[weekday]
                                }// for day
                            }
                        }//weeks[week]

                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.MonthsAndDays:
                    #region Scheduled on days
                    {
                        int activeDays = this.YearlySchedule.ActiveDays;
                        int counter = 0;
                        // One instance per selected entry of YearlySchedule.Days, numbered in
                        // index order.
                        for (int day = 0; day < this.YearlySchedule.Days.Length; day++)
                        {
                            if (this.YearlySchedule.Days[day])
                            {
                                bool[] days = new bool[this.YearlySchedule.Days.Length];
                                days[day] = true;
                                counter++;

                                string longForm = (activeDays > 1)
                                    ? DateTimeWords.YearN(counter)
                                    : DateTimeWords.Year;

                                // The day mask is limited to the months in YearlySchedule.Months,
                                // so the same day number repeats in each selected month.
                                Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.MonthlyBaseDayInMonthOccuranceWithTime(days, this.YearlySchedule.Months, this.Schedule.BackupTimes);

                                occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                                ScheduleInstance s = new ScheduleInstance(
                                    ScheduleInstanceMajorType.YearNumbered,
                                    counter,
                                    longForm,
                                    longForm,
                                    this.engineCapabilities.DefaultBackupMethod,
                                    this.engineCapabilities.DefaultBackupMode,
                                    FrequencyType.Yearly,
                                    true,
                                    true,
                                    occurrence,
                                    true,
                                    ReportAction.SendStandaloneReport);

                                CustomiseScheduleInstance(s, longForm);

                                schedule_Instances.Add(s);
                            }//day
                        }//for day
                    }
                    #endregion
                    break;

                case SchOptYearlySchedule.ScheduledOptions.ISOWeeksAndWeekdays:
                    #region Scheduled on ISO weeks and weekdays
                    {
                        string longForm = DateTimeWords.Year;

                        // The whole weekday array and the ISO week selection are passed in one
                        // occurrence, so this option always yields exactly one instance.
                        Occurrence occurrence = new WelmeVio.Scheduling.Occurrences.Simple.ISOWeekBasedOccuranceWithTime(this.YearlySchedule.Weekdays, this.YearlySchedule.ISOWeeks, this.Schedule.BackupTimes);
                        occurrence = new DayShiftOccurrence(occurrence, this.CalculateDayShift());

                        ScheduleInstance s = new ScheduleInstance(
                            ScheduleInstanceMajorType.YearStandalone,
                            0,
                            longForm,
                            longForm,
                            this.engineCapabilities.DefaultBackupMethod,
                            this.engineCapabilities.DefaultBackupMode,
                            FrequencyType.Yearly,
                            true,
                            true,
                            occurrence,
                            true,
                            ReportAction.SendStandaloneReport);

                        CustomiseScheduleInstance(s, longForm);

                        schedule_Instances.Add(s);
                    }
                    #endregion
                    break;
            }//switch
            #endregion
            return schedule_Instances;
        }

        /// <summary>
        /// Creates the default schedule
        /// </summary>
        /// <param name="keepExistingBackupPath">True if we want to keep existing backup's path (BackupConfiguration)</param>
        public override void CreateDefaultSchedule(bool keepExistingBackupPath)
        {
            // Parts are appended from the longest period to the shortest, and that order is kept
            // in the list given to UpdateList.
            ArrayList schedule_Instances = new ArrayList();
            // Each part is built only when its Scheduled flag is set. If no flag is set, an empty
            // list still goes to UpdateList.
            if (this.YearlySchedule.Scheduled)
                schedule_Instances.AddRange(CreateDefaultSchedule_Yearly());
            if (this.QuarterlySchedule.Scheduled)
                schedule_Instances.AddRange(CreateDefaultSchedule_Quarterly());
            if (this.MonthlySchedule.Scheduled)
                schedule_Instances.AddRange(CreateDefaultSchedule_Monthly());
            if (this.WeeklySchedule.Scheduled)
                schedule_Instances.AddRange(CreateDefaultSchedule_Weekly());
            // The daily part comes last and already excludes the weekly weekdays, so those days
            // are not listed twice.
            if (this.Schedule.Scheduled)
                schedule_Instances.AddRange(CreateDefaultSchedule_Daily());

            // Hands over the combined list along with the caller's keepExistingBackupPath choice.
            // Nothing else in this class stores or reuses the list.
            this.ScheduleInstanceCollection.UpdateList(schedule_Instances, true, keepExistingBackupPath);
        }
        #endregion
    }
}
