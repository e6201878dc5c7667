using System;
using System.Collections;
using WelmeVio.Globalization;

using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using System.Runtime.Serialization;

namespace WelmeVio.BA.BackupSchemes.Portable
{
	/// <summary>
	/// Provides the base for rotating Full backups across a pool of portable hard drives, with optional weekly and monthly drives.
	/// </summary>
	[Serializable()]
	[ClassSetting( ClassSectionType.SensitiveTypeInternal, AutoUpdateWhenNull=true, AutoCreateWhenMissing=true )]
	public abstract class GenericRotatingFull : DailyBackupScheme
	{
        /// <summary>
        /// Stores the days on which weekly and monthly archives are taken.
        /// </summary>
        [Setting(null)]
        private SchOptArchiveDay archivingDay;

        /// <summary>
        /// Stores the number of daily, weekly and monthly drives in the pool.
        /// </summary>
        [Setting(null)]
        protected SchOptHardDrivePoolSize poolSize;

		/// <summary>
		/// Initiates a new instance of this scheme.
		/// </summary>
		/// <param name="engineCapabilities">The BackupEngine that this Scheme will operate with.</param>
		/// <param name="hasWeekly">Whether or not the pool offers weekly drives.</param>
		/// <param name="hasMonthly">Whether or not the pool offers monthly drives.</param>
		public GenericRotatingFull( EngineCapabilities engineCapabilities, bool hasWeekly, bool hasMonthly ) : base( engineCapabilities )
		{
            // The third flag (yearly) is always false, so rotating pools never offer yearly
            // archives.
            archivingDay = new SchOptArchiveDay(hasWeekly, hasMonthly, false);
            // Daily drives are always offered; weekly and monthly follow the constructor flags.
            poolSize = new SchOptHardDrivePoolSize(true, hasWeekly, hasMonthly);
        }

		/// <summary>
		/// Re-loads an instance of this scheme and its setup values.
		/// </summary>
		/// <param name="info">The populated Serialization Information to deserialize from.</param>
		/// <param name="context">The StreamingContext of the destination.</param>
		public GenericRotatingFull( SerializationInfo info, StreamingContext context ) : base( info, context )
		{ }

        /// <summary>
        /// Builds one schedule instance per monthly, weekly and daily drive of the pool and applies them to the scheme.
        /// </summary>
        /// <param name="backupPath">The path that each of the schedule instances will back up to.</param>
        protected void CreateDefaultSchedule(string backupPath)
        {
            // Collects monthly, then weekly, then daily instances; that order is the order handed
            // to UpdateList.
            ArrayList instances = new ArrayList();

            // Monthly drives
            if (poolSize.NumMonthly > 0)
            {
                // Overwritten by every case below; only an unmatched ArchiveDay value leaves it
                // true.
                bool firstOfMonth = true;
                // Stays null if ArchiveDay matches none of the cases, and is then passed on as
                // null.
                bool[] archiveDays = null;

                // First/Last pick the first or last qualifying day of the month; BackupDay
                // variants use all scheduled days, DayOfWeek variants one weekday.
                switch (archivingDay.Monthly.ArchiveDay)
                {
                    case ArchiveDayEnum.FirstBackupDay:
                        archiveDays = schedule.BackupDays;
                        firstOfMonth = true;
                        break;
                    case ArchiveDayEnum.FirstDayOfWeek:
                        archiveDays = ScheduleGenerator.SingleDay(archivingDay.Monthly.ArchiveDayOfWeek);
                        firstOfMonth = true;
                        break;
                    case ArchiveDayEnum.LastBackupDay:
                        archiveDays = schedule.BackupDays;
                        firstOfMonth = false;
                        break;
                    case ArchiveDayEnum.LastDayOfWeek:
                        archiveDays = ScheduleGenerator.SingleDay(archivingDay.Monthly.ArchiveDayOfWeek);
                        firstOfMonth = false;
                        break;
                }

                // Every month qualifies; which drive takes a given month comes from the cycle
                // index, not this mask.
                bool[] months = ScheduleGenerator.AllMonths;
                // One instance per monthly drive; each is offset by its index within a cycle of
                // NumMonthly, e.g. 3 drives rotate months 1,2,3,1,...
                for (int monthIndex = 0; monthIndex < poolSize.NumMonthly; monthIndex++)
                {
                    // Labels are 1-based for display while the index passed to the occurrence
                    // stays 0-based.
                    string label = DateTimeWords.MonthN(monthIndex + 1);
                    // All drives share StartDateTime so their positions in the cycle line up.
                    Occurrence occurrence = new ArchiveMonthCycleOccurrenceWithTime(archiveDays, months, firstOfMonth, poolSize.StartDateTime, poolSize.NumMonthly, monthIndex, schedule.BackupTimes);
                    // The same day shift is applied to every kind of drive so archive and daily
                    // runs move together.
                    occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());

                    // The label doubles as the drive label, linking this instance to the matching
                    // physical drive.
                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.MonthNumbered, monthIndex, label, backupPath, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Monthly, true, true, occurrence, true, ReportAction.SendStandaloneReport);
                    // Runs after construction so overrides can adjust the instance before it is
                    // stored.
                    CustomiseScheduleInstance(si, label);
                    instances.Add(si);
                }
            }

