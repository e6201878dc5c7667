namespace WelmeVio.BA.BackupSchemes
{
    using WelmeVio.Globalization;
    using System;
    using System.Collections;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    using WelmeVio.BA.Controls;
    using WelmeVio.Scheduling;
    using WelmeVio.Scheduling.Occurrences.Simple;
    using WelmeVio.BA.BackupEngines;
    using BA = WelmeVio.BA;
    using WelmeVio.Settings;

    /// <summary>
    /// A backup scheme where a full backup is done every day. Full monthly, quarterly and weekly backups are archived.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Typed)]
    public abstract class GenericIntermediate : DailyBackupScheme
    {
        /// <summary>Keeps track of which days the monthly and weekly archives should be carried out.</summary>
        [Setting]
        protected SchOptArchiveDay archivingDay;

        [LocalizedSetting]
        private static string lsName = "Intermediate";

        [LocalizedSetting]
        private static string lsDescription = "Full daily backups with quarterly, monthly and weekly archiving";

        [LocalizedSetting]
        private static string lsRecommendedFor = "Schools, universities and other organizations who need basic archiving";

        /// <summary>Customises a schedule instance created by this scheme.</summary>
        /// <param name="si">The schedule instance to customise.</param>
        /// <param name="mediumLabel">The label of the medium used by the instance.</param>
        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        /// <summary>Constructs a default instance of this class.</summary>
        public GenericIntermediate(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            // build the archiving types
            this.archivingDay = new SchOptArchiveDay(true, true, false);
        }

        static GenericIntermediate()
        {
            LocalizedSettings.Load(typeof(GenericIntermediate));
        }

        /// <summary>Constructs an instance of this class from its serialized data.</summary>
        /// <param name="info">The object to fill with the data from serialisation.</param>
        /// <param name="context">The context from where the serialisation occured.</param>
        public GenericIntermediate(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Creates the default schedule for this scheme.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // Jobs are collected here first and only handed to the collection at the end, so a
            // failure part way leaves the existing list untouched.
            ArrayList newScheduleInstances = new ArrayList();
            bool archiveDaysCustomised = true;
            bool[] backupDays = null;

            bool includeWeeklyArchive1 = true;
            bool includeWeeklyArchive5 = true;

            // Picks which days the monthly and quarterly archives may run on, and whether one
            // weekly archive must be dropped to avoid a clash.
            switch (archivingDay.Monthly.ArchiveDay)
            {
                case ArchiveDayEnum.EveryDay:
                    // as it is customized with the customized backup times, we need to do a custom backup job
                    backupDays = schedule.BackupDays;
                    // Marks these days as customised, which the archive occurrence receives
                    // alongside the backup days.
                    archiveDaysCustomised = true;
                    break;

                case ArchiveDayEnum.OneDayWeekly:
                    // A seven-slot day mask with only the chosen archive weekday set, indexed by
                    // the enum's integer value.
                    backupDays = new bool[7];
                    backupDays[(int)archivingDay.Monthly.ArchiveDayOfWeek] = true;
                    archiveDaysCustomised = true;

                    // if we selected that day to be the weekly archive day as well, we have to disable one week
                    if (archivingDay.Monthly.ArchiveDayOfWeek == archivingDay.WeeklyArchiveDayOfWeek)
                    {
                        // then move weeks (the first archive is therefore never done)
                        includeWeeklyArchive1 = false;
                    }

                    break;

                case ArchiveDayEnum.EveryDayNoWeeklyArchives:
                    // use the backup days
                    backupDays = schedule.BackupDays;
                    // Unlike the EveryDay case, these days are passed as not customised.
                    archiveDaysCustomised = false;

                    break;

                case ArchiveDayEnum.OneDayWeeklyNoWeeklyArchives:
                    // Same single-day mask as OneDayWeekly, but a clash drops the fifth week
                    // instead of the first.
                    backupDays = new Boolean[7];
                    backupDays[(int)archivingDay.Monthly.ArchiveDayOfWeek] = true;
                    archiveDaysCustomised = false;

                    // if we selected that day to be the weekly archive day as well, we have to disable one week
                    if (archivingDay.Monthly.ArchiveDayOfWeek == archivingDay.WeeklyArchiveDayOfWeek)
                    {
                        // then move weeks (the last archive is therefore never done)
                        includeWeeklyArchive5 = false;
                    }

                    break;
            }

            Occurrence schedQuarter;
            Occurrence occurance;
            ScheduleInstance si;

            // The string used to identify all the major backup jobs
            string quarter = DateTimeWords.Quarter;

            // If ArchiveDay matched none of the cases, backupDays is still null when handed to
            // this occurrence.
            schedQuarter = new ArchiveMonthOccurrenceWithTime(
                backupDays,
                WelmeVio.Scheduling.ScheduleGenerator.QuarterMonths,
                archiveDaysCustomised,
                this.schedule.BackupTimes);
            // Every occurrence in this scheme is wrapped in the same day shift, so all jobs move
            // together when the schedule's day is shifted.
            schedQuarter = new DayShiftOccurrence(schedQuarter, CalculateDayShift());

            // Construct main backup job
            si = new ScheduleInstance(
                ScheduleInstanceMajorType.QuarterStandalone,
                ClassVersion: 0,
                Label: quarter,
                Name: quarter,
                Method: engineCapabilities.DefaultBackupMethod,
                Mode: engineCapabilities.DefaultBackupMode,
                Type: FrequencyType.Quarterly,
                IsMediaChange: true,
                EjectAfterBackup: true,
                occurrence: schedQuarter,
                IsEnabled: true,
                reportAction: ReportAction.SendStandaloneReport);
            // Runs after the job is built so the derived scheme can change it, keyed by the medium
            // label.
            CustomiseScheduleInstance(si, quarter);
            newScheduleInstances.Add(si);

            // The string used to identify all the major backup jobs
            string nonQuarter = DateTimeWords.Month;

            // The monthly job covers the months that are not quarter months, so no month gets both
            // a monthly and a quarterly archive.
            occurance = new ArchiveMonthOccurrenceWithTime(
                backupDays,
                ScheduleGenerator.NonQuarterMonths,
                archiveDaysCustomised,
                this.schedule.BackupTimes);
            occurance = new DayShiftOccurrence(occurance, CalculateDayShift());

            // Construct main backup job
            si = new ScheduleInstance(
                ScheduleInstanceMajorType.MonthStandalone,
                ClassVersion: 0,
                Label: nonQuarter,
                Name: nonQuarter,
                Method: engineCapabilities.DefaultBackupMethod,
                Mode: engineCapabilities.DefaultBackupMode,
                Type: FrequencyType.Monthly,
                IsMediaChange: true,
                EjectAfterBackup: true,
                occurrence: occurance,
                IsEnabled: true,
                reportAction: ReportAction.SendStandaloneReport);
            CustomiseScheduleInstance(si, nonQuarter);
            newScheduleInstances.Add(si);

            // weed out the days we are not backing up at all for interval based backups
            backupDays = ScheduleGenerator.SingleDay(this.archivingDay.WeeklyArchiveDayOfWeek);

            // add each week
            for (int i = (includeWeeklyArchive1 ? 0 : 1); i < (includeWeeklyArchive5 ? 5 : 4); i++)
            {
                // Labels are 1-based, so index 0 gives the label for week 1.
                string week = DateTimeWords.WeekN(i + 1);
                bool[] weeks = new Boolean[5];
                // Exactly one week of the month is set, giving one job and one medium per week.
                weeks[i] = true;
                // run it once per month on the given week.
                occurance = new WeekBasedDaysInMonthOccurrenceWithTime(
                    backupDays,
                    weeks,
                    this.schedule.BackupTimes);
                occurance = new DayShiftOccurrence(occurance, CalculateDayShift());

                // ClassVersion carries the week index, which keeps each weekly job distinct.
                si = new ScheduleInstance(
                    ScheduleInstanceMajorType.WeekNumbered,
                    ClassVersion: i,
                    Label: week,
                    Name: week,
                    Method: engineCapabilities.DefaultBackupMethod,
                    Mode: engineCapabilities.DefaultBackupMode,
                    Type: FrequencyType.Weekly,
                    IsMediaChange: true,
                    EjectAfterBackup: true,
                    occurrence: occurance,
                    IsEnabled: true,
                    reportAction: ReportAction.SendStandaloneReport);
                CustomiseScheduleInstance(si, week);

                newScheduleInstances.Add(si);
            }

            // add days
            for (int i = 0; i < 7; i++)
            {
                // The weekly archive weekday is skipped because the weekly jobs already run on it;
                // days not in BackupDays get no job.
                if (schedule.BackupDays[i] && (int)this.archivingDay.WeeklyArchiveDayOfWeek != i)
                {
                    string day = DaysOfWeek.Long.Get(i);
                    // Each daily job runs on a single weekday, so each weekday has its own job and
                    // medium.
                    bool[] days = ScheduleGenerator.SingleDay(i);

                    occurance = new WeekBasedOccurrenceWithTime(
                        days,
                        this.schedule.BackupTimes);
                    occurance = new DayShiftOccurrence(occurance, CalculateDayShift());

                    si = new ScheduleInstance(
                        ScheduleInstanceMajorType.DayOfWeek,
                        ClassVersion: i,
                        Label: day,
                        Name: day,
                        Method: engineCapabilities.DefaultBackupMethod,
                        Mode: engineCapabilities.DefaultBackupMode,
                        Type: FrequencyType.Daily,
                        IsMediaChange: true,
                        EjectAfterBackup: true,
                        occurrence: occurance,
                        IsEnabled: true,
                        reportAction: ReportAction.SendStandaloneReport);
                    CustomiseScheduleInstance(si, day);

                    newScheduleInstances.Add(si);
                }
            }

            // Replaces the scheme's job list in one call; AllowCustomiseBackupPath is passed
            // through.
            ScheduleInstanceCollection.UpdateList(newScheduleInstances, true, AllowCustomiseBackupPath);
        }

        /// <summary>Shows the controls which allow the editing of this backup scheme.</summary>
        /// <returns>The container for this plugin's controls.</returns>
        public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            // Daily times and archive days are edited through two separate controls on the same
            // objects this scheme reads.
            return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] {
                new BackupSchemes.Controls.DailyScheduleControl(schedule),
                new BackupSchemes.Controls.ArchiveOptionsControl(archivingDay)
            };
        }

        /// <summary>
        /// Overwrites this instance's recommendation with <see cref="lsRecommendedFor"/>
        /// </summary>
        public override string UI_RecommendedFor
        {
            get { return GenericIntermediate.lsRecommendedFor; }
        }

        /// <summary>
        /// Overwrites this instance's name with <see cref="lsName"/>
        /// </summary>
        public override string UI_Name
        {
            get { return GenericIntermediate.lsName; }
        }

        /// <summary>
        /// Overwrites this instance's description with <see cref="lsDescription"/>
        /// </summary>
        public override string UI_BriefDescription
        {
            get { return GenericIntermediate.lsDescription; }
        }
    }
}
