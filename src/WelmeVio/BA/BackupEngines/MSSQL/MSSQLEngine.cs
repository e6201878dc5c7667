using System;
using System.Collections;
using System.Drawing;
using System.Runtime.Serialization;

using WelmeVio.Settings;
using WelmeVio.Globalization;
using WelmeVio.Activities;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using WelmeVio.BA.BackupJobs;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.SQL;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.Images;
using WelmeVio.BA.Licensing;
using WelmeVio.Windows.Forms.Components;
using DbBackupType = WelmeVio.DB.BackupType;

namespace WelmeVio.BA.BackupEngines.MSSQL
{
	/// <summary>
	/// Standalone engine for SQL Server backups: each active server selection has its databases
	/// dumped by the server itself (BACKUP DATABASE / BACKUP LOG) into the SQL directory
	/// destination. Full, differential or transaction log backups follow the method of the run.
	/// </summary>
	[Serializable()]
	[ClassSetting(ClassSectionType.SettingNameAsBaseKey)]
	[SettingContext("Text of the SQL standalone backup, displayed as steps in the Monitor", "MC_tm_mo_ntrun_w_sql.jpg")]
	public class MSSQLEngine : BackupEngine
	{
		#region UI strings

		[LocalizedSetting]
		private static string lsUIShortDescription;
		[LocalizedSetting]
		private static string lsUIName;
		[LocalizedSetting]
		private static string lsDestinationCheck;
		[LocalizedSetting]
		private static string lsBackupDatabases;
		[LocalizedSetting]
		private static string lsDatabaseType;

		#endregion

		static MSSQLEngine()
		{
			lsUIShortDescription = "SQL standalone backup";
			lsUIName = "SQL";
			lsDestinationCheck = "Check the SQL backup directory";
			lsBackupDatabases = "Back up the SQL databases";
			lsDatabaseType = "Microsoft SQL Server";
			StaticSettings.Load(typeof(MSSQLEngine));
		}

		#region Settings

		/// <summary>
		/// Seconds a single database backup may take; 0 lets the server take as long as it needs.
		/// </summary>
		[Setting]
		private int backupTimeout = 0;

		[NonSetting]
		private RuntimeInstance runtimeInstance;
		[NonSetting]
		private SQLDirectory destination;
		[NonSetting]
		private GenericMedium medium;
		[NonSetting]
		private ISQLSelectionsCollection selections;
		[NonSetting]
		private string executionKey;
		[NonSetting]
		private int sequenceNumber;
		[NonSetting]
		private ActivityCollection activities;
		[NonSetting]
		private Reports reports = new Reports();

		private const string destinationCheckKey = "SQLDestinationCheck";
		private const string backupKey = "SQLBackupDatabases";

		#endregion

		public MSSQLEngine()
		{
		}

		public MSSQLEngine(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);
			this.reports = new Reports();
		}

		#region Setup

		public override void SetupEngine(RuntimeInstance instance, BackupDestination destination, GenericMedium medium, SelectionsCollection selectionsCollection, OpenFileSettings openFileSettings, string backupJobKey, string backupJobName, int backupJobSeqNumber)
		{
			LogMethodStart(instance, destination, medium, selectionsCollection, openFileSettings, backupJobKey, backupJobName, backupJobSeqNumber);
			this.runtimeInstance = instance;
			this.destination = (SQLDirectory)destination;
			this.medium = medium;
			this.selections = (ISQLSelectionsCollection)selectionsCollection;
			this.sequenceNumber = backupJobSeqNumber;
			this.executionKey = new ExecutionKey(backupJobKey, backupJobSeqNumber).Key;
			this.reports = new Reports();

			// A server on another machine can't write to this machine's folder, so the folder is
			// shared for the run and the server is given the share's UNC path.
			foreach (SQLServerSelection selection in this.SQLSelections.Selections)
			{
				if (selection.IsActive && !selection.IsLocalServer)
				{
					this.destination.SetupRemoteBackups(backupJobKey, backupJobSeqNumber);
					break;
				}
			}
			LogMethodEnd();
		}

		private SQLServerSelections SQLSelections
		{
			get { return this.selections.SQLSelections; }
		}

		public override void CreateActivityTree(ActivityCollection root, string key, string description)
		{
			LogMethodStart(root, key, description);
			this.activities = root;
			root.AddActivityAtomic(destinationCheckKey, lsDestinationCheck);
			ActivityProgressive backup = root.AddActivityProgressive(backupKey, lsBackupDatabases, ProgressType.Steps);
			backup.MaxProgress = Math.Max(1, this.SQLSelections.NumSelections);
			LogMethodEnd();
		}

		#endregion

		#region Execution

