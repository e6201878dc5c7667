using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupJobs;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.Windows;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.Core;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.Encryption;

namespace WelmeVio.BA.BackupSchemes
{
    /// <summary>
    /// A manual run request: the time to run and the overrides to add to a scheme's override
    /// collection.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class RunNowConfiguration : SettingsBase
    {
        [Setting]
        private ManualOverrideCollection overridesToAdd;

        [Setting]
        private DateTime runNowTime;

        public ManualOverrideCollection OverridesToAdd
        {
            get
            {
                return overridesToAdd;
            }
        }

        public DateTime RunNowTime
        {
            get
            {
                return runNowTime;
            }
        }

        /// <summary>
        /// Null entries are dropped, so an override collection built here never holds nulls.
        /// </summary>
        public RunNowConfiguration(DateTime runNowTime, params ManualOverride[] overridesToAdd)
        {
            this.runNowTime = runNowTime;

            var overrideCollection = new ManualOverrideCollection();
            foreach (var o in overridesToAdd)
            {
                if (o != null)
                {
                    overrideCollection.Add(o);
                }
            }
            this.overridesToAdd = overrideCollection;
        }

        public RunNowConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Returns false and changes nothing if the job or its destination is null.
        /// </summary>
        public bool CommitConfiguration(BackupJob job)
        {
            if (job == null || job.Destination == null)
            {
                return false;
            }
            return CommitConfiguration(job.Destination.BackupScheme);
        }

        /// <summary>
        /// Appends the overrides, creating the scheme's collection first if it has none. Calling
        /// this twice adds the same overrides twice, since nothing checks for duplicates.
        /// </summary>
        public bool CommitConfiguration(BackupScheme scheme)
        {
            if (scheme == null)
            {
                return false;
            }

            if (scheme.ManualOverrideCollection == null)
            {
                scheme.ManualOverrideCollection = new ManualOverrideCollection(); 
            }
            foreach (var o in OverridesToAdd)
            {
                scheme.ManualOverrideCollection.Add(o);
            }

            return true;
        }
    }

