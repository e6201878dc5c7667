/*
 * Backs up and restores SQL Server databases, each described by a restore pair, running each
 * operation on a background worker and recording its steps in an activity tree. Callers set
 * ServerToRestore and SQLRestorePairs, then call BackupPair or RestorePair one at a time; the
 * `locked` flag turns away overlapping calls until the worker's completion handler clears it. A
 * restore first takes a backup for reverting changes, then restores, and reverts from that backup
 * if the restore fails. Per-file progress from MSSqlDb events is logged and matched to activity
 * steps under useActivityLock. Backup directories live in a static list saved through
 * StaticSettings; for a remote server, local directories are mapped to temporary shares that are
 * cached in `maps` until Cleanup.
 */
using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using WelmeVio.Activities;
using WelmeVio.DB;
using WelmeVio.IO;
using WelmeVio.UserId;
using WelmeVio.Windows.Forms;
using IDesign.Helpers;
using WelmeVio.Settings;
using WelmeVio.BA.BackupSelections;
using WelmeVio.BA.BackupEngines;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupDestinations.Fixed;
using WelmeVio.BA.BackupDestinations.Fixed.SQL;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupEngines.MSSQL;
using WelmeVio.Globalization;
using WelmeVio.DB.MSSql;
using Activity = WelmeVio.Activities.Activity;

namespace SQLRestore
{
	/// <summary>
	/// Provides IBackupFilenameRemapper through RemapBackupFilename, which rewrites backup paths on
	/// this machine to share paths when the server is remote.
	/// </summary>
	public class ServerSelectionContainer : ISynchronizeInvoke, IBackupFilenameRemapper
	{
		public delegate void DatabaseActionBeginEventHandler(object sender, string databaseName);

		public delegate void DatabaseActionCompleteEventHandler(object sender, ActionResults e);

		[LocalizedSetting]
		private static string lsSQLAuthFormTitle = "SQL authentication required";

		[LocalizedSetting]
		private static string lsSQLAuthDescriptiveHelp = "Select 'Use integrated authentication' or fill in the username and password fields to use standalone SQL Server authentication.";

		[LocalizedSetting]
		private static string lsUseIntegratedAuth = "Use integrated authentication";

		[LocalizedSetting]
		private static string lsRootText = "Restore selected databases";

		/// <summary>
		/// lsBackupDatabase01 and lsRevertChanges are also used as activity keys, so the text built
		/// in GenerateActivities must match the text used in the lookups in
		/// OnBackupForRevertingChanges and OnRevertChanges.
		/// </summary>
		[LocalizedSetting]
		private static string lsBackupDatabase01 = "Backup {0}";

		[LocalizedSetting]
		private static string lsRevertChanges = "Revert changes";

		[LocalizedSetting]
		private static string lsBackupForRevertingChangesCreated01 = "Backup file: {0}";

		[LocalizedSetting]
		private static string lsRestoringFileToDatabase02 = "Restoring {0} to {1}";

		private ISqlDb sqlDb;

		public WelmeVio.BA.BackupSelections.SQLServerSelection ServerSelection = new MSSQLServerSelection();

		/// <summary>
		/// Stays null until ServerToRestore is set, and AddDirectories and RemoveDirectories
		/// dereference it, so set the server first.
		/// </summary>
		public DisasterRecovery MasterDatabaseRestore;

		public PointInTimeRestore PointInTimeRestore = new PointInTimeRestore();

		private BackupFileSpecification masterBackup;

		private ActivityCollection activities;

		/// <summary>
		/// One list shared by every instance. The static constructor loads it, and Save writes it
		/// back after each AddDirectories or RemoveDirectories call.
		/// </summary>
		[StaticSetting]
		public static ArrayList savedDirectories;

		private string strLogSeparator = "-------------------------------------------------------------------";

		/// <summary>
		/// GenerateActivities also assigns this collection to Activities, so both fields hold the
		/// same tree.
		/// </summary>
		private ActivityCollection root;