		/// <summary>
		/// Checks the destination, then backs up every active server selection. A failed destination
		/// check skips the backups.
		/// </summary>
		public override void ExecuteWorkflow(bool skip)
		{
			LogMethodStart(skip);
			Activity check = this.activities[destinationCheckKey];
			ActivityProgressive backup = (ActivityProgressive)this.activities[backupKey];
			try
			{
				if (skip)
				{
					check.Skip();
					backup.Skip();
					return;
				}

				check.Start();
				DestinationCheckArgs checkArgs = new DestinationCheckArgs(this.medium, this.runtimeInstance.Mode, DestinationCheckMode.Backup, this, this.JobCancellationToken);
				this.reports.DestinationCheck = this.destination.Actions.DestinationCheck(checkArgs);
				check.End(GetActivityStatusForReport(this.reports.DestinationCheck.Status));

				backup.Start();
				if (this.reports.DestinationCheck.Status >= BackupReportStatus.Errors)
				{
					backup.End(ActivityStatus.Skipped);
					return;
				}

				BackupCache cache = this.ActivateCache();
				try
				{
					DbBackupType type = GetBackupType(this.runtimeInstance.Method);
					int done = 0;
					foreach (SQLServerSelection selection in this.SQLSelections.Selections)
					{
						if (this.JobCancellationToken.IsCancellationRequested)
							break;
						if (selection.IsActive)
						{
							this.reports.Backups.Add(this.BackupServer(selection, type));
						}
						backup.CurrentProgress = ++done;
					}
				}
				finally
				{
					if (cache != null)
					{
						cache.DeactivateCache();
						this.reports.AddBackupCacheReport(cache);
					}
				}
				backup.End(GetActivityStatusForReport((BackupReportSection[])this.reports.Backups.ToArray(typeof(BackupReportSection))));
			}
			catch (Exception ex)
			{
				LogUnhandledException("ExecuteWorkflow", ex);
				if (this.reports.Exceptions == null)
					this.reports.Exceptions = new ExceptionSection();
				this.reports.Exceptions.AddException(BackupConditionEnum.SQL_UNHANDLED_EXCEPTION, ex);
				if (backup.Status == ActivityStatus.Executing)
					backup.End(ActivityStatus.Error);
			}
			finally
			{
				if (this.destination.IsSharedByPrineRex)
					this.destination.Actions.CleanupDestination();
				LogMethodEnd();
			}
		}

		/// <summary>
		/// The run's cache (kept backups, by the scheme's rule) works on the SQL directory while the
		/// databases are written.
		/// </summary>
		private BackupCache ActivateCache()
		{
			if (this.medium == null || !this.medium.HasCache)
				return null;
			BackupCache cache = new LocalSQLBackupCache(this.medium.Cache);
			cache.Directory = this.destination.DestinationPath;
			cache.ActivateCache();
			return cache;
		}

		private static DbBackupType GetBackupType(BackupMethod method)
		{
			switch (method)
			{
				case BackupMethod.Differential:
					return DbBackupType.Differential;
				case BackupMethod.TLog:
				case BackupMethod.Incremental:
					return DbBackupType.TransactionLog;
				default:
					return DbBackupType.Full;
			}
		}

		/// <summary>
		/// One report section per server, one database section per database found for the
		/// selection; a database that fails doesn't stop the others.
		/// </summary>
		private SQLBackupSection BackupServer(SQLServerSelection selection, DbBackupType type)
		{
			SQLBackupSection section = new SQLBackupSection();
			section.Instance = selection.InstanceName;
			section.DatabaseType = lsDatabaseType;
			section.Status = BackupReportStatus.Success;

			BackupCondition[] conditions;
			if (!selection.TestRuntimeSelection(out conditions, true))
			{
				foreach (BackupCondition condition in conditions)
					section.AddCondition(condition);
				section.Status = BackupReportStatus.Errors;
				return section;
			}
			foreach (BackupCondition condition in conditions)
				section.AddCondition(condition);

			string[] databases = selection.GetRuntimeDatabases();
			if (!selection.IsAllDatabases)
			{
				ArrayList missing = new ArrayList();
				foreach (string name in selection.IncludeDatabases)
				{
					if (Array.IndexOf(databases, name) < 0)
						missing.Add(name);
				}
				if (missing.Count > 0)
					section.ReportMissingDatabases((string[])missing.ToArray(typeof(string)));
			}

			string toPath = this.destination.RuntimeDirectory;
			foreach (string database in databases)
			{
				// A cancelled job stops between databases; the section says so (the embedded
				// engine reads Cancelled from it).
				if (this.JobCancellationToken.IsCancellationRequested)
				{
					section.Status = BackupReportStatus.Cancelled;
					break;
				}
				section.AddDatabase(this.BackupDatabase(selection, database, toPath, type));
			}

			long size = 0;
			foreach (DatabaseBackupSection database in section.Databases)
				size += Math.Max(0, database.DataSize);
			section.SetAllBackupsSizeOnMedium(size);
			return section;
		}

