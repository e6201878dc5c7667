/*
 * Defines a daily full-backup scheme whose backup file the user may name and whose storage is
 * tracked in a backup cache. The constructor seeds the filename from a date token plus the
 * engine's extension. CreateDefaultSchedule turns each enabled weekday into one overwrite
 * full-backup instance, lets the concrete subclass adjust it through CustomiseScheduleInstance,
 * and hands the list to the instance collection. The same cache object is given to the wizard
 * control and the storage destination control, and GetBackupCache returns it.
 */
namespace WelmeVio.BA.BackupSchemes.Fixed
{
	using System;
	using System.Windows.Forms;
	using System.Collections;
	using System.Runtime.Serialization;
	using System.Data.OleDb;

	using WelmeVio.BA.BackupSchemes;
	using WelmeVio.Scheduling;
	using WelmeVio.Scheduling.Occurrences.Simple;
	using WelmeVio.Windows.Forms.Components;	
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupSchemes.Controls;
	using WelmeVio.BA.BackupSchemes.Fixed.Controls;
	using WelmeVio.BA.BackupEngines;

	using WelmeVio.Globalization;
	using WelmeVio.Settings;
	using WelmeVio.Windows.Forms;
	using WelmeVio.Serialization;
	using WelmeVio.Data;

	[Serializable]
	[ClassSetting( ClassSectionType.STATIC  )]
	public abstract class FixedMostRecentFull : DailyBackupScheme, IFileBasedScheme, ICacheScheme
	{
		[Setting]
		protected string backupFilename;
		[Setting]
		protected BackupCache cache;

		#region Localized UI Strings

		[LocalizedSetting]
		static string lsName = "Most recent full";
		[LocalizedSetting]
		static string lsDescription = "Daily full backups, keeping the most recent backups";
		[LocalizedSetting]
		static string lsRecommendedFor = "Organizations who only need recent backups";

		#endregion

		

		#region Abstract Methods

		/// <summary>
		/// Subclass hook called once per generated instance, after the instance is built and before
		/// it is added to the list; it receives the date token as its label.
		/// </summary>
		protected abstract void CustomiseScheduleInstance( ScheduleInstance si, string mediumLabel );

		#endregion

		#region Constructors

		public FixedMostRecentFull( EngineCapabilities engineCapabilities ) : base( engineCapabilities )
		{
			cache = new BackupCache();

			// For an extension such as ".bkf" the default name becomes "%FILE_DATE%.bkf"; the
			// token stays in the stored text, and only the getter passes it through
			// RequestTranslate.
			backupFilename = "%FILE_DATE%" + engineCapabilities.BackupFileExtension;
		}

		/// <summary>
		/// Loads the localized name, description and recommendation strings into the static fields
		/// before any instance reads them.
		/// </summary>
		static FixedMostRecentFull()
		{
			LocalizedSettings.Load( typeof( FixedMostRecentFull ) );
		}

		public FixedMostRecentFull( SerializationInfo info, StreamingContext context ) : base( info, context ) {}

		#endregion

		#region Scheme Properties

		public string BackupFilename
		{
			get 
			{ 
				return RequestTranslate( backupFilename );
			}
			set 
			{
				backupFilename = value;
			}
		}

		public bool AllowFileNaming
		{
			get { return true; }
		}

		#endregion

		#region Schedule Properties and Methods

		public override ExpandableSettingControl[] UI_GetSchedulingControls()
		{
			ExpandableSettingControl[] ret = new ExpandableSettingControl[ 1 ];
			ret[ 0 ] = new WelmeVio.BA.BackupSchemes.Controls.DailyScheduleControl( schedule );
			return ret;
		}

		public override void CreateDefaultSchedule()
		{
			ArrayList scheduleInstances = new ArrayList();
			// Index i runs from 0 to 6 over BackupDays, and each true entry yields one instance
			// with major time i. For example, two enabled days give two instances.
			for ( int i = 0; i < 7; i++ )
			{
				if ( schedule.BackupDays[ i ] == true )
				{
					string description = DaysOfWeek.Long.Get( i );
					string backupPath = "%FILE_DATE%";

					// The day mask has only day i set, so each instance fires on its own weekday
					// at every configured backup time.
					bool[ ] days = ScheduleGenerator.SingleDay( i );

					Occurrence occ = new WeekBasedOccurrenceWithTime( days, schedule.BackupTimes );
					// The weekday occurrence is wrapped so that the offset from CalculateDayShift
					// applies to it.
					occ = new DayShiftOccurrence( occ, CalculateDayShift() );

					// The raw backupFilename field is passed as the destination, not the
					// translated property value.
					ScheduleInstance si = new ScheduleInstance( ScheduleInstanceMajorType.DayOfWeek,
						i, // majorTime
						description, 
						backupFilename, // destination						
						BackupMethod.Full, 
						BackupMode.Overwrite, 
						FrequencyType.Daily, 
						true, true, 
						occ, 
						true, ReportAction.SendStandaloneReport );

					// The label handed to the hook is the literal date token, not the filename.
					CustomiseScheduleInstance( si, backupPath );

					scheduleInstances.Add( si );
				}
			}

			// The built list and the AllowCustomiseBackupPath value, false here, are passed
			// together to the collection update.
			this.ScheduleInstanceCollection.UpdateList( scheduleInstances, true, AllowCustomiseBackupPath );
		}

		public override bool AllowCustomiseBackupPath
		{
			get { return false; }
		}

		#endregion
		
		#region ICacheScheme Members

		public BackupCache GetBackupCache()
		{
			return cache;
		}

		#endregion

		#region UI Properties and Methods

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

		public override SettingContainer UI_GetWizardControl()
		{			
			// The wizard control edits the same cache object that the destination controls and
			// GetBackupCache use.
			return new BackupStorageControlForWizard( cache );;			
		}

		public override Control UI_GetViewControl()
		{
			return new ViewFixedMostRecentFull( engineCapabilities.BackupFileExtension );
		}

		public override ExpandableSettingControl[] UI_GetDestinationControls( BackupDestination backupDestination )
		{
			ExpandableSettingControl[] ret = new ExpandableSettingControl[ 2 ];

			ret[ 0 ] = new BackupStorageControl( cache, backupDestination );
			// The filename control gets this object twice, once as the naming interface and once
			// as the scheme, along with the extension and the destination.
			ret[ 1 ] = new BackupFilenameControl( (IFileBasedScheme)this, (BackupScheme)this, engineCapabilities.BackupFileExtension, backupDestination );
			
			return ret;
		}
		
		#endregion

	}
}