		/// <summary>
		/// OnActionComplete only raises this value and never lowers it, comparing statuses by their
		/// enum order.
		/// </summary>
		private ActivityStatus overallActivityStatus = ActivityStatus.NotStarted;

		private DBRestoreProgress progress = new DBRestoreProgress();

		private string serverToRestore;

		private ISqlAuth auth;

		private RestoreType restoreType;

		private SQLRestorePair[] restorePairs;

		private EngineCapabilities capabilities = new MSSQLEngine().EngineCapabilities;

		private SQLDirectoryLocation directoryLocation = new SQLDirectoryLocation();

		/// <summary>
		/// Maps each local directory path to the SQLDirectory whose RuntimeDirectory is the share
		/// created for it; Cleanup empties it.
		/// </summary>
		private Hashtable maps = new Hashtable();

		private Random rand = new Random();

		/// <summary>
		/// Set by BackupPair and RestorePair and cleared in the RunWorkerCompleted handlers.
		/// </summary>
		private bool locked;

		private bool pointInTimeAlsoSelected;

        /// <summary>
        /// Serializes log writes and activity updates, which come both from worker threads and from
        /// the SQL message and file-restore events.
        /// </summary>
        private object useActivityLock = new object();

		static ServerSelectionContainer()
		{
			// The list must exist before Load runs so the loaded setting has somewhere to go.
			savedDirectories = new ArrayList();
			StaticSettings.Load(typeof(ServerSelectionContainer));
			// Iterates over a ToArray copy because the loop body removes and adds entries in the
			// live list.
			foreach (string directory in savedDirectories.ToArray())
			{
				try
				{
					// A directory on a mapped drive is replaced by its UNC form, which moves it to
					// the end of the list; entries that fail to resolve stay as they were.
					string uncPath = PathHandler.GetUNCPathFromMappedDrive(directory);
					if (directory != uncPath)
					{
						savedDirectories.Remove(directory);
						savedDirectories.Add(uncPath);
					}
				}
				catch
				{
				}
			}
		}

		public ServerSelectionContainer(ISqlDb sqlDb)
		{
			this.sqlDb = sqlDb;
			// Seeds the point-in-time search directories from the saved list so that every new
			// container starts with the same search paths.
			foreach (string savedDirectory in savedDirectories)
			{
				this.PointInTimeRestore.AddSearchDirectory(savedDirectory);
			}
			// Only an MSSqlDb raises these events, so any other ISqlDb gets no SQL messages or
			// per-file status in the log.
			MSSqlDb msSqlDb = this.SqlDb as MSSqlDb;
			if (msSqlDb != null)
			{
				msSqlDb.SqlMessage += this.db_SqlMessage;
				msSqlDb.FileRestoreStarted += this.db_FileRestoreStarted;
				msSqlDb.FileRestoreCompleted += this.db_FileRestoreCompleted;
			}
		}

		~ServerSelectionContainer()
		{
			// Detaches the three handlers attached in the constructor.
			MSSqlDb msSqlDb = this.SqlDb as MSSqlDb;
			if (msSqlDb != null)
			{
				msSqlDb.SqlMessage -= this.db_SqlMessage;
				msSqlDb.FileRestoreStarted -= this.db_FileRestoreStarted;
				msSqlDb.FileRestoreCompleted -= this.db_FileRestoreCompleted;
			}
		}

        public ISqlAuth Auth
		{
			get
			{
				return this.auth;
			}
			set
			{
				this.auth = value;
			}
		}

		public ISqlDb SqlDb
		{
			get
			{
				return this.sqlDb;
			}
		}

		public BackupFileSpecification MasterBackup
		{
			get
			{
				return this.masterBackup;
			}
			set
			{
				this.masterBackup = value;
			}
		}

		public ArrayList SavedDirectories => savedDirectories;

        /// <summary>
        /// None gives false; any other type skips master recovery unless it is
        /// MasterDatabaseRecovery.
        /// </summary>
        public bool SkipMasterRecovery
		{
			get
			{
				if (this.RestoreType == RestoreType.None)
				{
					return false;
				}
				return this.restoreType != RestoreType.MasterDatabaseRecovery;
			}
		}

