/*
 * Builds the default schedule for a daily backup scheme that cycles through a numbered pool of
 * media. It creates one schedule instance per medium counted in poolSize, and each instance gets a
 * week-based rotating occurrence shifted by CalculateDayShift. The shown subclasses choose the
 * backup path and call CreateDefaultSchedule(string). They may also override
 * CustomiseScheduleInstance, which runs on every instance before it is collected. The archive day,
 * pool size and schedule are the same objects that the scheduling and destination controls edit,
 * so UI changes take effect on the next rebuild.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Windows.Forms.Components;

using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Controls;

using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes.Portable
{
    [ClassSetting(ClassSectionType.Custom)]
    [Serializable]
    public abstract class GenericDailyBackupWeeklyRotating : DailyBackupScheme
    {
        /// <summary>
        /// Supplies WeeklyArchiveDayOfWeek to every occurrence built in CreateDefaultSchedule, and
        /// is edited through ArchiveOptionsControl.
        /// </summary>
        [Setting()]
        private SchOptArchiveDay archivingDay;

        /// <summary>
        /// Protected so subclasses can hand it to DiskQuantitiesControl; NumDaily sets how many
        /// instances are built, and StartDateTime is passed to every occurrence.
        /// </summary>
        [Setting]
        protected SchOptHardDrivePoolSize poolSize;



        #region Localized

        [LocalizedSetting()]
        private static string lsName;
        [LocalizedSetting()]
        private static string lsDescription;
        [LocalizedSetting()]
        private static string lsRecommendedFor;

        /// <summary>
        /// The English defaults are assigned before StaticSettings.Load, so anything the load
        /// writes to these fields takes precedence over them.
        /// </summary>
        static GenericDailyBackupWeeklyRotating()
        {
            lsName = "Daily backup weekly rotating full";
            lsDescription = "Daily full backups on weekly rotating removable medium";
            lsRecommendedFor = "Professional organizations who require only recent backups";
            StaticSettings.Load(typeof(GenericDailyBackupWeeklyRotating));
        }

        #endregion



        public GenericDailyBackupWeeklyRotating(WelmeVio.BA.BackupEngines.EngineCapabilities engineCapabilities)
            : base(engineCapabilities)
        {
            archivingDay = new SchOptArchiveDay(false, false, false);
            poolSize = new SchOptHardDrivePoolSize(true, true, false);
        }


        public GenericDailyBackupWeeklyRotating(SerializationInfo info, StreamingContext context) : base(info, context) {}



        /// <summary>
        /// Rebuilds the schedule instances from the current settings, storing backupPath unchanged
        /// on every instance; with NumDaily at 0 or below, an empty list is still passed to
        /// UpdateList.
        /// </summary>
        protected void CreateDefaultSchedule(string backupPath)
        {
            ArrayList scheduleInstances = new ArrayList();
            if (poolSize.NumDaily > 0)
            {
                // A single copy of the backup days is shared by all occurrences made here, so
                // later edits to schedule.BackupDays do not reach them until the schedule is
                // rebuilt.
                bool[] daysToBackUpOn = (bool[])schedule.BackupDays.Clone();
                for (int day = 0; day < poolSize.NumDaily; day++)
                {
                    // Example: NumDaily = 3 gives indices 0, 1 and 2 with labels WeekN(1),
                    // WeekN(2) and WeekN(3); each occurrence receives the pool size 3 and its own
                    // index.
                    string mediumLabel = DateTimeWords.WeekN(day+1);
                    Occurrence dodo = new WeekBasedCycleRotatingOccurrenceWithTime(daysToBackUpOn, poolSize.StartDateTime, poolSize.NumDaily, day, schedule.BackupTimes, archivingDay.WeeklyArchiveDayOfWeek);
                    // The week-based occurrence is wrapped so that the shift from
                    // CalculateDayShift applies on top of its dates.
                    dodo = new DayShiftOccurrence(dodo, CalculateDayShift());
                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, day, mediumLabel, backupPath, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Daily, true, true, dodo, true, ReportAction.SendStandaloneReport);
                    // Runs before the instance is added, so an override's changes are already in
                    // place when UpdateList receives the list.
                    CustomiseScheduleInstance(si, mediumLabel);
                    scheduleInstances.Add(si);
                }
            }
            ScheduleInstanceCollection.UpdateList(scheduleInstances, true, AllowCustomiseBackupPath);
        }


        /// <summary>
        /// Default behaviour links each instance to a HardDrive named after its medium label;
        /// overrides can build on this or replace it.
        /// </summary>
        protected virtual void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
        }



        #region IScheme Members

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            // Both controls edit the live schedule and archivingDay objects, which
            // CreateDefaultSchedule reads.
            return new ExpandableSettingControl[] { new DailyScheduleControl(schedule), new ArchiveOptionsControl(archivingDay)};
        }


        public override Control UI_GetViewControl()
        {
            return new ViewDailyBackupWeeklyRotating(UI_MediaIconEnum);
        }

        #endregion



        #region IScheme Members

        public override string UI_RecommendedFor
        {
            get { return lsRecommendedFor; }
        }

        public override string UI_Name
        {
            get { return lsName; }
        }

        public override string UI_BriefDescription
        {
            get { return lsDescription; }
        }

        #endregion
    }
}
