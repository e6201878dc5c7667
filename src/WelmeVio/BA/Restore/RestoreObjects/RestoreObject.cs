/*
 * Wraps one Restorer built for a set of restore selections and runs a restore from a chosen backup
 * location. The constructor points the catalogue at a location, has RestorerFactory create the
 * restorer and subscribes to its events, which are passed on as this object's events and report
 * items. Restore, called directly or on a BackgroundWorker through RestoreAsync, picks the
 * location, mounts it and runs the restore checks in a retry loop. It then runs the restore itself
 * in a loop that repeats while the user supplies new passwords, and finally unmounts and points
 * the catalogue back at the original location.
 */
using System.Linq;
namespace WelmeVio.BA.Restore.RestoreObjects
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using WelmeVio.Activities;
	using WelmeVio.BA.BackupDestinations;
	using WelmeVio.BA.BackupDestinations.Fixed;
	using WelmeVio.BA.Images;
	using WelmeVio.BA.Restore.Reporting;
	using WelmeVio.BA.Restore.RestoreObjects.Checks;
	using WelmeVio.BA.Restore.Sources;
	using WelmeVio.BitLocker;
	using WelmeVio.BA.BackupSelections;
	using WelmeVio.FileCatalogue;
	using WelmeVio.Functional;
	using WelmeVio.Logging;
	using WelmeVio.Traverser;
	using WelmeVio.Replicator;
	using static WelmeVio.Replicator.Options;
	using static WelmeVio.Replicator.RestoreManager;
	using WelmeVio.Restore.RestoreDestination;
	using WelmeVio.Restore;
	using WelmeVio.VSSInterop;
	using Path = WelmeVio.Traverser.Path;
	using System.ComponentModel;
	using WelmeVio.Globalization;
	/// <summary>
	/// Also acts as its own restorer's canceller: GetRestorer registers this object, and Abort sets
	/// the flag that Cancelled reports.
	/// </summary>
	public class RestoreObject : ISingleBackupRestoreObject, IRestoreObject, IProvideRestoreDestinationControls, IProvideRestoreOptionsControl, IGetCancelProperty
	{
		#region -- Definitions --

		/// <summary>
		/// The static constructor passes this class to LocalizedSettings.Load. In each string, the
		/// LocalizedSettingVerification argument equals the number of format placeholders in the
		/// default text, for example 2 for lsSkippedRestore with {0} and {1}.
		/// </summary>
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsStartingTask = "Starting restore of {0}";
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsSkippedRestore = "The backup for {0} - {1} was not found and the user elected to skip this restore";
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsAbortedRestore = "The backup for {0} - {1} was aborted by the user";
		[LocalizedSetting, LocalizedSettingVerification(3)]
		static string lsPasswordFailedAbort = "Password was incorrect.  User chose to {0} restore from {1} {2}";
		[LocalizedSetting]
		internal static string lsRestoreFailedWithException = "Restore failed with exception: ";
		[LocalizedSetting]
		static string lsRestoreFailed = "Failed";
		[LocalizedSetting]
		static string lsRestoreStarted = "Starting restore";
		[LocalizedSetting]
		static string lsRestoreCompleted = "Restore completed";
		[LocalizedSetting]
		static string lsRestoreAborted = "User aborted restore";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsRetryWith = "Retrying with: {0}";
		[LocalizedSetting]
		static string lsPasswordFailed = "Password failed";
		[LocalizedSetting]
		static string lsCheckPassword = "Backup password";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsRestoreCategory = "Restore of {0}";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsNumErrorsReported = "{0} additional errors";
		[LocalizedSetting]
		static string lsError = "Error occurred";
		[LocalizedSetting]
		static string lsBootModeError = "You must reboot into Directory Services Repair Mode to restore Active Directory";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsStarting = "Starting {0}";
		[LocalizedSetting, LocalizedSettingVerification(1)]
		static string lsStopping = "Stopping {0}";
		[LocalizedSetting]
		public static string lsStarted = "Service started";
		[LocalizedSetting]
		public static string lsStopped = "Service stopped";
		[LocalizedSetting]
		public static string lsServiceStartFailed = "Service start failed";
		[LocalizedSetting]
		public static string lsServiceStopFailed = "Service stop failed";
		[LocalizedSetting]
		public static string lsComponentRestored = "Component restored";
		[LocalizedSetting, LocalizedSettingVerification(2)]
		static string lsEnding = "{0} {1}";

		/// <summary>
		/// Cap on individual error lines in restorer_Error; bg_RestoreCompleted reports the excess
		/// as one line. With 13 errors, none of them password errors, 10 get their own line and the
		/// summary reads 3 additional errors.
		/// </summary>
		static int MAX_ERRORS_TO_REPORT = 10;
		/// <summary>
		/// Restore starts from standardChecks. S3RsyncServer locations get the empty s3Checks, for
		/// which RunChecks runs nothing and returns true. Destinations with a custom
		/// portable-medium ready check get a new BitLocker-plus-connection array instead.
		/// </summary>
		IRestoreCheck[] standardChecks = new IRestoreCheck[] { new BackupConnectionCheck() };
		IRestoreCheck[] s3Checks = new IRestoreCheck[] { };
		#endregion

		#region -- Data - NonSerialized --
		/// <summary>
		/// Built in the constructor by GetRestorer; the option setters below forward to it once it
		/// exists.
		/// </summary>
		Restorer restorer;
		RestoreSelections selections;
		IPasswordPrompter<CatalogueID> cataloguePasswordPrompter;

		/// <summary>
		/// Four candidate locations. GetBackupLocation returns the first that applies, in the order
		/// retry, user-provided, confirmed, original.
		/// </summary>
		IBackupDestinationForFileCatalogues alternateBackupLocation_Confirmed = null;
		IBackupDestinationForFileCatalogues originalBackupLocation;
		IBackupDestinationForFileCatalogues alternateBackupLocation_UserProvided = null;
		IBackupDestinationForFileCatalogues backupLocationToRetryWith = null;

		/// <summary>
		/// -1 leaves file names unchanged in RenameVersions; any other value asks for a versioned
		/// name.
		/// </summary>
		int renameIndex = -1;
		IRestoreDestination alternateDestination = null;

		/// <summary>
		/// Once true, Restore returns at once. Abort sets it, and so does a failed GetRestoreSize.
		/// </summary>
		bool aborted = false;

		int numErrorsReceived = 0;
		/// <summary>
		/// Overall outcome exposed by Result: Failed on exceptions, Cancelled on Skip or Abort,
		/// otherwise the worst task outcome of the last pass.
		/// </summary>
		TreeReplicator.TaskOutcome result;
		/// <summary>
		/// The worst outcome of the tasks the restorer ended in its last pass.
		/// </summary>
		TreeReplicator.TaskOutcome tasksOutcome;
		/// <summary>
		/// Set by restorer_Error on a PasswordError and read by PerformRestore after each pass;
		/// only a Retry in CheckPassword clears it.
		/// </summary>
		bool failedDueToPassword = false;

		string[] driveLetters = new string[] { };

		bool rebootRequired = false;
		/// <summary>
		/// Counts restore passes in PerformRestore; while it is 0, a password error is not
		/// announced as a failed password.
		/// </summary>
		int passwordAttempt = 0;

		/// <summary>
		/// Option fields mirrored into the restorer by the setters below. The constructor sets them
		/// before the restorer exists and copies them over afterwards.
		/// </summary>
		bool copyTimeStamps = true;
		bool copyAttributes = true;
		bool dryRun = false;
		ReparsePointActionEnum reparsePointAction = ReparsePointActionEnum.Duplicate;

		/// <summary>
		/// Cancelled reports this flag, which only Abort sets.
		/// </summary>
		bool cancelled = false;
		bool cancelEnabled = true;
		bool cancelAcknowledged;
		CancelManager cancelManager = new CancelManager();
		#endregion

		#region -- Properties --
		/// <summary>
		/// Replacing the restorer raises RestorerChanged with the new one.
		/// </summary>
		Restorer Restorer { set { this.restorer = value; OnRestorerChanged(value); } }
		/// <summary>
		/// Uses the first catalogued path, formatted into lsRestoreCategory, as the report
		/// category. With no catalogued paths it falls back to the backup location's plain text,
		/// without the format.
		/// </summary>
		string category
		{
			get
			{
				foreach (ICygwinPath catalogedPath in Catalogue.BackupLocationInfo.Path)
					return string.Format(lsRestoreCategory, catalogedPath.NativePath.ToString());
				return Catalogue.BackupLocation.ToString();
			}
		}


		/// <summary>
		/// Each option setter stores the value and passes it on when a restorer exists. The null
		/// check matters because the constructor calls CopyTimeStamps before the restorer is built.
		/// </summary>
		public ReparsePointActionEnum ReparsePointAction
		{
			get { return reparsePointAction; }
			set
			{
				reparsePointAction = value;
				if (restorer != null)
					restorer.ReparsePointAction = value;
			}
		}

		public bool CopyTimeStamps
		{
			get { return copyTimeStamps; }
			set
			{
				copyTimeStamps = value;
				if (restorer != null)
					restorer.CopyTimeStamps = value;
			}
		}

		public bool CopyAttributes
		{
			get { return copyAttributes; }
			set
			{
				copyAttributes = value;
				if (restorer != null)
				{
					restorer.CopyAttributes = value;
					// Turning attributes off also turns off NTFS stream restore; turning them back
					// on leaves streams off.
					if (!value)
						restorer.RestoreNtfsStreams = false;
				}
			}
		}

		public bool DryRun
		{
			get { return dryRun; }
			set
			{
				dryRun = value;
				if (restorer != null)
					restorer.DryRun = value;
			}
		}

		public IBackupDestinationForFileCatalogues AlternateBackupLocation_Confirmed
		{
			get { return alternateBackupLocation_Confirmed; }
			set { alternateBackupLocation_Confirmed = value; }
		}

		public bool RebootRequired { get { return rebootRequired; } }
		/// <summary>
		/// All catalogue reads and SetBackupDestination calls reach the catalogue through the
		/// selections' traverser.
		/// </summary>
		public FileCatalogue Catalogue { get { return selections.Traverser.FileCatalogue; } }
		public TreeReplicator.TaskOutcome Result { get { return result; } }

		public IRestoreDestination AlternateDestination
		{
			get { return alternateDestination; }
			// Needs a restorer; assigns it the destination and notifies RestorerChanged listeners.
			set { alternateDestination = value; restorer.RestoreDestination = value; OnRestorerChanged(restorer); }
		}

		/// <summary>
		/// Prefers a destination path, then the remote path in Cygwin form, and otherwise the
		/// destination's text.
		/// </summary>
		internal static string BackupLocationToBackupPath(IBackupDestinationForFileCatalogues dest)
		{
			if (dest is IBackupDestinationWithDestinationPath)
				return ((IBackupDestinationWithDestinationPath)dest).DestinationPath;
			else if (dest is IBackupDestinationWithRemotePath)
				return ((IBackupDestinationWithRemotePath)dest).RemotePath.CygwinPath;
			return dest.ToString();
		}

		public string AlternateBackupPath
		{
			get { return BackupLocationToBackupPath(this.AlternateBackupLocation); }
			set
			{
				// Builds a local-medium destination from the typed path, passing the original
				// location to SourceHelper. It then repoints the catalogue through
				// GetBackupLocation, which returns this new location unless a retry location is
				// set.
				AlternateBackupLocation = SourceHelper.GetDestinationFromPath(value, WelmeVio.FileCatalogue.FileCatalogue.MediumType.Local, originalBackupLocation);
				Catalogue.SetBackupDestination(GetBackupLocation());
			}
		}

		public IBackupDestinationForFileCatalogues AlternateBackupLocation
		{
			get { return alternateBackupLocation_UserProvided; }
			set { alternateBackupLocation_UserProvided = value; }
		}

		public IBackupDestinationForFileCatalogues OriginalBackupLocation
		{
			get { return originalBackupLocation; }
		}

		public int RenameIndex
		{
			get { return renameIndex; }
			set { renameIndex = value; }
		}

		public String[] DriveLetters { get { return driveLetters; } }
		public string DestinationString { get { return Catalogue.BackupDestination.ToString(); } }
		public string JobName { get { return Catalogue.JobName; } }
		public string ComputerName { get { return Catalogue.ComputerName; } }
		public bool EnableChecks { private get; set; }

		public bool IsRSync { get { return restorer == null ? false : restorer is RsyncRestorer; } }
		#endregion
		#region -- Events --
		public event System.Action<WelmeVio.Restore.RestoreTask> startTask;
		public event EventHandler<RestorerChangedEventArgs> RestorerChanged;
		public event System.EventHandler runWorkerCompleted;
		public event System.Action<WelmeVio.Restore.RestoreTask, TreeReplicator.TaskOutcome> endTask;
		public event System.Action<Path, ulong> fileRestored;
		public event System.Action<Path, RestoreError> fileRestoreFailed;
		public event System.Action<Path, ulong> fileRestoring;
		public event System.Action<ulong> restoringOngoing;
		public event System.Action<ulong> downloadOngoing;
		public event CheckFailedEventHandler checkFailed;
		public event WelmeVio.Activities.ProgressEventHandler progressUpdate;
		public event System.EventHandler<ReportEventArgs> reportItem;
		public event ZipRestorer.ChangeMediumHandler ChangeOfMediumRequired;
		public event System.EventHandler<WelmeVio.Restore.RestoreDestination.MailboxMatcherEventArgs> MailboxMatcherEvent;
		#endregion
		#region -- Constructors --
		/// <summary>
		/// Order matters: originalBackupLocation must be set before GetRestorer, which resolves the
		/// location through GetBackupLocation and points the catalogue at it. No alternate is set
		/// yet, so the restorer is created with the catalogue on the original location.
		/// </summary>
		public RestoreObject(RestoreSelections selections, IPasswordPrompter<CatalogueID> cataloguePasswordPrompter)
		{
			this.selections = selections;
			this.cataloguePasswordPrompter = cataloguePasswordPrompter;
			FileSelections fileTraverserSelections = selections.FileTraverserSelections as FileSelections;
			if (fileTraverserSelections != null)
				driveLetters = fileTraverserSelections.GetDriveList();
			this.originalBackupLocation = Catalogue.BackupDestination;
			// The restorer is still null here, so the setters only store values; the assignments
			// below copy them across.
			this.CopyTimeStamps = true;
			this.copyAttributes = true;
			this.restorer = GetRestorer();
			this.restorer.CopyTimeStamps = this.CopyTimeStamps;
			this.restorer.CopyAttributes = this.CopyAttributes;
			this.restorer.DryRun = this.DryRun;
			this.restorer.ReparsePointAction = this.ReparsePointAction;
			this.EnableChecks = true;
		}

		public RestoreObject(RestoreSelections selections, IPasswordPrompter<CatalogueID> cataloguePasswordPrompter,
			IBackupDestinationForFileCatalogues alternateBackupLocation)
			: this(selections, cataloguePasswordPrompter)
		{
			// Set after the restorer exists, so the confirmed location takes effect only when
			// Restore calls GetBackupLocation, and only if the original location has a destination
			// path.
			this.alternateBackupLocation_Confirmed = alternateBackupLocation;
		}

		static RestoreObject()
		{
			LocalizedSettings.Load(typeof(RestoreObject));
		}
		#endregion

		#region -- Methods --
		void OnRestorerChanged(WelmeVio.Restore.Restorer restorer)
		{
			if (RestorerChanged != null)
				RestorerChanged(this, new RestorerChangedEventArgs(restorer));
		}

		void OnReportItem(ReportEventArgs args)
		{
			if (reportItem != null)
				reportItem(this, args);
		}

		void OnProgressUpdate(string updateString, bool addToReport)
		{
			if (progressUpdate != null)
				progressUpdate(this, new ProgressEventArgs(0, updateString));
			if (addToReport)
				OnReportItem(new ReportEventArgs(updateString, category));
		}

		void OnStartTask(WelmeVio.Restore.RestoreTask obj)
		{
			if (startTask != null)
				startTask(obj);
		}

		void OnEndTask(WelmeVio.Restore.RestoreTask x1, TreeReplicator.TaskOutcome x2)
		{
			if (endTask != null)
				endTask(x1, x2);
		}

		void OnFileRestored(Path obj, ulong size)
		{
			if (fileRestored != null)
				fileRestored(obj, size);
		}

		private void OnFileRestoreFailed(Path path, RestoreError error)
		{
			if (fileRestoreFailed != null)
				fileRestoreFailed(path, error);
		}

		void OnFileRestoring(Path obj, ulong size)
		{
			if (fileRestoring != null)
				fileRestoring(obj, size);
		}

		void OnRestoringOngoing(ulong size)
		{
			if (restoringOngoing != null)
				restoringOngoing(size);
		}

		void OnDownloadOngoing(ulong size)
		{
			if (downloadOngoing != null)
				downloadOngoing(size);
		}

		/// <summary>
		/// Without subscribers the answer is Abort; otherwise the handlers' choice in args.Response
		/// is returned.
		/// </summary>
		public ResponseType OnCheckFailed(CheckFailedEventArgs args)
		{
			if (checkFailed != null)
				checkFailed(this, args);
			else
				args.Response = ResponseType.Abort;
			return args.Response;
		}

		void mailboxMatcherHandler(object sender, WelmeVio.Restore.RestoreDestination.MailboxMatcherEventArgs e)
		{
			if (MailboxMatcherEvent != null)
				MailboxMatcherEvent(sender, e);
		}

		void changeOfMedium(object sender, ChangeMediumEventArgs e)
		{
			if (ChangeOfMediumRequired != null)
				ChangeOfMediumRequired(sender, e);
		}

		/// <summary>
		/// Get the set of RestoreDestination types that can be supported by the underlying Restorer
		/// </summary>
		public RestoreDestinationType[] GetRestoreDestinationTypes()
		{
			return restorer.GetRestoreDestinationTypes();
		}

		/// <summary>
		/// Return restore destination controls from the underlying restore
		/// </summary>
		public IRestoreDestinationControl GetRestoreDestinationControl(RestoreDestinationType type)
		{
			return restorer.GetRestoreDestinationControl(type);
		}

		/// <summary>
		/// Returns restore options controls from the underlying restore
		/// </summary>
		public Control GetRestoreOptionsControl()
		{
			return restorer.GetRestoreOptionsControl();
		}

		/// <summary>
		/// Restore runs on the worker thread, so relayed events fire there. An exception it throws
		/// arrives in bg_RestoreCompleted as e.Error.
		/// </summary>
		public void RestoreAsync()
		{
			BackgroundWorker bg = new BackgroundWorker();
			bg.DoWork += bg_DoRestore;
			bg.RunWorkerCompleted += bg_RestoreCompleted;
			bg.RunWorkerAsync();
		}

		void bg_DoRestore(object sender, DoWorkEventArgs e)
		{
			this.Restore();
		}

		/// <summary>
		/// An error thrown outside PerformRestore (choosing, mounting or checking the location)
		/// fails the restore. The overflow summary is sent before runWorkerCompleted, so it
		/// reaches listeners before they treat the run as finished.
		/// </summary>
		void bg_RestoreCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				this.result = TreeReplicator.TaskOutcome.Failed;
				OnReportItem(new ReportEventArgs(
					lsRestoreFailedWithException,
					e.Error.Message,
					result,
					category, ReportCategoryType.ErrorsWarnings));
			}
			if (numErrorsReceived > MAX_ERRORS_TO_REPORT)
			{
				OnReportItem(new ReportEventArgs(
					lsError,
					string.Format(lsNumErrorsReported, (numErrorsReceived - MAX_ERRORS_TO_REPORT).ToString()),
					new Result(ResultImagesType.Warning2),
					category, ReportCategoryType.ErrorsWarnings));
			}
			if (runWorkerCompleted != null)
				runWorkerCompleted(this, new EventArgs());
		}

		public void Restore()
		{
			if (aborted)
				return;

			IBackupDestinationForFileCatalogues backupLocation;
			// The check set depends on the location type; the second test overrides the S3 choice.
			IRestoreCheck[] checksToPerform = standardChecks;

			backupLocation = GetBackupLocation();
			Catalogue.SetBackupDestination(backupLocation);

			// This cast and the one in GetDestinationActions require the location to be a
			// BackupDestination; any other type throws InvalidCastException.
			if ((BackupDestination)backupLocation is S3RsyncServer)
				checksToPerform = s3Checks;

			if (((BackupDestination)backupLocation).Actions is IHasCustomPortableMediumReadyCheckResult)
			{
				checksToPerform = new IRestoreCheck[] { new BitLockerKeyCheck(), new BackupConnectionCheck() };
			}

			// Mounting happens before the try, so a throw from Mount reaches the caller without
			// passing through the unmount in finally.
			GetDestinationActions(backupLocation).Mount(false);

			try
			{
				// RunChecks may replace backupLocation on a retry, so finally unmounts the
				// location actually in use. A false result, from Skip or Abort, returns without
				// restoring but still unmounts.
				if (!RunChecks(checksToPerform, ref backupLocation))
					return;

				PerformRestore();
			}
			finally
			{
				// Mountable locations are unmounted only for a full catalogue; every other
				// location is always unmounted.
				if (backupLocation is IMountableDestination)
				{
					if (Catalogue.catalogueMetadata.FullCatalogue)
						GetDestinationActions(backupLocation).Unmount();
				}
				else
					GetDestinationActions(backupLocation).Unmount();

				// Leaves the catalogue on the original location whatever happened above.
				Catalogue.SetBackupDestination(OriginalBackupLocation);
			}
		}

		/// <summary>
		/// Sums file sizes without a restorer. Each traverser is filtered to the selections under
		/// its own path, combined with the VSS include filter, and each remaining file adds its
		/// size and one item. Two files of 100 and 250 bytes give 350, with items set to 2.
		/// </summary>
		ulong GetRestoreSizeLocal(out int items)
		{
			items = 0;
			ulong size = 0;

			// Handle simple restores.
			SelectionInfo selectionInfo = SelectionInfo.FromSelections(new WelmeVio.Traverser.BackupSelections.PathSelections(selections.FileTraverserSelections));

			Filter vssGlobalFilter = RestoreManager.GetVssIncludeFilter(Catalogue, selections.VssSelections);

			foreach (Traverser traverser in selections.Traverser)
			{
				Traverser relativeTraverser = traverser;

				relativeTraverser = new FilterTraverser(
					new SelectionFilter(selectionInfo.LookupDirectory(relativeTraverser.GetPath())) | vssGlobalFilter,
					relativeTraverser);

				foreach (KeyValuePair<Path, FileInfo> kvp in relativeTraverser.GetAllFilesAndFileInfos())
				{
					size += kvp.Value.Size;
					items++;
				}
			}
			return size;
		}

		/// <summary>
		/// A failure is reported as a failed restore and sets aborted, so a later Restore does
		/// nothing; the method then returns 0.
		/// </summary>
		public ulong GetRestoreSize(out int items)
		{
			items = 0;

			try
			{
				if (restorer != null)
					return restorer.GetRestoreSize(out items);

				return GetRestoreSizeLocal(out items);
			}
			catch (Exception e)
			{
				EventLog.AlternateLog("RestoreObject", "GetRestoreSize() failed with exception - " + e.ToString());
				this.result = TreeReplicator.TaskOutcome.Failed;
				OnReportItem(new ReportEventArgs(
					lsRestoreFailedWithException,
					e.Message,
					result,
					category, WelmeVio.BA.Restore.Reporting.ReportCategoryType.ErrorsWarnings));
				OnProgressUpdate(lsError, false);
				aborted = true;
			}
			return 0;
		}

		void PerformRestore()
		{
			try
			{
				OnProgressUpdate(lsRestoreStarted, true);

				WelmeVio.BA.Restore.Sources.ResponseType response = ResponseType.None;

				// The first pass uses the password the prompter already holds for this catalogue.
				passwordAttempt = 0;
				restorer.Password = cataloguePasswordPrompter.CurrentPassword(Catalogue.CatalogueID);

				do
				{
					response = ResponseType.None;
					// Reset before each pass; restorer_EndTask raises it to the worst outcome
					// among that pass's tasks.
					tasksOutcome = TreeReplicator.TaskOutcome.Succeeded;
					restorer.Restore();
					// Only a password error during the pass leads to a prompt. For example, pass 1
					// fails on the password with passwordAttempt 0, so no failed-password line
					// appears. Retry sets the new password, pass 2 runs with passwordAttempt 1,
					// and a second password error now reports Password failed.
					if (failedDueToPassword)
					{
						string password;
						response = CheckPassword(out password);
						restorer.Password = password;
					}
					passwordAttempt++;
				} while (response == ResponseType.Retry);

				// Skip or Abort at the password prompt has already set result to Cancelled.
				if (response == ResponseType.None)
				{
					OnProgressUpdate(lsRestoreCompleted, true);
					result = tasksOutcome;
				}
			}
			catch (BootModeError e)
			{
				// An Active Directory restore outside repair boot mode lands here. It is reported
				// as a failure with the boot-mode message, then the error text follows as a
				// warning.
				this.result = TreeReplicator.TaskOutcome.Failed;
				OnReportItem(new ReportEventArgs(
					lsBootModeError,
					string.Empty,
					result,
					category));
				OnProgressUpdate(lsRestoreFailed, false);
				OnReportItem(new ReportEventArgs(lsRestoreFailed, e.Message, new Result(ResultImagesType.Warning2), category));
			}
			catch (Exception e)
			{
				// Any other exception is reported twice: first the full exception text, then the
				// message under errors and warnings.
				this.result = TreeReplicator.TaskOutcome.Failed;
				OnReportItem(new ReportEventArgs(
					lsRestoreFailedWithException + "\n\r" + e.ToString(),
					string.Empty,
					result,
					category));
				OnReportItem(new ReportEventArgs(
					lsRestoreFailedWithException,
					e.Message,
					result,
					category, WelmeVio.BA.Restore.Reporting.ReportCategoryType.ErrorsWarnings));
				OnProgressUpdate(lsRestoreFailed, false);
				OnReportItem(new ReportEventArgs(lsRestoreFailed, e.Message, new Result(ResultImagesType.Warning2), category));
			}

			// The closing line is sent on every path and carries whatever result holds, including
			// Failed or Cancelled.
			OnReportItem(new ReportEventArgs(lsRestoreCompleted, category, result, category));
			// Read after the restore so that RebootRequired reflects this run.
			rebootRequired = restorer.RebootRequired;
		}

		/// <summary>
		/// Iterate over the Checks provided and determine the appropriate course of action if there is a failure
		/// </summary>
		bool RunChecks(IRestoreCheck[] checks, ref IBackupDestinationForFileCatalogues backupLocation)
		{
			bool checksPassed;
			ResponseType connectionResponse;
			bool firstPass = true;
			do
			{
				// Each pass starts as passed; the response to a failure decides the outcome.
				checksPassed = true;
				connectionResponse = ResponseType.None;
				// On a retry pass the current location is unmounted, and GetBackupLocation, which
				// now returns backupLocationToRetryWith, gives the one to mount. iSCSI imaging and
				// decorated destinations keep the location they already have.
				if (!firstPass && !(backupLocation is ISCSIForImaging) && !(backupLocation is DecoratedDestination))
				{
					GetDestinationActions(backupLocation).Unmount();
					backupLocation = GetBackupLocation();
					GetDestinationActions(backupLocation).Mount(false);
				}

				firstPass = false;
				foreach (IRestoreCheck check in checks)
				{
					OnProgressUpdate(string.Format(lsStarting, LocalizedEnums.ToString(check.CheckType)), true);

					Result checkResult = check.PerformCheck(restorer);

					// Only a Check result passes; any other result asks the checkFailed handlers
					// what to do.
					if (checkResult.ResultType == ResultImagesType.Check)
					{
						OnProgressUpdate(string.Format(lsEnding, LocalizedEnums.ToString(check.CheckType), checkResult.ToString()), true);
						checksPassed = true;
					}
					else
					{
						// GetSourceInfo fills in the current location, so a handler that answers
						// Retry without changing it retries the same place.
						CheckFailedEventArgs e = new CheckFailedEventArgs(GetSourceInfo(backupLocation), check.CheckType);
						connectionResponse = OnCheckFailed(e);
						switch (connectionResponse)
						{
							case ResponseType.Retry:
								OnProgressUpdate(string.Format(lsRetryWith, e.Info.Location.ToString()), true);
								backupLocationToRetryWith = e.Info.Location;
								// A password from the handler is kept as the BitLocker password
								// for the next attempt.
								if (!string.IsNullOrWhiteSpace(e.Info.Password))
									restorer.BitLockerPassword = e.Info.Password;
								break;
							case ResponseType.Skip:
								// Skip and Abort both report a connection problem whichever check
								// failed. Both return false, so Restore stops before restoring.
								checkResult.ResultType = ResultImagesType.Warning;
								checksPassed = false;
								Skip(connectionResponse, CheckType.BackupLocationConnection);
								break;
							case ResponseType.Abort:
								Abort();
								checksPassed = false;
								Skip(connectionResponse, CheckType.BackupLocationConnection);
								break;
							// IgnoreError counts as passed, but the break below still skips the
							// remaining checks.
							case ResponseType.IgnoreError:
								checksPassed = true;
								break;
							default:
								// Any response other than the four handled above throws.
								throw new ApplicationException("CheckConnection result was not retry, skip or abort.  Those should be the only options.  What did you do?");
						}
						// Any failure ends this pass of the foreach, so only passing checks reach
						// the report line below.
						break;
					}
					if (reportItem != null)
						reportItem(this, new ReportEventArgs(LocalizedEnums.ToString(check.CheckType), " ", checkResult, category));
				}
			} while (connectionResponse == ResponseType.Retry);
			// Listeners are told about the restorer after the checks, whether they passed or not.
			OnRestorerChanged(restorer);
			return checksPassed;
		}

		/// <summary>
		/// Marks the restore as skipped and closes every task as Cancelled. CheckType.None adds no
		/// report line.
		/// </summary>
		void Skip(ResponseType response, CheckType problem)
		{
			result = TreeReplicator.TaskOutcome.Cancelled;
			foreach (WelmeVio.Restore.RestoreTask rt in GetTasks())
				OnEndTask(rt, TreeReplicator.TaskOutcome.Cancelled);
			// The response name, such as Skip or Abort, becomes the progress text.
			OnProgressUpdate(response.ToString(), false);
			switch (problem)
			{
				case CheckType.BackupLocationConnection:
					OnReportItem(new ReportEventArgs(string.Format(lsSkippedRestore, Catalogue.JobName, Catalogue.Label), string.Empty, category, WelmeVio.BA.Restore.Reporting.ReportCategoryType.ErrorsWarnings));
					break;
				case CheckType.PasswordRequired:
					// The response name fills the verb slot, so an abort reads as User chose to
					// Abort restore from the job and label.
					OnReportItem(new ReportEventArgs(string.Format(lsPasswordFailedAbort, response.ToString(), Catalogue.JobName, Catalogue.Label), string.Empty, category, WelmeVio.BA.Restore.Reporting.ReportCategoryType.ErrorsWarnings));
					break;
			}
		}

		WelmeVio.BA.Restore.Sources.ResponseType CheckPassword(out string password)
		{
			Result passwordCheck = new Result();
			password = string.Empty;

			WelmeVio.BA.Restore.Sources.ResponseType passwordResponse;
			SourceInfo info = new SourceInfo(Catalogue);
			// Handlers receive the catalogue's SourceInfo and put the new password into it.
			passwordResponse = OnCheckFailed(new CheckFailedEventArgs(info, CheckType.PasswordRequired));
			switch (passwordResponse)
			{
				// Retry clears the password flag so the next pass starts clean. Skip and Abort
				// leave password empty, which PerformRestore still assigns to the restorer before
				// its loop ends.
				case ResponseType.Retry:
					password = info.Password;
					failedDueToPassword = false;
					break;
				case ResponseType.Skip:
					Skip(passwordResponse, CheckType.PasswordRequired);
					passwordCheck.ResultType = ResultImagesType.Warning;
					break;
				case ResponseType.Abort:
					Abort();
					Skip(passwordResponse, CheckType.PasswordRequired);
					passwordCheck.ResultType = ResultImagesType.MinorError;
					break;
				default:
					// Any response other than Retry, Skip or Abort throws.
					throw new ApplicationException("CheckPassword result was not retry, skip or abort.  Those should be the only options.  What did you do?");
			}

			reportItem(this, new ReportEventArgs(lsCheckPassword, " ", passwordCheck, category));

			return passwordResponse;
		}

		Restorer GetRestorer()
		{
			return GetRestorer(GetBackupLocation());
		}

		Restorer GetRestorer(IBackupDestinationForFileCatalogues backupLocation)
		{
			// The catalogue is pointed at the location before the factory runs; Restore later
			// repoints it as needed.
			Catalogue.SetBackupDestination(backupLocation);

			// The factory receives the selections, the catalogue's embedded-engine flag and the
			// password prompter.
			Restorer ret = RestorerFactory.Instance.Create(this.selections, Catalogue.HasEmbeddedExchangeEngine, cataloguePasswordPrompter);
			// RenameVersions becomes the restorer's file renamer and reads renameIndex each time
			// it is called.
			ret.FileRenamer = RenameVersions;
			ret.StartTask += restorer_StartTask;
			ret.EndTask += restorer_EndTask;
			ret.FileRestored += restorer_FileRestored;
			ret.FileRestoring += restorer_FileRestoring;
			ret.RestoringOngoing += restorer_RestoringOngoing;
			ret.DownloadOngoing += restorer_DownloadOngoing;
			ret.LogMessage += restorer_LogMessage;
			ret.Error += restorer_Error;
			ret.AttemptingServiceStart += result_AttemptingServiceStart;
			ret.AttemptingServiceStop += result_AttemptingServiceStop;
			ret.ServiceStarted += result_ServiceStarted;
			ret.ServiceStopped += result_ServiceStopped;
			ret.ServiceStartError += result_ServiceStartError;
			ret.ServiceStopError += result_ServiceStopError;
			ret.VssComponentRestore += result_VssComponentRestore;
			if (ret is MailboxRestorer)
				(ret as MailboxRestorer).MailboxMatcherEvent += mailboxMatcherHandler;
			// An inner restorer's task, progress and log events go through the same handlers. Its
			// Error and service events are not subscribed here.
			if (ret.InnerRestorer != null)
			{
				ret.InnerRestorer.StartTask += restorer_StartTask;
				ret.InnerRestorer.EndTask += restorer_EndTask;
				ret.InnerRestorer.FileRestored += restorer_FileRestored;
				ret.InnerRestorer.FileRestoring += restorer_FileRestoring;
				ret.InnerRestorer.RestoringOngoing += restorer_RestoringOngoing;
				ret.InnerRestorer.DownloadOngoing += restorer_DownloadOngoing;
				ret.InnerRestorer.LogMessage += restorer_LogMessage;
				ret.InnerRestorer.VssComponentRestore += result_VssComponentRestore;
			}
			ret.ChangeBackupMediumEvent += result_MediumChangeRequired;
			// The restorer gets this object as canceller, so the Cancelled flag set by Abort
			// reaches it.
			ret.RegisterCanceller(this);

			return ret;
		}

		/// <summary>
		/// Some (a partial success) shows as a warning; None, or any status other than the two
		/// checked, shows as an error.
		/// </summary>
		void result_VssComponentRestore(object sender, VssComponentVisitorArgs e)
		{
			ResultImagesType resultAction = ResultImagesType.Error;
			if (e.Status == VssSuccessStatus.All)
				resultAction = ResultImagesType.Check;
			if (e.Status == VssSuccessStatus.Some)
				resultAction = ResultImagesType.Warning2;

			string componentName;
			// GetComponentName's return value becomes the report detail, and the writer's display
			// name becomes the category.
			OnReportItem(new ReportEventArgs(
				lsComponentRestored,
				ComponentUtil.GetComponentName(e.ComponentInfo, out componentName),
				new Result(resultAction),
				e.WriterMetadata.DisplayWriterName));
		}

		/// <summary>
		/// A failed service start is graded MajorError, while a failed stop is only Warning2.
		/// </summary>
		void result_ServiceStartError(object sender, ServiceErrorEventArgs e)
		{
			OnReportItem(new ReportEventArgs(
				lsServiceStartFailed,
				e.ErrorMessage,
				new Result(ResultImagesType.MajorError),
				e.WriterMetadata.DisplayWriterName));
		}

		void result_ServiceStopError(object sender, ServiceErrorEventArgs e)
		{
			OnReportItem(new ReportEventArgs(
				lsServiceStopFailed,
				e.ErrorMessage,
				new Result(ResultImagesType.Warning2),
				e.WriterMetadata.DisplayWriterName));
		}

		void result_ServiceStarted(object sender, ServiceEventArgs e)
		{
			OnReportItem(new ReportEventArgs(
				lsStarted,
				e.ServiceName,
				new Result(ResultImagesType.Check),
				e.WriterMetadata.DisplayWriterName));
		}

		void result_ServiceStopped(object sender, ServiceEventArgs e)
		{
			OnReportItem(new ReportEventArgs(
				lsStopped,
				e.ServiceName,
				new Result(ResultImagesType.Check),
				e.WriterMetadata.DisplayWriterName));
		}

		void result_AttemptingServiceStart(object sender, ServiceEventArgs e)
		{
			OnProgressUpdate(string.Format(lsStarting, e.ServiceName), false);
		}

		void result_AttemptingServiceStop(object sender, ServiceEventArgs e)
		{
			OnProgressUpdate(string.Format(lsStopping, e.ServiceName), false);
		}

		void result_MediumChangeRequired(object sender, ChangeMediumEventArgs e)
		{
			if (ChangeOfMediumRequired != null)
				ChangeOfMediumRequired(sender, e);
		}

		void KillRestorer(Restorer restorer)
		{
			restorer.StartTask -= restorer_StartTask;
			restorer.EndTask -= restorer_EndTask;
			restorer.FileRestoring -= restorer_FileRestoring;
			restorer.FileRestored -= restorer_FileRestored;
			restorer.LogMessage -= restorer_LogMessage;
			restorer.Error -= restorer_Error;
		}

		void restorer_StartTask(WelmeVio.Restore.RestoreTask obj)
		{
			// The task start goes to the report before listeners hear of it.
			OnReportItem(new ReportEventArgs(string.Format(lsStartingTask, obj.Key), category));
			OnStartTask(obj);
		}

		void restorer_Error(Path x1, RestoreError x2)
		{
			// Counted before the password test, so password errors also count toward
			// MAX_ERRORS_TO_REPORT and the overflow summary.
			this.numErrorsReceived++;

			// Password errors skip fileRestoreFailed and the report; they only flag PerformRestore
			// to prompt.
			if (x2 is PasswordError)
			{
				if (passwordAttempt > 0)
					OnProgressUpdate(lsPasswordFailed, true);
				failedDueToPassword = true;
				return;
			}

			OnFileRestoreFailed(x1, x2);

			// Only the first MAX_ERRORS_TO_REPORT errors get their own report line, but every
			// non-password error reaches fileRestoreFailed.
			if (numErrorsReceived <= MAX_ERRORS_TO_REPORT)
			{
				string errorString = x2.Message.ToString();
				// When the error concerns a path, its logical path is added in brackets after the
				// message.
				if (!x1.IsEmpty)
					errorString += " (" + x1.LogicalPath + ")";

				OnReportItem(new ReportEventArgs(
					lsError,
					errorString,
					new Result(ResultImagesType.Warning2),
					category, WelmeVio.BA.Restore.Reporting.ReportCategoryType.ErrorsWarnings));
			}
		}

		void restorer_LogMessage(string obj)
		{
			OnReportItem(new ReportEventArgs(obj, string.Empty, category));
		}

		void restorer_FileRestored(Path obj, ulong fileSize)
		{
			OnFileRestored(obj, fileSize);
		}

		void restorer_FileRestoring(Path obj, ulong fileSize)
		{
			OnFileRestoring(obj, fileSize);
		}

		void restorer_RestoringOngoing(ulong size)
		{
			OnRestoringOngoing(size);
		}

		void restorer_DownloadOngoing(ulong size)
		{
			OnDownloadOngoing(size);
		}

		void restorer_EndTask(WelmeVio.Restore.RestoreTask x1, TreeReplicator.TaskOutcome x2)
		{
			OnReportItem(new ReportEventArgs(LocalizedEnums.ToString(x2), string.Empty, x2, category));
			// Keeps the highest outcome of the pass, so an outcome ranked lower than the current
			// one never replaces it.
			if (x2 > tasksOutcome)
				tasksOutcome = x2;
			OnEndTask(x1, x2);
		}

		IBackupDestinationForFileCatalogues GetBackupLocation()
		{
			// A retry location set by RunChecks wins, then the user-provided alternate. The
			// confirmed alternate applies only when the original has a destination path.
			if (backupLocationToRetryWith != null)
				return backupLocationToRetryWith;

			if (alternateBackupLocation_UserProvided != null)
				return alternateBackupLocation_UserProvided;

			if (originalBackupLocation is IBackupDestinationWithDestinationPath &&
				alternateBackupLocation_Confirmed != null)
				return alternateBackupLocation_Confirmed;

			return originalBackupLocation;
		}

		SourceInfo GetSourceInfo(IBackupDestinationForFileCatalogues backupLocation)
		{
			SourceInfo sourceInfo = new SourceInfo(Catalogue);
			// With a null location, the SourceInfo keeps what it got from the catalogue.
			if (backupLocation != null)
				sourceInfo.Location = backupLocation;

			return sourceInfo;
		}

		Path.Component RenameVersions(Path.Component FileNameComponent)
		{
			// With renameIndex 2, for example, the name goes through GetFileVersionName with index
			// 2; at -1 the component is returned unchanged.
			if (renameIndex > -1)
				return new Path.Component(WelmeVio.Restore.PathBasedRestorer.GetFileVersionName(FileNameComponent.ToString(), renameIndex));

			return FileNameComponent;
		}

		static DestinationActions GetDestinationActions(IBackupDestinationForFileCatalogues backupLocation)
		{
			// Throws InvalidCastException for a location that is not a BackupDestination.
			return ((BackupDestination)backupLocation).Actions;
		}
		public void LaunchMailboxMatcher()
		{
			// Only mailbox restorers have a matcher; for any other restorer this does nothing.
			if (restorer is MailboxRestorer)
				(restorer as MailboxRestorer).LaunchMailboxMatcher(true);
		}

		public List<RestoreTask> GetTasks()
		{
			// need to create a copy.  if we provide the list directly, it'll get changed during the restore and we don't want that
			List<RestoreTask> copy = new List<RestoreTask>(restorer.Tasks);
			// The copy holds the same task objects, so these description and rename updates also
			// apply to the restorer's own tasks.
			copy.ForEach(task =>
			{
				if (task is PathBasedRestoreTask)
				{
					(task as PathBasedRestoreTask).UpdateOriginalToDescription(restorer);
					(task as PathBasedRestoreTask).UpdateRestoreFromDescription(restorer);
					(task as PathBasedRestoreTask).RenameIndex = RenameIndex;
				}
			});

			return copy;
		}

		public bool Cancelled { get { return cancelled; } }

		public bool CancelEnabled { set { cancelEnabled = value; } }

		public bool CancelAcknowledged { set { this.cancelAcknowledged = value; } }

		/// <summary>
		/// Sets cancelled, which the registered restorer can read through IGetCancelProperty.
		/// Callers then call Skip too, so tasks get Cancelled twice.
		/// </summary>
		public void Abort()
		{
			cancelled = true;
			// CheckType.None closes the tasks without a report line; the aborted line below names
			// the job and label instead.
			Skip(WelmeVio.BA.Restore.Sources.ResponseType.Abort, CheckType.None);
			result = TreeReplicator.TaskOutcome.Cancelled;
			OnProgressUpdate(lsRestoreAborted, false);
			OnReportItem(new ReportEventArgs(string.Format(lsAbortedRestore, Catalogue.JobName, Catalogue.Label), string.Empty, result, category));

			// Later Restore calls return at once.
			aborted = true;
		}
		#endregion
	}
}
