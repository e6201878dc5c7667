/*
 * Verifies a Zip backup by running a ZipRestorer in dry-run mode over the verification selections
 * and collecting its events into one BackupVerificationResult. Unzip error events add failed
 * items, and file-restored events add item and byte totals and report progress. Start-task events
 * record which restore path belongs to which backup path, so progress can show the backup's paths.
 * Verify attaches the handlers, runs the restorer and always detaches them afterwards.
 */
using System;
using System.Collections.Concurrent;
using WelmeVio.Activities;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.BackupVerification;
using WelmeVio.BA.Core;
using WelmeVio.FileCatalogue;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Restore;
using WelmeVio.Traverser;
using WelmeVio.Zip;
using System.Threading;
using RestoreDestination = WelmeVio.Restore.RestoreDestination;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
  /// <summary>
  /// Verifier verifying Zip backup integrity.
  /// </summary>
  [Serializable]
  public sealed class ZipIntegrityVerifier : DisposableObject, IBackupVerifier, IGetCancelProperty
  {
    /// <summary>
    /// Created once per instance and returned by Verify without being reset, so repeated calls add
    /// to the same result.
    /// </summary>
    private readonly BackupVerificationResult _verificationResult = new BackupVerificationResult();
    /// <summary>
    /// Keys are restore paths and values are the matching backup paths; RestorerStartTask writes
    /// entries and OriginalPathFromRestorePath reads them.
    /// </summary>
    private readonly ConcurrentDictionary<Path, Path> _pathTranslator = new ConcurrentDictionary<Path, Path>();

    private ZipRestorer _restorer;
    private CancellationToken _cancellationToken;

    public ZipIntegrityVerifier()
    {
      this.Progress = new ProgressInfo2(1, 1);
    }

    /// <summary>
    /// CancelEnabled property.
    /// </summary>
    public bool CancelEnabled { private get; set; }

    /// <summary>
    /// Cancelled property.
    /// </summary>
    public bool Cancelled { get; private set; }

    /// <summary>
    /// CancelAcknowledged property.
    /// </summary>
    public bool CancelAcknowledged { private get; set; }

    /// <summary>
    /// The IProgressInfo progress property.
    /// </summary>
    public IProgressInfo2 Progress { get; private set; }

    /// <summary>
    /// Raised when Progress changes.
    /// </summary>
    public event EventHandler ProgressAvailable;

    /// <summary>
    /// <see cref="IBackupVerifier.Verify"/>
    /// </summary>
    /// <param name="backupCatalogue"></param>
    /// <param name="passwordPrompter"></param>
    /// <param name="verificationSelections"></param>
    /// <returns></returns>
    public BackupVerificationResult Verify(FileCatalogue.FileCatalogue backupCatalogue, IPasswordPrompter<CatalogueID> passwordPrompter, VerificationSelections verificationSelections, CancellationToken cancellationToken)
    {
      // Kept so OnFileRestored can check for cancellation while the restorer is running.
      _cancellationToken = cancellationToken;

      ProgressAvailable?.Invoke(this, null);

      // The cast yields null for any restorer that is not a ZipRestorer, and Verify then throws.
      _restorer = BackupVerificationUtils.GetRestorer(backupCatalogue, passwordPrompter) as ZipRestorer;
      if (_restorer == null) { throw new InvalidOperationException("_restorer"); }

      // Registers this object, which exposes Cancelled, as a canceller of the restorer.
      _restorer.RegisterCanceller(this);
      _restorer.Password = passwordPrompter?.CurrentPassword(backupCatalogue.CatalogueID);
      _restorer.DryRun = true;

      _restorer.RestoreDestination = new RestoreDestination.SpecificPathRestoreDestination(Path.FromString("X:\\Test restore"));
      _restorer.StartTask += RestorerStartTask;
      _restorer.OnUnzipError += OnUnzipError;
      _restorer.FileRestored += OnFileRestored;

      try
      {
        _restorer.Verify(verificationSelections);
      }
      catch (OperationCanceledException e)
      {
        LoggingHelper.LogError(e, "", ErrorLevel.Error, "Verify");
        // A cancellation requested through the token is logged and swallowed, so the partial
        // result is returned; any other cancellation is rethrown.
        if (!cancellationToken.IsCancellationRequested) { throw; }
      }
      finally
      {
        // Runs on every exit, so the handlers never stay attached to the restorer.
        _restorer.StartTask -= RestorerStartTask;
        _restorer.OnUnzipError -= OnUnzipError;
        _restorer.FileRestored -= OnFileRestored;
        _restorer = null;
      }

      return _verificationResult;
    }

    private void RestorerStartTask(RestoreTask task)
    {
      var pathBasedRestoreTask = task as PathBasedRestoreTask;
      // Only path-based tasks supply a mapping; other tasks are ignored.
      if (pathBasedRestoreTask == null) { return; }

      var restorePath = Path.FromString(pathBasedRestoreTask.RestoreToDescription);
      // A later task with the same restore path overwrites the earlier mapping.
      _pathTranslator[restorePath] = pathBasedRestoreTask.Path;
    }

    private Path OriginalPathFromRestorePath(Path restorePath)
    {
      foreach (var pair in _pathTranslator)
      {
        // The first entry whose key contains restorePath wins, and ConcurrentDictionary does not
        // define an enumeration order.
        if (restorePath.IsSubPathOrEqual(pair.Key)) { return restorePath.Reparent(pair.Key, pair.Value); }
      }

      return restorePath; // Return the original path if no match was found, we tried our best.
    }

    private void OnUnzipError(ZipFile.UnzipErrorInfo info)
    {
      var path = info.OriginalPath.ToString();
      BackupConditionEnum backupCondition;
      // Three error codes have a direct translation; any other code is logged and reported as
      // ZipDataError.
      switch (info.ErrorCode)
      {
          case ZipBackupConditionEnum.DataDescriptorNotFoundAtEndOfCorruptedFile:
          {
            backupCondition = BackupConditionEnum.ZipRootDescriptor;
            break;
          }
          case ZipBackupConditionEnum.ZipDataDescriptorError:
          {
            backupCondition = BackupConditionEnum.ZipDataDescriptor;
            break;
          }

          case ZipBackupConditionEnum.ZipDataError:
          {
            backupCondition = BackupConditionEnum.ZipDataError;
             break;
          }
        default:
        {
          EventLog.AlternateLog(nameof(ZipIntegrityVerifier), string.Format("There is no translation {0} into BackupConditionEnum.", info.ErrorCode));
          backupCondition = BackupConditionEnum.ZipDataError;

          break;
        }
      }

      // The whole path goes in the path slot and the file name is left empty.
      _verificationResult.AddFailedItem(path, string.Empty, backupCondition);

      var log = (info.IsFile ? "File" : "Directory")
        + $": {path}, ErrorCode: {info.ErrorCode}";
      if (info.InnerException != null) { log += $", Error: {info.InnerException}"; }
      EventLog.AlternateLog(nameof(ZipIntegrityVerifier), log);
    }

    private void OnFileRestored(Path filePath, ulong size)
    {
      _verificationResult.AddTotalItemsCount(1);
      _verificationResult.AddBytesProcessed((long)size);

      // Update progress
      var cancellationToken = _cancellationToken;
      // Sets Cancelled from the token so the registered canceller reports the cancellation.
      if (cancellationToken.IsCancellationRequested)
      {
        this.Cancelled = true;
      }

      var filesystemTraverser = new FilesystemTraverser(filePath);
      var fileStats = Progress.NewTransferStats();
      // Progress shows the backup path, not the dry-run restore path.
      fileStats.Path = OriginalPathFromRestorePath(filePath);
      fileStats.FileInfo = filesystemTraverser.GetFileInfo();
      fileStats.TotalFiles = 1;
      fileStats.TotalSize = size;

      // The stats are added and then removed at once, so each restored file passes through
      // Progress as a single-file entry.
      Progress.AddFileStats(fileStats);
      Progress.RemoveFileStats(fileStats);
    }
  }
}
