/*
 * Builds a default schedule of exactly one entry that covers every ticked backup day and time,
 * using the engine's default backup method and mode, and lets subclasses adjust that entry before
 * it is stored. The directory-related properties are fixed. Hard links read false, the backup
 * directory reads empty and mirror mode reads true; assigning either of the first two throws.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using WelmeVio.Scheduling;
using WelmeVio.BA.BackupSchemes.Controls;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.Globalization;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.BA.BackupEngines;
using WelmeVio.Settings;

namespace WelmeVio.BA.BackupSchemes
{ 
    [Serializable]

    [ClassSetting (ClassSectionType.Independent)]
    public abstract class GenericMirrorForDirectory : DailyBackupScheme, IDirectoryBasedScheme
    {

        [LocalizedSetting]
        private static string lsMirrorBackupInstanceLabel = "Mirror";
        [LocalizedSetting]
        private static string lsName = "Mirror (1:1 copy)";
        [LocalizedSetting]
        private static string lsDescription = "Simple daily mirror backup";
        [LocalizedSetting]
        private static string lsRecommendedFor ="Simple synchronization of data";
        
        protected abstract void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel);

        public GenericMirrorForDirectory (EngineCapabilities engineCapabilities) : base(engineCapabilities)
        {
        }

        static GenericMirrorForDirectory()
        {
            LocalizedSettings.Load (typeof (GenericMirrorForDirectory));
        }

        public GenericMirrorForDirectory (SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override ExpandableSettingControl[] UI_GetSchedulingControls()
        {
            return new ExpandableSettingControl[]
                       {
                           new DailyScheduleControl(schedule),
                       };
        }

		/// <summary>
		/// A single occurrence takes the whole BackupDays mask and BackupTimes at once, rather than
		/// one day per entry as in the full-plus-incrementals scheme, and is then shifted by
		/// CalculateDayShift.
		/// </summary>
		public override void CreateDefaultSchedule()
		{
		    ArrayList l = new ArrayList();
		    string mediumLabel = lsMirrorBackupInstanceLabel;
		    Occurrence o = new WeekBasedOccurrenceWithTime(this.schedule.BackupDays, this.schedule.BackupTimes);
		    o = new DayShiftOccurrence(o, this.CalculateDayShift());
		    // Uses index 0 and an empty string as the second label; method and mode come from
		    // engineCapabilities, so each engine's defaults decide them.
		    ScheduleInstance si = new ScheduleInstance(
                    ScheduleInstanceMajorType.OnceOff,
		            0,
		            mediumLabel,
		            string.Empty,
                    this.engineCapabilities.DefaultBackupMethod,
                    this.engineCapabilities.DefaultBackupMode,
                    FrequencyType.Daily,
                    true,
                    true,
                    o,
		            true,
                    ReportAction.SendStandaloneReport);
		    CustomiseScheduleInstance(si, mediumLabel);
		    l.Add(si);
		    // The list passed on holds only this entry, and the second argument is true here,
		    // where the full-plus-incrementals scheme passes false.
		    this.ScheduleInstanceCollection.UpdateList(l, true, this.AllowCustomiseBackupPath);
		}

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

        /// <summary>
        /// Reads always give false, and any assignment throws System.Exception.
        /// </summary>
        public bool UseHardLinks
        {
            get { return false; }
            set { throw new Exception ("Cannot set the UseHardLinks property on a mirror scheme."); }
        }

        /// <summary>
        /// Reads always give string.Empty, and any assignment throws System.Exception.
        /// </summary>
        public string BackupDirectory
        {
            get { return string.Empty; }
            set { throw new Exception ("Cannot set the BackupDirectory property on a mirror scheme."); }
        }

        public bool IsMirrorMode
        {
            get
            {
                return true;
            }
        }

    }

}
