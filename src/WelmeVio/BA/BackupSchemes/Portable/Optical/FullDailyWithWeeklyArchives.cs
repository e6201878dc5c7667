using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;

using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Portable.Optical.Controls;
using WelmeVio.BA.BackupSchemes.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.Optical
{
	/// <summary>
	/// Portable daily and weekly archives where normal weekly backups with weekly archives
	/// </summary>
	[Serializable]
	[Settings.ClassSetting(Settings.ClassSectionType.ApplicationAndUserSettings)]
	[Settings.SettingContext("Optical scheme: Full daily with weekly archives, used in the wizard and when editing a job", "JS_schd_select_optical_dailyweekly.jpg")]
	public class FullDailyWithWeeklyArchives : OpticalScheme, IOpticalScheme
	{
		#region properties
		/// <summary>Archives</summary>
		[Settings.Setting]
		protected SchOptArchiveDay archivingDay;

		#region localisation string
		[LocalizedSetting]
		static string lsName = "Daily backups with weekly archives";
		[LocalizedSetting]
		static string lsDescription = "Daily backups to rewritable media, with weekly backups to write-once media for archiving";
		[LocalizedSetting]
		static string lsRecommendedFor = "Smaller organizations who need an affordable scheme";
		#endregion localisation string
		#endregion properties
		#region constructors
		/// <summary>New</summary>
		public FullDailyWithWeeklyArchives(EngineCapabilities engineCapabilities) : base(engineCapabilities)	
		{
			// weekly archiving by default
			archivingDay = new SchOptArchiveDay(true, false, false);
		}

		/// <summary>Serialise/deserialise</summary>
		public FullDailyWithWeeklyArchives(SerializationInfo info, StreamingContext context) : base(info,context) {}

		static FullDailyWithWeeklyArchives()
		{
			LocalizedSettings.Load(typeof(FullDailyWithWeeklyArchives));
		}
		#endregion constructors
		#region methods
		#region implementations
		public override void CreateDefaultSchedule()
		{
			// create new list of schedule instances
			ArrayList siList = new ArrayList();

			// the weekly backup is on write-once media
			string siLabel = DateTimeWords.Week;
			// The weekly archive disc is labelled by date, so each week's write-once disc stays
			// distinct.
			string medium = "%FILE_DATE%";
			bool[] days = Scheduling.ScheduleGenerator.SingleDay(archivingDay.WeeklyArchiveDayOfWeek);
			Occurrence occurrence = new WeekBasedOccurrenceWithTime(days, schedule.BackupTimes);
			occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
			ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.WeekStandalone, 0, siLabel, this.backupFilename, BackupMethod.Full, BackupMode.Overwrite, FrequencyType.Weekly, true, true, occurrence, false, ReportAction.SendStandaloneReport);
			// The weekly disc is write-once and offsite, marked as archive.
			si.LinkedGenericMedium = CreateOpticalDisc(false, medium, false);
			siList.Add(si);

			// The weekly instance is added even if its day is not ticked in BackupDays.
			for(int i=0; i<7; i++)
			{
				// if it's not the day selected for weekly archives already, add it
				if(schedule.BackupDays[i] && // if they want to backup on the day
					(int)archivingDay.WeeklyArchiveDayOfWeek != i) // and this isn't the weekly archive day
				{
					siLabel = DaysOfWeek.Long.Get(i);
					// Daily discs are labelled by day name, so the same rewritable disc is reused
					// each week on that day.
					medium = DaysOfWeek.Long.Get(i);
					days = Scheduling.ScheduleGenerator.SingleDay(i);
					occurrence = new WeekBasedOccurrenceWithTime(days, schedule.BackupTimes);
					occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
					si = new ScheduleInstance(ScheduleInstanceMajorType.DayOfWeek, i, siLabel, this.backupFilename, BackupMethod.Full, BackupMode.Overwrite, FrequencyType.Daily, true, true, occurrence, true, ReportAction.SendStandaloneReport);
					// Rewritable and onsite, not an archive.
					si.LinkedGenericMedium = CreateOpticalDisc(true, medium, false);
					siList.Add(si);
				}
			}
			// update the existing schedule instances for overwriting, with this new set of overwrittiable = true, plus archives=true
			ScheduleInstanceCollection.UpdateList(siList, true, AllowCustomiseBackupPath);
		}

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[]{new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)};
		}

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] {new DailyScheduleControl(this.schedule), new ArchiveOptionsControl(archivingDay)};
		}

		/// <summary>Get control for viewing settings of the daily with weekly archives scheme</summary>
		public override Control UI_GetViewControl()
		{
			return new ViewFullDailyWithWeeklyArchives();
		}
		/// <summary>
		/// You cannot change the backup path becuause each device has the same filename and is removed and replaced at the end of the day
		/// </summary>
		public override bool AllowCustomiseBackupPath{get{return false;}}

		#region information about scheme
		#region properties
		/// <summary>Recommended for</summary>
		public override string UI_RecommendedFor{get {return lsRecommendedFor;}}

		/// <summary>Name of the scheme</summary>
		public override string UI_Name{get{return lsName;}}

		/// <summary>Brief description</summary>
		public override string UI_BriefDescription{get{return lsDescription;}}
		#endregion
		#endregion information about the scheme
		#endregion implementations
		#region non-implementation methods
		#endregion

		#endregion methods
	}
}
