using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Scheduling.Periods;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// Base of the schemes that run on chosen days of the week at chosen times. A run now
    /// repeats the run the schedule holds for a chosen (or the next) date, right away.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public abstract class DailyBackupScheme : BackupScheme, ICanCollateReports
    {
        /// <summary>How many days a run now looks ahead (or back) for a scheduled run.</summary>
        private const int DaysToSearchForScheduledRun = 366;

        [LocalizedSetting]
        private static string lsRunNowDescription = "Run now";
        [LocalizedSetting]
        private static string lsSkipDescription = "Skipped: already run now";

        /// <summary>
        /// The days and times this scheme runs on.
        /// </summary>
        [Setting]
        protected SchOptDailySchedule schedule;

        static DailyBackupScheme()
        {
            LocalizedSettings.Load(typeof(DailyBackupScheme));
        }

        public DailyBackupScheme(EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            schedule = new SchOptDailySchedule();
        }

        public DailyBackupScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SchOptDailySchedule Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }

        /// <summary>
        /// Start of the logical backup day; runs before it belong to the day before.
        /// </summary>
        public TimeSpan LogicalDayStart
        {
            get { return schedule.DayStart; }
        }

        /// <summary>
        /// Days the runs move back to reach their logical day: 1 when the backup time falls before
        /// the logical day start (e.g. 02:00 with a 04:00 start belongs to the day before), else 0.
        /// </summary>
        protected int CalculateDayShift()
        {
            return schedule.RequiresDayShift(schedule.BackupTime) ? 1 : 0;
        }

        /// <summary>
        /// Whether the reports of the runs of one backup day are collated into one.
        /// </summary>
        public bool IsReportCollationEnabled
        {
            get { return schedule.IsReportCollationEnabled; }
        }

        public override ITimeControl UI_GetWizardTimeControl()
        {
            return ScheduleEditorProvider.GetScheduleEditor(schedule, true);
        }

        #region Run now

        /// <summary>
        /// With UI the user picks the date whose backup runs now; without it the next scheduled
        /// backup runs now (or the last past one when runPastBackupIfNoShowUI is set).
        /// </summary>
        public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool allowSkipScheduledBackup, bool runPastBackupIfNoShowUI)
        {
            runNowConfiguration = null;
            if (!showUI)
            {
                return BuildRunNowFromNextScheduledBackup(out runNowConfiguration, allowSkipScheduledBackup, runPastBackupIfNoShowUI);
            }

            using (RunNowChooseDateDialog dialog = new RunNowChooseDateDialog())
            {
                dialog.BackupScheme = this;
                if (IsTestRestoreJob)
                {
                    dialog.IsTestRestore = true;
                    dialog.ApplyTestRestoreLabels();
                }
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;

                RuntimeInstance chosen = dialog.RuntimeInstance;
                if (chosen == null)
                    return false;

                // Only a future run can be skipped; a past one has already had its turn.
                bool disable = allowSkipScheduledBackup && dialog.DisableRunFutureBackup && chosen.ScheduleTime > DateTimeEx.Now;
                runNowConfiguration = CreateRunNow(chosen, chosen.ScheduleTime, disable, lsRunNowDescription, dialog.Notes, lsSkipDescription);
            }
            return runNowConfiguration != null;
        }

        /// <summary>
        /// Builds the run now from the next scheduled run (or, with runPastBackup, the last past
        /// one). False when the schedule holds no run within a year.
        /// </summary>
        protected bool BuildRunNowFromNextScheduledBackup(out RunNowConfiguration runNowConfiguration, bool allowSkipScheduledBackup, bool runPastBackup)
        {
            runNowConfiguration = null;
            RuntimeInstance template = FindScheduledRun(DateTimeEx.Now, !runPastBackup);
            if (template == null)
                return false;

            runNowConfiguration = CreateRunNow(template, template.ScheduleTime, allowSkipScheduledBackup && !runPastBackup, lsRunNowDescription, string.Empty, lsSkipDescription);
            return runNowConfiguration != null;
        }

        /// <summary>
        /// The first regular run at or after from (forwards), or the last one before it.
        /// </summary>
        private RuntimeInstance FindScheduledRun(DateTime from, bool forwards)
        {
            DateTime day = from.Date;
            for (int i = 0; i < DaysToSearchForScheduledRun; i++)
            {
                RuntimeInstance[] runs = GetRuntimeInstancesForDay(day, true, true, false);
                if (forwards)
                {
                    foreach (RuntimeInstance run in runs)
                    {
                        if (run.ScheduleTime >= from)
                            return run;
                    }
                    day = day.AddDays(1);
                }
                else
                {
                    for (int j = runs.Length - 1; j >= 0; j--)
                    {
                        if (runs[j].ScheduleTime < from)
                            return runs[j];
                    }
                    day = day.AddDays(-1);
                }
            }
            return null;
        }

        /// <summary>
        /// A one-off run of templateInstance now, labelled as the run of originalDateTime; with
        /// disableScheduledInstance the scheduled run at originalDateTime is disabled too.
        /// </summary>
        protected virtual RunNowConfiguration CreateRunNow(BackupInstance templateInstance, DateTime originalDateTime, bool disableScheduledInstance, string description, string notes, string disableDescription)
        {
            DateTime now = DateTimeEx.Now;

            ScheduleInstance si = new ScheduleInstance(templateInstance);
            si.Occurrence = new OneShotDateTimeOccurrence(now, Schedule.DayStart);

            ScheduleOverride runOverride = new ScheduleOverride(originalDateTime);
            runOverride.ScheduleInstance = si;
            runOverride.Description = description;
            runOverride.Notes = notes;

            DisableOverride disableOverride = null;
            if (disableScheduledInstance)
            {
                disableOverride = new DisableOverride(new SingleInstantPeriod(originalDateTime));
                disableOverride.Description = disableDescription;
            }

            return new RunNowConfiguration(now, runOverride, disableOverride);
        }

        #endregion
    }
}
