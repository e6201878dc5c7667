/*
 * A scheme that makes one full backup for each selected weekday, each to a write-once disc kept as
 * an archive. The static constructor loads localised name and description strings.
 * CreateDefaultSchedule turns the inherited schedule's BackupDays and BackupTimes into one
 * schedule instance per chosen day. It then passes the list, together with
 * AllowCustomiseBackupPath (false), to ScheduleInstanceCollection.UpdateList. The UI methods
 * return a filename control, a daily schedule control that edits the same schedule object, and a
 * read-only view control.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Xml.Serialization;

using System.Runtime.Serialization;

using WelmeVio.Globalization;
using WelmeVio.Scheduling;
using WelmeVio.Scheduling.Occurrences.Simple;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Portable;
using WelmeVio.BA.BackupSchemes.Controls;

using WelmeVio.BA.BackupSchemes.Portable.Optical.Controls;

namespace WelmeVio.BA.BackupSchemes.Portable.Optical
{
	/// <summary>
	/// Full daily backups to write-once optical media, each disc kept as an archive
	/// </summary>
	[Serializable]
	[Settings.ClassSetting(Settings.ClassSectionType.ApplicationAndUserSettings)]
	[Settings.SettingContext("Optical scheme: Full daily archives, used in the wizard and when editing a job", "JS_schd_select_optical_full.jpg")]
	public class FullDailyArchives : OpticalScheme, IOpticalScheme
	{
		#region properties
		#region localisation string
		/// <summary>
		/// These static strings are replaced by localised values when the static constructor calls
		/// LocalizedSettings.Load.
		/// </summary>
		[LocalizedSetting]
		static string lsName = "Full Archives";
		[LocalizedSetting]
		static string lsDescription = "Daily backups to write-once media, archived permanently";
		[LocalizedSetting]
		static string lsRecommendedFor = "Organizations who require many reliable archives";
		#endregion localisation string
		#endregion properties
		#region constructors
		/// <summary>New</summary>
		public FullDailyArchives(EngineCapabilities engineCapabilities) : base(engineCapabilities){}

		/// <summary>Serialise/deserialise</summary>
		public FullDailyArchives(SerializationInfo info, StreamingContext context) : base(info,context){}

		/// <summary>
		/// The static constructor runs before the type is first used, so the UI_Name and
		/// description properties always return the localised text.
		/// </summary>
		static FullDailyArchives()
		{
			LocalizedSettings.Load(typeof(FullDailyArchives));
		}
		#endregion constructors
		#region methods
		#region implementations

		/// <summary>
		/// Rebuilds the list on each call from the current schedule. For example, if BackupDays is
		/// true at indexes 1 and 3, the result is two instances labelled DaysOfWeek.Long.Get(1) and
		/// Get(3).
		/// </summary>
		public override void CreateDefaultSchedule()
		{
			// create new list of schedule instances
			ArrayList siList = new ArrayList();

			// Indexes 0 to 6 cover a week, so BackupDays needs at least seven entries.
			for(int i=0; i<7; i++)
			{
				if(schedule.BackupDays[i])
				{
					string siLabel = DaysOfWeek.Long.Get(i);
					// The disc label uses the same %FILE_DATE% token as the default backup
					// filename set in OpticalScheme.
					string medium = "%FILE_DATE%";
					bool[] days = Scheduling.ScheduleGenerator.SingleDay(i);
					Occurrence occurrence = new WeekBasedOccurrenceWithTime(days, schedule.BackupTimes);
					// Wrapping applies the offset from CalculateDayShift to the weekday-and-time
					// occurrence.
					occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
					// Each day gets a full backup in overwrite mode, with backupFilename as its
					// path.
					ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.DayOfWeek, i, siLabel, this.backupFilename, BackupMethod.Full, BackupMode.Overwrite, FrequencyType.Daily, true, true, occurrence, false, ReportAction.SendStandaloneReport);
					// Passing false for isRewritable makes CreateOpticalDisc mark the disc as
					// archive, write-once and offsite, with no cache.
					si.LinkedGenericMedium = CreateOpticalDisc(false, medium, false);
					siList.Add(si);
				}
			}
			// update the existing schedule instances for overwriting, with this new set of overwrittiable = true, plus archives=true
			ScheduleInstanceCollection.UpdateList(siList, true, AllowCustomiseBackupPath);
		}

		/// <summary>
		/// The filename is fixed they just get different discs
		/// </summary>
		public override bool AllowCustomiseBackupPath{get{return false;}}

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			// The filename control receives this scheme twice, plus the engine's file extension,
			// so that it can edit backupFilename.
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[]{new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)};
		}

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			// The control edits this.schedule directly, which is the object CreateDefaultSchedule
			// reads.
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] {new DailyScheduleControl(this.schedule)};
		}

		/// <summary>Get control for viewing settings of the full daily archives scheme</summary>
		public override Control UI_GetViewControl()
		{
			return new ViewFullDailyArchives();
		}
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
