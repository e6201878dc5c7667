/*
 * Verifies one backed-up file by reading it through BackupStream to compute a hash of its data,
 * then comparing that hash with the one stored for the file in its directory's integrity database.
 * Every outcome other than a match is recorded in _verificationResult under the parent directory
 * path and file name, with a BackupConditionEnum that says which step failed. Four timers are
 * started and stopped around the whole call, the read, the database access and the lookup. Cleanup
 * writes them to the debug log and clears the DirectoryIntegrityDataManager before the base
 * cleanup runs.
 */
using System;
using System.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.BA.IntegrityData;
using WelmeVio.Diagnostics;
using WelmeVio.Encryption;
using WelmeVio.FileCatalogue;
using WelmeVio.Logging;
using WelmeVio.Replicator;
using WelmeVio.Replicator.BackupStreams;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.BA.BackupEngines.BackupVerification
{
  /// <summary>
  /// Backup integrity verifier with backup performing File backup.
  /// </summary>
  public class FileCopyIntegrityVerifier : FileIntegrityVerifier
  {
    /// <summary>
    /// Each timer is stopped in a finally block, so time is counted even when its phase throws.
    /// </summary>
    private readonly PerformanceTimeCounter _fileVerificationPerformanceCounter = new PerformanceTimeCounter("VerifyFileIntegrity");
    private readonly PerformanceTimeCounter _fileReadPerformanceCounter = new PerformanceTimeCounter("BackupStream.Copy");
    private readonly PerformanceTimeCounter _integrityDbAccessPerformanceCounter = new PerformanceTimeCounter("IntegrityDbAccess");
    private readonly PerformanceTimeCounter _integrityDbLookupPerformanceCounter = new PerformanceTimeCounter("IntegrityDbLookup");

    /// <summary>
    /// <see cref="FileIntegrityVerifier.VerifyFileIntegrity"/>
    /// </summary>
    protected override bool VerifyFileIntegrity(Path filePath, bool readMainDataStreamOnly, out ulong verifiedBytes)
    {
      // Stays 0 whenever the copy does not return, for example when it throws.
      verifiedBytes = 0;
      var verified = false;
      // Failures are keyed by the parent directory's normal path plus the file name; the parent
      // also selects the integrity database.
      var path = filePath.Parent.NormalPath;
      var fileName = filePath.FileName.ToString();
      _fileVerificationPerformanceCounter.Start();
      try
      {
        _fileReadPerformanceCounter.Start();
        CopyFileResult fileInfo;
        try
        {
          // readMainDataStreamOnly picks CopyMainDataStream over CopyFile; of the result only
          // CopiedBytes and CopiedDataHash are used here.
          fileInfo = readMainDataStreamOnly
            ? BackupStream.CopyMainDataStream(filePath.FullPath, "nil", null, false, null, true, true)
            : BackupStream.CopyFile(filePath.FullPath, "nil", false, null, false, null, true, true);
        }
        finally
        {
          _fileReadPerformanceCounter.Stop();
        }

        verifiedBytes = fileInfo.CopiedBytes;

        // An empty hash counts as a hash that could not be calculated, not as a mismatch.
        if (fileInfo.CopiedDataHash == Hash.Empty)
        {
          _verificationResult.AddFailedItem(path, fileName, BackupConditionEnum.BIV_FAILED_TO_CALCULATE_HASH);
          return false;
        }

        IBackupIntegrityDbContext backupIntegrityDbContext = null;
        _integrityDbAccessPerformanceCounter.Start();
        try
        {
          // The context is looked up per parent directory, and Cleanup clears the manager that
          // holds it.
          backupIntegrityDbContext = DirectoryIntegrityDataManager.Instance.GetDirectoryIntegrityDbContext(filePath.Parent, true);
        }
        finally
        {
          _integrityDbAccessPerformanceCounter.Stop();
        }
        FileIntegrityInfo info = null;
        _integrityDbLookupPerformanceCounter.Start();
        try
        {
          // The null-conditional call turns a missing context into a null record instead of an
          // exception.
          info = backupIntegrityDbContext?.FindIntegrityInfo(fileName);
        }
        finally
        {
          _integrityDbLookupPerformanceCounter.Stop();
        }
        var integrityDbHash = info?.Hash;
        // A missing context, a missing record and a null stored hash all report
        // BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT.
        if (integrityDbHash == null)
        {
          _verificationResult.AddFailedItem(path, fileName, BackupConditionEnum.BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT);
          return false;
        }

        if (integrityDbHash == fileInfo.CopiedDataHash)
        {
          verified = true;
          return true;
        }

        // On a mismatch this overload receives the stored record and the computed hash, so both
        // values reach the result.
        _verificationResult.AddFailedItem(path, info, fileInfo.CopiedDataHash, BackupConditionEnum.BIV_FAILED_HASH_MISMATCH);
      }
      catch (PathTooLongException)
      {
        // A path that is too long is reported as missing integrity data, not as a hash failure.
        _verificationResult.AddFailedItem(path, fileName, BackupConditionEnum.BIV_INTEGRITY_DATA_FOR_FILE_NOT_PRESENT);
      }
      catch (Exception e)
      {
        verified = false;
        // Any other error is reported as a hash calculation failure and logged with the full path.
        _verificationResult.AddFailedItem(path, fileName, BackupConditionEnum.BIV_FAILED_TO_CALCULATE_HASH);
        LoggingHelper.LogError(e, $"Error verifying integrity of '{filePath.NormalPath}'.", ErrorLevel.Error, "VerifyFileIntegrity");
      }
      finally
      {
        _fileVerificationPerformanceCounter.Stop();
      }
      // Reached after a mismatch or after a caught exception.
      return false;
    }

    /// <summary>
    /// Errors while logging or clearing are logged and swallowed, and base.Cleanup runs in every
    /// case.
    /// </summary>
    protected override void Cleanup()
    {
      try
      {
        LoggingHelper.LogDebug(this, _fileVerificationPerformanceCounter.ToString());
        LoggingHelper.LogDebug(this, _fileReadPerformanceCounter.ToString());
        LoggingHelper.LogDebug(this, _integrityDbAccessPerformanceCounter.ToString());
        LoggingHelper.LogDebug(this, _integrityDbLookupPerformanceCounter.ToString());

        DirectoryIntegrityDataManager.Instance.Clear();
      }
      catch (Exception e)
      {
        LoggingHelper.LogError(e);
      }
      finally
      {
        base.Cleanup();
      }
    }
  }
}
