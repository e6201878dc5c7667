/*
 * Defines the error and exception types raised during a restore, an rsync-based restorer, a
 * restorer that reads a single Zip archive file, and a factory that picks a backup searcher. Each
 * error type stores the values passed to its constructor and builds its Message from them on
 * demand. RsyncRestorer sets fixed rsync options in its constructor and per-run options in
 * DoRestore. It then prepares decryption keys in a temporary directory, runs one rsync synchronise
 * or copy per task, and reports restored files through rsync log events. ZipFileRestorer looks for
 * an auxiliary zip beside the archive and reports copy progress in 1 GiB steps.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.IO;
using System.Collections.Generic;
using WelmeVio.Globalization;
using WelmeVio.BA;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.Preferences;
using WelmeVio.Traverser;
using WelmeVio.Traverser.BackupSelections;
using WelmeVio.Settings;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Rsync;
using WelmeVio.Replicator;
using WelmeVio.Zip;
using WelmeVio.Logging;
using WelmeVio.BA.BackupDestinations.Portable;
using System.Linq;
using Path = WelmeVio.Traverser.Path;
using Options = WelmeVio.Rsync.Options;

namespace WelmeVio.Restore
{
	/// <summary>
	/// Wraps the exception that stopped unzipping, so the wrapped exception's stack trace and
	/// message are used whenever one was given.
	/// </summary>
	[Serializable]
	public class UnzipError : RestoreError
	{
		Exception		causingException;
		public	UnzipError(
			Exception	ex
		)
		{
			causingException = ex;
		}

		protected UnzipError(
			SerializationInfo	info,
			StreamingContext	context
		) : base(info, context)
		{
		}

		/// <summary>
		/// Returns the wrapped exception's trace so the report points at the failing unzip code
		/// rather than at where this error was created.
		/// </summary>
		public override string StackTrace {
			get {
				if (causingException != null) {
					return (causingException.StackTrace);
				}
				else {
					return base.StackTrace;
				}
			}
		}

		public override string Message {
			get {
				if (causingException != null) {
					// For example, a wrapped message "CRC mismatch" becomes "Unzip error: CRC
					// mismatch".
					return ("Unzip error: " + (causingException.Message));
				}
				else {
					return "Unzip error";
				}
			}
		}
	}

	[Serializable]
	public class PasswordError : RestoreError
	{
		/// <summary>
		/// When true, Message gives the localized "unable to read the password" text instead of the
		/// generic text; the default is false.
		/// </summary>
		readonly bool _unableToReadPassword;

		public PasswordError(bool unableToReadPassword = false) {
			_unableToReadPassword = unableToReadPassword;
		}

		protected PasswordError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		public override string Message {
			get {
				if (!_unableToReadPassword) {
					return("Password error");
				} else {
					return EncryptedDestinationExtensions.lsUnableToReadThePassword;
				}
			}
		}
	}

	[Serializable]
	public class ReconstructionError : RestoreError
	{
		public ReconstructionError(
			string		errorMessage,
			Exception	e
		) : base(errorMessage, e)
		{
		}

		protected ReconstructionError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}
	}

	[Serializable]
	public class ServiceError : RestoreError
	{
		string	serviceName;
		string	errorMessage;

		public ServiceError(
			string	serviceName,
			string	errorMessage
		)
		{
			this.serviceName  = serviceName;
			this.errorMessage = errorMessage;
		}

		protected ServiceError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		public string ServiceName {
			get {return serviceName;}
		}

		public string ErrorMessage {
			get {return errorMessage;}
		}

		/// <summary>
		/// For example, serviceName "Spooler" and errorMessage "timeout" give "Spooler: timeout";
		/// the start and stop subclasses add a further prefix to this.
		/// </summary>
		public override string Message {
			get {return (serviceName + ": " + errorMessage);}
		}
	}

	[Serializable]
	public class StartServiceError : ServiceError
	{
		public StartServiceError(
			string	serviceName,
			string	errorMessage
		) : base(serviceName, errorMessage)
		{
		}

		protected StartServiceError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		/// <summary>
		/// Combined with the base text, this gives for example "Error starting service: Spooler:
		/// timeout".
		/// </summary>
		public override string Message {
			get {return("Error starting service: " + base.Message);}
		}
	}

	[Serializable]
	public class StopServiceError : ServiceError
	{
		public StopServiceError(
			string	serviceName,
			string	errorMessage
		) : base(serviceName, errorMessage)
		{
		}

		protected StopServiceError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		public override string Message {
			get {return("Error stopping service: " + base.Message);}
		}
	}

	[Serializable]
	public class BootModeError : RestoreError
	{
		int expectedBootMode;
		int actualBootMode;

		public int ExpectedBootMode {
			get {return expectedBootMode;}
		}

		public int ActualBootMode {
			get {return actualBootMode;}
		}

		public BootModeError(
			int	expectedBootMode,
			int	actualBootMode
		)
		{
			this.expectedBootMode = expectedBootMode;
			this.actualBootMode   = actualBootMode;
		}

		protected BootModeError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		/// <summary>
		/// Maps boot mode numbers 0 to 3 to display names; any other value yields "Unknown".
		/// </summary>
		private static string formatBootMode(int bootMode) {
			switch (bootMode) {
				case 0 : return("Normal");
				case 1 : return("Safe");
				case 2 : return("Safe with Networking");
				case 3 : return("Directory Services Repair");
				default: return("Unknown");
			}
		}

		public override string Message {
			// {0} is used twice so the required mode is repeated in the reboot advice; expected 1
			// and actual 0 read "required mode: Safe, actual mode: Normal.  Please reboot into
			// Safe mode…".
			get {return(string.Format("Incorrect boot mode: required mode: {0}, actual mode: {1}.  Please reboot into {0} mode to perform the restore.", 
				formatBootMode(expectedBootMode),
				formatBootMode(actualBootMode)
			));}
		}
	}

	[Serializable]
	public class MissingCatalogueError : RestoreError
	{
		PathCatalogueSerialTable	paths;

		public MissingCatalogueError(
			PathCatalogueSerialTable	filePaths
		)
		{
			paths = filePaths;
		}

		protected MissingCatalogueError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		/// <summary>
		/// The public overload lists every path; Message limits the list to 30.
		/// </summary>
		public string GetPathsString() {
			return GetPathsString(int.MaxValue);
		}

		private string GetPathsString(int maximumPath) {
			int 			count;
			StringBuilder	pathsString;

			count = 0;

			pathsString = new StringBuilder();
			pathsString.AppendLine("The following file(s) were not restored due to missing backup catalogue:");

			// Each entry is printed as "path (serial)". The limit is checked before each entry:
			// with 31 entries and a limit of 30, 30 lines are printed followed by "... truncated
			// ...". With exactly 30 entries, no marker is added because the loop ends first.
			foreach(KeyValuePair<string, ushort> fpsn in paths) {
				if (count >= maximumPath) {
					pathsString.AppendLine("... truncated ...");
					break;
				}

				pathsString.AppendLine(string.Format("{0} ({1})", fpsn.Key, fpsn.Value));
				++count;
			}

			return(pathsString.ToString());
		}

		public override string Message {
			get {return GetPathsString(30);}
		}
	}

	[Serializable]
	public class FileNotFoundInTapeError : RestoreError
	{
		string	fileName;
		ushort	serial;

		public FileNotFoundInTapeError(
			string	fileName,
			ushort	serial
		)
		{
			this.fileName = fileName;
			this.serial   = serial;
		}

		protected FileNotFoundInTapeError(
			SerializationInfo 	info, 
			StreamingContext 	context
		) : base(info, context)
		{
		}

		public override string Message {
			// For example, ("a.txt", 7) gives "a.txt (Serial=7) not found in tape.".
			get {return(string.Format("{0} (Serial={1}) not found in tape.", fileName, serial));}
		}
	}
}

namespace WelmeVio.Restore
{
	[Serializable]
	public abstract class RestoreException : Exception
	{
		/// <summary>
		/// A format string with one placeholder, filled with the path's LogicalPath by
		/// PathNotFoundInBackupException.
		/// </summary>
		[LocalizedSetting]
		[LocalizedSettingVerification(1, new string[] { })]
		public static string lsPathNotFoundInBackup = "Path not found in backup: {0}";

		/// <summary>
		/// The static constructor runs before the type is first used, so StaticSettings can replace
		/// lsPathNotFoundInBackup with a localized value before any message is formatted.
		/// </summary>
		static RestoreException() {
			StaticSettings.Load(typeof(RestoreException));
		}

		protected RestoreException() : base() {}
		protected RestoreException(string message) : base(message) {}
		public RestoreException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

	[Serializable]
	public class InvalidBackupLocationException : RestoreException
	{
		BackupLocationInfo backupLocation;

		public InvalidBackupLocationException(string message, BackupLocationInfo backupLocation) : base(message)
		{
			this.backupLocation = backupLocation;
		}

		public InvalidBackupLocationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public BackupLocationInfo BackupLocation
		{
			get
			{
				return backupLocation;
			}
		}
	}

	[Serializable]
	public class PathNotFoundInBackupException : RestoreException
	{
		Path path;

		/// <summary>
		/// The message is formatted from path.LogicalPath at construction, so path must not be
		/// null.
		/// </summary>
		public PathNotFoundInBackupException(Path path) :
			base(string.Format(lsPathNotFoundInBackup, path.LogicalPath))
		{
			this.path = path;
		}

		public PathNotFoundInBackupException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public Path Path {
			get {
				return path;
			}
		}
	}
}

namespace WelmeVio.Restore
{
	public class RsyncRestorer : PathBasedRestorer
	{
		Options					options;
		RsyncReplicator			replicator;
		StreamWriter			logger;

		/// <summary>
		/// Options are keyed by the catalogue's job ID. ACLs and VSS are turned off and verbose
		/// output is on, and the copy flags are taken from the base restorer's properties.
		/// </summary>
		public RsyncRestorer(RestoreSelections selections) : base(selections, false)
		{
			options						= new Options(Catalogue.JobID);
			options.NoAcl				= true;
			options.SetupPackagePaths(RsyncPackage.AvailableVersions.Fast_Bitmask);

			options.UseVSS				= false;
			options.Verbose				= true;

			options.CopyTimeStamps		= CopyTimeStamps;
			options.CopyAttributes		= CopyAttributes;
			options.DryRun				= DryRun;
			options.ReparsePointAction	= ReparsePointAction;

			if (BackupLocationInfo.BackupDestination is WelmeVio.Rsync.IRsyncOptionsSetter) {
				((WelmeVio.Rsync.IRsyncOptionsSetter)(BackupLocationInfo.BackupDestination)).SetOptions(options);
			}

			replicator					= new RsyncReplicator(options);

			// The first handler forwards output to the restore log. The second writes each line to
			// the log file and flushes it, but only while DoRestore has logger open, since logger
			// is null otherwise.
			replicator.Wrapper.OutputEvent += HandleOutputText;
			replicator.Wrapper.OutputEvent += delegate(Maybe<string> ms, bool detailed) {
				if (logger != null) {
					foreach (string s in ms) {
						logger.WriteLine(s);
						logger.Flush();
					}
				}
			};
		}

		public sealed override bool TestConnection(out IEnumerable<string> notUsedErrorDetails) {
			notUsedErrorDetails = Enumerable.Empty<string>();
			// Succeeds only when rsync's exit code is Success; no error details are produced.
			var res = (replicator.TestConnection(BackupPath) == RsyncExitCode.Success);

			return res;
		}

		public sealed override bool ExtractionRequired {
			get {
				return true;
			}
		}

		protected sealed override bool FilterRequiresBackupPath {
			get {
				return true;
			}
		}

		/// <summary>
		/// Returns true at once when the catalogue holds no rsyncrypto keys, leaving
		/// rsyncryptoTmpDir unchanged. Otherwise it creates a random temporary directory and points
		/// the decrypt options at id_rsa and file.key inside it. It then extracts the keys with the
		/// password. A false result makes DoRestore raise PasswordError.
		/// </summary>
		private bool setupRsyncryptoKeys(
			TreeReplicator	replicator,
			ref Path		rsyncryptoTmpDir) {
			if (!Catalogue.HasRsyncryptoKeys) {
				return(true);
			}

			rsyncryptoTmpDir						= Path.GetRandomTempFilePath("RR01");

			replicator.TouchDestination(rsyncryptoTmpDir);

			options.EncryptionOptions.Mode			= WelmeVio.Rsync.EncryptionOptions.ModeType.Decrypt;
			options.EncryptionOptions.TimesOnly		= true;
			options.EncryptionOptions.PrivateKeyPath	= rsyncryptoTmpDir.Construct(new global::WelmeVio.Traverser.Path.Component("id_rsa"    ));
			options.EncryptionOptions.FileKeyPath	= rsyncryptoTmpDir.Construct(new global::WelmeVio.Traverser.Path.Component("file.key"));

			var extracted = false;

			// extract Rsyncrypto keys from catalogue
			foreach (string s in Password) {
				// extracted holds the result of the last attempt and stays false when Password
				// yields no value.
				extracted = Catalogue.ExtractRyncryptoKeysDirectory(s, rsyncryptoTmpDir);
			}

			if (extracted && Catalogue.HasRsyncObfuscationFile) {
				options.EncryptionOptions.ObfuscationFilePath = Catalogue.RsyncObfuscationTmpFilePath;
				options.EncryptionOptions.Deobfuscate         = true;
			}

			return(extracted);
		}

		Path rsyncBackupPathFromOriginalPath(Path originalPath) {
			if (!Catalogue.HasRsyncObfuscationFile) {
				// no obfuscation - we can use the normal methods
				return(BackupPathFromOriginalPath(originalPath));
			}

			// obfuscation mode
			foreach (KeyValuePair<Path, Path> pp in TranslationMap) {
				if ((originalPath == pp.Key) || (originalPath.IsSubPath(pp.Key))) {
					return(originalPath.Reparent(
						pp.Key,
						pp.Value.Construct(RsyncWrapper.ObfuscationMarker)
					));
				}
			}

			throw(new PathNotFoundInBackupException(originalPath));
		}

		protected sealed override void DoRestore(
			IVssRestoreManager	vssRestoreManager
		) {
			// Per-run settings are copied on every call because they can change after the
			// constructor has run.
			options.DeleteFiles				= deleteExisting;
			options.OverWrite				= overwriteExistingFiles;
			options.UpdateOnly				= restoreNewerFilesOnly;

			options.DryRun					= DryRun;
			options.ReparsePointAction		= ReparsePointAction;

			options.AddVssInclusions					(vssRestoreManager.Inclusions);
			options.AddVssExclusions					(vssRestoreManager.Exclusions);

			options.IgnoreSystemVolumeInformationFolder	= true;
			// Excludes the System Volume Information folder on the target side, so the restore
			// leaves that folder of the volume untouched.
			options.AddFileExclusion					("*", @"\System Volume Information\", true, Applicability.Target);

			// passing --compare-dest seems to confuse rsync into leaving some missing files
			options.CompareDestType						= CompareDestType.None;

			var rsy = replicator.Wrapper;

			// Registers the cancel manager so that cancelling the restore can stop the rsync run.
			rsy.RegisterCanceller(cancelManager);

			// A TreeReplicator over the same options. It provides the log and error events,
			// creates parent directories and creates the key directory.
			var proxy = new TreeReplicator(options);

			proxy.LogEntryText		+= OnLogMessage;
			proxy.ErrorEntryText	+= OnLogMessage;
			proxy.ErrorEntry		+= HandleErrorEntry;

			// new StreamWriter(path) overwrites the existing file, so each run starts a fresh
			// RsyncRestorer.log in the logs folder.
			var logPath				= System.IO.Path.Combine(BasicPreferences.GetInstance().LogsPath, "RsyncRestorer.log");

			// Assigning logger here lets the output handler set up in the constructor write into
			// this file for the duration of the run.
			using (var logWriter    = (logger = new StreamWriter(logPath))) {
                // Starts empty so the finally block has a value to pass even when key setup was
                // skipped or failed.
                Path rsyncryptoTmpDir		= Path.Empty;
				try {

				// Must run before the NTFS stream settings and the tasks, because it sets the
				// encryption mode and key paths they rely on.
				if (!setupRsyncryptoKeys(proxy, ref rsyncryptoTmpDir)) {
					OnError(new PasswordError());
					return;
				}

                if (RestoreNtfsStreams)
                {
                    options.EncryptionOptions.RestoreNtStreams = true;
                    options.EncryptionOptions.BackupNtStreams = true;
                    options.EncryptionOptions.TimesOnly = true;
                }
                else
                {
                    options.EncryptionOptions.ExcludeNtStreamsDirs = true;
                }

				foreach (var t in Tasks) {
					var	originalPath	= t.Path;

					OnStartTask(t);

					var backupPath	= BackupPathFromOriginalPath(originalPath);
					var rsyBackPath	= rsyncBackupPathFromOriginalPath(originalPath);
					var restorePath	= RestorePathFromOriginalPath(originalPath);

					var _				= (Maybe<Path>)originalPath;

					var size       = 0UL;					
					var handle     = HandleFoundSourceFile(backupPath, restorePath, size);

					foreach (var ts in TranslatedSelections) {
						// When translated selections exist, they are rewritten relative to this
						// task's backupPath before each run.
						options.MaybeSelections = Maybe.Create<IPathSelections>(new TranslatedSelections(p => p.RelativeTo(backupPath), ts));
					}

					// A directory restore needs the target itself to exist, while a file copy only
					// needs its parent.
					if (t.IsDirectory) {
						proxy.CreateDestinationParents(restorePath);
					} else {
						proxy.CreateDestinationParents(restorePath.Parent);
					}

					// The handler is attached for this one call only, so file events are matched
					// to this task's restorePath.
					rsy.LogEvent += handle;
					// Directories are synchronised and single files are copied, both from the
					// backup location re-pointed at rsyBackPath.
					var rmExitCode = t.IsDirectory ? rsy.Synchronise(BackupPath.WithLocalPath(rsyBackPath), restorePath, _) : rsy.CopyFile(BackupPath.WithLocalPath(rsyBackPath), restorePath, _);
					rsy.LogEvent -= handle;
					var outcome    = RsyncReplicator.exitCode2TaskOutcome(rmExitCode);

					switch (outcome) {
						case WelmeVio.Replicator.TreeReplicator.TaskOutcome.Succeeded:
							break;

						default:
							// Any outcome other than Succeeded is reported together with the rsync
							// exit code.
							OnError(originalPath, new RsyncRestoreError(rmExitCode));

							break;
					}

					// Any outcome but Succeeded marks the directory as failed for the VSS manager.
					if (outcome != WelmeVio.Replicator.TreeReplicator.TaskOutcome.Succeeded) {
						vssRestoreManager.SetDirectoryFailed(originalPath);
					}

					OnEndTask(t, outcome);
				}

				} finally {
					// Removes the temporary key directory on every exit path, including the
					// PasswordError return and any exceptions.
					DirectoryRemover.RemoveDirectory(rsyncryptoTmpDir);
				}
			}

			// Cleared so that later output is no longer written to the disposed writer.
			logger	= null;
		}

		/// <summary>
		/// Reports each Send or Receive event whose path is not empty. If restorePath is an
		/// existing directory, only the event's file name is appended to it; for example, D:\R and
		/// x\a.txt report D:\R\a.txt. Otherwise restorePath itself is reported, which covers a
		/// single-file restore.
		/// </summary>
		RsyncWrapper.LogEventHandler HandleFoundSourceFile(Path backupPath, Path restorePath, UInt64 sizeOfFile) {
			return (eventType, path, fileSize, bytesTransferred, message) => {
				if (eventType == RsyncWrapper.LogEventType.Send || eventType == RsyncWrapper.LogEventType.Receive) {
					if (path.IsEmpty) {
						return;
					}

					if (new FilesystemTraverser(restorePath).DirectoryExists()) {
						OnFileRestored(restorePath.Construct(path.FileName), bytesTransferred);
					} else {
						OnFileRestored(restorePath, bytesTransferred);
					}
				}
			};
		}

		void HandleOutputText(Maybe<string> text, bool detailed) {
			foreach (string line in text) {
				OnLogMessage(line);
			}
		}

		public sealed override global::WelmeVio.Traverser.Traverser BackupLocationTraverser {
			get {
				return(RsyncTraverser);
			}
		}

		RsyncTraverser RsyncTraverser {
			get {
				return(replicator.GetTraverser(BackupPath));
			}
		}

		/// <summary>
		/// First searches for the catalogue directory at the backup path. The search from the
		/// backup path's parent is wrapped in Lazy, so it is built only when it is evaluated. In
		/// the directory found, it looks for "&lt;Catalogue.Name&gt;.bac", for example Job1.bac,
		/// and returns Nothing if that file is absent.
		/// </summary>
		Maybe<Path> GetBackupCatalogueRemotePath() {
			var remoteTraverser = RsyncTraverser;

			return(
				FindBackupCatalogueDirectory(remoteTraverser) +
				new Lazy<Maybe<global::WelmeVio.Traverser.Traverser>>(() => FindBackupCatalogueDirectory(replicator.GetTraverser(remoteTraverser.ICygwinPath.Parent)))
			).Bind(t => {
				var backupCatalogueName = new global::WelmeVio.Traverser.Path.Component(Catalogue.Name + ".bac");

				foreach (var tfi in t.GetFiles()) {
					if (tfi.Key == backupCatalogueName) {
						return(Maybe<Path>.Just(t.GetPath().Construct(backupCatalogueName)));
					}
				}

				return(Maybe<Path>.Nothing);
			});
		}

		protected sealed override bool backupCataloguePathIsTemporary {
			get {return(true);}
		}

		protected override Func<global::WelmeVio.Traverser.Traverser, IEnumerable<KeyValuePair<Path, global::WelmeVio.Traverser.FileInfo>>> ItemEnumeratorForRestoreSizeCalculator {
			get {
				return x => x.GetAllFilesAndFoldersAndFileInfos(true);
			}
		}

		/// <summary>
		/// Uses the first path in BackupLocationInfo and throws ApplicationException when there is
		/// none.
		/// </summary>
		ICygwinPath BackupPath {
			get {
				foreach (ICygwinPath backupPath in BackupLocationInfo.Path) {
					return(backupPath);
				}

				throw(new ApplicationException("RsyncRestorer.BackupPath: no Path in BackupLocationInfo"));
			}
		}
	}
}

namespace WelmeVio.Restore
{
	/// <summary>
	/// Restores from a Zip archive file
	/// </summary>
	class ZipFileRestorer : ZipRestorer
	{
		/// <summary>
		/// Bytes of the current file already passed to OnRestoringOngoing; both counters are reset
		/// to zero in HandleStartFile.
		/// </summary>
		ulong					fileSizeReported;
		ulong					bytesCopiedCurrentFile;
		/// <summary>
		/// 1 GiB, which is 1073741824 bytes.
		/// </summary>
		const ulong				numberBytesToReport			= 1024 * 1024 * 1024;

		public ZipFileRestorer(
			RestoreSelections selections,
			IPasswordPrompter<CatalogueID> passwordPrompter,
			Path backupPath
		) : base(selections, passwordPrompter)
		{
			// Detects the auxiliary zip using the traverser known at construction;
			// SetBackupLocation repeats the detection after replacing the traverser.
			DetectAuxiliaryZip();
		}

		public override void SetBackupLocation(FileCatalogueTraverser fcTrav) {
			backupTraverser = fcTrav;

			DetectAuxiliaryZip();
		}

		public sealed override bool TestConnection(
			out IEnumerable<string>	notUsedErrorDetails
		) {
			notUsedErrorDetails = Enumerable.Empty<string>();

			try {
				var traverser = BackupLocationTraverser;
				var volumeRoot = traverser.GetPath().VolumeRoot;

				// A failure to unlock BitLocker is logged and ignored, so the result depends only
				// on whether the archive file exists.
				UnlockBitLockerVolume(volumeRoot);
			} catch (Exception ex) {
				EventLog.AlternateLog("ZipFileRestorer", "Error trying to unlock BitLocker volume during TestConnection() - " + ex.ToString());
			}

			return BackupLocationTraverser.FileExists();
		}

		protected sealed override bool backupCataloguePathIsTemporary {
			get {return(false);}
		}

		protected sealed override Stream OpenStream() {
			return (new FileStream(BackupLocationTraverser.GetPath().LogicalPath, FileMode.Open, FileAccess.Read));
		}

		protected sealed override ZipFile OpenZipFile(
			Stream stream
		) {
			var		zipFile						= new ZipFile(stream, 1, false, false);

			zipFile.BytesCopiedCurrentFile		+= OnBytesCopiedCurrentFile;

			return(zipFile);
		}

		/// <summary>
		/// Reports progress only when the running total crosses a 1 GiB boundary. For example, 600
		/// MiB followed by another 600 MiB gives 0 and then 1 whole GiB; the second call reports
		/// 1200 MiB and sets fileSizeReported to 1200 MiB.
		/// </summary>
		void OnBytesCopiedCurrentFile(
			ulong	size
		) {
			var	currentState	= fileSizeReported / numberBytesToReport;

			bytesCopiedCurrentFile			+= size;

			var	shouldReport	= bytesCopiedCurrentFile / numberBytesToReport;

			if (shouldReport > currentState) {
				OnRestoringOngoing(bytesCopiedCurrentFile - fileSizeReported);
				fileSizeReported				=bytesCopiedCurrentFile;
			}
		}

		protected override void HandleStartFile(
			Path	path,
			UInt64	size
		) {
			fileSizeReported			= 0;
			bytesCopiedCurrentFile		= 0;

			base.HandleStartFile(path, size);
		}

		protected override void HandleEndFile(
			ZipFile.EndUnzipFileInfo	info
		) {
			HandleEnd(info.OriginalPath, info.Success);

			if (info.Success) {
				// Reports the bytes not yet reported, so the progress total matches what was
				// copied for the file.
				OnRestoringOngoing(bytesCopiedCurrentFile - fileSizeReported);
				OnFileRestored(info.DestinationPath, info.FileSize);
			} else {
				HandleUnzipError(info.OriginalPath, info.OptionalErrorDetails);
			}
		}

		/// <summary>
		/// Returns a traverser over the parent directory of the first backup path, and throws when
		/// the location has no path.
		/// </summary>
		global::WelmeVio.Traverser.Traverser BackupDirectoryTraverser {
			get {
                foreach (var s in Catalogue.BackupLocationInfo.Path) {
                    var backupPath = (Path)s;
					return(new FilesystemTraverser(backupPath.Parent));
				}

				throw(new ApplicationException("ZipFileRestorer.BackupDirectoryTraverser: no path in BackupLocationInfo"));
			}
		}

		/// <summary>
		/// Removes a trailing ".zip" from the archive name. It then looks for "&lt;name&gt;.zip"
		/// plus the auxiliary extension, and then for "&lt;name&gt;" plus the auxiliary extension.
		/// For B.zip, it tries "B.zip" plus the extension first and then "B" plus the extension, in
		/// the same folder.
		/// </summary>
		public void DetectAuxiliaryZip()
		{
			Path path = BackupLocationTraverser.GetPath();
			Path auxZipPath;
			string baseName = path.FileName.Name;
			string zipExtension = ".zip";
			if (baseName.EndsWith(zipExtension))
			{
				int index = baseName.LastIndexOf(zipExtension);
				baseName = baseName.Remove(index);
			}
			auxZipPath = path.Parent / new Path.Component(baseName + zipExtension + AuxiliaryZip.Extension);
			if (File.Exists(auxZipPath.LogicalPath))
			{
				auxZipDetected = true;
				auxZip = new AuxiliaryZipRead(auxZipPath.LogicalPath);
			}
			else
			{
				auxZipPath = path.Parent / new Path.Component(baseName + AuxiliaryZip.Extension);
				if (File.Exists(auxZipPath.LogicalPath))
				{
					auxZipDetected = true;
					auxZip = new AuxiliaryZipRead(auxZipPath.LogicalPath);
				}
				else
				{
					auxZipDetected = false;
				}
			}
		}

		/// <summary>
		/// HardDrivePoolForFile gives a HardDrive and QuikStorDriveForFile gives a
		/// QuikStorCartridge. Any other destination, including one that is not a BackupDestination
		/// (where the as cast gives null), falls back to HardDrive.
		/// </summary>
		protected override GenericMedium getExpectedMedium(BackupLocationInfo backupLocationInfo, string label)
		{
			BackupDestination backupDestination;

			backupDestination		= backupLocationInfo.BackupDestination as BackupDestination;

			if (backupDestination is HardDrivePoolForFile) {
				return(new HardDrive(label));
			} else if (backupDestination is QuikStorDriveForFile) {
				return(new QuikStorCartridge(label));
			} else {
				return(new HardDrive(label));
			}
		}
	}
}

namespace WelmeVio.Restore.Search
{
	public class BackupSearcherFactory
	{
		public enum SearchMethod
		{
			DomesticIndexes,
			SQLite
		}

		/// <summary>
		/// A query limited to Hyper-V guests always gets the Hyper-V searcher, whatever the method.
		/// Otherwise, SQLite selects the SQLite searcher and any other value, including
		/// DomesticIndexes, selects the index-based searcher.
		/// </summary>
		public static ISearchInBackups CreateSearcher(
			global::WelmeVio.FileCatalogue.Searchable.SearchQuery query,
			SearchMethod method
		)
		{
			if (query.OnlyHyperVGuests)
			{
				return new SearchInHyperVGuestsBackups(query);
			}
			switch (method) {
				default:
					return new SearchInBackupsViaIndexes(query);
				case SearchMethod.SQLite:
					return new SearchInBackupsViaSQLite(query);
			}
		}
	}
}
