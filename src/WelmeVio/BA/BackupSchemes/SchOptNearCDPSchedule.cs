namespace WelmeVio.BA.BackupSchemes
{
    using System;
    using System.Windows.Forms;

    using WelmeVio.Globalization;
    using System.Runtime.Serialization;
    using WelmeVio.Settings;

    /// <summary>
    /// A daily backup schedule with end time.
    /// </summary>
    [Serializable]
    [ClassSetting(ClassSectionType.Typed)]
    public class SchOptNearCDPSchedule : SchOptDailySchedule
    {
        /// <summary>
        /// The end of the window in which repeated backups run, starting at StartTime.
        /// </summary>
        [Setting]
        private TimeSpan endTime;

        /// <summary>
        /// The gap between backups inside the window; the default is 15 minutes.
        /// </summary>
        [Setting]
        private TimeSpan timeBetweenBackups;
        #region Properties (3)

        /// <summary>
        /// Gets or sets the start backup time.
        /// </summary>
        /// <value>The start time.</value>
        public TimeSpan StartTime
        {
            // The start time is stored in the base class's BackupTime, so both names always read
            // the same value.
            get { return this.BackupTime; }
            set { this.BackupTime = value; }
        }

        /// <summary>
        /// Gets or sets the end backup time.
        /// </summary>
        /// <value>The end time.</value>
        public TimeSpan EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }

        /// <summary>
        /// Gets or sets the time between backup.
        /// </summary>
        /// <value>The time between backup.</value>
        public TimeSpan TimeBetweenBackups
        {
            get { return this.timeBetweenBackups; }
            set { this.timeBetweenBackups = value; }
        }
        #endregion Properties

        public SchOptNearCDPSchedule()
        {
            StartTime = DayStart;
            // A zero end time, which is midnight, the same as DayStart.
            EndTime = new TimeSpan();
            TimeBetweenBackups = new TimeSpan(0, 15, 0);
        }

        /// <summary>
        /// Constructs an instance of this class from its serialized data.
        /// </summary>
        /// <param name="info">The object to fill with the data from serialisation.</param>
        /// <param name="context">The context from where the serialisation occured.</param>
        public SchOptNearCDPSchedule(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #region Properties (2)
        /// <summary>
        /// Backups in this schedule are never day shifted, whatever the base class does.
        /// </summary>
        public override bool IsDayShifted
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The day starts at midnight, so the default start time is 00:00.
        /// </summary>
        public override TimeSpan DayStart
        {
            get { return new TimeSpan(0, 0, 0); }
        }

        #endregion Properties
    }
}
