/*
 * Checks that selected files and directories in a backup can be found and read back. Verify loads
 * the catalogue data, runs the selected files and then each selected directory's catalogued
 * contents through VerifyFile, and returns the shared _verificationResult. Derived classes supply
 * the per-file check through VerifyFileIntegrity, with optional setup and teardown in
 * BeginVerification and EndVerification. Derived classes can also cancel _storageFailureToken to
 * stop the run. VerificationHelper turns report section statuses and the destination kind into a
 * verification history entry and saves it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Traverser;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
	// PRQA S 1011, 1014, 3661 ++
	public abstract class FileIntegrityVerifier : DisposableObject, IBackupVerifier
	{
		// Fields
		private FileCatalogueTraverser _catalogueTraverser;
		/// <summary>
		/// Created in Initialize and never recreated by Verify, so repeated Verify calls on one
		/// instance add to the same result.
		/// </summary>
		protected BackupVerificationResult _verificationResult;
		private IEnumerable<Path> _selectedDirectories;
		private IEnumerable<Path> _selectedFiles;
		/// <summary>
		/// Replaced on each Verify call; when the selections carry no scope this is empty and every
		/// file passes ShouldVerifyFile.
		/// </summary>
		private IEnumerable<IBackupVerificationScope> _scopeLimiters;

        // Must be protected so that AWSBackupEngine can access it to pass the token down to the storage method layer the VerificationMethod represents.
        protected CancellationToken _storageFailureToken = CancellationToken.None;
		/// <summary>
		/// Set to the catalogue's JobID at the start of Verify and stays empty until then.
		/// </summary>
		protected String _jobKey = String.Empty;

		// Methods
		public FileIntegrityVerifier()
		{
			// Initialize is virtual, so an override runs here, before the derived constructor
			// body.
			Initialize();
		}

		/// <summary>
		/// The catalogue must not be null. Steps run in a fixed order: scope setup, loading the
		/// selected paths, BeginVerification, files, directories. EndVerification and EndAccess
		/// then run on every exit path.
		/// </summary>
		public BackupVerificationResult Verify(
			FileCatalogue.FileCatalogue backupCatalogue,
			IPasswordPrompter<CatalogueID> passwordPrompter,
			VerificationSelections verificationSelections,
			CancellationToken cancellationToken)
		{
			if (backupCatalogue == null)
			{
				throw new ArgumentNullException("backupCatalogue");
			}
			_jobKey = backupCatalogue.JobID;

			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot cause a null reference. Subscribers receive null EventArgs.
			var onProgressAvailable = ProgressAvailable;
			if (onProgressAvailable != null)
			{
				onProgressAvailable(this, null);
			}

			SetupVerificatioScopeLimiters(verificationSelections);

			// Kept in a field because VerifyDirectory enumerates each directory's catalogued
			// contents through it.
			_catalogueTraverser = new FileCatalogueTraverser(backupCatalogue, passwordPrompter, true);
			var fileAccessor = new AccessFileInBackup(backupCatalogue, null, passwordPrompter, true);

			try
			{
                BackupVerificationUtils.GetSelectedDirectoriesAndFiles(verificationSelections, out _selectedDirectories, out _selectedFiles);

				// Get all selected Directories and files
				var allSelectedPaths =
					_selectedDirectories
					.Concat(_selectedFiles)
					.ToList();

				// Load the data we will require and then release the catalogue and open snapshot handles.
				fileAccessor.BeginAccess(allSelectedPaths);
				cancellationToken.ThrowIfCancellationRequested();

				// Invoke verification begin for derived classes.
				BeginVerification(fileAccessor);

                // True unless the metadata reports NTFS streams; a missing value counts as false.
                // For example, Just(true) gives false, so derived checks also read non-main
                // streams.
                Boolean catalogueNtfsVerificationAvailable = !backupCatalogue.catalogueMetadata.HasNtfsStreams.FromMaybe(false);

				// Verify files
                cancellationToken.ThrowIfCancellationRequested();
                VerifySelectedFiles(fileAccessor, catalogueNtfsVerificationAvailable, cancellationToken);

				// Verify directories
				cancellationToken.ThrowIfCancellationRequested();
				VerifySelectedDirectories(fileAccessor, catalogueNtfsVerificationAvailable, cancellationToken);
			}
			catch (Exception ex) when (ex is OperationCanceledException || !cancellationToken.IsCancellationRequested)
			{
				// The filter always catches cancellations, and catches other exceptions only while
				// no user cancellation is pending. A storage-failure cancellation is recorded and
				// swallowed, a user cancellation is swallowed, and any other error is rethrown.
				LoggingHelper.LogError(ex);

				if (_storageFailureToken.IsCancellationRequested)
				{
					_verificationResult.StorageFailureAborted = true;
				}
				else if (!cancellationToken.IsCancellationRequested)
				{
					throw;
				}
			}
			finally
			{
				// EndVerification runs before EndAccess, and the nested finally still releases
				// access if EndVerification throws.
				try
				{
					// Invoke verification end for derived classes.
					EndVerification();
				}
				finally
				{
					fileAccessor.EndAccess(false);
				}
			}

			// After a swallowed cancellation, this holds only the items processed before the stop.
			return _verificationResult;
		}

		private void VerifySelectedFiles(AccessFileInBackup backupAccessor, bool readMainDataStreamOnly, CancellationToken cancellationToken)
		{
			// The result maps each requested path to its location in the backup, or to null when
			// it is absent.
			var filesInBackupMap = backupAccessor.MapPathsInBackup(_selectedFiles, false);

			foreach (var mapEntry in filesInBackupMap)
			{
				var requestedPath = mapEntry.Key;
				var actualPath = mapEntry.Value;

				if (actualPath == null)
				{
					// Recorded as a failure under its parent directory and file name, without
					// calling VerifyFile or adding to the item count.
					_verificationResult.AddFailedItem(requestedPath.Parent.NormalPath, requestedPath.FileName.ToString(), BackupConditionEnum.BIV_FILE_NOT_FOUND_IN_BACKUP, true);
				}
				else
				{
					cancellationToken.ThrowIfCancellationRequested();
					VerifyFile(actualPath, readMainDataStreamOnly);
				}
			}
		}

		private void VerifySelectedDirectories(AccessFileInBackup backupAccessor, bool readMainDataStreamOnly, CancellationToken cancellationToken)
		{
			foreach (var directory in _selectedDirectories)
			{
				cancellationToken.ThrowIfCancellationRequested();
				VerifyDirectory(backupAccessor, directory, readMainDataStreamOnly, cancellationToken);
			}
		}

		private void VerifyFile(Path filePath, bool readMainDataStreamOnly)
		{
			// A null or empty path is only logged, not counted as a failure.
			if (filePath == null || filePath.IsEmpty)
			{
				LoggingHelper.LogDebug(this, String.Format("'{0}' is null or empty", "filePath"));
				return;
			}

			if (!ShouldVerifyFile(filePath))
			{
				return;
			}

			TransferStats2 transferStats = null;
			var mainPath = filePath.Parent.NormalPath;
			var fileName = filePath.FileName.ToString();

			try
			{
				// A path that is not a file counts as a missing file. The parent directory is also
				// reported missing only when neither the path nor its parent is a directory.
				if (!filePath.IsFile())
				{
					_verificationResult.AddFailedItem(mainPath, fileName, BackupConditionEnum.BIV_FILE_NOT_FOUND_IN_BACKUP, true);

					// If the parent directory is missing as well, record that too
					if (!filePath.IsDirectory() &&
						!filePath.Parent.IsDirectory())
					{
						_verificationResult.AddFailedItem(mainPath, "", BackupConditionEnum.BIV_DIRECTORY_NOT_FOUND_IN_BACKUP, false);
					}
					return;
				}

				var traverser = new FilesystemTraverser(filePath);
				// Registered with Progress for the duration of this file; the finally block
				// removes it even if verification throws.
				transferStats = Progress.NewTransferStats();
				transferStats.Path = filePath;
				transferStats.FileInfo = traverser.GetFileInfo();
				transferStats.TotalFiles = 1;
				transferStats.TotalSize = transferStats.FileInfo.Size;

				Progress.AddFileStats(transferStats);

				ulong verifiedBytes;

				// Only a successful check adds to the item count. Verified bytes are added to the
				// result whether or not the check passed.
				if (VerifyFileIntegrity(filePath, readMainDataStreamOnly, out verifiedBytes))
				{
					_verificationResult.IncrementTotalItemsCount();
				}

				_verificationResult.AddBytesProcessed((long)verifiedBytes);

				// If we've been told the storage has broken down stop the verification operation.
				_storageFailureToken.ThrowIfCancellationRequested();

				// Runs after the storage check, so a storage failure leaves this file's progress
				// delta unrecorded.
				var delta = Progress.NewTransferStats();
				delta.TransferredSize = verifiedBytes;
				transferStats.AddDelta(delta);
			}
			finally
			{
				if (transferStats != null)
				{
					Progress.RemoveFileStats(transferStats);
				}
			}
		}

		private void VerifyDirectory(AccessFileInBackup backupAccessor, Path directoryPath, bool readMainDataStreamOnly, CancellationToken cancellationToken)
		{
			// Maps the single directory and looks it up by the requested path; a null value means
			// it is absent from the backup.
			var mappedDirectoryPath = backupAccessor.MapPathsInBackup(Maybe<Path>.Just(directoryPath), true)[directoryPath];

			if (mappedDirectoryPath == null || !mappedDirectoryPath.IsDirectory())
			{
				_verificationResult.AddFailedItem(directoryPath.NormalPath, "", BackupConditionEnum.BIV_DIRECTORY_NOT_FOUND_IN_BACKUP, true);
				LoggingHelper.LogDebug(this, String.Format("'{0}' -> '{1}' not found in backup.",
					directoryPath.NormalPath, mappedDirectoryPath != null ? mappedDirectoryPath.NormalPath : "<null>"));
			}

			// If a directory path was found in the backup look for all subfiles and directories.
			// If a directory wasn't found we need to verify the directory contents anyway to
			// verify all the backed up files are also missing.
			var subPaths = BackupVerificationUtils.GetAllFilesFromCatalogue(_catalogueTraverser, directoryPath);

			// Each catalogued path is moved from under the requested directory to the mapped
			// location before being checked.
			foreach (var sourcePath in subPaths)
			{
				var destinationPath = sourcePath.Reparent(directoryPath, mappedDirectoryPath);

				cancellationToken.ThrowIfCancellationRequested();
				VerifyFile(destinationPath, readMainDataStreamOnly);
			}
		}

		private void SetupVerificatioScopeLimiters(VerificationSelections verificationSelections)
		{
			_scopeLimiters = verificationSelections.VerificationScope ?? Enumerable.Empty<IBackupVerificationScope>();
		}

		private bool ShouldVerifyFile(Path filePath)
		{
			// Disabled scopes are ignored, and the first enabled scope that rejects the file stops
			// the loop. The file is verified only if no enabled scope rejects it.
			foreach (var verificationScope in _scopeLimiters)
			{
				if (verificationScope.Enabled && !verificationScope.ShouldVerifyFile(filePath))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns whether the file passed and sets verifiedBytes to the amount read, which is
		/// counted even on failure.
		/// </summary>
		protected abstract bool VerifyFileIntegrity(Path filePath, bool readMainDataStreamOnly, out ulong verifiedBytes);

		/// <summary>
		/// Progress has a private setter, so an override that skips the base call leaves Progress
		/// and _verificationResult unset.
		/// </summary>
		protected virtual void Initialize()
		{
			Progress = new ProgressInfo2(1, 1);
			_verificationResult = new BackupVerificationResult();
		}

		protected virtual void BeginVerification(AccessFileInBackup backupAccessor)
		{
		}

		protected virtual void EndVerification()
		{
		}

		// Properties
		public IProgressInfo2 Progress { get; private set; }

		// Events
		public event EventHandler ProgressAvailable;
	}
	// PRQA S 1011, 1014, 3661 --

	internal static class VerificationHelper
	{
		/// <summary>
		/// Classifies the destination and the report outcomes, passes them to the history
		/// singleton, and saves the history right after each analysis.
		/// </summary>
		public static void GatherStatistics(string jobKey, BackupDestination destination, RestoreTestSection restoreTestSection, BackupReportSection backupSection, IEnumerable<BackupReportSection> sections, BackupEngineType backupEngineType)
		{
			bool isContainer, isBitLocker;
			var destType = GetDestinationType(destination, out isContainer, out isBitLocker);
			var reportSectionOk = IsReportSectionOK(backupSection);
			var sessionSucceeded = IsOverallSuccess(sections);

			BackupVerificationHistory.Instance.AnalyzeVerificationReport(jobKey, sessionSucceeded, reportSectionOk,
				restoreTestSection, backupEngineType, destType, isContainer, isBitLocker);

			BackupVerificationHistory.Instance.Save();
		}

		public static DestinationType GetDestinationType(BackupDestination dest, out bool isDataContainer, out bool isBitLocker)
		{
			// BitLocker is tested first, so a BitLocker destination is never also flagged as a
			// data container. For either wrapper, the inner destination's type is reported.
			isBitLocker = dest is BitLocker.BitLockerDestination;
			isDataContainer = !isBitLocker && dest is DecoratedDestination;
			if (isBitLocker || isDataContainer)
			{
				return ((BackupDestination)dest.InnerDestination).DestinationType;
			}
			return dest.DestinationType;
		}

		private static bool IsReportSectionOK(BackupReportSection reportSection)
		{
			// Relies on Status ordering: any status up to and including MajorWarnings counts as
			// OK.
			return reportSection.Status <= BackupReportStatus.MajorWarnings;
		}

		/// <summary>
		/// True when every section is at MajorWarnings or better; an empty sequence gives true.
		/// </summary>
		private static bool IsOverallSuccess(IEnumerable<BackupReportSection> sections)
		{
			return !sections.Any(x => !IsReportSectionOK(x));
		}
	}
}
