/*
 * Builds an N-week daily rotation: every ticked weekday in each of NumWeeks weeks becomes its own
 * schedule instance, so each day of a cycle gets its own instance until the cycle repeats. The
 * cycle length and start date come from a SchOptNumWeeks object that CreateDefaultSchedule reads
 * and NumWeeksControl edits, alongside the shared daily schedule edited by DailyScheduleControl.
 * Subclasses customise each instance before the list is merged into the scheme's collection.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.Settings;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting( ClassSectionType.Source )]
    public abstract class GenericNWeekDaily : DailyBackupScheme
    {
        /// <summary>
        /// Formats instance labels from two arguments, the day name then the one-based week number.
        /// </summary>
        [LocalizedSettingVerification( 2 )]
        [LocalizedSetting] 
        private static String STR_01 = "{0} {1}";

        public GenericNWeekDaily( EngineCapabilities engineCapabilities )
            : base( engineCapabilities )
        {
            // Starts with a two-week cycle beginning today, with weekly backups off and Monday as
            // the weekly day.
            weekParams = new SchOptNumWeeks( false );
        }

        static GenericNWeekDaily()
        {
            // Runs once, before the type is first used, loading the class's static settings
            // through StaticSettings.
            StaticSettings.Load( typeof( GenericNWeekDaily ) );
        }

        [Setting]
        protected SchOptNumWeeks weekParams;

        protected abstract void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel );

        public SchOptNumWeeks WeeklyParameters
        {
            get
            {
                return weekParams;
            }
        }

        public GenericNWeekDaily( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }

        public override void CreateDefaultSchedule()
        {
            ArrayList arr = new ArrayList();
            // The instance count is NumWeeks times the number of ticked days, so two weeks with
            // five days give ten; a NumWeeks of zero or less leaves the list empty.
            for ( int i = 0; i < weekParams.NumWeeks; i++ )
            {
                for ( int j = 0; j < 7; j++ )
                {
                    if ( schedule.BackupDays[j] )
                    {
                        string lsName = string.Format( STR_01, DaysOfWeek.Long.Get( j ), i + 1 ).ToString();

                        bool[] daysOfWeek = ScheduleGenerator.SingleDay( j );
                        // Week index i selects which week of the NumWeeks cycle, counted from
                        // StartDateTime, this occurrence fires in.
                        Occurrence o = new WeekBasedCycleOccurrenceWithTime( daysOfWeek, weekParams.StartDateTime, weekParams.NumWeeks, i, schedule.BackupTimes );
                        o = new DayShiftOccurrence( o, this.CalculateDayShift() );

                        // Minor id i * 7 + j is unique for each week and day pair, and it does not
                        // depend on NumWeeks: week index 1, day 3 gives 10. Cutting NumWeeks from
                        // 3 to 2 drops ids 14 to 20 while ids 0 to 13 keep their earlier settings
                        // in UpdateList.
                        ScheduleInstance si = new ScheduleInstance( ScheduleInstanceMajorType.DayOfWeekNumbered,
                                    i * 7 + j,
                                    lsName,
                                    lsName,
                                    engineCapabilities.DefaultBackupMethod,
                                    engineCapabilities.DefaultBackupMode,
                                    FrequencyType.Daily,
                                    true,
                                    true,
                                    o,
                                    true,
                                    ReportAction.SendStandaloneReport );
                        this.CustomiseScheduleInstance( si, lsName );
                        arr.Add( si );
                    }
                }
            }
            // Old instances whose ids still appear pass their medium settings, method and mode to
            // the new ones before the new list replaces the old.
            this.ScheduleInstanceCollection.UpdateList( arr, true, AllowCustomiseBackupPath );
        }

        #region Sceduling method

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[]{
                new DailyScheduleControl( base.schedule ),
                new NumWeeksControl( weekParams )
            };
        }

        #endregion

        #region Properties

        [LocalizedSetting]
        private static String lsName = "N-week daily";
        [LocalizedSetting]
        private static String lsDescription = "Full daily backups, rotating every N weeks";
        [LocalizedSetting]
        private static String lsRecommendedFor = "Organizations who require many recent backups";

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