		/// <summary>
		/// For example, MasterDatabaseRecovery with PointInTimeAlsoSelected set returns false, so
		/// the point-in-time restore still runs.
		/// </summary>
		public bool SkipPITRecovery
		{
			get
			{
				if (this.RestoreType == RestoreType.None)
				{
					return false;
				}
				return this.restoreType != RestoreType.PointInTimeRestore && !this.pointInTimeAlsoSelected;
			}
		}

		public SQLRestorePair[] SQLRestorePairs
		{
			get
			{
				return this.restorePairs;
			}
			internal set
			{
				this.restorePairs = value;
			}
		}

		public string ServerToRestore
		{
			get
			{
				return this.serverToRestore;
			}
			set
			{
				this.serverToRestore = value;
				// Each assignment creates a new DisasterRecovery, which would drop the directories
				// added earlier, so the saved directories are added again.
				this.MasterDatabaseRestore = new DisasterRecovery(this.sqlDb, value);
				foreach (string savedDirectory in savedDirectories)
				{
					this.MasterDatabaseRestore.AddDirectory(savedDirectory);
				}
			}
		}

		public RestoreType RestoreType
		{
			get
			{
				return this.restoreType;
			}
			set
			{
				this.restoreType = value;
			}
		}

		public bool ActionInProgress => this.locked;

        public bool PointInTimeAlsoSelected
		{
			get
			{
				return this.pointInTimeAlsoSelected;
			}
			set
			{
				this.pointInTimeAlsoSelected = value;
			}
		}

        /// <summary>
        /// Builds the tree on the first read only; if SQLRestorePairs changes later,
        /// GenerateActivities must be called again.
        /// </summary>
        public ActivityCollection Activities
		{
			get
			{
				if (this.activities == null)
				{
					this.GenerateActivities();
				}
				return this.activities;
			}
			private set
			{
				this.activities = value;
			}
		}

        /// <summary>
        /// Creates one child collection per pair with a backup step, one step per file and a revert
        /// step. For example, a pair with two files gives a collection with four steps.
        /// </summary>
        public void GenerateActivities()
		{
			this.root = new ActivityCollection("root", lsRootText);
			if (this.SQLRestorePairs != null)
			{
				for (int i = 0; i < this.SQLRestorePairs.Length; i++)
				{
					SQLRestorePair pair = this.SQLRestorePairs[i];
					// Instance and database names are joined with no separator. RestorePair,
					// OnActionComplete and the On... step methods rebuild this exact key.
					string key = pair.InstanceName + pair.DatabaseName;
					ActivityCollection activityCollection = this.root.AddActivityCollection(key, pair.DatabaseName);
					string backupDatabaseText = string.Format(lsBackupDatabase01, pair.DatabaseName);
					activityCollection.AddActivityAtomic(backupDatabaseText, backupDatabaseText);
					string[] files = pair.Files;
					foreach (string file in files)
					{
						// File steps are keyed by the file string itself, while
						// FileRestoredCompleted matches keys against Path.GetFileName of the
						// backup, so a step is ended only when this string equals the bare file
						// name.
						activityCollection.AddActivityAtomic(file, file);
					}
					activityCollection.AddActivityAtomic(lsRevertChanges, lsRevertChanges);
				}
			}
			this.Activities = this.root;
		}

        public ActivityStatus OverallActivityStatus
		{
			get
			{
				return this.overallActivityStatus;
			}
			set
			{
				this.overallActivityStatus = value;
			}
		}

        private DBRestoreProgress Progress => this.progress;

        /// <summary>
        /// Supplies the number AddNewMap passes to SetupRemoteBackups for each new map.
        /// </summary>
        private int GetRandomInt()
		{
			return this.rand.Next();
		}

        /// <summary>
        /// Updates the static list, the point-in-time search paths and the master recovery
        /// directories, then saves once after the loop. ArrayList.Add accepts duplicates.
        /// </summary>
        public void AddDirectories(params string[] directories)
		{
			foreach (string directory in directories)
			{
				savedDirectories.Add(directory);
				this.PointInTimeRestore.AddSearchDirectory(directory);
				this.MasterDatabaseRestore.AddDirectory(directory);
			}
			this.Save();
		}

