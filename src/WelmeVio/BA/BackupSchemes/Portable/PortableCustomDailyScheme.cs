/*
 * Extends the custom daily scheme with rotation pools for daily, weekly, monthly, quarterly and
 * yearly backups, and turns those settings into schedule instances. Each tier keeps a pool size, a
 * rotation option and, for the finer options, boolean masks of weeks, weekdays, days, months or
 * ISO weeks; the masks are setting fields whose setters reject arrays that are too short.
 * CreateDefaultSchedule(bool) computes one start date from today and calls a private builder for
 * each tier that is scheduled and has a positive pool, yearly first and daily last. It then passes
 * the combined list to ScheduleInstanceCollection.UpdateList. Each builder chooses an occurrence
 * type from the tier's schedule option and rotation option, wraps it in a DayShiftOccurrence,
 * creates one ScheduleInstance per pool slot and runs it through CustomiseScheduleInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using System.Collections;
using WelmeVio.Settings;

using System.Runtime.Serialization; //for ISerializable
using WelmeVio.BA.BackupEngines;
using System.IO;
using WelmeVio.Globalization;
using WelmeVio.BA.Core;
using WelmeVio.Functional;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.Scheduling.Occurrences.Simple.TimeBased;
using WelmeVio.Scheduling.Occurrences.Simple.DateBased;
using WelmeVio.Encryption;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    /// <summary>
    /// Adds daily, weekly, monthly, quarterly and yearly rotation pools
    /// and rotation options to a portable custom scheme.
    /// 
    /// All of the work in creating a schedule is handled in 
    /// CreateDefaultSchedule.
    /// </summary>
    [Serializable]
    [ClassSettingAttribute(ClassSectionType.TypeOnly)]
    public abstract class PortableCustomDailyScheme : CustomDailyScheme, IPortableCustomScheme
    {
        #region Setting fields

        // daily
        [SettingAttribute()]
        private int dailyPool;

        // weekly
        [SettingAttribute()]
        private int weeklyPool;
        
        /// <summary>
        /// Read only by the weekly builder. It matters there only when the weekly pool is larger
        /// than one and the value is OnSpecifiedWeekday. Any other value, including ones the other
        /// tiers reject, gives the plain weekly cycle.
        /// </summary>
        [SettingAttribute()]
        private RotationOptions weeklyRotation;

        /// <summary>
        /// Passed to the rotating weekly occurrence only in the OnSpecifiedWeekday case with a
        /// weekly pool above one. The constructor never assigns it, so until it is set it holds
        /// default(DayOfWeek), which is Sunday.
        /// </summary>
        [SettingAttribute()]
        private DayOfWeek weeklyRotationDay;

        // monthly
        [SettingAttribute()]
        private int monthlyPool;
                        
        /// <summary>
        /// Switches the monthly builder between the plain cycle (AfterEveryBackup) and the rotation
        /// masks below. Which values are accepted depends on MonthlySchedule.Options. A pair the
        /// builder does not handle throws InvalidOperationException when the schedule is built, not
        /// when the value is set.
        /// </summary>
        [SettingAttribute()]
        private RotationOptions monthlyRotation;
        
        /// <summary>
        /// Week-of-month mask with at least five entries. It is read only when the monthly schedule
        /// uses WeeksAndWeekdays and the rotation is OnSpecifiedWeeksAndWeekdays, together with
        /// monthlyRotationWeekdays. The constructor allocates it all false.
        /// </summary>
        [SettingAttribute()]
        private bool[] monthlyRotationWeeks;
        
        /// <summary>
        /// Weekday mask with at least seven entries. It is paired with monthlyRotationWeeks both in
        /// the builder and in MonthlyRotationsOnWeeksAndWeekdays.
        /// </summary>
        [SettingAttribute()]
        private bool[] monthlyRotationWeekdays;

        /// <summary>
        /// Day mask with at least 32 entries. It is read only when the monthly schedule uses Days
        /// and the rotation is OnSpecifiedDays, and it is counted by MonthlyRotationsOnDays.
        /// </summary>
        [SettingAttribute()]
        private bool[] monthlyRotationDays;                


        // quarterly
        [SettingAttribute()]
        private int quarterlyPool;
        
        /// <summary>
        /// Plays the same role for the quarterly builder as monthlyRotation does for the monthly
        /// one. Each quarterly schedule option accepts only the rotation options listed in its own
        /// switch.
        /// </summary>
        [SettingAttribute()]
        private RotationOptions quarterlyRotation;
        
        /// <summary>
        /// Three entries, one for each position within a quarter. The quarterly builder copies
        /// entry 0 to month indices 0, 3, 6 and 9, entry 1 to 1, 4, 7 and 10, and entry 2 to 2, 5,
        /// 8 and 11. The constructor leaves this null, so it must be assigned before an OnSpecified
        /// quarterly rotation or a quarterly count property reads it.
        /// </summary>
        [SettingAttribute()]
        private bool[] quarterlyRotationMonths;

        /// <summary>
        /// Week mask of at least five entries, used only with QuarterlySchedule WeeksAndWeekdays
        /// and OnSpecifiedWeeksAndWeekdays. Like every quarterly mask, it is null until assigned.
        /// </summary>
        [SettingAttribute()]
        private bool[] quarterlyRotationWeeks;        

        /// <summary>
        /// Weekday mask of at least seven entries, used alongside quarterlyRotationWeeks in the
        /// same quarterly case and in QuarterlyRotationsOnMonthsWeeksAndWeekdays.
        /// </summary>
        [SettingAttribute()]
        private bool[] quarterlyRotationWeekdays;

        /// <summary>
        /// Day mask of at least 32 entries, used only with QuarterlySchedule Days and
        /// OnSpecifiedDays, after quarterlyRotationMonths has been spread across the year.
        /// </summary>
        [SettingAttribute()]
        private bool[] quarterlyRotationDays;


        // yearly
        [SettingAttribute()]
        private int yearlyPool;
        
        /// <summary>
        /// Also accepts OnSpecifiedISOWeeksAndWeekdays, which only the ISOWeeksAndWeekdays yearly
        /// option handles. Its default of AfterEveryBackup is the only value every yearly option
        /// accepts.
        /// </summary>
        [SettingAttribute()]
        private RotationOptions yearlyRotation;

        /// <summary>
        /// Twelve-entry month mask handed to the rotating yearly occurrences as it is, with no
        /// per-quarter expansion. Index 0 is the month the builder uses for the start of the year
        /// and index 11 the one for the end. It is null until assigned.
        /// </summary>
        [SettingAttribute()]
        private bool[] yearlyRotationMonths;

        /// <summary>
        /// Week mask of at least five entries, used only with the MonthsWeeksAndWeekdays yearly
        /// option and OnSpecifiedWeeksAndWeekdays rotation.
        /// </summary>
        [SettingAttribute()]
        private bool[] yearlyRotationWeeks;

        /// <summary>
        /// Weekday mask of at least seven entries. It is shared by two yearly rotations,
        /// OnSpecifiedWeeksAndWeekdays and OnSpecifiedISOWeeksAndWeekdays, so changing it affects
        /// whichever of them is active.
        /// </summary>
        [SettingAttribute()]
        private bool[] yearlyRotationWeekdays;

        /// <summary>
        /// Day mask of at least 32 entries, read only with the MonthsAndDays yearly option and
        /// OnSpecifiedDays rotation.
        /// </summary>
        [SettingAttribute()]
        private bool[] yearlyRotationDays;

        /// <summary>
        /// ISO week mask of at least 53 entries, one per possible ISO 8601 week of a year. It is
        /// read only by the OnSpecifiedISOWeeksAndWeekdays yearly rotation and by
        /// YearlyRotationsOnISOWeeksAndWeekdays.
        /// </summary>
        [SettingAttribute()]
        private bool[] yearlyRotationISOWeeks;

        #endregion
        #region Constructors                                                
        
        /// <summary>
        /// Sets the defaults for a new scheme: pools of two for daily, weekly, monthly and
        /// quarterly, a single yearly slot, and AfterEveryBackup for every rotation option. Only
        /// the monthly masks are allocated. Quarterly and yearly masks stay null and
        /// weeklyRotationDay stays Sunday until assigned. The engine capabilities go to the base
        /// constructor, and every builder here reads their default backup method and mode when it
        /// creates an instance.
        /// </summary>
        public PortableCustomDailyScheme(
            EngineCapabilities engineCapabilities
            ) : base(engineCapabilities)
        {
            // The pool properties do not validate, so these assignments behave exactly like
            // writing the fields directly.
            DailyRotationPool = 2;
            WeeklyRotationPool = 2;
            WeeklyRotationOptions = RotationOptions.AfterEveryBackup;
            MonthlyRotationPool = 2;
            // These lengths (5, 7, 32) equal the minimums the validating setters demand, so the
            // calls pass. The arrays start all false, so the matching count properties return 0
            // until entries are set.
            MonthlyRotationWeeks = new bool[5];
            MonthlyRotationWeekdays = new bool[7];
            MonthlyRotationDays = new bool[32];
            MonthlyRotationOptions = RotationOptions.AfterEveryBackup;
            QuarterlyRotationPool = 2;
            QuarterlyRotationOptions = RotationOptions.AfterEveryBackup;
            // With a single yearly slot, the yearly builder uses the singular Year name. For the
            // week-, day- and ISO-week-based options it also uses the non-rotating occurrence.
            YearlyRotationPool = 1;
            YearlyRotationOptions = RotationOptions.AfterEveryBackup;
        }

        /// <summary>
        /// None of the defaults from the other constructor apply here. Any field the base type does
        /// not restore keeps its language default: 0 for pools, null for masks, and the first enum
        /// value for options and the weekday.
        /// </summary>
        public PortableCustomDailyScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion Constructors

        #region Property Definitions

        /// <summary>
        /// Number of daily instances to build. There is no range check, and zero or a negative
        /// value makes CreateDefaultSchedule skip the daily tier entirely.
        /// </summary>
        public int DailyRotationPool
        {
            get { return dailyPool; }
            set { dailyPool = value; }
        }

        /// <summary>
        /// Number of weekly instances. A value above one is also what allows WeeklyRotationDay to
        /// take effect; zero or less skips the weekly tier.
        /// </summary>
        public int WeeklyRotationPool
        {
            get { return weeklyPool; }
            set { weeklyPool = value; }
        }

        public RotationOptions WeeklyRotationOptions
        {
            get { return weeklyRotation; }
            set { weeklyRotation = value; }
        }
        
        public DayOfWeek WeeklyRotationDay
        {
            get { return weeklyRotationDay; }
            set { weeklyRotationDay = value; }
        }


        
        /// <summary>
        /// Number of monthly slots. For example, 1 yields one instance named with
        /// DateTimeWords.Month, and 3 yields three named with MonthN(1) to MonthN(3). Zero or less
        /// skips the tier.
        /// </summary>
        public int MonthlyRotationPool
        {
            get { return monthlyPool; }
            set { monthlyPool = value; }
        }
                
        public RotationOptions MonthlyRotationOptions
        {
            get { return monthlyRotation; }
            set { monthlyRotation = value; }
        }

        /// <summary>
        /// Like every mask setter in this class, it rejects only shorter arrays, so a longer one is
        /// kept with its extra entries. A null value fails when Length is read, with
        /// NullReferenceException rather than ArgumentException. The caller's array itself is
        /// stored, not a copy, so later writes to it by the caller change the scheme.
        /// </summary>
        public bool[] MonthlyRotationWeeks
        {
            get { return monthlyRotationWeeks; }
            set
            {
                if (value.Length < 5)
                {
                    throw new ArgumentException("The MonthlyRotationWeeks array must have a length of 5");
                }
                monthlyRotationWeeks = value;
            }
        }

        public bool[] MonthlyRotationWeekdays
        {
            get { return monthlyRotationWeekdays; }
            set
            {
                if (value.Length < 7)
                {
                    throw new ArgumentException("The MonthlyRotationWeekdays array must have a length of 7");
                }
                monthlyRotationWeekdays = value;
            }
        }

        /// <summary>
        /// Multiplies the number of set weeks by the number of set weekdays. For example, weeks 1
        /// and 3 with Monday, Wednesday and Friday gives 2 × 3 = 6. If either mask is all false,
        /// the result is 0.
        /// </summary>
        public int MonthlyRotationsOnWeeksAndWeekdays
        {
            get {
                Int32 weeksCount = MonthlyRotationWeeks.Where(i => i).Count();
                Int32 weekdaysCount = MonthlyRotationWeekdays.Where(i => i).Count();
                return weeksCount*weekdaysCount;
            }
        }

        /// <summary>
        /// Day mask of at least 32 entries, stored by reference, as with MonthlyRotationWeeks.
        /// </summary>
        public bool[] MonthlyRotationDays
        {
            get { return monthlyRotationDays; }
            set
            {
                if (value.Length < 32)
                {
                    throw new ArgumentException("The MonthlyRotationDays array must have a length of 32");
                }
                monthlyRotationDays = value;
            }
        }

        /// <summary>
        /// Counts the true entries across the whole array, so three selected days give 3 and an
        /// all-false mask gives 0.
        /// </summary>
        public int MonthlyRotationsOnDays
        {
            get { return MonthlyRotationDays.Where(i => i).Count(); }
        }


        
        /// <summary>
        /// Number of quarterly slots. Zero or less skips the quarterly tier, and a value of one
        /// chooses the non-rotating occurrences where a builder branch offers them.
        /// </summary>
        public int QuarterlyRotationPool
        {
            get { return quarterlyPool; }
            set { quarterlyPool = value; }
        }
                
        public RotationOptions QuarterlyRotationOptions
        {
            get { return quarterlyRotation; }
            set { quarterlyRotation = value; }
        }

        /// <summary>
        /// Needs at least three entries. Only entries 0 to 2 are read, each standing for that
        /// position in every quarter.
        /// </summary>
        public bool[] QuarterlyRotationMonths
        {
            get { return quarterlyRotationMonths; }
            set
            {
                if (value.Length < 3)
                {
                    throw new ArgumentException("The QuarterlyRotationMonths array must have a length of 3");
                }
                quarterlyRotationMonths = value;
            }
        }

        public bool[] QuarterlyRotationWeeks
        {
            get { return quarterlyRotationWeeks; }
            set
            {
                if (value.Length < 5)
                {
                    throw new ArgumentException("The QuarterlyRotationWeeks array must have a length of 5");
                }
                quarterlyRotationWeeks = value;
            }
        }

        public bool[] QuarterlyRotationWeekdays
        {
            get { return quarterlyRotationWeekdays; }
            set
            {
                if (value.Length < 7)
                {
                    throw new ArgumentException("The quarterlyRotationWeekdays array must have a length of 7");
                }
                quarterlyRotationWeekdays = value;
            }
        }

        /// <summary>
        /// Multiplies the counts of set months, weeks and weekdays. For example, one month, two
        /// weeks and one weekday give 1 × 2 × 1 = 2. The quarterly masks are not allocated by the
        /// constructor, and Enumerable.Where throws ArgumentNullException on a null source, so all
        /// three must be assigned first.
        /// </summary>
        public int QuarterlyRotationsOnMonthsWeeksAndWeekdays
        {
            get
            {
                Int32 monthsCount = QuarterlyRotationMonths.Where(i => i).Count();
                Int32 weeksCount = QuarterlyRotationWeeks.Where(i => i).Count();
                Int32 weekdaysCount = QuarterlyRotationWeekdays.Where(i => i).Count();
                return monthsCount * weeksCount * weekdaysCount;
            }
        }

        public bool[] QuarterlyRotationDays
        {
            get { return quarterlyRotationDays; }
            set
            {
                if (value.Length < 32)
                {
                    throw new ArgumentException("The QuarterlyRotationDays array must have a length of 32");
                }
                quarterlyRotationDays = value;
            }
        }

        /// <summary>
        /// Multiplies set months by set days. For example, two months and three days give 2 × 3 =
        /// 6. Both masks must already be assigned.
        /// </summary>
        public int QuarterlyRotationsOnMonthsAndDays
        {
            get
            {
                Int32 monthsCount = QuarterlyRotationMonths.Where(i => i).Count();
                Int32 daysCount = QuarterlyRotationDays.Where(i => i).Count();
                return monthsCount*daysCount;
            }
        }


        
        /// <summary>
        /// Number of yearly slots, defaulting to one. Zero or less skips the yearly tier in
        /// CreateDefaultSchedule.
        /// </summary>
        public int YearlyRotationPool
        {
            get { return yearlyPool; }
            set { yearlyPool = value; }
        }
                                
        public RotationOptions YearlyRotationOptions
        {
            get { return yearlyRotation; }
            set { yearlyRotation = value; }
        }

        /// <summary>
        /// Needs at least twelve entries, one per month. It is passed to the rotating occurrences
        /// without any expansion.
        /// </summary>
        public bool[] YearlyRotationMonths
        {
            get { return yearlyRotationMonths; }
            set
            {
                if (value.Length < 12)
                {
                    throw new ArgumentException("The YearlyRotationMonths array must have a length of 12");
                }
                yearlyRotationMonths = value;
            }
        }

        public bool[] YearlyRotationWeeks
        {
            get { return yearlyRotationWeeks; }
            set
            {
                if (value.Length < 5)
                {
                    throw new ArgumentException("The YearlyRotationWeeks array must have a length of 5");
                }
                yearlyRotationWeeks = value;
            }
        }

        public bool[] YearlyRotationWeekdays
        {
            get { return yearlyRotationWeekdays; }
            set
            {
                if (value.Length < 7)
                {
                    throw new ArgumentException("The YearlyRotationWeekdays array must have a length of 7");
                }
                yearlyRotationWeekdays = value;
            }
        }

        /// <summary>
        /// Multiplies the counts of set months, weeks and weekdays. For example, 2 × 1 × 2 = 4. All
        /// three yearly masks must be assigned, since the constructor leaves them null.
        /// </summary>
        public int YearlyRotationsOnMonthsWeeksAndWeekdays
        {
            get
            {
                Int32 monthsCount = YearlyRotationMonths.Where(i => i).Count();
                Int32 weeksCount = YearlyRotationWeeks.Where(i => i).Count();
                Int32 weekdaysCount = YearlyRotationWeekdays.Where(i => i).Count();
                return monthsCount * weeksCount * weekdaysCount;
            }
        }

        public bool[] YearlyRotationDays
        {
            get { return yearlyRotationDays; }
            set
            {
                if (value.Length < 32)
                {
                    throw new ArgumentException("The YearlyRotationDays array must have a length of 32");
                }
                yearlyRotationDays = value;
            }
        }

        /// <summary>
        /// Multiplies set months by set days. For example, one month and two days give 2.
        /// </summary>
        public int YearlyRotationsOnMonthsAndDays
        {
            get
            {
                Int32 monthsCount = YearlyRotationMonths.Where(i => i).Count();
                Int32 daysCount = YearlyRotationDays.Where(i => i).Count();
                return monthsCount * daysCount;
            }
        }

        /// <summary>
        /// Needs at least 53 entries, matching the largest number of ISO 8601 weeks in a year.
        /// </summary>
        public bool[] YearlyRotationISOWeeks
        {
            get { return yearlyRotationISOWeeks; }
            set
            {
                if (value.Length < 53)
                {
                    throw new ArgumentException("The YearlyRotationISOWeeks array must have a length of 53");
                }
                yearlyRotationISOWeeks = value;
            }
        }

        /// <summary>
        /// Multiplies set ISO weeks by set weekdays. The weekday mask is the same one used by the
        /// month-based yearly rotation, so both counts change together when it is edited.
        /// </summary>
        public int YearlyRotationsOnISOWeeksAndWeekdays
        {
            get
            {
                Int32 weeksCount = YearlyRotationISOWeeks.Where(i => i).Count();
                Int32 weekdaysCount = YearlyRotationWeekdays.Where(i => i).Count();
                return weeksCount * weekdaysCount;
            }
        }

        
        #endregion

        #region public methods

        /// <summary>
        /// Rebuilds the schedule from the user's selections, keeping the
        /// existing backup path when the backup path may be customised.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // AllowCustomiseBackupPath is passed on as the keepExistingBackupPath flag that
            // CreateDefaultSchedule(bool) hands to UpdateList.
            CreateDefaultSchedule(AllowCustomiseBackupPath);
        }

        /// <summary>
        /// Creates the daily portion of the schedule
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        private ArrayList CreateDefaultSchedule_Daily(DateTime startDate)
        {
            // Builds one instance per daily slot. The day mask excludes the weekly backup days, so
            // daily and weekly instances do not fall on the same weekday.
            ArrayList snapshots = new ArrayList();

            // Cloned because the loop below clears entries. Without the copy, the base schedule's
            // own BackupDays would lose the weekly days.
            Boolean[] lastWeek = (Boolean[])schedule.BackupDays.Clone();

            // Clears every day that the weekly schedule uses. For example, backup days Monday to
            // Friday with a Friday weekly leave Monday to Thursday for the daily cycle. The loop
            // indexes WeeklySchedule.Weekdays with BackupDays' length, so that array must be at
            // least as long.
            for (int i = 0; i < lastWeek.Length; i++)
            {
                if (WeeklySchedule.Weekdays[i])
                    lastWeek[i] = false;
            }

            // Every slot gets the same day mask, start date, pool size and backup times. Only the
            // index j differs, which is what the cycle occurrence receives to tell the slots
            // apart.
            for (int j = 0; j < DailyRotationPool; j++)
            {
                // The naming helper is given a 1-based number, so slot 0 is named with DailyN(1).
                string n = DateTimeWords.DailyN(j + 1);

                Occurrence weekday = new WeekBasedCycleOccurrenceWithTime(lastWeek, startDate, DailyRotationPool, j,
                                                                          schedule.BackupTimes);

                // The cycle is wrapped in the day shift from CalculateDayShift. Every builder in
                // this class applies the same wrapping before creating the instance.
                weekday = new DayShiftOccurrence(weekday, CalculateDayShift());
                // Daily instances pass an empty second name, as weekly ones do. The monthly,
                // quarterly and yearly builders pass the slot name twice.
                ScheduleInstance daily = new ScheduleInstance(ScheduleInstanceMajorType.DayNumbered, j, n, "", engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Daily,
                                                             true, true, weekday, true, ReportAction.SendStandaloneReport);
                // Customisation runs before the instance is added, so the returned list holds the
                // customised objects.
                CustomiseScheduleInstance(daily, n);
                snapshots.Add(daily);
            }
            return snapshots;
        }

        /// <summary>
        /// Create the weekly portion of the schedule. 
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        private ArrayList CreateDefaultSchedule_Weekly(DateTime startDate)
        {
            // Builds one instance per weekly slot. This builder has no error path: every rotation
            // option produces a schedule.
            ArrayList snapshots = new ArrayList();

            // Not cloned, since nothing here writes to it. The occurrences receive the weekly
            // schedule's own array.
            bool[] lastWeek = WeeklySchedule.Weekdays;
            for (int j = 0; j < WeeklyRotationPool; j++)
            {
                string n = DateTimeWords.WeekN(j + 1);

                ScheduleInstance weekly = null;

                // Both conditions must hold. For example, a pool of 3 with OnSpecifiedWeekday uses
                // the rotating occurrence with WeeklyRotationDay, but a pool of 1 with the same
                // option takes the plain branch.
                if (WeeklyRotationPool > 1 && WeeklyRotationOptions == RotationOptions.OnSpecifiedWeekday)
                {
                    Occurrence weekday = new WeekBasedCycleRotatingOccurrenceWithTime(lastWeek, startDate, WeeklyRotationPool, j,
                                                                          schedule.BackupTimes, WeeklyRotationDay);

                    weekday = new DayShiftOccurrence(weekday, CalculateDayShift());
                    weekly = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, j, n, "", engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Weekly,
                                                                true, true, weekday, true, ReportAction.SendStandaloneReport);

                }
                else
                {
                     // Handles every other combination, including rotation options that the
                     // monthly, quarterly and yearly builders reject.
                     Occurrence weekday = new WeekBasedCycleOccurrenceWithTime(lastWeek, startDate, WeeklyRotationPool, j,
                     schedule.BackupTimes);

                     weekday = new DayShiftOccurrence(weekday, CalculateDayShift());
                     weekly = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, j, n, "", engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Weekly,
                                                                true, true, weekday, true, ReportAction.SendStandaloneReport);
                }

                // Both branches leave weekly set, so customisation and adding apply to whichever
                // instance was created.
                CustomiseScheduleInstance(weekly, n);
                snapshots.Add(weekly);
            }
            return snapshots;
        }

        /// <summary>
        /// Create the monthly portion of the schedule.
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        private ArrayList CreateDefaultSchedule_Monthly(DateTime startDate)
        {
            // Chooses the occurrence type from MonthlySchedule.Options and MonthlyRotationOptions,
            // and returns one instance per monthly slot.
            ArrayList snapshots = new ArrayList();

            // Read only by the OnFirstScheduled and OnLastScheduled cases, to decide whether the
            // weekly weekdays join the weekday mask.
            int firstWeekActiveDays = WeeklySchedule.FirstWeekActiveDays;
            // Used by the specified-weekday and scheduled cases. The week- and day-based cases
            // read MonthlySchedule.Months directly.
            bool[] m = MonthlySchedule.Months;

            // There is no default case, so a monthly option not listed here yields an empty list
            // and no monthly instances.
            switch (MonthlySchedule.Options)
            {
                case SchOptMonthlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
                case SchOptMonthlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
                    {
                        // Handle archives
                        bool[] d = ScheduleGenerator.SingleDay((DayOfWeek)MonthlySchedule.SpecifiedWeekday);
                        
                        // True only for OnFirstSpecifiedWeekday. It tells the archive occurrence
                        // whether to look at the start or the end of each month.
                        bool startOfMonth = (MonthlySchedule.Options == SchOptMonthlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday); 

                        // Only AfterEveryBackup is handled. Any other value throws, and because
                        // the exception leaves CreateDefaultSchedule before UpdateList runs, that
                        // call makes no change to the instance collection.
                        switch (MonthlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < MonthlyRotationPool; ++i)
                                {
                                    string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we"re not rotating them)
                                    // Each slot gets the single-weekday mask, the month mask, the
                                    // start-of-month flag and its own index i out of the pool.
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(d, m, startOfMonth, startDate, MonthlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());
                                    // These instances use the MonthOfYear major type, while the
                                    // week- and day-based monthly cases use MonthNumbered.
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthOfYear, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Monthly schedule problem: {0} is now allowed with {1}", MonthlyRotationOptions, MonthlySchedule.Options));
                                }
                        }
                    }
                    break;

                    // If user selects the option 'OnFirstScheduled' (or 'OnLastScheduled') for the month then they
                    // just want the first backup that occurs within a given month to be marked as a monthly. We cannot
                    // simply use a normal monthly cycle based archives backup scheme because it will result in a difference
                    // pool of archives each backup run and therefor won't pick up the first one.                    
                    //
                    case SchOptMonthlySchedule.ScheduledOptions.OnFirstScheduled:
                case SchOptMonthlySchedule.ScheduledOptions.OnLastScheduled:
                    {
                        // True only for OnFirstScheduled. As in the specified-weekday case, it
                        // tells the archive occurrence whether to look at the start or the end of
                        // each month.
                        bool startOfMonth = (MonthlySchedule.Options == SchOptMonthlySchedule.ScheduledOptions.OnFirstScheduled);

                        // Create a set of weekday options to ensure monthly archives are taken on first defaultly scheduled backup of the month only
                        bool[] weekdaySetting = new bool[7];
                        // With no active days in the first week, the mask starts all false.
                        // Otherwise it starts as a copy of the weekly weekdays. The clone keeps
                        // the merge below from writing into WeeklySchedule.
                        if (firstWeekActiveDays > 0)
                        {
                            weekdaySetting = (bool[])WeeklySchedule.Weekdays.Clone();
                        }
                        // Whichever way startOfMonth is set, the daily backup days are OR-ed in,
                        // so the mask ends as their union with the optional weekly days. For
                        // example, Monday to Friday backups plus a Saturday weekly with first-week
                        // days active gives Monday to Saturday.
                        if (startOfMonth)
                        {
                            for (int i = 0; i < 7; ++i)
                            {
                                if (Schedule.BackupDays[i])
                                {
                                    weekdaySetting[i] = true;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 7; ++i)
                            {
                                if (Schedule.BackupDays[i])
                                {
                                    weekdaySetting[i] = true;
                                }
                            }
                        }
                        // As in the specified-weekday case, only AfterEveryBackup is handled, and
                        // any other rotation option throws.
                        switch (MonthlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < MonthlyRotationPool; ++i)
                                {                                    
                                    string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we"re not rotating them)
                                    // Unlike the specified-weekday case, this passes the merged
                                    // weekday mask rather than a single weekday.
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(weekdaySetting, m, startOfMonth, startDate, MonthlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthOfYear, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Monthly schedule problem: {0} is now allowed with {1}", MonthlyRotationOptions, MonthlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptMonthlySchedule.ScheduledOptions.WeeksAndWeekdays:
                    {
                        switch (MonthlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                // CreateDefaultSchedule calls this builder only when the pool is
                                // above zero, so this branch is a pool of exactly one. It builds a
                                // single non-rotating occurrence with index 0.
                                if (MonthlyRotationPool <= 1)
                                {
                                    string n = DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                    Occurrence weekdayMonthly = new WeekBasedMonthlyWeekdayOccuranceWithTime(
                                        MonthlySchedule.Weekdays,
                                        MonthlySchedule.Weeks,
                                        MonthlySchedule.Months,
                                        schedule.BackupTimes);

                                    weekdayMonthly = new DayShiftOccurrence(weekdayMonthly, CalculateDayShift());
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, weekdayMonthly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                else
                                {
                                    // Two or more slots. The rotation arguments at the end are the
                                    // schedule's own months, weeks and weekdays, so the rotation
                                    // points are the monthly backup points themselves.
                                    for (int i = 0; i < MonthlyRotationPool; i++)
                                    {
                                        // Inside this branch the pool is always above one, so
                                        // every name comes from MonthN.
                                        string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                        Occurrence weekdayMonthly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                            MonthlySchedule.Weekdays,
                                            MonthlySchedule.Weeks,
                                            MonthlySchedule.Months,
                                            startDate,
                                            MonthlyRotationPool, i,
                                            schedule.BackupTimes,
                                            MonthlySchedule.Months,
                                            MonthlySchedule.Weeks,
                                            MonthlySchedule.Weekdays);

                                        weekdayMonthly = new DayShiftOccurrence(weekdayMonthly, CalculateDayShift());
                                        ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                            true, true, weekdayMonthly, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(monthly, n);
                                        snapshots.Add(monthly);
                                    }
                                }
                                break;

                            // Has no pool-of-one shortcut. Even a single slot uses the rotating
                            // occurrence, named with the plain Month word.
                            case RotationOptions.OnSpecifiedWeeksAndWeekdays:
                                for (int i = 0; i < MonthlyRotationPool; i++)
                                {
                                    string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                    // The first three masks describe when monthly backups happen.
                                    // The last three describe the rotation points, taken from
                                    // MonthlyRotationWeeks and MonthlyRotationWeekdays instead of
                                    // the schedule.
                                    Occurrence weekdayMonthly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                        MonthlySchedule.Weekdays,
                                        MonthlySchedule.Weeks,
                                        MonthlySchedule.Months,
                                        startDate,
                                        MonthlyRotationPool, i,
                                        schedule.BackupTimes,
                                        MonthlySchedule.Months,
                                        MonthlyRotationWeeks,
                                        MonthlyRotationWeekdays);

                                    weekdayMonthly = new DayShiftOccurrence(weekdayMonthly, CalculateDayShift());
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, weekdayMonthly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Monthly schedule problem: {0} is now allowed with {1}", MonthlyRotationOptions, MonthlySchedule.Options));
                                }
                        }
                    }
                    break;

                // Day-of-month pattern, built the same way as the week-based case but with
                // 32-entry day masks.
                case SchOptMonthlySchedule.ScheduledOptions.Days:
                    {
                        switch (MonthlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                // As in the week-based case, this is a pool of exactly one and
                                // gives a single non-rotating occurrence.
                                if (MonthlyRotationPool <= 1)
                                {
                                    string n = DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                    Occurrence monthlyBasedDay = new MonthlyBaseDayInMonthOccuranceWithTime(
                                        MonthlySchedule.Days,
                                        MonthlySchedule.Months,
                                        schedule.BackupTimes);

                                    monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                else
                                {
                                    // With two or more slots, the rotation uses the schedule's own
                                    // months and days as rotation points.
                                    for (int i = 0; i < MonthlyRotationPool; i++)
                                    {
                                        string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                        Occurrence monthlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                            MonthlySchedule.Days,
                                            MonthlySchedule.Months,
                                            startDate,
                                            MonthlyRotationPool, i,
                                            schedule.BackupTimes,
                                            MonthlySchedule.Months,
                                            MonthlySchedule.Days);

                                        monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                        ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                            true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(monthly, n);
                                        snapshots.Add(monthly);
                                    }
                                }
                                break;

                            // Uses MonthlyRotationDays as the rotation points, while the monthly
                            // backups still follow MonthlySchedule.Days. A single slot still
                            // rotates, with the singular name.
                            case RotationOptions.OnSpecifiedDays:
                                for (int i = 0; i < MonthlyRotationPool; i++)
                                {
                                    string n = MonthlyRotationPool > 1 ? DateTimeWords.MonthN(i + 1) : DateTimeWords.Month; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                    Occurrence monthlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                        MonthlySchedule.Days,
                                        MonthlySchedule.Months,
                                        startDate,
                                        MonthlyRotationPool, i,
                                        schedule.BackupTimes,
                                        MonthlySchedule.Months,
                                        MonthlyRotationDays);

                                    monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly,
                                                                                        true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Monthly schedule problem: {0} is now allowed with {1}", MonthlyRotationOptions, MonthlySchedule.Options));
                                }
                        }
                    }
                    break;
            }

            // Each case ends with break or throws, so the list returned here holds only the
            // instances of the case that ran.
            return snapshots;
        }

        /// <summary>
        /// Create the quarterly portion of the schedule.
        /// </summary>
        /// <param name="startDate">The date that we are starting an instance.</param>
        /// <returns>The set of all quarterly occurances that have been created.</returns>
        private ArrayList CreateDefaultSchedule_Quarterly(DateTime startDate)
        {
            // Quarterly occurrences reuse the monthly occurrence types with twelve-month masks
            // restricted to quarter months. The first-month mask marks indices 0, 3, 6 and 9, and
            // the last-month mask marks 2, 5, 8 and 11.
            ArrayList snapshots = new ArrayList();

            // Read only by the OnFirstScheduled and OnLastScheduled quarterly cases, to decide
            // whether the weekly weekdays join the weekday mask.
            int firstWeekActiveDays = WeeklySchedule.FirstWeekActiveDays;

            //Occur in first month of quarter
            bool[] m1 = new bool[] { true, false, false, true, false, false, true, false, false, true, false, false };

            //Occur in last month of quarter
            bool[] m2 = new bool[] {false, false, true, false, false, true, false, false, true, false, false, true};

            // There is no default case, so an unlisted quarterly option yields no quarterly
            // instances.
            switch (QuarterlySchedule.Options)
            {
                case SchOptQuarterlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday:
                case SchOptQuarterlySchedule.ScheduledOptions.OnLastSpecifiedWeekday:
                    {                        
                        bool startOfMonth = QuarterlySchedule.Options == SchOptQuarterlySchedule.ScheduledOptions.OnFirstSpecifiedWeekday;
                        // For example, OnFirstSpecifiedWeekday picks the mask with indices 0, 3, 6
                        // and 9 and looks at the start of those months. OnLastSpecifiedWeekday
                        // picks 2, 5, 8 and 11 and looks at their end.
                        bool[] m = (startOfMonth) ? m1 : m2;
                        // Handle archives
                        bool[] d = ScheduleGenerator.SingleDay((DayOfWeek)MonthlySchedule.SpecifiedWeekday);

                        // Only AfterEveryBackup is handled for the specified-weekday quarterly
                        // options, and anything else throws InvalidOperationException.
                        switch (QuarterlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < QuarterlyRotationPool; ++i)
                                {
                                    string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(d, m, startOfMonth, startDate, QuarterlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());
                                    // Quarterly instances use the QuarterNumbered major type in
                                    // every case, with the slot index i.
                                    ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(Quarterly, n);
                                    snapshots.Add(Quarterly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Quarterly schedule problem: {0} is now allowed with {1}", QuarterlyRotationOptions, QuarterlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.OnFirstScheduled:
                case SchOptQuarterlySchedule.ScheduledOptions.OnLastScheduled:
                    {
                        bool startOfMonth = SchOptQuarterlySchedule.ScheduledOptions.OnFirstScheduled == QuarterlySchedule.Options;
                        // The same first-month or last-month choice as the specified-weekday case,
                        // driven here by OnFirstScheduled.
                        bool[] m = (startOfMonth) ? m1 : m2;

                        // Create a set of weekday options to ensure monthly archives are taken on first defaultly scheduled backup of the month only
                        bool[] weekdaySetting = new bool[7];
                        // Builds the weekday mask exactly as the monthly builder does: an optional
                        // copy of the weekly weekdays, then every daily backup day OR-ed in.
                        if (firstWeekActiveDays > 0)
                        {
                            weekdaySetting = (bool[])WeeklySchedule.Weekdays.Clone();
                        }
                        if (startOfMonth)
                        {
                            for (int i = 0; i < 7; ++i)
                            {
                                if (Schedule.BackupDays[i])
                                {
                                    weekdaySetting[i] = true;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 7; ++i)
                            {
                                if (Schedule.BackupDays[i])
                                {
                                    weekdaySetting[i] = true;
                                }
                            }
                        }

                        // Only AfterEveryBackup is accepted here, and any other rotation option
                        // throws.
                        switch (QuarterlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < QuarterlyRotationPool; ++i)
                                {
                                    string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(weekdaySetting, m, startOfMonth, startDate, QuarterlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());
                                    ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(Quarterly, n);
                                    snapshots.Add(Quarterly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Quarterly schedule problem: {0} is now allowed with {1}", QuarterlyRotationOptions, QuarterlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.WeeksAndWeekdays:
                    {
                        // the selected months of the quarter are repeated for each quarter
                        bool[] m = new bool[12];
                        // Repeats the three-entry QuarterlySchedule.Months into every quarter. For
                        // example, {false, true, false} sets indices 1, 4, 7 and 10.
                        // QuarterlySchedule.Months must have at least three entries.
                        for (int i = 0; i < 12; i += 3)
                        {
                            m[i] = QuarterlySchedule.Months[0];
                            m[i + 1] = QuarterlySchedule.Months[1];
                            m[i + 2] = QuarterlySchedule.Months[2];
                        }
                        switch (QuarterlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                // Pool of exactly one gives a single non-rotating occurrence over
                                // the expanded months.
                                if (QuarterlyRotationPool <= 1)
                                {
                                    string n = DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                    Occurrence weekdayQuarterly = new WeekBasedMonthlyWeekdayOccuranceWithTime(
                                        QuarterlySchedule.Weekdays,
                                        QuarterlySchedule.Weeks,
                                        m,                                        
                                        schedule.BackupTimes);

                                    weekdayQuarterly = new DayShiftOccurrence(weekdayQuarterly, CalculateDayShift());
                                    ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                        true, true, weekdayQuarterly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(Quarterly, n);
                                    snapshots.Add(Quarterly);
                                }
                                else
                                {
                                    // Two or more slots rotate over the same expanded months,
                                    // weeks and weekdays that define the backups.
                                    for (int i = 0; i < QuarterlyRotationPool; i++)
                                    {
                                        string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                        Occurrence weekdayQuarterly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                            QuarterlySchedule.Weekdays,
                                            QuarterlySchedule.Weeks,                                            
                                            m,
                                            startDate,
                                            QuarterlyRotationPool, i,
                                            schedule.BackupTimes,
                                            m,
                                            QuarterlySchedule.Weeks,
                                            QuarterlySchedule.Weekdays);

                                        weekdayQuarterly = new DayShiftOccurrence(weekdayQuarterly, CalculateDayShift());
                                        ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                            true, true, weekdayQuarterly, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(Quarterly, n);
                                        snapshots.Add(Quarterly);
                                    }
                                }
                                break;

                            case RotationOptions.OnSpecifiedWeeksAndWeekdays:
                                {
                                    // the selected rotation months of the quarter are repeated for each quarter
                                    bool[] rotationmonths = new bool[12];
                                    // Spreads QuarterlyRotationMonths across the year in the same
                                    // way. That property has no default from the constructor, so
                                    // reading a null array here would throw
                                    // NullReferenceException.
                                    for (int i = 0; i < 12; i += 3)
                                    {
                                        rotationmonths[i] = QuarterlyRotationMonths[0];
                                        rotationmonths[i + 1] = QuarterlyRotationMonths[1];
                                        rotationmonths[i + 2] = QuarterlyRotationMonths[2];
                                    }

                                    for (int i = 0; i < QuarterlyRotationPool; i++)
                                    {
                                        string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just monthly if we're not rotating them)
                                        // Backups follow the expanded schedule months m. The
                                        // rotation points follow rotationmonths together with
                                        // QuarterlyRotationWeeks and QuarterlyRotationWeekdays.
                                        Occurrence weekdayQuarterly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                            QuarterlySchedule.Weekdays,
                                            QuarterlySchedule.Weeks,
                                            m,
                                            startDate,
                                            QuarterlyRotationPool, i,
                                            schedule.BackupTimes,
                                            rotationmonths,
                                            QuarterlyRotationWeeks,
                                            QuarterlyRotationWeekdays);

                                        weekdayQuarterly = new DayShiftOccurrence(weekdayQuarterly, CalculateDayShift());
                                        ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                            true, true, weekdayQuarterly, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(Quarterly, n);
                                        snapshots.Add(Quarterly);
                                    }

                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Quarterly schedule problem: {0} is now allowed with {1}", QuarterlyRotationOptions, QuarterlySchedule.Options));
                                }

                        }
                    }
                    break;

                case SchOptQuarterlySchedule.ScheduledOptions.Days:
                    {
                        // the selected months of the quarter are repeated for each quarter
                        bool[] rotationmonths = new bool[12];
                        // Despite its name, this array is expanded from QuarterlySchedule.Months,
                        // not from the rotation months, and it serves as the backup month mask for
                        // every rotation option below.
                        for (int i = 0; i < 12; i += 3)
                        {
                            rotationmonths[i] = QuarterlySchedule.Months[0];
                            rotationmonths[i + 1] = QuarterlySchedule.Months[1];
                            rotationmonths[i + 2] = QuarterlySchedule.Months[2];
                        }
                        switch (QuarterlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                {
                                    // Pool of exactly one gives a single non-rotating day-in-month
                                    // occurrence.
                                    if (QuarterlyRotationPool <= 1)
                                    {
                                        string n = DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                        Occurrence quarterlyBasedDay = new MonthlyBaseDayInMonthOccuranceWithTime(
                                            QuarterlySchedule.Days,
                                            rotationmonths,
                                            
                                            
                                    schedule.BackupTimes);

                                        quarterlyBasedDay = new DayShiftOccurrence(quarterlyBasedDay, CalculateDayShift());
                                        ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                            true, true, quarterlyBasedDay, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(Quarterly, n);
                                        snapshots.Add(Quarterly);
                                    
                                    }
                                    else
                                        {
                                            // Two or more slots rotate with the schedule's own
                                            // expanded months and days as rotation points.
                                            for (int i = 0; i < QuarterlyRotationPool; i++)
                                            {
                                                string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                                Occurrence quarterlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                                    QuarterlySchedule.Days,
                                                    rotationmonths,   
                                                    startDate,
                                                    QuarterlyRotationPool, i,
                                                    schedule.BackupTimes,
                                                    rotationmonths,
                                                    QuarterlySchedule.Days);

                                                quarterlyBasedDay = new DayShiftOccurrence(quarterlyBasedDay, CalculateDayShift());
                                                ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                                    true, true, quarterlyBasedDay, true, ReportAction.SendStandaloneReport);
                                                CustomiseScheduleInstance(Quarterly, n);
                                                snapshots.Add(Quarterly);
                                            }
                                        }
                                }
                                break;

                            case RotationOptions.OnSpecifiedDays:
                                {
                                    // the selected rotation months of the quarter are repeated for each quarter
                                    bool[] rotationmonths2 = new bool[12];
                                    // Spreads QuarterlyRotationMonths across the year, kept
                                    // separate from rotationmonths, which still drives when
                                    // backups happen.
                                    for (int i = 0; i < 12; i += 3)
                                    {
                                        rotationmonths2[i] = QuarterlyRotationMonths[0];
                                        rotationmonths2[i + 1] = QuarterlyRotationMonths[1];
                                        rotationmonths2[i + 2] = QuarterlyRotationMonths[2];
                                    }                                    
                                    for (int i = 0; i < QuarterlyRotationPool; i++)
                                    {
                                        string n = QuarterlyRotationPool > 1 ? DateTimeWords.QuarterN(i + 1) : DateTimeWords.Quarter; //No plural - we need to ensure that the plural names of occurances are unique (ie just Quarterly if we're not rotating them)
                                        // Backups follow QuarterlySchedule.Days in the expanded
                                        // schedule months. Rotation points follow rotationmonths2
                                        // and QuarterlyRotationDays, which must both be assigned.
                                        Occurrence quarterlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                            QuarterlySchedule.Days,
                                            rotationmonths,
                                            startDate,
                                            QuarterlyRotationPool, i,
                                            schedule.BackupTimes,
                                            rotationmonths2,
                                            QuarterlyRotationDays);

                                        quarterlyBasedDay = new DayShiftOccurrence(quarterlyBasedDay, CalculateDayShift());
                                        ScheduleInstance Quarterly = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly,
                                                                                            true, true, quarterlyBasedDay, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(Quarterly, n);
                                        snapshots.Add(Quarterly);
                                    }
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Quarterly schedule problem: {0} is now allowed with {1}", QuarterlyRotationOptions, QuarterlySchedule.Options));
                                }
                        }
                    }
                    break;
            }

            return snapshots;
        }

        /// <summary>
        /// Create the yearly portion of the schedule.
        /// </summary>
        /// <param name="startDate"></param>
        /// <returns></returns>
        private ArrayList CreateDefaultSchedule_Yearly(DateTime startDate)
        {
            // Yearly instances reuse the month-based occurrence types. The options that end in
            // OfYear narrow the month mask to a single month.
            ArrayList snapshots = new ArrayList();

            // Read only by the four scheduled yearly cases, to decide whether the weekly weekdays
            // join the weekday mask.
            int firstWeekActiveDays = WeeklySchedule.FirstWeekActiveDays;

            // There is no default case, so an unlisted yearly option yields no yearly instances.
            switch (YearlySchedule.Options)
            {
                case SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear:
                case SchOptYearlySchedule.ScheduledOptions.OnLastSpecifiedWeekdayOfYear:
                case SchOptYearlySchedule.ScheduledOptions.FirstSpecifiedWeekdayOfMonth:
                case SchOptYearlySchedule.ScheduledOptions.LastSpecifiedWeekdayOfMonth:
                    {
                        // Handle archives
                        bool startOfMonth = (YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.FirstSpecifiedWeekdayOfMonth || YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear);
                        bool startOfYear = (YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear ||  YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnLastSpecifiedWeekdayOfYear);
                        bool[] m = YearlySchedule.Months;
                        // For the OfYear options, the selected months are replaced by one month.
                        // OnFirstSpecifiedWeekdayOfYear sets only index 0 with startOfMonth true;
                        // OnLastSpecifiedWeekdayOfYear sets only index 11 with it false. The
                        // month-level options keep YearlySchedule.Months.
                        if (YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstSpecifiedWeekdayOfYear ||
                            YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnLastSpecifiedWeekdayOfYear)
                        {
                            m = new bool[12];
                            m[startOfMonth?0:11] = true;
                        }
                        // The single-weekday mask comes from the yearly schedule's own specified
                        // weekday.
                        bool[] d = ScheduleGenerator.SingleDay((DayOfWeek)YearlySchedule.SpecifiedWeekday);

                        // Only AfterEveryBackup is handled for these four options, and anything
                        // else throws.
                        switch (YearlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < YearlyRotationPool; ++i)
                                {
                                    string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(d, m, startOfMonth, startDate, YearlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());
                                    // Yearly instances use the YearNumbered major type and the
                                    // Yearly frequency in every case.
                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Yearly schedule problem: {0} is now allowed with {1}", YearlyRotationOptions, YearlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear:
                case SchOptYearlySchedule.ScheduledOptions.OnLastScheduledOfYear:
                case SchOptYearlySchedule.ScheduledOptions.FirstScheduledOfMonth:
                case SchOptYearlySchedule.ScheduledOptions.LastScheduledOfMonth:
                    {
                        // True for the two options that look at the start of the period,
                        // OnFirstScheduledOfYear and FirstScheduledOfMonth.
                        bool startOfMonth = YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear || YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.FirstScheduledOfMonth;

                         bool[] m = YearlySchedule.Months;
                         // Same narrowing as the specified-weekday case. For example,
                         // OnLastScheduledOfYear leaves only index 11 set.
                         if (YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnFirstScheduledOfYear ||
                            YearlySchedule.Options == SchOptYearlySchedule.ScheduledOptions.OnLastScheduledOfYear)
                         {
                             m = new bool[12];
                             m[startOfMonth ? 0 : 11] = true;
                         }

                        // Create a set of weekday options to ensure monthly archives are taken on first defaultly scheduled backup of the month only
                        bool[] weekdaySetting = new bool[7];
                        // Builds the same union of optional weekly weekdays and daily backup days
                        // as the monthly and quarterly builders, without branching on
                        // startOfMonth.
                        if (firstWeekActiveDays > 0)
                        {
                            weekdaySetting = (bool[])WeeklySchedule.Weekdays.Clone();
                        }
                        for (int i = 0; i < 7; ++i)
                         {
                            if (Schedule.BackupDays[i])
                            {
                                weekdaySetting[i] = true;
                            }
                        }

                        // Only AfterEveryBackup is accepted for the scheduled yearly options.
                        switch (YearlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                for (int i = 0; i < YearlyRotationPool; ++i)
                                {
                                    string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    Occurrence archiveMonthCycle = new ArchiveMonthCycleOccurrenceWithTime(weekdaySetting, m, startOfMonth, startDate, YearlyRotationPool, i, Schedule.BackupTimes);
                                    archiveMonthCycle = new DayShiftOccurrence(archiveMonthCycle, CalculateDayShift());

                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, archiveMonthCycle, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Yearly schedule problem: {0} is now allowed with {1}", YearlyRotationOptions, YearlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptYearlySchedule.ScheduledOptions.MonthsWeeksAndWeekdays:
                    // This case has no braces of its own, but it follows the same pattern as the
                    // week-based monthly case, using the yearly masks.
                    switch (YearlyRotationOptions)
                    {
                        case RotationOptions.AfterEveryBackup:
                            // Pool of exactly one, the constructor default, gives a single
                            // non-rotating occurrence with index 0.
                            if (YearlyRotationPool <= 1)
                            {
                                string n = DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                Occurrence weekdayYearly = new WeekBasedMonthlyWeekdayOccuranceWithTime(
                                    YearlySchedule.Weekdays,
                                    YearlySchedule.Weeks,
                                    YearlySchedule.Months,
                                    schedule.BackupTimes);

                                weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                    true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                CustomiseScheduleInstance(yearly, n);
                                snapshots.Add(yearly);
                            }
                            else
                            {
                                // Two or more slots rotate with the yearly schedule's own months,
                                // weeks and weekdays as rotation points.
                                for (int i = 0; i < YearlyRotationPool; i++)
                                {
                                    string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    Occurrence weekdayYearly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                        YearlySchedule.Weekdays,
                                        YearlySchedule.Weeks,
                                        YearlySchedule.Months,
                                        startDate,
                                        YearlyRotationPool, i,
                                        schedule.BackupTimes,
                                        YearlySchedule.Months,
                                        YearlySchedule.Weeks,
                                        YearlySchedule.Weekdays);

                                    weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                            }
                            break;

                        case RotationOptions.OnSpecifiedWeeksAndWeekdays:
                            for (int i = 0; i < YearlyRotationPool; i++)
                            {
                                string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                // Backups follow the yearly schedule masks. Rotation points follow
                                // YearlyRotationMonths, YearlyRotationWeeks and
                                // YearlyRotationWeekdays, all of which must have been assigned.
                                Occurrence weekdayYearly = new WeekBasedMonthlyWeekdayCycleRotatingOccuranceWithTime(
                                    YearlySchedule.Weekdays,
                                    YearlySchedule.Weeks,
                                    YearlySchedule.Months,
                                    startDate,
                                    YearlyRotationPool, i,
                                    schedule.BackupTimes,
                                    YearlyRotationMonths,
                                    YearlyRotationWeeks,
                                    YearlyRotationWeekdays);

                                weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                    true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                CustomiseScheduleInstance(yearly, n);
                                snapshots.Add(yearly);
                            }
                            break;

                        default:
                            {
                                throw new InvalidOperationException(String.Format("Yearly schedule problem: {0} is now allowed with {1}", YearlyRotationOptions, YearlySchedule.Options));
                            }

                    }
                    break;

                case SchOptYearlySchedule.ScheduledOptions.MonthsAndDays:
                    {
                        switch (YearlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                // Pool of exactly one gives a single non-rotating day-in-month
                                // occurrence over the yearly months.
                                if (YearlyRotationPool <= 1)
                                {
                                    string n = DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    Occurrence monthlyBasedDay = new MonthlyBaseDayInMonthOccuranceWithTime(
                                        YearlySchedule.Days,
                                        YearlySchedule.Months,
                                        schedule.BackupTimes);

                                    monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                    // Although the variable is named monthly, this is a yearly
                                    // instance with YearNumbered type and Yearly frequency.
                                    ScheduleInstance monthly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(monthly, n);
                                    snapshots.Add(monthly);
                                }
                                else
                                {
                                    // Two or more slots rotate with the yearly schedule's own
                                    // months and days as rotation points.
                                    for (int i = 0; i < YearlyRotationPool; i++)
                                    {
                                        string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                        Occurrence monthlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                            YearlySchedule.Days,
                                            YearlySchedule.Months,
                                            startDate,
                                            YearlyRotationPool, i,
                                            schedule.BackupTimes,
                                            YearlySchedule.Months,
                                            YearlySchedule.Days);

                                        monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                        ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                            true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(yearly, n);
                                        snapshots.Add(yearly);
                                    }
                                }
                                break;

                            case RotationOptions.OnSpecifiedDays:
                                for (int i = 0; i < YearlyRotationPool; i++)
                                {
                                    string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    // Rotation points come from YearlyRotationMonths and
                                    // YearlyRotationDays, while backups follow YearlySchedule.Days
                                    // and Months.
                                    Occurrence monthlyBasedDay = new MonthlyBasedDayInMonthCycleRotatingOccuranceWithTime(
                                        YearlySchedule.Days,
                                        YearlySchedule.Months,
                                        startDate,
                                        YearlyRotationPool, i,
                                        schedule.BackupTimes,
                                        YearlyRotationMonths,
                                        YearlyRotationDays);

                                    monthlyBasedDay = new DayShiftOccurrence(monthlyBasedDay, CalculateDayShift());
                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, monthlyBasedDay, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Yearly schedule problem: {0} is now allowed with {1}", YearlyRotationOptions, YearlySchedule.Options));
                                }
                        }
                    }
                    break;

                case SchOptYearlySchedule.ScheduledOptions.ISOWeeksAndWeekdays:
                    {
                        switch (YearlyRotationOptions)
                        {
                            case RotationOptions.AfterEveryBackup:
                                // Pool of exactly one gives a single non-rotating ISO-week
                                // occurrence.
                                if (YearlyRotationPool <= 1)
                                {
                                    string n = DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    // The ISO-week occurrence takes no month mask. Backups are
                                    // placed by ISO week number and weekday alone.
                                    Occurrence weekdayYearly = new ISOWeekBasedOccuranceWithTime(YearlySchedule.Weekdays, YearlySchedule.ISOWeeks, schedule.BackupTimes);

                                    weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, 0, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                                else
                                {
                                    // Two or more slots rotate with the schedule's own ISO weeks
                                    // and weekdays as rotation points.
                                    for (int i = 0; i < YearlyRotationPool; i++)
                                    {
                                        string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                        Occurrence weekdayYearly = new ISOWeekBasedCycleRotatingOccuranceWithTime(YearlySchedule.Weekdays, YearlySchedule.ISOWeeks, startDate, YearlyRotationPool, i, schedule.BackupTimes, YearlySchedule.ISOWeeks, YearlySchedule.Weekdays);

                                        weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                        ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                            true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                        CustomiseScheduleInstance(yearly, n);
                                        snapshots.Add(yearly);
                                    }
                                }
                                break;

                            case RotationOptions.OnSpecifiedISOWeeksAndWeekdays:
                                for (int i = 0; i < YearlyRotationPool; i++)
                                {
                                    string n = YearlyRotationPool > 1 ? DateTimeWords.YearN(i + 1) : DateTimeWords.Year; //No plural - we need to ensure that the plural names of occurances are unique (ie just yearly if we're not rotating them)
                                    // Rotation points come from YearlyRotationISOWeeks and
                                    // YearlyRotationWeekdays. That weekday mask is the same one
                                    // the month-based yearly rotation uses.
                                    Occurrence weekdayYearly = new ISOWeekBasedCycleRotatingOccuranceWithTime(YearlySchedule.Weekdays, YearlySchedule.ISOWeeks, startDate, YearlyRotationPool, i, schedule.BackupTimes, YearlyRotationISOWeeks, YearlyRotationWeekdays);

                                    weekdayYearly = new DayShiftOccurrence(weekdayYearly, CalculateDayShift());
                                    ScheduleInstance yearly = new ScheduleInstance(ScheduleInstanceMajorType.YearNumbered, i, n, n, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly,
                                                                                        true, true, weekdayYearly, true, ReportAction.SendStandaloneReport);
                                    CustomiseScheduleInstance(yearly, n);
                                    snapshots.Add(yearly);
                                }
                                break;

                            default:
                                {
                                    throw new InvalidOperationException(String.Format("Yearly schedule problem: {0} is now allowed with {1}", YearlyRotationOptions, YearlySchedule.Options));
                                }
                        }
                    }
                    break;
            }

            return snapshots;
        }

        /// <summary>
        /// Rebuilds every tier from the current settings and replaces the schedule through
        /// UpdateList. An InvalidOperationException from any builder stops the call before
        /// UpdateList runs.
        /// </summary>
        public override void CreateDefaultSchedule(bool keepExistingBackupPath)
        {
            ArrayList snapshots = new ArrayList();
            // update start dates
            DateTime d, startDate;

            // Only the date part is kept, so the time of day at which this runs does not affect
            // the start date.
            d = DateTimeEx.Now.Date;

            // All tiers receive this same start date, the first day of the current week as
            // DateTimeEx defines it. It is recomputed on each call from the current date.
            startDate = DateTimeEx.GetFirstDayOfWeek(d);

            // generate snapshots for the respective frequencies

            if (YearlyRotationPool > 0 && YearlySchedule.Scheduled)
            {
                // Yearly instances go into the list first, then quarterly, monthly, weekly and
                // daily, so the list passed to UpdateList follows that order.
                snapshots.AddRange(CreateDefaultSchedule_Yearly(startDate));
            }

            // A tier is built only when its schedule is switched on and its pool is positive. For
            // example, QuarterlyRotationPool 0 skips the quarterly tier even if
            // QuarterlySchedule.Scheduled is true.
            if (QuarterlyRotationPool > 0 && QuarterlySchedule.Scheduled)
            {
                snapshots.AddRange(CreateDefaultSchedule_Quarterly(startDate));
            }

            // The monthly builder is reached only with a positive pool, which is why its
            // pool-of-one checks reduce to a pool of exactly one.
            if (MonthlySchedule.Scheduled && MonthlyRotationPool > 0)
            {
                snapshots.AddRange(CreateDefaultSchedule_Monthly(startDate));
            }

            if (WeeklySchedule.Scheduled && WeeklyRotationPool > 0)
            {
                snapshots.AddRange(CreateDefaultSchedule_Weekly(startDate));
            }

            // The daily tier depends on the base Schedule being scheduled. Its builder also reads
            // the weekly weekdays, even when the weekly tier itself is not built.
            if (Schedule.Scheduled && DailyRotationPool > 0)
            {
                snapshots.AddRange(CreateDefaultSchedule_Daily(startDate));
            }

            // UpdateList is called even when no tier was built, in which case the list is empty.
            // keepExistingBackupPath is passed through unchanged.
            ScheduleInstanceCollection.UpdateList(snapshots, true, keepExistingBackupPath);
        }
        #endregion // end of public methods
    }
}
