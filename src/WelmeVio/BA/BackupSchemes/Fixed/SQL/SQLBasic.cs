/*
 * Basic SQL backup scheme built on the generic basic scheme. It keeps a SQL backup cache, shows a
 * storage control for it, and makes each instance passed to its hook point at a SQL directory
 * location in automatic mode. Run now can first ask the user to confirm a full backup, then builds
 * its configuration from the next scheduled backup. CreateRunNow turns a template instance into a
 * one-shot full backup starting now, wrapped in a single manual override. Subclasses change the
 * run-now report action through RunNowReportAction.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.SQL
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.Serialization;

	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupSchemes.Fixed.SQL;
	using WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls;
	using WelmeVio.Scheduling;
	using WelmeVio.Windows.Forms.Components;	
	using WelmeVio.BA.BackupSchemes.Controls;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.BA.BackupDestinations.Fixed.SQL;
	using WelmeVio.Scheduling.Occurrences.Simple;
	
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.Windows.Forms;
	using WelmeVio.Serialization;
	using WelmeVio.Data;

	[Serializable]
	[ClassSetting( ClassSectionType.STATIC  )]
	[SettingContext( "Dynamic text for SQL jobs, including run now popup text and scheme description", "JS_schd_sql_runnow.jpg" )]
	public class SQLBasic : GenericBasic, ISQLScheme, ICacheScheme
	{
		#region Localized UI Strings
		
		[LocalizedSetting]
		static string STR_AreYouSureYouWantToRunAFULLBackupForTheConfigure = "Are you sure you want to run a FULL backup for the configured server(s) and database(s) now?";
		
		[LocalizedSetting]
		static string STR_RunNowConfirmation = "Run now confirmation";

		[LocalizedSetting]
		static string lsRecommendedFor = "Organizations that need daily SQL backups";

		#endregion

		#region Settings Variables

		[Setting]
		protected SQLBackupCache cache;
		#endregion
		
		#region Constructors and Deserialization

		public SQLBasic( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			// Only fresh construction creates the cache; the serialization constructor relies on
			// the stored settings.
			cache = new SQLBackupCache();
		}
		
		public SQLBasic( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

		/// <summary>
		/// Loads the localized prompt, caption and recommendation strings into the static fields.
		/// </summary>
		static SQLBasic()
		{
			LocalizedSettings.Load( typeof( SQLBasic ) );
		}

		#endregion

		public override string UI_RecommendedFor
		{
			get{ return lsRecommendedFor; }
		}


		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{			
			ExpandableSettingControl[] ret = new ExpandableSettingControl[ 1 ];
			// The storage control edits the same cache object that GetBackupCache returns.
			ret[ 0 ] = new BackupStorageControl( cache, backupDestination );
			return ret;		
		}

		public override Control UI_GetViewControl()
		{
			return new ViewSQLBasic();			
		}

		/// <summary>
		/// Every instance passed in gets a new SQL directory location and automatic mode, replacing
		/// what its creator set; mediumLabel is not read.
		/// </summary>
		protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel )
		{
			si.LinkedGenericMedium = new SQLDirectoryLocation();
			si.Mode = BackupMode.Automatic;
		}				

		#region Run Now
		
		public override bool ConfigureRunNow( bool showConfirmUI, out RunNowConfiguration runNowConfiguration, bool allowSkipSchduledBackup, bool runPastBackupIfNoShowUI )
		{
			// It is assigned first so the out parameter is set on the early return when the user
			// declines.
			runNowConfiguration = null;

			// Confirm we want to go ahead if required.
			if ( showConfirmUI )
			{
				DialogResult dr = MessageBox.Show( STR_AreYouSureYouWantToRunAFULLBackupForTheConfigure, STR_RunNowConfirmation, MessageBoxButtons.YesNo );
				// Any answer other than Yes cancels run now and returns false.
				if ( dr != DialogResult.Yes )
					return false;
			}

			// Both flags are passed through unchanged, and the result and configuration come from
			// the base helper.
			return BuildRunNowFromNextScheduledBackup ( out runNowConfiguration, allowSkipSchduledBackup, runPastBackupIfNoShowUI );
		}

		/// <summary>
		/// this determines the report action of the run now backup
		/// </summary>
		protected virtual ReportAction RunNowReportAction
		{
			get
			{ 
				return ReportAction.SendStandaloneReport;
			}
		}
		
		/// <summary>
		/// Copies the template into a new schedule instance and overrides timing, media change,
		/// path, report and method, so the run is a single full backup at the current time.
		/// </summary>
		protected override RunNowConfiguration CreateRunNow(BackupInstance templateInstance, DateTime originalDateTime, bool disableScheduledInstance, string description, string notes, string disableDescription)
		{
			// Get the current date/time.
			DateTime now = DateTimeEx.Now;

			// Create a new schedule with only the specified BackupInstance and an override date/time.

			ScheduleInstance si = new ScheduleInstance( templateInstance );
			// A one-shot occurrence at now, with Schedule.DayStart passed along; the same now
			// later stamps the configuration, so both agree.
			si.Occurrence = new OneShotDateTimeOccurrence( now, Schedule.DayStart );
			si.IsMediaChange = false;
			si.BackupPath = "Manual";
			// Read through the virtual property, so SQLTransactional's override takes effect here.
			si.ReportAction = RunNowReportAction;
			si.Method = BackupMethod.Full;
			

			//create a new ManualOverride and set its properties
			ScheduleOverride sorun = new ScheduleOverride();			
			// The override carries just this instance, so the run-now configuration contains one
			// backup.
			sorun.ScheduleInstance = si;			
			sorun.Description=description;
			sorun.Notes = notes;			

			// Return the schedule.
			return new RunNowConfiguration( now, new ManualOverride[]{sorun} );
		}
		
		#endregion

		#region Scheme Properties

		public override bool AllowCustomiseBackupPath
		{
			get { return false; }
		}

		public override bool AllowCustomizeSchemeDetails
		{
			get { return false; }
		}

		#endregion

		#region ICacheScheme
		
		public BackupCache GetBackupCache()
		{
			return cache;
		}

		#endregion

	}
}