    /// <summary>
    /// The ordered schedule instances of a scheme; a schedule rebuild replaces the whole list
    /// rather than editing it in place.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class ScheduleInstanceCollection : SettingsBase, ICollection, IEnumerable
    {
        [Setting]
        ArrayList instanceList;

        public ScheduleInstanceCollection()
            : base()
        {
            instanceList = new ArrayList();
        }

        /// <summary>
        /// Deserialization constructor; instanceList comes only from the stored settings.
        /// </summary>
        public ScheduleInstanceCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Index accessor allowing array-like access to the schedule instances
        /// </summary>
        public ScheduleInstance this[int index]
        {
            get
            {
                return (ScheduleInstance)instanceList[index];
            }
            set
            {
                instanceList[index] = value;
            }
        }

        /// <summary>
        /// Returns an array of schedule instances which must be prepared
        /// </summary>
        /// <returns>- an array of schedule instances which must be prepared</returns>
        public ScheduleInstance[] GetPreparableScheduleInstances()
        {
            // Keeps the order of the instance list.
            ArrayList toreturn = new ArrayList();
            foreach (ScheduleInstance instance in instanceList)
            {
                if (instance.MediumNeedsPreparation)
                {
                    toreturn.Add(instance);
                }
            }
            return (ScheduleInstance[])toreturn.ToArray(typeof(ScheduleInstance));
        }

        /// <summary>
        /// Adds a new ScheduleInstace to the end of the collection
        /// </summary>
        /// <param name="newInstance">- the new ScheduleInstance</param>
        public void AddScheduleInstance(ScheduleInstance newInstance)
        {
            instanceList.Add(newInstance);
        }

        /// <summary>
        /// Updates this ScheduleInstanceCollection with the new ArrayList of ScheduleInstances, copying as appropriate
        /// </summary>
        /// <param name="newList">- the new ArrayList of ScheduleInstances</param>
        /// <param name="copyPortableAttributes">Whether to copy current removable medium settings</param>
        public void UpdateList( ArrayList newList, bool copyPortableAttributes, bool copyBackupPath )
        {
            // For each new instance, user-edited values are copied from any old instance with the
            // same major and minor id. A new instance with no match keeps the defaults it was
            // built with.
            foreach ( ScheduleInstance instance in newList )
            {
                // try to find a match
                foreach ( ScheduleInstance source in instanceList )
                {
                    // Every matching source is applied in turn, so if old ids repeat, the last
                    // match wins.
                    if ( instance.MajorId == source.MajorId &&
                        instance.MinorId == source.MinorId )
                    {
                        if ( copyPortableAttributes )
                        {
                            // match found, copy CNM values across
                            instance.EjectAfterBackup = source.EjectAfterBackup;
                            instance.IsMediaChange = source.IsMediaChange;
                            instance.MediumNeedsPreparation = source.MediumNeedsPreparation;
                        }
                        // The path is copied only when both the new and the old path are
                        // non-empty; a new instance with an empty path stays empty.
                        if ( copyBackupPath && !string.IsNullOrEmpty( instance.BackupPath ) && !string.IsNullOrEmpty( source.BackupPath ) )
                        {
                            instance.BackupPath = source.BackupPath;
                        }
                        // Method, mode and linked medium are always copied from a match, whatever
                        // the flags say.
                        instance.Method = source.Method;
                        instance.Mode = source.Mode;
                        instance.LinkedGenericMedium = source.LinkedGenericMedium;
                    }
                }
            }
            // The caller's list object becomes the stored list itself, so later changes to that
            // ArrayList show up here.
            instanceList = newList;
        }

        /// <summary>
        /// Removes all ScheduleInstances from this collection
        /// </summary>
        public void PurgeList()
        {
            instanceList = new ArrayList();
        }

        public void CopyTo( Array array, int index )
        {
            instanceList.CopyTo( array, index );
        }

        /// <summary>
        /// The number of ScheduleInstances in this ScheduleInstanceCollection
        /// </summary>
        /// <returns>- the number of ScheduleImstances in this ScheduleInstanceCollection</returns>
        public int Count
        {
            get
            {
                return instanceList.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return instanceList.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return instanceList.SyncRoot;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return instanceList.GetEnumerator();
        }
    }

    /// <summary>
    /// A manual override tied to a specific schedule instance. DateTime.MinValue in
    /// RuntimeInstanceDateTime means no run time was given.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class ScheduleOverride : ManualOverride
    {
        [Setting]
        public ScheduleInstance ScheduleInstance;

        [Setting]
        public DateTime RuntimeInstanceDateTime = DateTime.MinValue;

        public ScheduleOverride()
        {
        }

        public ScheduleOverride( DateTime runtimeInstanceDateTime )
        {
            this.RuntimeInstanceDateTime = runtimeInstanceDateTime;
        }

        public ScheduleOverride( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }

    /// <summary>
    /// Settings panel for a scheme; saving it rebuilds the scheme's default schedule so the
    /// instances match the edited options.
    /// </summary>
    public class SchemeControlContainer : FlowSettingContainer
    {
        private BackupScheme scheme;

        public SchemeControlContainer( BackupScheme scheme )
            : base()
        {
            this.scheme = scheme;
            this.InitializeComponent();
        }

        public override void SaveMe()
        {
            // The controls save their values first, so the rebuild below reads the new settings.
            base.SaveMe();
            scheme.CreateDefaultSchedule();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SchemeControlContainer
            this.AllowAutoResize = true;
            this.Name = "SchemeControlContainer";
            this.ResumeLayout( false );

        }

    }

    /// <summary>
    /// This class stores archive day/date settings
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class SchOptArchiveDay : SettingsBase
    {
        #region Constructors

        /// <summary>
        /// Monthly and Yearly are created only when the matching flag is set, so with that flag
        /// false they stay null. The defaults are weekly archiving on Monday and the
        /// first-Monday-style WeekDayInMonth rule.
        /// </summary>
        public SchOptArchiveDay( bool hasWeekly, bool hasMonthly, bool hasYearly )
            : base()
        {
            HasWeekly = hasWeekly;
            HasMonthly = hasMonthly;
            HasYearly = hasYearly;

            WeeklyArchiveDayOfWeek = DayOfWeek.Monday;
            if ( hasMonthly )
            {
                Monthly = new SchOptIndividualArchiveDay();
                Monthly.ArchiveDay = ArchiveDayEnum.WeekDayInMonth;
                Monthly.ArchiveDayOfWeek = DayOfWeek.Monday;
            }
            if ( hasYearly )
            {
                Yearly = new SchOptIndividualArchiveDay();
                Yearly.ArchiveDay = ArchiveDayEnum.WeekDayInMonth;
                Yearly.ArchiveDayOfWeek = DayOfWeek.Monday;
            }
        }

        public SchOptArchiveDay( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        #endregion

        #region Archive dates

        /// <summary>
        /// A structure containing archiving details
        /// </summary>
        [Serializable]
        [ClassSetting(ClassSectionType.Source)]
        public class SchOptIndividualArchiveDay : SettingsBase
        {
            /// <summary>
            /// The method used to determine the day of the month
            /// </summary>
            [Setting]
            public ArchiveDayEnum ArchiveDay;

            /// <summary>
            /// The day of the week (to be combined with the above)
            /// </summary>
            [Setting]
            public DayOfWeek ArchiveDayOfWeek;

            #region Constructors

            public SchOptIndividualArchiveDay()
                : base()
            {
            }

            public SchOptIndividualArchiveDay( SerializationInfo info, StreamingContext context )
                : base( info, context )
            {
            }

            #endregion
        }

        /// <summary>
        /// Whether to archive weekly
        /// </summary>
        [Setting]
        public bool HasWeekly;

        /// <summary>
        /// The day of the week to archive on
        /// </summary>
        [Setting]
        public DayOfWeek WeeklyArchiveDayOfWeek;

        /// <summary>
        /// Whether to archive monthly
        /// </summary>
        [Setting]
        public bool HasMonthly;

        /// <summary>
        /// The day of the month to archive on, if this is a monthly op
        /// </summary>
        [Setting]
        public SchOptIndividualArchiveDay Monthly;

        /// <summary>
        /// Whether to archive yearly
        /// </summary>
        [Setting]
        public bool HasYearly;

        /// <summary>
        /// The day of the month to archive on, if this is a yearly op
        /// </summary>
        [Setting]
        public SchOptIndividualArchiveDay Yearly;

        #endregion
    }

    /// <summary>
    /// A structure containing N-week daily (and sometimes weekly) iteration details
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class SchOptNumWeeks : SettingsBase
    {
        /// <summary>
        /// The number of weeks for the complete cycle
        /// </summary>
        [Setting]
        public int NumWeeks;

        /// <summary>
        /// The start day and time of the cycle
        /// </summary>
        [Setting]
        public DateTime StartDateTime;

        /// <summary>
        /// Whether to perform weekly backups
        /// </summary>
        [Setting]
        public bool HasWeekly;

        /// <summary>
        /// The weekly day on which to back up
        /// </summary>
        [Setting]
        public DayOfWeek WeeklyDay;

        /// <summary>
        /// Defaults: a two-week cycle starting today, with the weekly day set to Monday.
        /// </summary>
        public SchOptNumWeeks( bool hasWeekly )
            : base()
        {
            NumWeeks = 2;
            StartDateTime = DateTimeEx.Today;
            HasWeekly = hasWeekly;
            WeeklyDay = DayOfWeek.Monday;
        }

        public SchOptNumWeeks( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }

    /// <summary>
    /// The days and times at which a daily scheme runs, plus day-shift and report collation
    /// options.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Source)]
    public class SchOptDailySchedule : SettingsBase
    {
        /// <summary>
        /// Defaults to the weekdays in ScheduleGenerator.WeekDays at 22:00.
        /// </summary>
        public SchOptDailySchedule()
            : base()
        {
            bool[] daysOfWeek = ScheduleGenerator.WeekDays;
            this.BackupDays = daysOfWeek;
            this.BackupTime = DEFAULT_BACKUP_TIME;
        }

        /// <summary>
        /// Copy constructor; the copy shares the source's backupDays array (see CopySettingsFrom).
        /// </summary>
        public SchOptDailySchedule( SchOptDailySchedule scheduleToCopy )
            : base()
        {
            this.CopySettingsFrom( scheduleToCopy );
        }

        public SchOptDailySchedule( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }

        [Setting]
        private bool intraDaySchedulingSupported;

        /// <summary>
        /// An array indicating whether the backup occurs on a given day
        /// </summary>
        [Setting]
        private bool[] backupDays;

        /// <summary>
        /// True when at least one day is selected; a null BackupDays makes this throw.
        /// </summary>
        public bool Scheduled
        {
            get
            {
                // BackupDays is indexed 0 to 6 in the same order as DayOfWeek, which is how the
                // schemes index it.
                return BackupDays.Where(i => i).Count() > 0;
            }
        }

        /// <summary>
        /// Readable/writeable BackupDays field
        /// </summary>
        public bool[] BackupDays
        {
            get
            {
                return backupDays;
            }
            set
            {
                backupDays = value;
            }
        }

        /// <summary>
        /// Legacy store of time of backup
        /// </summary>
        [ObsoleteSetting]
        private TimeSpan backupTime;

        /// <summary>
        /// On by default, so times before logicalDayStart count toward the previous day.
        /// </summary>
        [Setting]
        private bool shiftLogicalDayStart = true;

        /// <summary>
        /// Store of times of backups for the day
        /// </summary>
        [Setting]
        private SortedTimeSpans backupTimes;

        /// <summary>
        /// Indicates whether this scheme supports multiple backups in a day
        /// </summary>
        public bool IntraDaySchedulingSupported
        {
            get
            {
                return intraDaySchedulingSupported;
            }
            set
            {
                intraDaySchedulingSupported = value;
            }
        }

        /// <summary>
        /// Default backup time
        /// </summary>
        public static readonly TimeSpan DEFAULT_BACKUP_TIME = new TimeSpan( 22, 0, 0 );

        /// <summary>
        /// An array of default backup times
        /// </summary>
        public static readonly TimeSpan[] DEFAULT_BACKUP_TIMES = new TimeSpan[] { new TimeSpan( 6, 0, 0 ), new TimeSpan( 12, 0, 0 ), new TimeSpan( 18, 0, 0 ) };

        /// <summary>
        /// Day start time, not the backup time
        /// </summary>
        [StaticSetting]
        public static TimeSpan logicalDayStart = ScheduleGenerator.DefaultLogicalDayShift;

        /// <summary>
        /// Default backup time, settable setting-retaining property
        /// </summary>
        public virtual TimeSpan BackupTime
        {
            get
            {
                // SortedTimeSpans keeps the times sorted, so the first element is the earliest
                // time; with no times this returns midnight (zero).
                TimeSpan[] times = backupTimes.ToArray();
                if ( times.Length > 0 )
                {
                    return times[0];
                }
                return new TimeSpan();
            }
            set
            {
                // Setting a single time throws away any extra times of the day.
                backupTimes = new SortedTimeSpans( new TimeSpan[] { value } );
            }
        }

        /// <summary>
        /// Gets or sets the (possibly-multiple) backup times
        /// </summary>
        public virtual TimeSpan[] BackupTimes
        {
            get
            {
                return backupTimes.ToArray();
            }
            set
            {
                this.backupTimes = new SortedTimeSpans( value );
            }
        }

        /// <summary>
        /// Indicates whether the logical day start is shifted
        /// </summary>
        public virtual bool IsDayShifted
        {
            get
            {
                return shiftLogicalDayStart;
            }
            set
            {
                this.shiftLogicalDayStart = value;
            }
        }

        /// <summary>
        /// Indicates when the day starts
        /// </summary>
        public virtual TimeSpan DayStart
        {
            get
            {
                // With shifting off the day starts at midnight; otherwise it starts at the shared
                // logical start.
                if ( !shiftLogicalDayStart )
                {
                    return new TimeSpan();
                }
                return SchOptDailySchedule.logicalDayStart;
            }
        }

        /// <summary>
        /// The shifted day start
        /// </summary>
        public TimeSpan ShiftedDayStart
        {
            get
            {
                return SchOptDailySchedule.logicalDayStart;
            }
            set
            {
                SchOptDailySchedule.logicalDayStart = value;
            }
        }

        /// <summary>
        /// Indicates whether report collation is supported in the scheme
        /// </summary>
        [Setting]
        private bool reportCollationSupported;
        public bool ReportCollationSupported
        {
            get
            {
                return reportCollationSupported;
            }
            set
            {
                this.reportCollationSupported = value;
            }
        }

        /// <summary>
        /// Indicates whether report collation is enabled
        /// </summary>
        [Setting]
        private bool isReportCollationEnabled = true;
        public bool IsReportCollationEnabled
        {
            get
            {
                return isReportCollationEnabled;
            }
            set
            {
                this.isReportCollationEnabled = value;
            }
        }

        /// <summary>
        /// Copies all the settings from the specified schedule to this schedule
        /// </summary>
        public void CopySettingsFrom( SchOptDailySchedule scheduleToCopy, bool copyBackupTimes = true )
        {
            if ( copyBackupTimes )
            {
                this.BackupTimes = scheduleToCopy.BackupTimes;
            }
            this.IsDayShifted = scheduleToCopy.IsDayShifted;
            // The array is shared, not copied, so changing a day in one schedule also changes it
            // in the other.
            this.backupDays = scheduleToCopy.backupDays;
            this.ReportCollationSupported = scheduleToCopy.ReportCollationSupported;
            this.IsReportCollationEnabled = scheduleToCopy.IsReportCollationEnabled;
        }

        // Legacy datasets store a single backup time
        public override void OnDeserialization( object sender )
        {
            base.OnDeserialization( sender );
            // Older saved data holds only the single backupTime, so it is turned into a one-entry
            // time list.
            if ( backupTimes == null )
            {
                backupTimes = new SortedTimeSpans( new TimeSpan[] { backupTime } );
            }
        }

        /// <summary>
        /// Indicates whether a transaction falling at the specified time of day falls under the preceding day's logical day
        /// </summary>
        public bool RequiresDayShift( TimeSpan timeOfDay )
        {
            if ( !this.IsDayShifted )
            {
                return false;
            }
            // For example, with a 04:00 day start, a 02:00 run belongs to the previous day, while
            // 04:00 itself does not.
            return ( timeOfDay < this.ShiftedDayStart );
        }
    }
}
