/*
 * Builds a tiered archive schedule of yearly, quarterly and monthly instances on optical discs
 * from the SchOptArchiveDay2 settings. CreateDefaultSchedule handles the tiers in that order. A
 * shared monthsOfYear array records each month already claimed, so a lower tier skips any month
 * that a higher tier took. CustomiseScheduleInstance links each instance to a disc named after its
 * label and sets backupFilename as its path. The full list then goes to
 * ScheduleInstanceCollection.UpdateList. The UI methods expose an options control that edits
 * archivingDay directly, and a view control.
 */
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
	/// This scheme is based on <code>ArchiveMonthBasedArchives</code>
	/// </summary>
	[Serializable]
	[Settings.ClassSetting(Settings.ClassSectionType.ApplicationAndUserSettings)]
	[Settings.SettingContext("Optical scheme: Full monthly archives, used in the wizard and when editing a job", "JS_schd_select_optical_full.jpg")]
	public class OpticalMonthBasedArchives : OpticalScheme, IOpticalScheme
	{
		#region fields
		#region properties
		/// <summary>Archives</summary>
		[Settings.Setting]
		protected SchOptArchiveDay2 archivingDay;

		#region localisation string
		[LocalizedSetting]
		static string lsName = "Full Archive";
		[LocalizedSetting]
		static string lsDescription = "Full backups with yearly, quarterly, monthly, weekly archiving";
		[LocalizedSetting]
		static string lsRecommendedFor = "Professional organizations who require many archives";
		#endregion localisation string

		#endregion fields
		#endregion properties
		#region constructors
		/// <summary>Create with archiving</summary>
		public OpticalMonthBasedArchives(EngineCapabilities engineCapabilities) : base(engineCapabilities)
		{
			// Its defaults decide which tiers CreateDefaultSchedule generates.
			archivingDay = new SchOptArchiveDay2();
		}

		public OpticalMonthBasedArchives(SerializationInfo info, StreamingContext context) : base(info,context) {}

		/// <summary>Static constructor loads settings</summary>
		static OpticalMonthBasedArchives()
		{
			// This runs once, before the type is first used, so the static strings are loaded
			// before the UI properties read them.
			Settings.StaticSettings.Load(typeof(OpticalMonthBasedArchives));
		}
		#endregion Constructors

		#region methods
		#region implementations
		// no custom backup paths, must be on the disc
		public override bool AllowCustomiseBackupPath
		{
			get
			{
				// This value is also passed to UpdateList at the end of CreateDefaultSchedule.
				return false;
			}
		}

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetDestinationControls(BackupDestination backupDestination)
		{
			// The filename control receives this scheme and the engine's file extension, so that
			// it edits backupFilename, which every instance uses as its path.
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[]{new BackupFilenameControl(this, this, engineCapabilities.BackupFileExtension, backupDestination)};
		}

		/// <summary>Create default schedule of archiving</summary>
		public override void CreateDefaultSchedule()
		{
			// create new list of schedule instances
			ArrayList siList = new ArrayList();
			// Selects whether the first or the last matching weekday of the month is used. It is
			// passed negated to the occurrence.
			bool isLast = false;

			// There are 31 slots for 1-based days; index = DayOfMonth - 1. The yearly tier uses
			// this initial array, and the later tiers allocate fresh ones.
			bool[] daysOfMonth = new bool[31];
			// Remains 0 unless the LastDayOfMonth case sets it. The quarterly and monthly tiers
			// reset it before their switch.
			int lastMonthDay =0;
			// Shared across all three tiers: a true entry means some earlier tier already owns
			// that month.
			bool[] monthsOfYear = new bool[12];

			#region yearly god instance
			if(archivingDay.HasYearly)
			{
				bool[] daysOfWeek = new bool[7];
				bool[] months = new bool[12];
		    
				#region switch between different choices
				// Each case fills only one of three things: the weekday mask, the day-of-month
				// mask, or lastMonthDay.
				switch(archivingDay.Yearly.ArchiveDay)
				{
					case ArchiveDayEnum.LastDayOfWeek:
					{
						// The weekday enum is cast to an index into the 7-entry mask.
						daysOfWeek[(int)archivingDay.Yearly.ArchiveDayOfWeek]=true;
						isLast = true;
						break;
					}

					case ArchiveDayEnum.FirstDayOfWeek:
					{
						daysOfWeek[(int)archivingDay.Yearly.ArchiveDayOfWeek]=true;
						isLast = false;
						break;
					}

					case ArchiveDayEnum.SpecificDayOfMonth:
					{
						// DayOfMonth is 1-based, so 15 maps to index 14. A value of 0 or above 31
						// throws IndexOutOfRangeException.
						daysOfMonth[archivingDay.Yearly.DayOfMonth-1] = true;
						break;
					}
						
					case ArchiveDayEnum.LastDayOfMonth:
					{
						lastMonthDay = archivingDay.Yearly.LastDayOfMonth;
						break;
					}
				}
			    #endregion

				// MonthOfYear is 1-based, so 12 maps to index 11. Marking monthsOfYear as well
				// makes the quarterly and monthly tiers skip that month.
				months[archivingDay.Yearly.MonthOfYear-1]=true;
				monthsOfYear[archivingDay.Yearly.MonthOfYear-1]=true;
				string siLabel = DateTimeWords.Year;
				Occurrence occurrence = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(daysOfWeek, months, daysOfMonth, lastMonthDay, !isLast, archivingDay.BackupTimes);
				occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
				// The label is passed as both the label and the path. CustomiseScheduleInstance
				// then replaces the path with backupFilename.
				ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.YearStandalone, 0, siLabel, siLabel, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Yearly, true, true, occurrence, true, ReportAction.SendStandaloneReport);
				CustomiseScheduleInstance(si, siLabel);
				siList.Add(si);
			}
			#endregion

			if(archivingDay.HasQuarterly)
			{
				bool[] daysOfWeek = new bool[7];

				// Both are reset so that the yearly tier's day choice does not carry into the
				// quarterly occurrences.
				lastMonthDay = 0;
				daysOfMonth = new bool[31];
				#region switch between different choices
				switch(archivingDay.Quarterly.ArchiveDay)
				{
					case ArchiveDayEnum.LastDayOfWeek:
					{
						daysOfWeek[(int)archivingDay.Quarterly.ArchiveDayOfWeek]=true;
						isLast = true;
						break;
					}

					case ArchiveDayEnum.FirstDayOfWeek:
					{
						daysOfWeek[(int)archivingDay.Quarterly.ArchiveDayOfWeek]=true;
						isLast = false;
						break;
					}

					case ArchiveDayEnum.SpecificDayOfMonth:
					{
						daysOfMonth[archivingDay.Quarterly.DayOfMonth-1] = true;
						break;
					}
						
					case ArchiveDayEnum.LastDayOfMonth:
					{
						lastMonthDay = archivingDay.Quarterly.LastDayOfMonth;
						break;
					}
				}
				#endregion

				// All four quarters share the same day choice built above; only the month differs.
				for(int quarterN=1; quarterN<=4; quarterN++)
				{
					string siLabel = DateTimeWords.QuarterN(quarterN);
					bool[] months = new bool[12];

					// Converts the month within the quarter to a 0-based month of the year. For
					// example, MonthOfQuarter 2 in quarter 3 gives 2 + 6 - 1 = 7, the eighth
					// month. Quarters 1 to 4 then give indexes 1, 4, 7 and 10.
					int monthOfYear = archivingDay.Quarterly.MonthOfQuarter + (quarterN-1)*3 - 1;
					// If the yearly tier claimed this month, no instance is made for the quarter.
					// For example, a yearly archive in month 8 with MonthOfQuarter 2 drops quarter
					// 3, leaving three quarterly instances.
					if(!monthsOfYear[monthOfYear])
					{
						months[monthOfYear]=true;
						monthsOfYear[monthOfYear]=true;
					
						Occurrence occurrence = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(daysOfWeek, months, daysOfMonth, lastMonthDay, !isLast, archivingDay.BackupTimes);
						occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
						ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.QuarterNumbered, quarterN, siLabel, siLabel, engineCapabilities.DefaultBackupMethod, engineCapabilities.DefaultBackupMode, FrequencyType.Quarterly, true, true, occurrence, true,  ReportAction.SendStandaloneReport);
						CustomiseScheduleInstance(si, siLabel);
						siList.Add(si);
					}
				}
			}

			if(archivingDay.HasMonthly)
			{
				bool[] daysOfWeek = new bool[7];

				// Reset again so that the quarterly day choice does not reach the monthly
				// occurrences.
				lastMonthDay = 0;
				daysOfMonth = new bool[31];
				#region switch between different choices
				switch(archivingDay.Monthly.ArchiveDay)
				{
					case ArchiveDayEnum.LastDayOfWeek:
					{
						daysOfWeek[(int)archivingDay.Monthly.ArchiveDayOfWeek]=true;
						isLast = true;
						break;
					}

					case ArchiveDayEnum.FirstDayOfWeek:
					{
						daysOfWeek[(int)archivingDay.Monthly.ArchiveDayOfWeek]=true;
						isLast = false;
						break;
					}

					case ArchiveDayEnum.SpecificDayOfMonth:
					{
						daysOfMonth[archivingDay.Monthly.DayOfMonth-1] = true;
						break;
					}
						
					case ArchiveDayEnum.LastDayOfMonth:
					{
						lastMonthDay = archivingDay.Monthly.LastDayOfMonth;
						break;
					}
				}
				#endregion

				// Makes one instance per unclaimed month. For example, a yearly archive in
				// December plus quarterly archives in months 1, 4, 7 and 10 leave seven monthly
				// instances.
				for(int monthN=1; monthN<=12; monthN++)
				{
					string siLabel = MonthsOfYear.Long.Get(monthN);
					bool[] months = new bool[12];

					// monthN is 1-based for the label, while the arrays are 0-based.
					int monthOfYear = monthN-1;
					if(!monthsOfYear[monthOfYear])
					{
						months[monthOfYear]=true;
						monthsOfYear[monthOfYear]=true;
					
						Occurrence occurrence = new ArchiveMonthWithSpecificDaysOccurrenceWithTime(daysOfWeek, months, daysOfMonth, lastMonthDay, !isLast, archivingDay.BackupTimes);
						occurrence = new DayShiftOccurrence(occurrence, CalculateDayShift());
						ScheduleInstance si = new ScheduleInstance(ScheduleInstanceMajorType.MonthOfYear, monthN, siLabel, siLabel, engineCapabilities.DefaultBackupMethod,engineCapabilities.DefaultBackupMode, FrequencyType.Monthly, true, true, occurrence, true, ReportAction.SendStandaloneReport);
						CustomiseScheduleInstance(si, siLabel);
						siList.Add(si);
					}
				}
			}

			// update the existing schedule instances for overwriting, with this new set of overwrittiable = true, plus archives=true
			ScheduleInstanceCollection.UpdateList(siList, true, AllowCustomiseBackupPath);
		}
		#endregion

		#region non-implementation methods
		#endregion

		#region Optical specific code

		/// <summary>Links the schedule instance to an optical disc with the given label and sets its backup filename</summary>
		public void CustomiseScheduleInstance(ScheduleInstance si, string mediumLabel)
		{
			// Creates the disc from its label only. Unlike CreateOpticalDisc, this sets no cache,
			// archive or media-type flags.
			OpticalDisc dest =  new OpticalDisc(mediumLabel);
			si.LinkedGenericMedium = dest;

			// update to the % format
			si.BackupPath = backupFilename;
		}
		#endregion Optical specific code
		#endregion methods
		#region UI methods

		public override WelmeVio.Windows.Forms.Components.ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			// The options control edits archivingDay directly, so the next CreateDefaultSchedule
			// call uses the new tier choices.
			return new WelmeVio.Windows.Forms.Components.ExpandableSettingControl[]{new ArchiveMonthBasedOptionsControl(archivingDay)};
		}

		/// <summary>Get settings control for viewing settings of archive monthly scheme</summary>
		public override Control UI_GetViewControl()
		{
			// The view control receives this scheme's media icon choice.
			return new Portable.Controls.ViewPortableMonthBasedArchive(this.UI_MediaIconEnum);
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
		#endregion UI methods
	}
}