        /// <summary>
        /// ArrayList.Remove drops only the first matching entry, so a directory added twice stays
        /// listed once.
        /// </summary>
        public void RemoveDirectories(params string[] directories)
		{
			foreach (string directory in directories)
			{
				savedDirectories.Remove(directory);
				this.PointInTimeRestore.RemoveSearchDirectory(directory);
				this.MasterDatabaseRestore.RemoveDirectory(directory);
			}
			this.Save();
		}

        /// <summary>
        /// Only one backup or restore runs at a time. A call made while another is running returns
        /// without doing anything and raises no event. The flag is cleared by the
        /// RunWorkerCompleted handlers, or at once if setting up the shares throws.
        /// </summary>
        public void BackupPair(SQLRestorePair pair)
		{
			if (this.locked)
			{
				return;
			}
			this.locked = true;
			this.OnActionBegin(pair.DatabaseName);
			try
			{
				this.SetupSharesForPair(pair);
			}
			catch
			{
				this.locked = false;
				throw;
			}
			IDesign.Threading.BackgroundWorker backgroundWorker = new IDesign.Threading.BackgroundWorker();
			backgroundWorker.DoWork += this.bw_BackupDoWork;
			backgroundWorker.RunWorkerCompleted += this.bw_BackupRunWorkerCompleted;
			backgroundWorker.RunWorkerAsync(pair);
		}

        /// <summary>
        /// Runs on the worker thread. If the argument is not a pair, Result stays null for the
        /// completion handler.
        /// </summary>
        public void bw_BackupDoWork(object sender, IDesign.Threading.DoWorkEventArgs e)
		{
			if (!(e.Argument is SQLRestorePair pair))
			{
				return;
			}
			bool success = pair.Backup(this.auth);
			string message = pair.ResultMessage;
			e.Result = new ActionResults(pair, success ? RestoreResult.Success : RestoreResult.Failure, message);
		}

        /// <summary>
        /// Paths that are local or already UNC pass through unchanged. Otherwise the directory is
        /// swapped for its share: a file x.bak in a mapped local directory becomes that map's
        /// RuntimeDirectory combined with x.bak.
        /// </summary>
        public string RemapBackupFilename(BackupFileSpecification spec)
		{
			if (this.sqlDb.IsLocalServer(spec.Server) || spec.Path.StartsWith("\\\\"))
			{
				return spec.BackupFilename;
			}
			return Path.Combine(this.RemapDirectory(spec.Path), Path.GetFileName(spec.BackupFilename));
		}

        /// <summary>
        /// Uses the same one-at-a-time rule as BackupPair, and also starts progress tracking for
        /// the pair's activity before the shares are set up.
        /// </summary>
        public void RestorePair(SQLRestorePair pair)
		{
			if (this.locked)
			{
				return;
			}
			this.locked = true;
			this.OnActionBegin(pair.DatabaseName);
			string key = pair.InstanceName + pair.DatabaseName;
			// Reading Activities builds the tree if needed, and the pair's key must exist in it.
			Activity activity = this.Activities[key];
			this.Progress.StartDB(activity, "");
			try
			{
				this.SetupSharesForPair(pair);
			}
			catch
			{
				this.locked = false;
				throw;
			}
			IDesign.Threading.BackgroundWorker backgroundWorker = new IDesign.Threading.BackgroundWorker();
			backgroundWorker.DoWork += this.bw_RestoreDoWork;
			backgroundWorker.RunWorkerCompleted += this.bw_RestoreRunWorkerCompleted;
			backgroundWorker.RunWorkerAsync(pair);
		}

        /// <summary>
        /// Removes every temporary share destination and then forgets the maps, so the next remap
        /// creates fresh shares.
        /// </summary>
        public void Cleanup()
		{
			foreach (SQLDirectory value in this.maps.Values)
			{
				value.Actions.CleanupDestination();
			}
			this.maps.Clear();
		}

