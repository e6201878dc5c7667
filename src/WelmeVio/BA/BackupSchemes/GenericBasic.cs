/*
 * Turns the scheme's daily schedule into a one-week rotation: each weekday ticked in the shared
 * SchOptDailySchedule becomes its own schedule instance that repeats weekly at the schedule's
 * backup times. CreateDefaultSchedule reads the same schedule object that UI_GetSchedulingControls
 * hands to its DailyScheduleControl, so edits made there take effect when the schedule is rebuilt.
 * Concrete subclasses supply CustomiseScheduleInstance to adjust each instance before it is merged
 * into the scheme's ScheduleInstanceCollection.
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
using WelmeVio.BA.BackupJobs;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.BackupSchemes
{
    [Serializable]
    [ClassSetting( ClassSectionType.Source )]
    public abstract class GenericBasic : DailyBackupScheme
    {
        public GenericBasic( EngineCapabilities engineCapabilities )
            : base( engineCapabilities )
        {
        }

        static GenericBasic()
        {
            // Runs once, before the type is first used, so the localized load for GenericBasic
            // happens before any UI_ property reads lsName, lsDescription or lsRecommendedFor.
            LocalizedSettings.Load( typeof( GenericBasic ) );
        }

        /// <summary>
        /// Called for each freshly built instance before UpdateList merges the list, so on an
        /// instance whose MajorId and MinorId match an existing one, UpdateList then overwrites
        /// Method, Mode, LinkedGenericMedium and the portable-medium values set here.
        /// </summary>
        protected abstract void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel );

        public GenericBasic( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
        }

        #region Schedule methods

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[] { new DailyScheduleControl( base.schedule ) };
        }

        public override void CreateDefaultSchedule()
        {
            ArrayList arr = new ArrayList();
            // Only ticked days produce an instance, and the day index doubles as the minor id;
            // with days 1 to 5 ticked the list holds five instances with minor ids 1 to 5.
            for ( int i = 0; i < 7; i++ )
            {
                if ( schedule.BackupDays[i] )
                {
                    string lsName = DaysOfWeek.Long.Get( i );

                    bool[] daysOfWeek = ScheduleGenerator.SingleDay( i );
                    Occurrence o = new WeekBasedOccurrenceWithTime( daysOfWeek, schedule.BackupTimes );
                    // Each instance gets its own wrapper, so the shift from CalculateDayShift
                    // applies to every day's occurrence.
                    o = new DayShiftOccurrence( o, this.CalculateDayShift() );

                    ScheduleInstance si = new ScheduleInstance( ScheduleInstanceMajorType.DayOfWeek,
                                i,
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
            // Rebuilt instances keep the medium settings, method, mode and linked medium of old
            // instances with the same ids, and days no longer ticked drop out because the new list
            // replaces the old one.
            this.ScheduleInstanceCollection.UpdateList( arr, true, AllowCustomiseBackupPath );
        }

        #endregion

        #region Properties

        [LocalizedSetting]
        private static String lsName = "Basic";
        [LocalizedSetting]
        private static String lsDescription = "Daily backups";
        [LocalizedSetting]
        private static String lsRecommendedFor = "Small organizations with basic requirements";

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