            // Weekly drives
            if (poolSize.NumWeekly > 0)
            {
                // Weekly drives run on a single weekday, rotating with a period of NumWeekly
                // weeks.
                bool[] weeklyDays = ScheduleGenerator.SingleDay(archivingDay.WeeklyArchiveDayOfWeek);
                for (int weekIndex = 0; weekIndex < poolSize.NumWeekly; weekIndex++)
                {
                    string label = DateTimeWords.WeekN(weekIndex + 1);
                    Occurrence occurrence = new WeekBasedCycleOccurrenceWithTime(weeklyDays, poolSize.StartDateTime, poolSize.NumWeekly, weekIndex, schedule.BackupTimes);
                    occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());

                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.WeekNumbered, weekIndex, label, backupPath, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Weekly, true, true, occurrence, true, ReportAction.SendStandaloneReport);
                    CustomiseScheduleInstance(si, label);
                    instances.Add(si);
                }
            }

            // Daily drives, skipping the weekly archive day where weekly drives exist
            if (poolSize.NumDaily > 0)
            {
                // Cloned so clearing the weekly day does not alter the scheme's shared BackupDays
                // array.
                bool[] dailyDays = (bool[])schedule.BackupDays.Clone();
                // Stops a daily drive and a weekly drive both being due on the weekly archive day;
                // with no weekly drives that day stays in.
                if (poolSize.NumWeekly > 0)
                    dailyDays[(int)archivingDay.WeeklyArchiveDayOfWeek] = false;

                // Daily drives rotate through the remaining days, e.g. 5 drives over Mon-Fri take
                // one day each.
                for (int dayIndex = 0; dayIndex < poolSize.NumDaily; dayIndex++)
                {
                    string label = DateTimeWords.DailyN(dayIndex + 1);
                    Occurrence occurrence = new WeekBasedCycleOccurrenceWithTime(dailyDays, poolSize.StartDateTime, poolSize.NumDaily, dayIndex, schedule.BackupTimes);
                    occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());

                    ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.DayNumbered, dayIndex, label, backupPath, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Daily, true, true, occurrence, true, ReportAction.SendStandaloneReport);
                    CustomiseScheduleInstance(si, label);
                    instances.Add(si);
                }
            }

            // Replaces the scheme's instances with this list; AllowCustomiseBackupPath is passed
            // through for path handling.
            ScheduleInstanceCollection.UpdateList(instances, true, AllowCustomiseBackupPath);
        }

        /// <summary>
        /// Links the schedule instance to the portable hard drive carrying the given label.
        /// </summary>
        /// <param name="si">The schedule instance being created.</param>
        /// <param name="mediumLabel">The label of the drive for this instance.</param>
        protected virtual void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
        {
            // Each drive is identified only by its label, so labels must stay unique across
            // monthly, weekly and daily instances.
            si.LinkedGenericMedium = new HardDrive(mediumLabel);
        }

        /// <summary>
        /// Provides the daily schedule UI and, where weekly, monthly or yearly archives are offered, the archive options UI.
        /// </summary>
        /// <returns>ExpandableSettingControls which provide the scheduling UI.</returns>
        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            // A reloaded scheme may lack the stored option; an empty one with no archive kinds is
            // created instead.
            if (archivingDay == null)
                archivingDay = new SchOptArchiveDay(false, false, false);

            // The archive options control is shown only when some archive kind exists.
            if (archivingDay.HasMonthly || archivingDay.HasWeekly || archivingDay.HasYearly)
                return new ExpandableSettingControl[] { new DailyScheduleControl(schedule), new ArchiveOptionsControl(archivingDay) };

            return new ExpandableSettingControl[] { new DailyScheduleControl(schedule) };
        }
    }
}