        /// <summary>
        /// Shows the dialog again until a connection test with the entered logon succeeds.
        /// Cancelling returns false and leaves the current auth unchanged.
        /// </summary>
        public bool Authenticate()
		{
			Exception ex = null;
			bool connected = false;
			do
			{
				using (AuthenticationForm authenticationForm = this.GetAuthForm())
				{
					authenticationForm.CheckBoxText = lsUseIntegratedAuth;
					if (authenticationForm.ShowDialog() != DialogResult.OK)
					{
						return false;
					}
					ISqlAuth logon = this.sqlDb.GetAuth(authenticationForm.Logon);
					connected = this.sqlDb.TestConnection(this.serverToRestore, logon, MSSqlServer.SQLTimeoutInSeconds, out ex);
					if (connected)
					{
						this.auth = logon;
					}
				}
			}
			while (!connected);
			return true;
		}

		public bool IsBackupFileAvailableForServer()
		{
			return this.PointInTimeRestore.IsBackupFileAvailableForServer(this.serverToRestore);
		}

        /// <summary>
        /// Returns one selection per master backup file name, in the same order.
        /// </summary>
        public MasterDatabaseSelection[] GetMasterDatabaseSelections()
		{
			string[] masterBackups = this.MasterDatabaseRestore.MasterBackups;
			ArrayList arrayList = new ArrayList(masterBackups.Length);
			foreach (string filename in masterBackups)
			{
				arrayList.Add(new MasterDatabaseSelection(filename));
			}
			return (MasterDatabaseSelection[])arrayList.ToArray(typeof(MasterDatabaseSelection));
		}

		private void Save()
		{
			StaticSettings.Save(typeof(ServerSelectionContainer));
		}

		private AuthenticationForm GetAuthForm()
		{
			AuthenticationForm authenticationForm = new AuthenticationForm("PrineRex", string.Empty, lsSQLAuthFormTitle, lsSQLAuthDescriptiveHelp, new LogonUPD(string.Empty, string.Empty, string.Empty));
			// The form opens with empty logon fields and the domain field hidden.
			authenticationForm.IsDomainVisible = false;
			return authenticationForm;
		}

		/// <summary>
		/// The map is cached only after the setup and the overwrite-mode destination check finish
		/// without throwing, so a failed directory is tried again on the next call.
		/// </summary>
		private string AddNewMap(string directory)
		{
			SQLDirectory sqlDirectory = new SQLDirectory(this.capabilities);
			sqlDirectory.DestinationPath = directory;
			sqlDirectory.SetupRemoteBackups("Restore", this.GetRandomInt());
			sqlDirectory.Actions.DestinationCheck(new DestinationCheckArgs(this.directoryLocation, BackupMode.Overwrite));
			this.maps.Add(directory, sqlDirectory);
			return sqlDirectory.RuntimeDirectory;
		}

		/// <summary>
		/// Each distinct local directory gets one share for the container's lifetime, until Cleanup
		/// runs.
		/// </summary>
		private string RemapDirectory(string directory)
		{
			string remappedDirectory = null;
			if (this.maps.ContainsKey(directory))
			{
				remappedDirectory = ((SQLDirectory)this.maps[directory]).RuntimeDirectory;
			}
			else
			{
				remappedDirectory = this.AddNewMap(directory);
			}
			return remappedDirectory;
		}

		/// <summary>
		/// Does nothing for a local instance or a pair with no local directories. Otherwise it logs
		/// each mapping and registers it on the pair. Exceptions propagate to BackupPair or
		/// RestorePair, which clear `locked` and rethrow.
		/// </summary>
		private void SetupSharesForPair(SQLRestorePair pair)
		{
			if (this.sqlDb.IsLocalServer(pair.InstanceName))
			{
				return;
			}
			string[] localDirectories = pair.LocalDirectories;
			if (localDirectories.Length == 0)
			{
				return;
			}
			this.AppendLog("The remote SQL Server will use temporary shares to access these local directories:");
			foreach (string localDirectory in localDirectories)
			{
				string remappedDirectory = this.RemapDirectory(localDirectory);
				this.AppendLog($"\t{localDirectory} -> {remappedDirectory}");
				pair.AddMap(localDirectory, remappedDirectory);
			}
			this.AppendLog("");
		}

