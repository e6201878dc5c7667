using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.Images;
using WelmeVio.Collections;
using WelmeVio.Data;
using WelmeVio.Functional;
using WelmeVio.Globalization;
using WelmeVio.Licensing;
using WelmeVio.Scheduling;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms;
using WelmeVio.Windows.Forms.Components;

using IDesign.Helpers;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace WelmeVio.BA.BackupSchemes
{
	[Serializable]
	[ClassSetting(ClassSectionType.All)]
	abstract public class BackupScheme : SettingsBase, IExecutionDictionaryConsumer
	{        
		private const int initialVersion = 1;

		/// <summary>
		/// Collection of existing schedules for this scheme.
		/// </summary>
		[Setting]
		public ScheduleInstanceCollection ScheduleInstanceCollection;

        /// <summary>
		/// Collection of manual overrides for this scheme.
		/// </summary>
		[Setting]
		public ManualOverrideCollection ManualOverrideCollection;

		/// <summary>
		/// Engine capabilities as required by this scheme.
		/// </summary>
		[Setting]
		protected EngineCapabilities engineCapabilities;

		[Setting]
		private int versionNumber;

		public BackupScheme(EngineCapabilities engineCapabilities)
			: base()
		{
			ScheduleInstanceCollection = new ScheduleInstanceCollection();
			ManualOverrideCollection = new ManualOverrideCollection();
			this.engineCapabilities = engineCapabilities;

            // New schemes count as already initialised, so OnDeserialization will not add a second
            // default schedule for them.
            versionNumber = initialVersion;
		}

		/// <summary>
		/// Fields, including both collections, are filled from the stored settings rather than
		/// created here. OnDeserialization handles data that lacks versionNumber.
		/// </summary>
		public BackupScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
		}

        /// <summary>
        /// Gets the generic medium for runtime instance.
        /// </summary>
        /// <param name="runtimeInstance">The runtime instance.</param>
        /// <returns></returns>
		public virtual GenericMedium GetGenericMediumForRuntimeInstance(RuntimeInstance runtimeInstance)
        {
            GenericMedium medium = runtimeInstance.LinkedGenericMedium;
            if (this is ICacheScheme)
            {
                ICacheScheme iCacheScheme = this as ICacheScheme;
                // This sets the cache on the runtime instance's linked medium object itself, not
                // on a separate copy, before returning it.
                medium.SetCache(iCacheScheme.GetBackupCache());
            }
            return medium;
        }

		/// <summary>
		/// Engine capabilities as required by this scheme.
		/// </summary>
		public EngineCapabilities EngineCapabilities
		{
			get { return engineCapabilities; }
		}

        #region CreateDefaultSchedule

		/// <summary>
		/// Creates the default schedule; typically creates a disabled schedule which
		/// only causes manual runs to function; if the scheme want to run on
		/// a daily basis or some such itself it will override this 
		/// and set the schedule appropriately.
		/// </summary>
		abstract public void CreateDefaultSchedule();

        #endregion //CreateDefaultSchedule

        #region BackupSchemeUI

        #region UI_GetDestinationControls

		/// <summary>
		/// Return any controls for display in the Destination Options area in the standalone
		/// configuration UI.  Return any two controls - the left control will be in the
		/// left hand column, the right control in the RH column.
		/// </summary>
		/// <returns></returns>
		abstract public ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination);

        #endregion //UI_GetDestinationControls

        #region UI_GetSchedulingControls

		/// <summary>
		/// Return any controls for this scheme appropriate for the scheduling
		/// tab.  These two controls, if any, will be added next to the standard 
		/// scheduling controls in the standalone configuration UI.
		/// </summary>
		/// <returns></returns>
		abstract public ExpandableSettingControl[] UI_GetSchedulingControls();

        #endregion //UI_GetSchedulingControls
		
        #region UI_GetViewControl

        /// <summary>
        /// Return any controls for this scheme appropriate for the View tab
        /// </summary>
        /// <returns></returns>
        abstract public Control UI_GetViewControl();
 
        #endregion //UI_GetViewControl

        #region UI_Name

		/// <summary>
		/// Name of this scheme for standalone configuration UI.
		/// </summary>
        abstract public string UI_Name
        {
            get;
        }

        #endregion //UI_Name

        internal MediaImagesType UI_MediaIconEnum = MediaImagesType.document;

        #region UI_BriefDescription

		/// <summary>
		/// marketing description of the scheme for standalone configuration UI.
		/// </summary>
		abstract public string UI_BriefDescription
		{
			get;
		}

        #endregion //UI_BriefDescription

        #region UI_RecommendedFor

		/// <summary>
		/// Description of recommendations for use of this scheme for standalone configuration UI.
		/// </summary>
		abstract public string UI_RecommendedFor
		{
			get;
		}

        #endregion //UI_RecommendedFor
        #endregion //BackupSchemeUI

        #region UI_GetWizardControl
        public virtual SettingContainer UI_GetWizardControl()
        {
            return null;
        }
        /// <summary>
        /// By default the destination is ignored and the parameterless form is used.
        /// </summary>
        public virtual SettingContainer UI_GetWizardControl(BackupDestination backupDestination)
        {           
            return UI_GetWizardControl();
        }
        #endregion
        #region UI_GetWizardScheduleControl
        public virtual Control UI_GetWizardScheduleControl()
        {
            return null;
        }

        #endregion

        public abstract ITimeControl UI_GetWizardTimeControl();

        #region GetNextRunDateTime

        /// <summary>
        /// Gets the next run date time, including runs based on future manual runs.
        /// Disables are not included
        /// There is no danger of an infinite loop as manual runs which are not part of a schedule
        /// can only return true for the day they were scheduled. This means that one can go
        /// forward from from by days until the from value has been consumed, i.e. surpassed
        /// </summary>
        /// <param name="from">Time to go from</param>
        /// <param name="numDaysInFuture">Number of days to scan into the future</param>
        /// <returns></returns>
        public DateTime GetNextRunDateTime(DateTime from, int numDaysInFuture)
        {
            // Stays MinValue when nothing is found within numDaysInFuture days, when
            // numDaysInFuture is zero or less (toWorkWith stays null), or when any exception is
            // swallowed below. Callers must treat MinValue as "no run".
            DateTime earliest = DateTime.MinValue;
            DateTime localFrom = from;
			DateTime current = localFrom;
			try
			{
				IEnumerable<DateTime> toWorkWith = null;
                // Each pass looks at a 24 hour window starting at current. Only current moves
                // forward, while localFrom keeps the lower bound, so the scan stops at the first
                // day with a qualifying run.
                for (int i = 0; i < numDaysInFuture; i++)
                {
					RuntimeInstance[] allRuns = GetRuntimeInstancesForDay(current, true, true, true);
                    // Query is lazy and reads allRuns from the current pass. It keeps only runs at
                    // or after the original from, so on later days every run passes and on the
                    // first day earlier runs are dropped.
                    toWorkWith = from runtimeInstance in allRuns where AbsoluteDateTimeComparer.Instance.Compare(localFrom, runtimeInstance.ScheduleTime) <= 0 orderby runtimeInstance.ScheduleTime select runtimeInstance.ScheduleTime;
                    if (toWorkWith.IsNullOrEmpty())
                        current = current.AddDays(1);
                    else
                        break;                    
                }
                if (!toWorkWith.IsNullOrEmpty())
                {
                    earliest = toWorkWith.Min();
                }
            }
            catch
            {
            }
            
            return earliest;
        }

        #endregion

        #region GetNextBackupTimeToNowFrom
        public DateTime GetNextBackupTimeToNowFrom(DateTime from, bool runNowOnly)
        {
            DateTime now = DateTimeEx.Now;
            // Searches day by day from from until now and returns the earliest run of the first
            // day that has any. Because each window is 24 hours from from, it keeps from's time of
            // day. Returns MaxValue if no run is found before now.
            while (from < now)
            {
				RuntimeInstance[] allRuns = GetRuntimeInstancesForDay(from, runNowOnly);
                if (allRuns.Length > 0)
                {
                    return allRuns[0].ScheduleTime;
                }
                from = from.AddDays(1);
            }
            return DateTime.MaxValue;
        }
        #endregion
        #region GetNextBackupTimeFromNowTo
        public DateTime GetNextBackupTimeFromNowTo(DateTime to, bool runNowOnly)
        {
            DateTime now = DateTimeEx.Now;
            // Same search forward from now up to to. Returns MaxValue when the range holds no run
            // or to is not after now.
            while (now < to)
            {
				RuntimeInstance[] allRuns = GetRuntimeInstancesForDay(now, runNowOnly);
                if (allRuns.Length > 0)
                {
                    return allRuns[0].ScheduleTime;
                }
                now = now.AddDays(1);
            }
            return DateTime.MaxValue;
        }
        #endregion
        #region GetLastBackupTime
        public DateTime GetLastScheduledBackupTime()
        {
            DateTime from = DateTimeEx.Now;
            // Looks back at most 12 months. Runs are ascending, so the first one before now found
            // from the end of the list is the latest past run. Returns MinValue if there is none.
            while (from > DateTimeEx.Now.AddMonths(-12))
            {
                RuntimeInstance[] allRuns = GetRuntimeInstancesForDay(from, false);
                if (allRuns.Length > 0)
                {
                    for (int i = allRuns.GetUpperBound(0); i >= 0; i--)
                    {
                        if (allRuns[i].ScheduleTime < DateTimeEx.Now)
                        {
                            return allRuns[i].ScheduleTime;
                        }
                    }
                }
                from = from.AddDays(-1);
            }
            return DateTime.MinValue;
        }
        #endregion
        #region GetNextBackupTime
        public DateTime GetNextBackupTime(bool runNowOnly)
        {
            // Only the next 24 hours from now are considered. Returns MaxValue when nothing is
            // scheduled in that window.
            DateTime from = DateTimeEx.Now;
            RuntimeInstance[] allRuns = GetRuntimeInstancesForDay(from, runNowOnly);
            DateTime nextTime = DateTime.MaxValue;
            foreach (RuntimeInstance runtimeInstance in allRuns)
            {
                if (runtimeInstance.ScheduleTime < nextTime)
                {
                    nextTime = runtimeInstance.ScheduleTime;
                }
            }
            return nextTime;
        }
        #endregion

        #region GetRuntimeInstancesForDay

		/// <summary>
		/// Returns an array of RuntimeInstances for every scheduled and runnow 
		/// time for the day passed.
		/// The times are absolute times no granularity finer than minute applies to the startup code.
		/// </summary>
		/// <param name="day"></param>
		/// <param name="runNowOnly"></param>
		/// <returns></returns>
		public RuntimeInstance[] GetRuntimeInstancesForDay(DateTime day, bool runNowOnly)
		{
			return riListToArray(GetRuntimeInstancesForDay_Internal(day, runNowOnly));
		}

		/// <summary>
		/// Returns an array of RuntimeInstances for every scheduled and manually scheduled
		/// time for the day passed, either from standard frequency definitions or from overrides. 
		/// The times are absolute times no granularity finer than minute applies to the startup code.
		/// </summary>
		/// <param name="day"></param>
		/// <param name="includeDefaultSchedule"></param>
		/// <param name="includeDisables"></param>
		/// <param name="includeManualSchedule"></param>
		/// <returns></returns>
		public RuntimeInstance[] GetRuntimeInstancesForDay(DateTime day, bool includeDefaultSchedule, bool includeDisables, bool includeManualSchedule)
		{
			return riListToArray(GetRuntimeInstancesForDay_Internal(day, includeDefaultSchedule, includeDisables, includeManualSchedule));
		}

		/// <summary>
		/// Shortcut conversion from list to array
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		private RuntimeInstance[] riListToArray(SortedList list)
        {
            // SortedList values come out ordered by their DateTime keys, so the array is in
            // ascending time order. Callers rely on index 0 being the earliest run.
            RuntimeInstance[] runtimeInstances = (RuntimeInstance[])new ArrayList(list.Values).ToArray(typeof(RuntimeInstance));

			// Only a DailyBackupScheme has a logical day start; every other scheme uses midnight.
			TimeSpan logicalDayStart = this is DailyBackupScheme ? ((DailyBackupScheme)this).LogicalDayStart : default(TimeSpan);
			RuntimeInstance.UpdateIntraDayInfo(runtimeInstances, logicalDayStart);

            return runtimeInstances;
        }

		private SortedList GetRuntimeInstancesForDay_Internal(DateTime day, bool runNowOnly)
		{
			// A run-now-only query drops the regular schedules but still applies disables and
			// manual runs.
			return GetRuntimeInstancesForDay_Internal(day, !runNowOnly, true, true);
		}

		private SortedList GetRuntimeInstancesForDay_Internal(DateTime day, bool includeDefaultSchedule, bool includeDisables, bool includeManualSchedule)
		{
			ArrayList disableOverrides = new ArrayList();
			SortedList runtimeInstances = new SortedList();
			foreach (ManualOverride manualOverride in ManualOverrideCollection)
			{
				if (manualOverride is ScheduleOverride && includeManualSchedule)
					{
					ScheduleOverride scheduleOverride = (ScheduleOverride)manualOverride;
					AddToRuntimeListForDay(day, runtimeInstances, scheduleOverride.ScheduleInstance,
						disableOverrides, scheduleOverride.RuntimeInstanceDateTime, true);
				}
				if (manualOverride is DisableOverride && includeDisables)
				{
					disableOverrides.Add(manualOverride);
				}
			}


			// Default schedules are added after the whole override collection has been read, so
			// every collected disable applies to them and manual runs already occupy their keys.
			if (includeDefaultSchedule)
			{
				foreach (ScheduleInstance scheduleInstance in ScheduleInstanceCollection)
				{
					AddToRuntimeListForDay(day, runtimeInstances, scheduleInstance, disableOverrides, DateTime.MinValue, false);
				}
			}
			return runtimeInstances;
		}

        public DisableOverride[] GetDisableOverridesForDay(DateTime day)
        {
            ArrayList disableOverrides = new ArrayList();

			TimeInterval rangeToCheck;
			TimeInterval tomorrowsRange;
			// A midnight day means the whole calendar day. Any other time means the 24 hours from
			// that time, split across two dates. For example, 06:00 checks today from 06:00 to
			// past the day's end and tomorrow from before its start to 06:00.
			if (day.TimeOfDay == TimeSpan.Zero)
			{
				rangeToCheck = new TimeInterval(TimeInterval.DayStart,TimeInterval.DayEnd);
				tomorrowsRange = null;
			}
			else
			{
				rangeToCheck = new TimeInterval(day.TimeOfDay, TimeInterval.AfterDayEnd);
				tomorrowsRange = new TimeInterval(TimeInterval.BeforeDayStart,day.TimeOfDay);
			}

            foreach (ManualOverride manualOverrideSource in ManualOverrideCollection)
            {
                if (manualOverrideSource is DisableOverride)
                {
                    DisableOverride disableOverrideSource = (DisableOverride)manualOverrideSource;
                    bool overlaps = false;
					TimeInterval[] rangesThisDay = disableOverrideSource.Period.GetTimeIntervals(day.Date);
					foreach (TimeInterval oneOfThemThisDay in rangesThisDay)
					{
						if (rangeToCheck.Overlaps(oneOfThemThisDay))
						{ 
							overlaps = true;
							break;
						}
					}
					// Tomorrow's intervals are only needed when today gave no overlap and the
					// window spills past midnight.
					if (tomorrowsRange != null && !overlaps)
					{
						rangesThisDay = disableOverrideSource.Period.GetTimeIntervals(day.Date.AddDays(1));
						foreach (TimeInterval oneOfThemThisDay in rangesThisDay)
						{
							if (tomorrowsRange.Overlaps(oneOfThemThisDay))
							{
								overlaps = true;
								break;
							}
						}
					}
					if (overlaps)
                    {
                        disableOverrides.Add(manualOverrideSource);
                    }
                }
            }

            return (DisableOverride[])disableOverrides.ToArray(typeof(DisableOverride));
        }

		/// <summary>
		/// Regardless of the setting for logical day, get the disables for the calendar day
		/// </summary>
		/// <param name="day"></param>
		/// <returns></returns>
		public virtual DisableOverride[] GetDisableOverridesForLogicalDay(DateTime day)
		{
			// The time of day is dropped, so the query always covers the calendar day from
			// midnight.
			day = day.Date;
			return GetDisableOverridesForDay(day);
		}

		/// <summary>
		/// Regardless of the setting for logical day, get the runtime instances for the calendar day
		/// </summary>
		/// <param name="day"></param>
		/// <returns></returns>
		public virtual RuntimeInstance[] GetRuntimeInstancesForLogicalDay(DateTime day)
		{
			// The time of day is dropped, and the regular schedule is included because runNowOnly
			// is false.
			day = day.Date;
			return GetRuntimeInstancesForDay(day, false);
		}

		/// <summary>
		/// Regardless of the setting for logical day, get the runtime instances for the calendar day
		/// </summary>
		/// <param name="day"></param>
		/// <returns></returns>
		public virtual RuntimeInstance[] GetRuntimeInstancesForLogicalDay(DateTime day, bool includeDefaultSchedule, bool includeDisables, bool includeManualSchedule)
		{
			day = day.Date;
			return GetRuntimeInstancesForDay(day, includeDefaultSchedule, includeDisables, includeManualSchedule);
		}

		private void AddToRuntimeListForDay(DateTime startDateAndTime, SortedList list, ScheduleInstance instance, ArrayList disableOverrides, DateTime runtimeInstanceDateTime, bool isManualRun)
		{
			DateTime[] occurrenceDateTimes = GetSpecificTimesFor24HrsFrom(instance, startDateAndTime);
			foreach (DateTime date in occurrenceDateTimes)
			{
				CheckAndAddSpecificDateAndTime(date, list, instance, disableOverrides, runtimeInstanceDateTime, isManualRun);
			}
		}

		public virtual DateTime[] GetSpecificTimesFor24HrsFrom(ScheduleInstance instance, DateTime startDateAndTime)
		{
			DateTime dateAndTime = startDateAndTime;
			DateTime endOfPeriod;
			try
			{
				endOfPeriod = startDateAndTime.AddDays(1);
			}
			catch(ArgumentOutOfRangeException)
			{
				// Should never happen, it is to catch corrupt date records in incredibly difficult situations
				return new DateTime[] {};
			}
			// Cannot use an ArrayList here because it will not allow the values to be reordered
			// when dependencies jig an itemm at the final stage. Use a List or use SortedList
			// we chose Lists
			List<DateTime> times = new List<DateTime>();
			// Walks the occurrences from startDateAndTime up to, but not including, the same time
			// one day later. For example, a start of 14:30 covers 14:30 today to 14:29:59
			// tomorrow.
			do
			{
				// The start time itself is tested before any GetNextTime step. The lower bound
				// drops times before the start once the walk moves to the following date.
				if (dateAndTime >= startDateAndTime && instance.Occurrence.IsValidTime(dateAndTime.Date, dateAndTime.TimeOfDay))
					times.Add(dateAndTime);

				TimeSpan nextInstance = instance.Occurrence.GetNextTime(dateAndTime.Date, dateAndTime.TimeOfDay);

				try
				{
					// TimeSpan.MinValue means there are no more occurrences on this date. Jumping
					// to the next midnight makes the loop always advance, so it cannot spin on one
					// date.
					if (nextInstance != TimeSpan.MinValue)
					{
						dateAndTime = DateTimeEx.SafeSetTime(dateAndTime.Date, nextInstance, TimeSetHandling.EnsureValidTimeStep);
					}
					else
					{
						// Max reached, we must add at least one day to continue or exit
						dateAndTime = dateAndTime.Date.AddDays(1); ;
					}
				}
				catch(ArgumentOutOfRangeException)
				{
					// Should never happen, it is to catch corrupt date records in incredibly difficult situations
					break;
				}
			}
			while (dateAndTime < endOfPeriod);
			return times.ToArray();
		}
        
        /// <summary>
		/// Adds a runtime instance for the given time unless one is already present
		/// or a disable override covers that time.
		/// </summary>
		/// <param name="dateTimeToCheck"></param>
		/// <param name="list"></param>
		/// <param name="instance"></param>
		/// <param name="disableOverrides"></param>
        /// <param name="runtimeInstanceDateTime"></param>
        /// <param name="isManualRun"></param>
        private static void CheckAndAddSpecificDateAndTime(DateTime dateTimeToCheck, SortedList list, ScheduleInstance instance, ArrayList disableOverrides, DateTime runtimeInstanceDateTime, bool isManualRun)
        {
            // The key is the occurrence time and the first entry wins. Manual schedule overrides
            // are added before the default schedules, so a manual run at the same minute replaces
            // the regular run.
            if (list.ContainsKey(dateTimeToCheck))
            {
                // Our schedule took precedence and so we already have this item
                return;
            }
            bool overrideOverridden = true;
            // Any disable period that contains the time suppresses the run entirely.
            foreach (DisableOverride disableOverride in disableOverrides)
            {
                if (disableOverride.Period.ContainsDateTime(dateTimeToCheck))
                {
                    overrideOverridden = false;
                    break;
                }
            }
            if (!overrideOverridden)
            {
                return;
            }
            RuntimeInstance runtimeInstance = RuntimeInstance.CreateFromScheduleInstance(instance);
            // MinValue marks a regular run, which is scheduled at its occurrence time. A manual
            // run keeps its own requested time as ScheduleTime, while StartTime and the list key
            // always use the occurrence time.
            if (runtimeInstanceDateTime == DateTime.MinValue)
            {
                runtimeInstance.ScheduleTime = dateTimeToCheck;
            }
            else
            {
                runtimeInstance.ScheduleTime = runtimeInstanceDateTime;
            }
            if (isManualRun)
            {
                runtimeInstance.SetIsManualRun();
            }
            runtimeInstance.StartTime = dateTimeToCheck;
            list.Add(dateTimeToCheck, runtimeInstance);
        }
        #endregion
        #region GetRuntimeInstanceForDateTime

		/// <summary>
		/// Gets the runtime instance for the exact date time passed. There is no need
		/// to check the passed time is on granularity boundaries (e.g. for hourly runs
		/// every half hour is not permissible) but the minute should be within the ranges
		/// involved.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="runNowOnly"></param>
		/// <returns></returns>
        public RuntimeInstance GetRuntimeInstanceForDateTime(DateTime dateTime, bool runNowOnly)
        {
            // The window starts at midnight of the given date, so the match only succeeds when
            // dateTime equals an occurrence key exactly, including seconds.
            SortedList runtimeInstances = GetRuntimeInstancesForDay_Internal(dateTime.Date, runNowOnly);
            riListToArray(runtimeInstances);
            if (runtimeInstances.ContainsKey(dateTime))
            {
                return (RuntimeInstance)runtimeInstances[dateTime];
            }
            return null;
        }

        #endregion

        #region RunNow
		public virtual bool RunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool allowSkipScheduldBackup, bool runPastBackupIfNoShowUI)
		{
			// A declined or failed configuration, or a null configuration, means nothing is
			// committed and false is returned.
			if (!ConfigureRunNow(showUI, out runNowConfiguration, allowSkipScheduldBackup, runPastBackupIfNoShowUI))
				return false;
			if (runNowConfiguration == null)
			{
				return false;
			}

			return runNowConfiguration.CommitConfiguration(this);

		}

		/// <summary>
		/// Configures a manual run. Two out conditions make this a useful call. 1) You want to pass true for
		/// UI but you only want really to run without UI if nothing needs to be changed - just pass
		/// false for UI and check the return value. After ironing out any decision making you can 
		/// reissue the call with true for UI knowing that all necessary decisions will have
		/// been made and no dialog will be shown. Error conditions will mean it returns false even
		/// without user interaction.
		/// 2) If you want to find out what decisions would be made without commiting any of them then
		/// set return value to false and you can examine propertyGridConfiguration for the details
		/// of whatweould happen on commit.
		/// </summary>
		/// <param name="showUI"></param>
		/// <param name="runNowConfiguration"></param>
		/// <returns></returns>
		public virtual bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool runPastBackupIfNoShowUI)
		{
			// This overload always allows skipping the scheduled backup.
			return ConfigureRunNow(showUI, out runNowConfiguration, true, runPastBackupIfNoShowUI);
		}

		/// <summary>
		/// Configures a manual run. Two out conditions make this a useful call. 1) You want to pass true for
		/// UI but you only want really to run without UI if nothing needs to be changed - just pass
		/// false for UI and check the return value. After ironing out any decision making you can 
		/// reissue the call with true for UI knowing that all necessary decisions will have
		/// been made and no dialog will be shown. Error conditions will mean it returns false even
		/// without user interaction.
		/// 2) If you want to find out what decisions would be made without commiting any of them then
		/// set return value to false and you can examine propertyGridConfiguration for the details
		/// of whatweould happen on commit.
		/// </summary>
		/// <param name="showUI"></param>
		/// <param name="runNowConfiguration"></param>
		/// <returns></returns>
		public abstract bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool allowSkipScheduledBackup, bool runPastBackupIfNoShowUI);
		#endregion

		public override int CurrentSettingsVersion
		{
			get
			{
				// Settings format version, kept separate from versionNumber, which only tracks
				// whether the default schedule has been created.
				return(4);
			}
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			// Data saved before this field existed loads with versionNumber 0. Such a scheme gets
			// its default schedule created once, then is marked as initialVersion so it is not
			// done again.
			if (versionNumber < initialVersion)
			{
				CreateDefaultSchedule();
				versionNumber = initialVersion;
			}
		}

        #region Test Restore Job

        /// <summary>
        /// Kept only in memory and not stored with the scheme's settings.
        /// </summary>
        [NonSetting]
        private bool _isTestRestoreJob = false;
        public bool IsTestRestoreJob
        {
            get { return _isTestRestoreJob; }
            set { _isTestRestoreJob = value; }
        }

        #endregion

        #region IExecutionDictionaryConsumer Members

        /// <summary>
        /// Subscribers are not serialized, so handlers must be attached again after a scheme is
        /// loaded.
        /// </summary>
        [field: NonSerialized]
        public event ExecutionDictionaryTranslateRequestedEventHandler TranslateRequested;

        readonly protected string STR_THISSHOULDNOTBEUSED = "THIS SHOULD NOT BE USED";

        protected string RequestTranslate(string textToTranslate, params string[] ignoreKeys)
        {
            ExecutionDictionaryTranslateRequestedEventArgs ea = new ExecutionDictionaryTranslateRequestedEventArgs(textToTranslate, ignoreKeys);
            EventsHelper.UnsafeFire(TranslateRequested, this, ea);
            return ea.TranslatedText;
        }


        #endregion

        /// <summary>
        /// Fix a dis-allowed allow customize scheme option by making the scheme issue some configuration
        /// to make it a happier scheme for customization
        /// </summary>
        public virtual bool AllowCustomizeSchemeDetails
        {
            get { return true; }
        }

        /// <summary>
        /// Fix a required customization option by the scheme executing config if customization 
        /// is not supported for it (ONEMTM)
        /// </summary>
        public abstract bool AllowCustomiseBackupPath
        {
            get;
        }
	}

    #region ManualOverride

    /// <summary>
    /// Description of a user request to add a one-off backup event or to 
    /// disable backups during a specified period.
    /// </summary>
	[Serializable]
	[ClassSetting(ClassSectionType.All)]
	abstract public class ManualOverride : SettingsBase
	{
		public ManualOverride()
			: base()
		{
		}

        /// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public ManualOverride(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
		}
		/// <summary>
		/// Human readable description which is set by web UI from the web service, normally.
		/// </summary>
		[Setting]
		public string Description = string.Empty;

		/// <summary>
		/// Notes entered by the user
		/// </summary>
		[Setting]
		public string Notes = string.Empty;
	}
    #endregion
}