		private DatabaseBackupSection BackupDatabase(SQLServerSelection selection, string database, string toPath, DbBackupType type)
		{
			DatabaseBackupSection section = new DatabaseBackupSection();
			section.Instance = selection.InstanceName;
			section.Database = database;
			section.DatabaseType = lsDatabaseType;

			DatabaseSubBackupSection sub = new DatabaseSubBackupSection();
			sub.Instance = selection.InstanceName;
			sub.Database = database;
			sub.DatabaseType = lsDatabaseType;
			sub.BackupType = type.ToString();
			sub.StartTime = DateTime.Now;
			try
			{
				string writtenFileName;
				selection.SqlServer.BackupDatabase(database, toPath, type, this.backupTimeout, out writtenFileName);
				sub.Filename = writtenFileName;
				string localFile = System.IO.Path.Combine(this.destination.DestinationPath, System.IO.Path.GetFileName(writtenFileName));
				if (System.IO.File.Exists(localFile))
					sub.FileSize = new System.IO.FileInfo(localFile).Length;
				sub.Status = BackupReportStatus.Success;
			}
			catch (MasterTransactionalBackupsNotSupportedException ex)
			{
				sub.AddCondition(new MSSQLErrorMapper().GetConditionForError(ex));
				sub.Status = BackupReportStatus.MajorWarnings;
			}
			catch (Exception ex)
			{
				LogError(WelmeVio.Logging.ErrorLevel.Major, "BackupDatabase", database, ex);
				sub.AddCondition(new MSSQLErrorMapper().GetConditionForError(ex));
				sub.Status = BackupReportStatus.Errors;
			}
			sub.FinishTime = DateTime.Now;
			section.AddBackup(sub);
			return section;
		}

		#endregion

		#region IBackupEngine Members

		public override BackupReportSection[] BackupReportSections
		{
			get { return this.reports.BackupReportSections; }
		}

		protected override BackupReportSection CreateBackupReportSection()
		{
			// The last server's section, or an empty one when no server was backed up.
			if (this.reports.Backups.Count > 0)
				return (BackupReportSection)this.reports.Backups[this.reports.Backups.Count - 1];
			return new SQLBackupSection();
		}

		/// <summary>
		/// The engine reads databases through the server, not files: nothing for a ransomware scan
		/// or VSS, and no forensics.
		/// </summary>
		protected override WelmeVio.Ransomware.Common.Services.IDetectorService DetectorService => null;

		protected override WelmeVio.VSSInterop.IVssBackupSelections VssSelections => null;

		protected override string ExecutionKey => this.executionKey;

		protected override int SequenceNumber => this.sequenceNumber;

		protected override string ForensicsPathDestination => null;

		public override SelectionsCollection CreateSelections()
		{
			return new MSSQLEngineSelectionsCollection();
		}

		public override BackupDestination[] GetDestinations()
		{
			return new BackupDestination[] { new SQLDirectory(EngineCapabilities) };
		}

		public override AutosizingSettingContainer GetEngineControl()
		{
			return null;
		}

		public override bool IsExecuteHidden
		{
			get { return true; }
		}

		public override bool IsElevatedRightsRequired
		{
			get { return false; }
		}

		public override bool IsLicensed(bool allowTrial, BackupDestination dest)
		{
			return BALicenseManager.GetInstance().HasCapability(allowTrial, BACapabilities.SQL);
		}

		#endregion

		#region IEngine Members

		public override EngineCapabilities EngineCapabilities
		{
			get { return new MSSQLEngineCapabilities(); }
		}

		public override BackupEngineType BackupEngineType
		{
			get { return BackupEngineType.MSSQLEngine; }
		}

		public override IEmbeddedEngine[] EmbeddedEngines
		{
			get { return new IEmbeddedEngine[0]; }
		}

		public override string UI_GetShortDescription()
		{
			return lsUIShortDescription;
		}

		public override string UI_GetName()
		{
			return lsUIName;
		}

		public override Image UI_GetSmallImage()
		{
			return EngineImages.GetImage(EngineImagesType.SQL);
		}

		public override Image UI_GetMediumImage()
		{
			return MenuImages.GetImage(MenuImagesType48.SQLProtection);
		}

		#endregion

		[Serializable()]
		protected class Reports
		{
			public DestinationCheckSection DestinationCheck = null;
			public ArrayList Backups = new ArrayList();
			public DeleteOldBackupsSection DeleteOldBackups = null;
			public ExceptionSection Exceptions = null;

			/// <summary>
			/// Destination check, one section per server, old backups deleted, exceptions; null
			/// entries are skipped.
			/// </summary>
			public BackupReportSection[] BackupReportSections
			{
				get
				{
					ArrayList rsl = new ArrayList();
					if (this.DestinationCheck != null)
						rsl.Add(this.DestinationCheck);
					rsl.AddRange(this.Backups);
					if (this.DeleteOldBackups != null)
						rsl.Add(this.DeleteOldBackups);
					if (this.Exceptions != null)
						rsl.Add(this.Exceptions);
					return (BackupReportSection[])rsl.ToArray(typeof(BackupReportSection));
				}
			}

			public void AddBackupCacheReport(BackupCache c)
			{
				if (c.SuccessfullyDeleted.Length == 0 && c.UnsuccessfullyDeleted.Length == 0)
					return;
				if (this.DeleteOldBackups == null)
					this.DeleteOldBackups = new DeleteOldBackupsSection();
				foreach (string s in c.SuccessfullyDeleted)
					this.DeleteOldBackups.AddSuccessful(s);
				foreach (string s in c.UnsuccessfullyDeleted)
					this.DeleteOldBackups.AddUnsuccessful(s);
			}
		}
	}
}