		private void AppendLog(string msg)
		{
            lock (this.useActivityLock)
            {
                Progress.LogMessage(msg);
            }
        }

		private void ClearLog()
		{
            lock (this.useActivityLock)
            {
                Progress.ClearLog();
            }
        }

		private void FileRestoredStarted(BackupFileSpecification details)
		{
			this.AppendLog(this.strLogSeparator);
			this.AppendLog(string.Format(lsRestoringFileToDatabase02, details.BackupFilename, details.Database));
			this.AppendLog(this.strLogSeparator);
		}

		/// <summary>
		/// Checks every database collection and ends the first step in each whose key equals the
		/// bare file name. Skipped takes precedence over restored. The break leaves only the inner
		/// loop, so the same file name under two databases ends both steps.
		/// </summary>
		private void FileRestoredCompleted(BackupFileSpecification details, bool restored, bool skipped)
		{
			lock (useActivityLock)
			{
				string backupFileName = Path.GetFileName(details.BackupFilename);
				foreach (ActivityCollection activity in Activities)
				{
					foreach (Activity item in activity)
					{
						if (item.Key == backupFileName)
						{
							item.End(skipped ? ActivityStatus.Skipped : (restored ? ActivityStatus.Success : ActivityStatus.Error));
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Missing collections or steps are ignored, so a status for a pair outside the current
		/// tree has no effect.
		/// </summary>
		public void OnBackupForRevertingChanges(SQLRestorePair pair, ActivityStatus activityStatus)
		{
			string key = pair.InstanceName + pair.DatabaseName;
			lock (useActivityLock)
			{
				Activity activity = this.Activities[key];
				if (activity != null && activity is ActivityCollection)
				{
					string backupStepKey = string.Format(lsBackupDatabase01, pair.DatabaseName);
					Activity backupStep = (activity as ActivityCollection)[backupStepKey];
					if (backupStep != null)
					{
						backupStep.End(activityStatus);
					}
				}
			}
		}

		public void OnRevertChanges(SQLRestorePair pair, ActivityStatus activityStatus)
		{
			string key = pair.InstanceName + pair.DatabaseName;
			lock (useActivityLock)
			{
				Activity activity = this.Activities[key];
				if (activity != null && activity is ActivityCollection)
				{
					Activity revertStep = (activity as ActivityCollection)[lsRevertChanges];
					if (revertStep != null)
					{
						revertStep.End(activityStatus);
					}
				}
			}
		}

		public event DatabaseActionCompleteEventHandler ActionComplete;

        /// <summary>
        /// Runs on the completion path, then fires ActionComplete after releasing the activity
        /// lock.
        /// </summary>
        private void OnActionComplete(ActionResults e)
		{
			SQLRestorePair database = e.Database;
			if (!e.Success)
			{
				this.AppendLog("********************************************");
				this.AppendLog(database.Condition.AdditionalInfo);
				this.AppendLog("********************************************");
			}
			// A success gives Success. A failure gives Warning when the database was in use, and
			// Error otherwise.
			ActivityStatus activityStatus = e.Success ? ActivityStatus.Success : (e.InUse ? ActivityStatus.Warning : ActivityStatus.Error);
			string key = database.InstanceName + database.DatabaseName;
			lock (useActivityLock)
			{
				Activity activity = this.Activities[key];
				activity.End(activityStatus);
				if (activityStatus > this.OverallActivityStatus)
				{
					this.OverallActivityStatus = activityStatus;
				}
				// After a cancel, the activity is ended but Progress.Finish is not called.
				if (!this.Progress.Cancelled)
				{
					this.Progress.Finish(activity);
				}
				if (activity is ActivityCollection)
				{
					ActivityCollection activityCollection = activity as ActivityCollection;
					foreach (Activity item in activityCollection)
					{
						// Steps that never reached Success or beyond, such as a revert step that
						// did not run, are marked Skipped so no step is left pending.
						if (item.Status < ActivityStatus.Success)
						{
							item.End(ActivityStatus.Skipped);
						}
					}
				}
				this.Progress.SaveToFile();
			}
			this.ClearLog();
			// This fires before the completion handler clears `locked`, so calling BackupPair or
			// RestorePair from an ActionComplete handler returns without doing anything.
			if (this.ActionComplete != null)
			{
				EventsHelper.UnsafeFire(this.ActionComplete, this, e);
			}
		}

        public event DatabaseActionBeginEventHandler ActionBegin;

        private void OnActionBegin(string databaseName)
		{
			if (this.ActionBegin != null)
			{
				EventsHelper.UnsafeFire(this.ActionBegin, this, databaseName);
			}
		}

		private void db_SqlMessage(object sender, SqlMessageEventArgs args)
		{
			AppendLog(args.Message.ToString());
		}

		private void db_FileRestoreStarted(object sender, MSSqlFileRestoreEventArgs args)
		{
			FileRestoredStarted(args.Details);
		}

		private void db_FileRestoreCompleted(object sender, MSSqlFileRestoreCompletedEventArgs args)
		{
			FileRestoredCompleted(args.Details, args.Restored, args.Skipped);
		}

		/// <summary>
		/// The finally clears `locked` even if OnActionComplete throws, so later actions are not
		/// blocked.
		/// </summary>
		private void bw_RestoreRunWorkerCompleted(object sender, IDesign.Threading.RunWorkerCompletedEventArgs e)
		{
			try
			{
				ActionResults args = e.Result as ActionResults;
				this.OnActionComplete(args);
			}
			finally
			{
				this.locked = false;
			}
		}

		private void bw_BackupRunWorkerCompleted(object sender, IDesign.Threading.RunWorkerCompletedEventArgs e)
		{
			try
			{
				ActionResults args = e.Result as ActionResults;
				this.OnActionComplete(args);
			}
			finally
			{
				this.locked = false;
			}
		}

        /// <summary>
        /// On the worker thread: takes a backup for reverting changes, marks that step, restores,
        /// and then either reverts or marks the revert step Skipped.
        /// </summary>
        public void bw_RestoreDoWork(object sender, IDesign.Threading.DoWorkEventArgs e)
		{
			if (!(e.Argument is SQLRestorePair pair))
			{
				return;
			}
			string fileName = "";
			bool safetyBackupCreated = pair.BackupForRevertingChanges(this.auth, out fileName);
			if (safetyBackupCreated)
			{
				this.AppendLog(string.Format(lsBackupForRevertingChangesCreated01, fileName));
			}
			this.OnBackupForRevertingChanges(pair, safetyBackupCreated ? ActivityStatus.Success : ActivityStatus.Error);
			RestoreResult restoreResult = pair.Restore(this.auth);
			string message = pair.ResultMessage;
			// A revert is attempted only when the restore failed and the backup exists. The backup
			// file is deleted only if the revert succeeds, so after a failed revert it stays on
			// disk.
			if (restoreResult == RestoreResult.Failure && safetyBackupCreated)
			{
				bool reverted = pair.RevertChanges(this.auth, fileName);
				this.OnRevertChanges(pair, reverted ? ActivityStatus.Success : ActivityStatus.Error);
				if (reverted)
				{
					try
					{
						File.Delete(fileName);
					}
					catch (Exception)
					{
					}
				}
			}
			else
			{
				// When the restore did not fail, or no backup was made, the revert step is Skipped
				// and any backup file is deleted; delete errors are ignored.
				this.OnRevertChanges(pair, ActivityStatus.Skipped);
				try
				{
					File.Delete(fileName);
				}
				catch (Exception)
				{
				}
			}
			e.Result = new ActionResults(pair, restoreResult, message);
		}

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        public object EndInvoke(IAsyncResult result)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        public object Invoke(Delegate method, object[] args)
		{
			throw new Exception("The method or operation is not implemented.");
		}

        public bool InvokeRequired => false;

    }
}
