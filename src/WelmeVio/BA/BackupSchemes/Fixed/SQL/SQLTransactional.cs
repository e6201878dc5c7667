/*
 * Transactional SQL scheme: the base builds its initial schedule instances, and this class adds
 * transaction-log backups across a configured daily window. Its schedule is a near-CDP schedule
 * object that the transactionalSchedule getter recreates if the field holds another type. The
 * scheduling and wizard time controls both receive that same object. CreateDefaultSchedule first
 * lets the base build its instances and silences their reports. It then adds a log backup at the
 * window's end and interval backups across the window, split into evening and morning instances
 * when the window crosses midnight.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed.SQL
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.Serialization;

	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.Scheduling;
	using WelmeVio.Scheduling.Occurrences.Simple;
	using WelmeVio.BA.BackupSchemes.Fixed.SQL;
	using WelmeVio.BA.BackupSchemes.Fixed.SQL.Controls;
	using WelmeVio.Windows.Forms.Components;	
	using WelmeVio.BA.BackupSchemes.Controls;
	using WelmeVio.BA.BackupEngines;
	using WelmeVio.BA.BackupDestinations.Fixed.SQL;
	
	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.Windows.Forms;
	using WelmeVio.Serialization;
	using WelmeVio.Data;

	[Serializable]
	[ClassSetting( ClassSectionType.STATIC  )]
	[SettingContext( "Dynamic text for the transactional SQL scheme, including descriptions", "JS_schd_sql_trans.jpg")]
	public class SQLTransactional : SQLBasic
	{
		#region Localized UI Strings

		[LocalizedSetting]
		static string lsRecommendedFor = "Organizations that require near-continuous protection of their SQL databases";

		[LocalizedSetting]
		static string lsName = "Transactional";

		[LocalizedSetting]
		static string lsDescription = "Daily full with transaction log backups";

		#endregion

		/// <summary>
		/// Any schedule of another type, or null, is replaced with a new near-CDP schedule,
		/// dropping its earlier settings, so callers always get a non-null object of this type.
		/// </summary>
		private SchOptNearCDPSchedule transactionalSchedule
		{
			get 
			{
				SchOptNearCDPSchedule s = schedule as SchOptNearCDPSchedule;
				if (s==null)
					schedule = new SchOptNearCDPSchedule();
			
				return schedule as SchOptNearCDPSchedule;
			}
		}

		#region Constructors and Deserialization

		public SQLTransactional( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			// Overwrites the schedule field with the near-CDP type that the rest of this class
			// reads.
			schedule = new SchOptNearCDPSchedule();
		}

		public SQLTransactional( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

		static SQLTransactional()
		{
			// Loads the settings declared on this type through StaticSettings.
			StaticSettings.Load( typeof( SQLTransactional ) );
		}

		#endregion

		public override string UI_RecommendedFor
		{
			get{ return lsRecommendedFor; }
		}

		
		protected override void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel )
		{
			// Same behaviour as the base hook: a SQL directory location and automatic mode; the
			// label is ignored.
			si.LinkedGenericMedium = new SQLDirectoryLocation();
			si.Mode = BackupMode.Automatic;
		}	

	#region Scheduling

		public override void CreateDefaultSchedule()
		{
			base.CreateDefaultSchedule();

			//fix the report stuff- for sql it doesn't get sent on an individual backup basis			
			foreach( ScheduleInstance si in ScheduleInstanceCollection )
			{
				// At this point the collection holds only what the base built, so only those
				// instances get DoNothing; the log instances added below set their own report
				// actions.
				si.ReportAction = ReportAction.DoNothing;
			}


			//at the end time...

			bool[ ] days = transactionalSchedule.BackupDays;			
			// The final log backup runs once at EndTime on each enabled day, with the same day
			// shift as the other instances, and collates and sends the report.
			Occurrence occ = new WeekBasedOccurrenceWithTime( days, new TimeSpan[] { transactionalSchedule.EndTime } );
			occ = new DayShiftOccurrence( occ, CalculateDayShift() );

			string description = "Transactional (last)";
			ScheduleInstance si1 = new ScheduleInstance( ScheduleInstanceMajorType.NCDP_Incremental, 
				0, // major time
				description,
				description,
				BackupMethod.TLog, 
				BackupMode.Automatic, 
				FrequencyType.NearCDP, 
				false, false, 
				occ, 
				false, ReportAction.CollateAndSend );

			CustomiseScheduleInstance ( si1, description );
			this.ScheduleInstanceCollection.AddScheduleInstance( si1 );

			//and get our starting time
			TimeSpan nextBackupStartTime = transactionalSchedule.StartTime.Add( transactionalSchedule.TimeBetweenBackups );
			// Keeps the first interval slot within one day. For example, a start of 22:00 with a
			// 3h interval gives 25:00, which wraps to 01:00.
			if ( nextBackupStartTime >= TimeSpan.FromDays( 1 ) ) 
			{
				nextBackupStartTime -= TimeSpan.FromDays( 1 );
			}

			// Interval backups are added only when the first slot after StartTime lies inside the
			// window. For a window of 08:00 to 18:00 every 1h, 09:00 qualifies. For 22:00 to 06:00
			// every 3h, 01:00 is before 06:00 and qualifies. For 08:00 to 10:00 every 3h, 11:00
			// does not qualify, so only the final backup is scheduled.
			if ( (transactionalSchedule.StartTime < transactionalSchedule.EndTime && 
				nextBackupStartTime > transactionalSchedule.StartTime && nextBackupStartTime < transactionalSchedule.EndTime) 
				||
				(transactionalSchedule.StartTime > transactionalSchedule.EndTime && 
				 ( nextBackupStartTime > transactionalSchedule.StartTime || nextBackupStartTime < transactionalSchedule.EndTime ) ) )
			{
				// Inside this branch, an end time before the next slot means an overnight window
				// whose first slot is still before midnight. For 22:00 to 06:00 every 1h, 23:00 is
				// after 06:00, so the evening instance stops at 23:59:59 and a morning instance is
				// added. With a first slot of 01:00 there is no split, and one instance runs from
				// 01:00 to 06:00.
				bool splitOverMidnight = transactionalSchedule.EndTime < nextBackupStartTime;
				TimeSpan endTime = splitOverMidnight ? TimeSpan.FromDays( 1 ).Subtract( TimeSpan.FromSeconds( 1.0 ) ) : transactionalSchedule.EndTime;

				// Interval backups run from the first slot to endTime, stepping by
				// TimeBetweenBackups, on the same days as the final backup.
				occ = new WeekBasedNearCDPOccurrence( days, nextBackupStartTime, endTime, transactionalSchedule.TimeBetweenBackups );
				occ = new DayShiftOccurrence( occ, CalculateDayShift() );

				description = "Transactional";
				ScheduleInstance si2 = new ScheduleInstance( ScheduleInstanceMajorType.NCDP_Incremental, 
					1, // major time
					description, 
					description,
					BackupMethod.TLog, 
					BackupMode.Automatic, 
					FrequencyType.NearCDP, 
					false, false, 
					occ, 
					false, ReportAction.CollateReport );

				CustomiseScheduleInstance( si2, description );
				this.ScheduleInstanceCollection.AddScheduleInstance( si2 );

				//now if split over midnight, we basically have two sets of backup hours; we need to add one for the morning			
				if ( splitOverMidnight )
				{
					//get our new start time
					nextBackupStartTime = transactionalSchedule.StartTime;
					// Steps from StartTime by the interval until it passes midnight, so the
					// morning backups keep the evening cadence. For example, 22:00 every 1h
					// reaches 24:00 and becomes 00:00; 22:00 every 5h reaches 27:00 and becomes
					// 03:00.
					while ( nextBackupStartTime < TimeSpan.FromDays( 1 ) ) //get it into the next day
						nextBackupStartTime += transactionalSchedule.TimeBetweenBackups;				
					nextBackupStartTime -= TimeSpan.FromDays( 1 );
					//now for the end time (which is the programmed end time, as we're definitely prior to it
					endTime = transactionalSchedule.EndTime;
					
					// The morning instance runs from that slot up to the configured EndTime on the
					// same enabled days.
					occ = new WeekBasedNearCDPOccurrence( days, nextBackupStartTime, endTime, transactionalSchedule.TimeBetweenBackups );					
				
					description = "Transactional";
					ScheduleInstance si3 = new ScheduleInstance( ScheduleInstanceMajorType.NCDP_Incremental, 
						1, // major time
						description,
						description,
						BackupMethod.TLog, 
						BackupMode.Automatic, 
						FrequencyType.NearCDP, 
						false, false, 
						occ, 
						false, ReportAction.CollateReport );

					CustomiseScheduleInstance ( si3, description );
					this.ScheduleInstanceCollection.AddScheduleInstance( si3 );
				}
				
			}
		}

	#endregion

	#region UI Methods and Properties
		public override ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			ExpandableSettingControl[] ret = new ExpandableSettingControl[ 1 ];
			// The scheduling control and the wizard time control both receive the object from
			// transactionalSchedule, so their edits go to this scheme's schedule.
			ret[ 0 ] = new TransactionalScheduleControl ( transactionalSchedule );
			return ret;
		}

		public override ITimeControl UI_GetWizardTimeControl()
		{
			System.Windows.Forms.UserControl uc = new TransactionSchemeTimeControl( transactionalSchedule );
			// The control is docked to the top and then returned through its ITimeControl
			// interface.
			uc.Dock = DockStyle.Top;
			return (ITimeControl)uc;
		}

		public override Control UI_GetViewControl()
		{
			return new ViewSQLTransactional();			
		}
		
		public override string UI_Name
		{
			get { return lsName; }
		}

		public override string UI_BriefDescription
		{
			get { return lsDescription; }
		}

		public override bool AllowCustomizeSchemeDetails
		{
			get { return false; }
		}

		/// <summary>
		/// this determines the report action of the run now backup
		/// </summary>
		protected override ReportAction RunNowReportAction
		{
			get
			{ 
				// Run-now backups from this scheme use this report action instead of SQLBasic's
				// standalone report.
				return ReportAction.SendHistoryBeginCollatedReportAndSend;
			}
		}

	#endregion
	}
}
