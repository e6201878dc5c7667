namespace WelmeVio.BA.BackupSchemes
{
    using System;
    using System.Collections;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    using WelmeVio.BA.Controls;

    using WelmeVio.Scheduling;
    using WelmeVio.Scheduling.Occurrences.Simple;
    using WelmeVio.Globalization;
    using BA = WelmeVio.BA;
    using WelmeVio.BA.BackupEngines;
    using WelmeVio.Settings;

    /// <summary>
    /// A backup scheme where a full backup is done every day. Full yearly, quarterly, monthly and weekly backups are archived.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Typed)]
    public abstract class GenericProfessional : DailyBackupScheme
    {
        /// <summary>Keeps track of which days the monthly and weekly archives should be carried out.</summary>
        [Setting]
        protected SchOptArchiveDay archivingDay;

        [LocalizedSetting]
        private static string lsName = "Professional";

        [LocalizedSetting]
        private static string lsDescription = "Daily full backups with yearly, quarterly, monthly and weekly archiving";

        [LocalizedSetting]
        private static string lsRecommendedFor = "Professional organizations who require at least one archive";

        /// <summary>Customises a schedule instance created by this scheme.</summary>
        /// <param name="si">The schedule instance to customise.</param>
        /// <param name="mediumLabel">The label of the medium used by the instance.</param>
        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        /// <summary>Constructs a default instance of this class.</summary>
        public GenericProfessional(BackupEngines.EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
            // build the archiving types
            this.archivingDay = new SchOptArchiveDay(true, true, false);
        }

        static GenericProfessional()
        {
            LocalizedSettings.Load(typeof(GenericProfessional));
        }

        /// <summary>Constructs an instance of this class from its serialized data.</summary>
        /// <param name="info">The object to fill with the data from serialisation.</param>
        /// <param name="context">The context from where the serialisation occured.</param>
        public GenericProfessional(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Creates the default schedule for this scheme.
        /// </summary>
        public override void CreateDefaultSchedule()
        {
            // Jobs are collected here first and only handed to the collection at the end.
            ArrayList newScheduleInstances = new ArrayList();
            bool archiveDaysCustomised = true;
            bool[] backupDays = null;

            bool includeWlk1 = true;
            bool includeWlk5 = true;

            // Picks the days the yearly, quarterly and monthly archives may run on, and whether
            // one weekly archive must be dropped to avoid a clash.
            switch (this.archivingDay.Monthly.ArchiveDay)
            {
                case ArchiveDayEnum.EveryDay:
                    // as it is customized with the customized backup times, we need to do a custom backup job
                    backupDays = this.schedule.BackupDays;
                    archiveDaysCustomised = true;
                    break;

                case ArchiveDayEnum.OneDayWeekly:
                    // A seven-slot mask with only the monthly archive weekday set.
                    backupDays = new bool[7];
                    backupDays[(int)this.archivingDay.Monthly.ArchiveDayOfWeek] = true;
                    archiveDaysCustomised = true;

                    // if we selected that day to be the weekly archive day as well, we have to disable one week
                    if (this.archivingDay.Monthly.ArchiveDayOfWeek == this.archivingDay.WeeklyArchiveDayOfWeek)
                    {
                        // then move weeks
                        includeWlk1 = false;
                    }

                    break;

                case ArchiveDayEnum.EveryDayNoWeeklyArchives:
                    // use the backup days
                    backupDays = this.schedule.BackupDays;
                    // The same days as EveryDay, but passed as not customised.
                    archiveDaysCustomised = false;

                    break;

                case ArchiveDayEnum.OneDayWeeklyNoWeeklyArchives:
                    backupDays = new Boolean[7];
                    backupDays[(int)this.archivingDay.Monthly.ArchiveDayOfWeek] = true;
                    archiveDaysCustomised = false;

                    // if we selected that day to be the weekly archive day as well, we have to disable one week
                    if (this.archivingDay.Monthly.ArchiveDayOfWeek == this.archivingDay.WeeklyArchiveDayOfWeek)
                    {
                        // then move weeks
                        includeWlk5 = false;
                    }

                    break;
            }

            Occurrence schedYear;
            Occurrence occurance;
            ScheduleInstance si;

            // The string used to identify all the major backup jobs
            string year = DateTimeWords.Year;

            // The yearly archive takes the first month of the year, index 0, so the first quarter
            // needs no separate job.
            schedYear = new ArchiveMonthOccurrenceWithTime(
                backupDays,
                new bool[] { true, false, false, false, false, false, false, false, false, false, false, false },
                archiveDaysCustomised,
                this.schedule.BackupTimes);
            schedYear = new DayShiftOccurrence(schedYear, CalculateDayShift());

            // Construct main backup job
            si = new ScheduleInstance(
                ScheduleInstanceMajorType.YearStandalone,
                ClassVersion: 0,
                Label: year,
                Name: year,
                Method: this.engineCapabilities.DefaultBackupMethod,
                Mode: this.engineCapabilities.DefaultBackupMode,
                Type: FrequencyType.Yearly,
                IsMediaChange: true,
                EjectAfterBackup: true,
                occurrence: schedYear,
                IsEnabled: true,
                reportAction: ReportAction.SendStandaloneReport);
            this.CustomiseScheduleInstance(si, year);
            newScheduleInstances.Add(si);

            // add the second to fourth quarters
            for (int i = 1; i < 4; i++)
            {
                // QuarterN is 1-based, so i = 1 gives the label for quarter 2.
                string quarterLabel = DateTimeWords.QuarterN(i + 1);

                occurance = new ArchiveMonthOccurrenceWithTime(
                    backupDays,
                    new bool[] { false, false, false, i * 3 == 3, false, false, i * 3 == 6, false, false, i * 3 == 9, false, false },
                    archiveDaysCustomised,
                    schedule.BackupTimes);
                occurance = new DayShiftOccurrence(occurance, this.CalculateDayShift());

                si = new ScheduleInstance(
                    ScheduleInstanceMajorType.QuarterNumbered,
                    ClassVersion: i,
                    Label: quarterLabel,
                    Name: quarterLabel,
                    Method: this.engineCapabilities.DefaultBackupMethod,
                    Mode: this.engineCapabilities.DefaultBackupMode,
                    Type: FrequencyType.Quarterly,
                    IsMediaChange: true,
                    EjectAfterBackup: true,
                    occurrence: occurance,
                    IsEnabled: true,
                    reportAction: ReportAction.SendStandaloneReport);
                this.CustomiseScheduleInstance(si, quarterLabel);

                newScheduleInstances.Add(si);
            }

            // Monthly jobs 2 and 3 only; the first month of each quarter belongs to the quarterly
            // or yearly job.
            for (int i = 1; i < 3; i++)
            {
                string monthlyLabel = DateTimeWords.MonthN(i + 1);
                bool[] months = new Boolean[12];
                // For i = 1 this sets months 1, 4, 7 and 10, and for i = 2 months 2, 5, 8 and 11,
                // so each set is the same position inside every quarter.
                months[i] = months[i + 3] = months[i + 6] = months[i + 9] = true;

                occurance = new ArchiveMonthOccurrenceWithTime(
                    backupDays,
                    months,
                    archiveDaysCustomised,
                    schedule.BackupTimes);
                occurance = new DayShiftOccurrence(occurance, this.CalculateDayShift());

                si = new ScheduleInstance(
                    ScheduleInstanceMajorType.MonthNumbered,
                    ClassVersion: i,
                    Label: monthlyLabel,
                    Name: monthlyLabel,
                    Method: this.engineCapabilities.DefaultBackupMethod,
                    Mode: this.engineCapabilities.DefaultBackupMode,
                    Type: FrequencyType.Monthly,
                    IsMediaChange: true,
                    EjectAfterBackup: true,
                    occurrence: occurance,
                    IsEnabled: true,
                    reportAction: ReportAction.SendStandaloneReport);
                this.CustomiseScheduleInstance(si, monthlyLabel);

                newScheduleInstances.Add(si);
            }

            // weed out the days we are not backing up at all for interval based backups
            backupDays = new bool[7];
            // From here on backupDays holds only the weekly archive weekday; the earlier archive
            // jobs already took the earlier value.
            backupDays[(int)this.archivingDay.WeeklyArchiveDayOfWeek] = true;

            // add each week
            for (int i = (includeWlk1 ? 0 : 1); i < (includeWlk5 ? 5 : 4); i++)
            {
                string weekLabel = DateTimeWords.WeekN(i + 1);
                bool[] weeks = new Boolean[5];
                // Exactly one week of the month is set, giving one job per week.
                weeks[i] = true;

                occurance = new WeekBasedDaysInMonthOccurrenceWithTime(
                    backupDays,
                    weeks,
                    schedule.BackupTimes);
                occurance = new DayShiftOccurrence(occurance, this.CalculateDayShift());

                si = new ScheduleInstance(
                    ScheduleInstanceMajorType.WeekNumbered,
                    ClassVersion: i,
                    Label: weekLabel,
                    Name: weekLabel,
                    Method: this.engineCapabilities.DefaultBackupMethod,
                    Mode: this.engineCapabilities.DefaultBackupMode,
                    Type: FrequencyType.Weekly,
                    IsMediaChange: true,
                    EjectAfterBackup: true,
                    occurrence: occurance,
                    IsEnabled: true,
                    reportAction: ReportAction.SendStandaloneReport);
                this.CustomiseScheduleInstance(si, weekLabel);

                newScheduleInstances.Add(si);
            }

            // add days
            for (int i = 0; i < 7; i++)
            {
                // The weekly archive weekday is skipped because the weekly jobs already run on it.
                if (this.schedule.BackupDays[i] && (int)this.archivingDay.WeeklyArchiveDayOfWeek != i)
                {
                    string day = DaysOfWeek.Long.Get(i);
                    // Each daily job runs on a single weekday, with its weekday index as
                    // ClassVersion.
                    bool[] days = WelmeVio.Scheduling.ScheduleGenerator.SingleDay(i);

                    occurance = new WeekBasedOccurrenceWithTime(
                        days,
                        schedule.BackupTimes);
                    occurance = new DayShiftOccurrence(occurance, this.CalculateDayShift());

                    si = new ScheduleInstance(
                        ScheduleInstanceMajorType.DayOfWeek,
                        ClassVersion: i,
                        Label: day,
                        Name: day,
                        Method: this.engineCapabilities.DefaultBackupMethod,
                        Mode: this.engineCapabilities.DefaultBackupMode,
                        Type: FrequencyType.Daily,
                        IsMediaChange: true,
                        EjectAfterBackup: true,
                        occurrence: occurance,
                        IsEnabled: true,
                        reportAction: ReportAction.SendStandaloneReport);
                    this.CustomiseScheduleInstance(si, day);

                    newScheduleInstances.Add(si);
                }
            }

            // Replaces the scheme's job list in one call.
            this.ScheduleInstanceCollection.UpdateList(newScheduleInstances, true, AllowCustomiseBackupPath);
        }

        /// <summary>Shows the controls which allow the editing of this backup scheme.</summary>
        /// <returns>The container for this plugin's controls.</returns>
        public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetSchedulingControls()
        {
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
            get { return GenericProfessional.lsRecommendedFor; }
        }

        /// <summary>
        /// Overwrites this instance's name with <see cref="lsName"/>
        /// </summary>
        public override string UI_Name
        {
            get { return GenericProfessional.lsName; }
        }

        /// <summary>
        /// Overwrites this instance's description with <see cref="lsDescription"/>
        /// </summary>
        public override string UI_BriefDescription
        {
            get { return GenericProfessional.lsDescription; }
        }
    }
}
