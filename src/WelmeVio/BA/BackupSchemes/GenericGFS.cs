/*
 * Builds a grandfather-father-son rotation from the daily schedule and the archive-day settings:
 * one yearly instance, up to twelve monthly ones, up to five numbered weekly ones and a daily
 * instance for each ticked day other than the weekly archive day. CreateDefaultSchedule first
 * compares the yearly, monthly and weekly archive rules to find where two levels would fall on the
 * same day, and drops the lower level's instance there. Every occurrence uses the schedule's
 * backup times and is wrapped with the scheme's day shift. The archive settings are shared by
 * reference with the ArchiveOptionsControl returned for the UI, and subclasses adjust each
 * instance through CustomiseScheduleInstance before it is merged.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Windows.Forms;
using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Scheduling.Occurrences;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting( ClassSectionType.Source )]
    public abstract class GenericGFS : DailyBackupScheme
    {
        #region Constructors

        public GenericGFS( EngineCapabilities engineCapabilities )
            : base( engineCapabilities )
        {
            // All three levels are switched on, and SchOptArchiveDay then sets both the monthly
            // and yearly rules to WeekDayInMonth on Monday, with Monday as the weekly day.
            archivingDay = new SchOptArchiveDay( true, true, true );
        }

        static GenericGFS()
        {
            LocalizedSettings.Load( typeof( GenericGFS ) );
        }

        /// <summary>
        /// Called for each new instance before UpdateList, which overwrites some of its values when
        /// an older instance has the same ids.
        /// </summary>
        protected abstract void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel );

        public GenericGFS( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }

        #endregion

        #region Settings

        [Setting]
        protected SchOptArchiveDay archivingDay;

        /// <summary>
        /// Setting a new object here is not seen by an ArchiveOptionsControl already built on the
        /// old one.
        /// </summary>
        public SchOptArchiveDay ArchivingDay
        {
            get
            {
                return archivingDay;
            }
            set
            {
                archivingDay = value;
            }
        }

        #endregion

        #region Schedule methods

        public override void CreateDefaultSchedule()
        {
            ArrayList arr = new ArrayList();

            // The contention and need flags start true and are only cleared below when two levels
            // land on the same day; archivingYearWithMonth is reassigned in each switch.
            bool archivingYearWithMonth = true;
            bool[] overrideDaysOfWeek = null;
            bool yearlyNeedsArchive = true;
            bool monthlyNeedsArchive = true;
            bool weeklyHasDayContention = true;
            bool monthlyHasDayContention = true;

            // Overlap only arises when the yearly and monthly rules use the same ArchiveDay
            // method; && binds tighter than ||, so each test reads "LastDayMonth, or
            // WeekDayInMonth with the same weekday".
            if ( archivingDay.Yearly.ArchiveDay == archivingDay.Monthly.ArchiveDay )
            {
                if ( archivingDay.Yearly.ArchiveDay == ArchiveDayEnum.LastDayMonth ||
                    archivingDay.Yearly.ArchiveDay == ArchiveDayEnum.WeekDayInMonth && archivingDay.Yearly.ArchiveDayOfWeek == archivingDay.Monthly.ArchiveDayOfWeek )
                {
                    // The yearly instance takes January for these rules, so January's monthly
                    // instance is left out by the month loop below.
                    yearlyNeedsArchive = false;
                }
                if ( archivingDay.Yearly.ArchiveDay == ArchiveDayEnum.LastWeekDayMonth ||
                    archivingDay.Yearly.ArchiveDay == ArchiveDayEnum.WeekEndInMonth && archivingDay.Yearly.ArchiveDayOfWeek == archivingDay.Monthly.ArchiveDayOfWeek )
                {
                    // For these rules the yearly instance takes December, so December's monthly
                    // instance is dropped instead.
                    monthlyNeedsArchive = false;
                }
            }

            // Exactly one month is set below: January for LastDayMonth and WeekDayInMonth,
            // December for LastWeekDayMonth and WeekEndInMonth.
            bool[] monthsOfYear = new bool[12];

            switch ( archivingDay.Yearly.ArchiveDay )
            {
                case ArchiveDayEnum.LastDayMonth:
                    // The "last day" rules use every ticked backup day, while the weekday rules
                    // build an array with only the chosen weekday set.
                    overrideDaysOfWeek = schedule.BackupDays;
                    archivingYearWithMonth = true;
                    monthsOfYear[0] = true;
                    break;
                case ArchiveDayEnum.WeekDayInMonth:
                    overrideDaysOfWeek = new bool[7];
                    overrideDaysOfWeek[(int)archivingDay.Yearly.ArchiveDayOfWeek] = true;
                    archivingYearWithMonth = true;
                    monthsOfYear[0] = true;
                    break;
                case ArchiveDayEnum.LastWeekDayMonth:
                    overrideDaysOfWeek = schedule.BackupDays;
                    archivingYearWithMonth = false;
                    monthsOfYear[11] = true;
                    break;
                case ArchiveDayEnum.WeekEndInMonth:
                    overrideDaysOfWeek = new bool[7];
                    overrideDaysOfWeek[(int)archivingDay.Yearly.ArchiveDayOfWeek] = true;
                    archivingYearWithMonth = false;
                    monthsOfYear[11] = true;
                    break;
            }

            string lsYearLabel = DateTimeWords.Year;
            Occurrence o = new ArchiveMonthOccurrenceWithTime( overrideDaysOfWeek, monthsOfYear, archivingYearWithMonth, schedule.BackupTimes );
            o = new DayShiftOccurrence( o, this.CalculateDayShift() );
            // The yearly instance is always added, even when a monthly instance was dropped for
            // sharing its day.
            ScheduleInstance y = new ScheduleInstance( ScheduleInstanceMajorType.YearStandalone, 0, lsYearLabel, lsYearLabel,
                              this.engineCapabilities.DefaultBackupMethod,
                              this.engineCapabilities.DefaultBackupMode,
                              FrequencyType.Yearly,
                              true,
                              true,
                              o,
                              true,
                              ReportAction.SendStandaloneReport );
            this.CustomiseScheduleInstance( y, lsYearLabel );
            arr.Add( y );

            // overrideDaysOfWeek and archivingYearWithMonth are reused for the months, so the
            // yearly instance must be built before this switch changes them.
            switch ( archivingDay.Monthly.ArchiveDay )
            {
                case ArchiveDayEnum.LastDayMonth:
                    overrideDaysOfWeek = schedule.BackupDays;
                    archivingYearWithMonth = true;
                    break;
                case ArchiveDayEnum.WeekDayInMonth:
                    overrideDaysOfWeek = ScheduleGenerator.SingleDay( archivingDay.Monthly.ArchiveDayOfWeek );
                    archivingYearWithMonth = true;
                    // The monthly archive falls on the weekly archive weekday, so the first
                    // numbered week is dropped from the weekly loop.
                    if ( archivingDay.Monthly.ArchiveDayOfWeek == archivingDay.WeeklyArchiveDayOfWeek )
                    {
                        weeklyHasDayContention = false;
                    }
                    break;
                case ArchiveDayEnum.LastWeekDayMonth:
                    overrideDaysOfWeek = schedule.BackupDays;
                    archivingYearWithMonth = false;
                    break;
                case ArchiveDayEnum.WeekEndInMonth:
                    overrideDaysOfWeek = ScheduleGenerator.SingleDay( archivingDay.Monthly.ArchiveDayOfWeek );
                    archivingYearWithMonth = false;
                    // Here the clash is at the end of the month, so the fifth numbered week is
                    // dropped instead.
                    if ( archivingDay.Monthly.ArchiveDayOfWeek == archivingDay.WeeklyArchiveDayOfWeek )
                    {
                        monthlyHasDayContention = false;
                    }
                    break;
            }

            // With the defaults, both rules are WeekDayInMonth on Monday, so yearlyNeedsArchive is
            // false and the loop runs i = 1 to 11, giving eleven monthly instances, February to
            // December, with minor ids 1 to 11.
            for ( int i = ( yearlyNeedsArchive ? 0 : 1 ); i < ( monthlyNeedsArchive ? 12 : 11 ); i++ )
            {
                string lsName = MonthsOfYear.Long.Get( i );

                bool[] months = new bool[12];
                months[i] = true;
                Occurrence o2 = new ArchiveMonthOccurrenceWithTime( overrideDaysOfWeek, months, archivingYearWithMonth, schedule.BackupTimes );
                o2 = new DayShiftOccurrence( o2, this.CalculateDayShift() );
                ScheduleInstance m = new ScheduleInstance( ScheduleInstanceMajorType.MonthOfYear, i, lsName, lsName,
                                  this.engineCapabilities.DefaultBackupMethod,
                                  this.engineCapabilities.DefaultBackupMode,
                                  FrequencyType.Monthly,
                                  true,
                                  true,
                                  o2,
                                  true,
                                  ReportAction.SendStandaloneReport );
                this.CustomiseScheduleInstance( m, lsName );
                arr.Add( m );
            }

            // Every weekly instance uses the single weekly archive weekday, whether or not that
            // day is ticked in BackupDays.
            overrideDaysOfWeek = ScheduleGenerator.SingleDay( archivingDay.WeeklyArchiveDayOfWeek );
            // With the defaults the monthly day matches the weekly Monday, so i runs 1 to 4:
            // labels WeekN(2) to WeekN(5) with minor ids 1 to 4; a matching WeekEndInMonth monthly
            // rule would instead stop before i = 4.
            for ( int i = ( weeklyHasDayContention ? 0 : 1 ); i < ( monthlyHasDayContention ? 5 : 4 ); i++ )
            {
                string lsName = DateTimeWords.WeekN( i + 1 );

                bool[] weeksInMonth = new bool[5];
                weeksInMonth[i] = true;
                Occurrence o2 = new WeekBasedDaysInMonthOccurrenceWithTime( overrideDaysOfWeek, weeksInMonth, schedule.BackupTimes );
                o2 = new DayShiftOccurrence( o2, this.CalculateDayShift() );
                ScheduleInstance w = new ScheduleInstance( ScheduleInstanceMajorType.WeekNumbered, i, lsName, lsName,
                                  this.engineCapabilities.DefaultBackupMethod,
                                  this.engineCapabilities.DefaultBackupMode,
                                  FrequencyType.Weekly,
                                  true,
                                  true,
                                  o2,
                                  true,
                                  ReportAction.SendStandaloneReport );
                this.CustomiseScheduleInstance( w, lsName );
                arr.Add( w );
            }

            for ( int i = 0; i < 7; i++ )
            {
                // The daily loop skips the weekly archive day because the numbered weekly
                // instances cover it; i is compared with (int)DayOfWeek, so index 0 is Sunday.
                if ( schedule.BackupDays[i] && (int)archivingDay.WeeklyArchiveDayOfWeek != i )
                {
                    string lsName = DaysOfWeek.Long.Get( i );

                    bool[] daysOfWeek = ScheduleGenerator.SingleDay( i );
                    Occurrence o2 = new WeekBasedOccurrenceWithTime( daysOfWeek, schedule.BackupTimes );
                    o2 = new DayShiftOccurrence( o2, this.CalculateDayShift() );
                    ScheduleInstance d = new ScheduleInstance( ScheduleInstanceMajorType.DayOfWeek, i, lsName, lsName,
                                      this.engineCapabilities.DefaultBackupMethod,
                                      this.engineCapabilities.DefaultBackupMode,
                                      FrequencyType.Daily,
                                      true,
                                      true,
                                      o2,
                                      true,
                                      ReportAction.SendStandaloneReport );
                    this.CustomiseScheduleInstance( d, lsName );
                    arr.Add( d );
                }
            }
            // Each group uses its own major type with its loop index as minor id, and UpdateList
            // matches on those ids, so an instance keeps its earlier medium settings, method and
            // mode only while its slot survives the rebuild.
            this.ScheduleInstanceCollection.UpdateList( arr, true, AllowCustomiseBackupPath );
        }

        #endregion

        #region Scheduling method

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            // Both controls edit the same objects CreateDefaultSchedule reads, so a rebuild after
            // saving picks up their changes.
            return new ExpandableSettingControl[]{
                    new DailyScheduleControl( base.schedule ),
                    new ArchiveOptionsControl( archivingDay ) };
        }

        #endregion

        #region Properties

        [LocalizedSetting]
        private static String lsName = "Grandfather-father-son";
        [LocalizedSetting]
        private static String lsDescription = "Full daily backups with yearly, quarterly, monthly, and weekly archiving";
        [LocalizedSetting]
        private static String lsRecommendedFor = "Professional organizations who require many archives";

        public override string UI_RecommendedFor
        {
            get
            {
                return lsRecommendedFor;
            }
        }

        public override string UI_Name
        {
            get
            {
                return lsName;
            }
        }

        public override string UI_BriefDescription
        {
            get
            {
                return lsDescription;
            }
        }

        #endregion

    }
}
