using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using WelmeVio.Globalization;
using WelmeVio.Settings;
using WelmeVio.Windows.Forms.Components;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed.Exmerge;

using WelmeVio.BA.BackupEngines;

namespace WelmeVio.BA.BackupSchemes.Fixed.Exmerge
{
	/// <summary>
	/// A daily scheme that produces one mailbox export schedule per ticked weekday. Every instance
	/// carries a mailbox directory location set to export the current period.
	/// </summary>
	[Serializable]
	[ClassSetting( ClassSectionType.Full )]
	[SettingContext("Daily exmerge scheme, viewable in the wizard and when editing a job", "JS_schd_exch_daily.jpg")]
	public class DailyExport : DailyBackupScheme
	{
		/// <summary>
		/// Not persisted as a setting, so after deserialization it holds the enum default until the
		/// setter is called again.
		/// </summary>
		[NonSetting]
		GroupingMethod groupingMethod;

		public DailyExport(EngineCapabilities engineCapabilities)
			: base(engineCapabilities)
		{
		}

		[LocalizedSetting]
		static string lsName = "Daily";

		[LocalizedSetting]
		static string lsDescription = "Daily mailbox export";

		[LocalizedSetting]
		static string lsRecommendedFor = "Organizations who require a daily archive of Exchange mailboxes";

		/// <summary>
		/// Loads the localized values of the static ls fields once per type, before any instance
		/// reads them for the UI.
		/// </summary>
		static DailyExport()
		{
			LocalizedSettings.Load(typeof(DailyExport));
		}

		public DailyExport(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public GroupingMethod GroupingMethod
		{
			set
			{
				groupingMethod = value;
			}
		}

		/// <summary>
		/// Only the daily schedule control is offered, bound to this scheme's schedule object so
		/// edits apply to it directly.
		/// </summary>
		public override ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			return new ExpandableSettingControl[]
				   {
					   new WelmeVio.BA.BackupSchemes.Controls.DailyScheduleControl(this.schedule)
				   };
		}

		/// <summary>
		/// Rebuilds the instance list from the ticked weekdays. With no day ticked, an empty list
		/// is handed to UpdateList.
		/// </summary>
		public override void CreateDefaultSchedule()
		{
			System.Collections.ArrayList newScheduleInstanceList = new System.Collections.ArrayList();
			// The index i runs over BackupDays from 0 to 6. The same index selects the day label
			// and the single-day mask, so both must use the same day order.
			for (int i = 0; i < 7; i++)
			{
				if (schedule.BackupDays[i])
				{
					string majorLabel = DaysOfWeek.Long.Get(i);
					bool[] days = Scheduling.ScheduleGenerator.SingleDay(i);

					Scheduling.Occurrence occurrence;
					occurrence = new Scheduling.Occurrences.Simple.WeekBasedOccurrenceWithTime(days, schedule.BackupTimes);
					// Wraps the weekly occurrence so that the day shift from CalculateDayShift
					// moves each run to the scheme's day boundary.
					occurrence = new Scheduling.Occurrences.Simple.
						DayShiftOccurrence(occurrence, CalculateDayShift());

					// Merge mode with automatic method, so repeated daily exports add to the same
					// location.
					ScheduleInstance si = new ScheduleInstance(
						ScheduleInstanceMajorType.DayOfWeek, i, majorLabel, string.Empty,
						BackupMethod.Automatic, BackupMode.Merge, FrequencyType.Daily,
						true, true, occurrence, true, ReportAction.SendStandaloneReport);

					// Each instance gets its own location object, so changing one day's medium
					// does not affect the others.
					ExchangeMailboxDirectoryLocation exchangeMailboxDirectoryLocation = new ExchangeMailboxDirectoryLocation();
					exchangeMailboxDirectoryLocation.ExportCurrentPeriod = true;
					si.LinkedGenericMedium = exchangeMailboxDirectoryLocation;

					newScheduleInstanceList.Add(si);
				}
			}

			// Passes AllowCustomiseBackupPath, which is always false here, so instances keep no
			// user-set path.
			ScheduleInstanceCollection.UpdateList(newScheduleInstanceList, true, AllowCustomiseBackupPath);
		}

		/// <summary>
		/// Mailbox exports have no destination options to show, so an empty array is returned
		/// rather than null.
		/// </summary>
		public override ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			return new ExpandableSettingControl[0];
		}

		/// <summary>
		/// Default false; override to change
		/// </summary>
		public override bool AllowCustomiseBackupPath { get { return false; } }

		/// <summary>
		/// Default false; override to change
		/// </summary>
		public override bool AllowCustomizeSchemeDetails { get { return false; } }

		/// <summary>
		/// Returns a brief descriptions of when this scheme is good to use <br/>
		/// Should be written in a short paragraph
		/// </summary>
		public override string UI_RecommendedFor
		{
			get
			{
				return lsRecommendedFor;
			}
		}

		/// <summary>
		/// Returns the name of the class to use in the UI
		/// </summary>
		public override string UI_Name
		{
			get
			{
				return lsName;
			}
		}

		/// <summary>
		/// Returns a short description of what the scheme is for
		/// This should be about one sentence
		/// </summary>
		public override string UI_BriefDescription
		{
			get
			{
				return lsDescription;
			}
		}

		/// <summary>
		/// When overriden, returns a user control used to explain how the scheme works 
		/// </summary>
		/// <returns></returns>
		public override Control UI_GetViewControl()
		{
			return new Controls.ViewDailyExport();
		}

		/// <summary>
		/// Shows the configuration UI for run now backups
		/// </summary>
		/// <param name="showUI">If false the UI is not actually shown, and the previous configuration is used</param>
		/// <param name="runNowConfiguration">Returns a configuration that can be used to create a backup instance. Can return null</param>
		/// <param name="runPastBackupIfNoShowUI"></param>
		/// <returns>false if the user cancelled</returns>
		public override bool ConfigureRunNow(bool showUI, out RunNowConfiguration runNowConfiguration, bool runPastBackupIfNoShowUI)
		{
			// The day boundary comes from the schedule's DayStart, so manual exports line up with
			// the scheduled ones.
			return ExmergeSchemeHelpers.ConfigureRunNow(showUI, this.Schedule.DayStart, groupingMethod, out runNowConfiguration);
		}
	}
}
