using WelmeVio.Logging;
using WelmeVio.Text;
using Lazarus.LazarusWrapper;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static Lazarus.LazarusWrapper.Lazarus;
using static WelmeVio.Logging.LoggingHelper;

namespace WelmeVio.Lazarus
{
  /// <summary>
  /// Summary description for LazarusHelper.
  /// </summary>
  public class LazarusHelper
  {
    /// <summary>
    /// One engine log message, queued until LogEntries is read.
    /// </summary>
    public class LogEntry
    {
      public LogLevel level;
      public string message;
    };

    private static LazarusHelper _instance = new LazarusHelper();

    private readonly object _syncLastLazarusError = new object();

    private LazarusReturnType _lastLazarusError=0;

    /// <summary>
    /// Written from engine callback threads and read by the waiting caller, so it is locked.
    /// </summary>
    private LazarusReturnType LastLazarusError
    {
      get {
        lock (_syncLastLazarusError) {
          return _lastLazarusError;
        }
      }
      set {
        lock (_syncLastLazarusError) {
          _lastLazarusError = value;
        }
      }
    }

    private global::Lazarus.LazarusWrapper.Lazarus lazarus = null;

    /// <summary>
    /// Starts signalled and is reset only while a backup or restore is waiting. Both operations use
    /// the same event.
    /// </summary>
    private ManualResetEvent _operationCompleted = new ManualResetEvent(true);

    /// <summary>
    /// Starts set, meaning backups are not paused. PauseBackupWhileRemovingOldBackups toggles it.
    /// </summary>
    private ManualResetEventSlim pauseBackupIfWeAreRemovingOldBackupsNow = new ManualResetEventSlim(true);

    private ConcurrentQueue<LogEntry> logEntries = new ConcurrentQueue<LogEntry>();

    private LazarusHelper()
    {
      // create an wrapper object
      lazarus = new global::Lazarus.LazarusWrapper.Lazarus();
      lazarus.BackupSessionProgress += new BackupSessionEvent(lazarus_BackupSessionProgress);
      lazarus.BackupVolumeProgress += new BackupVolumeEvent(lazarus_BackupVolumeProgress);
      lazarus.BackupVolumeDiffFileProgress += new BackupDiffFileEvent(this.lazarus_BackupVolumeDiffFileProgress);
      lazarus.RestoreProgress += new RestoreProgressEvent(lazarus_RestoreProgress);
      lazarus.Log += new LogEvent(lazarus_Log);
    }

    /// <summary>
    /// The finalizer only runs on instances that become unreachable. The static _instance stays
    /// referenced, so Cleanup has to be called explicitly.
    /// </summary>
    ~LazarusHelper()
    {
      Cleanup();
    }

    /// <summary>
    /// After this call, the lazarus field is null. Every member that checks it then throws
    /// ObjectDisposedException, while CancelBackup and CancelRestore do nothing. Calling it a
    /// second time does nothing.
    /// </summary>
    public void Cleanup()
    {
      if (lazarus != null) {
        // The engine is cleaned up before the handlers are detached, so callbacks raised during
        // engine cleanup still reach this instance.
        lazarus.Cleanup();
        // unwire events
        lazarus.BackupSessionProgress -= new BackupSessionEvent(lazarus_BackupSessionProgress);
        lazarus.BackupVolumeProgress -= new BackupVolumeEvent(lazarus_BackupVolumeProgress);
        lazarus.BackupVolumeDiffFileProgress -= new BackupDiffFileEvent(this.lazarus_BackupVolumeDiffFileProgress);
        lazarus.RestoreProgress -= new RestoreProgressEvent(lazarus_RestoreProgress);
        lazarus.Log -= new LogEvent(lazarus_Log);
        lazarus = null;
      }
    }

    /// <summary>
    /// A single shared instance: every caller shares one engine, one completion event and one pause
    /// event. This means backups and restores cannot run at the same time.
    /// </summary>
    public static LazarusHelper Instance { get { return _instance; } }

    #region Backup externals events

    public event EventHandler<BackupVolumeProgress> BackupVolumeProgressEvent;

    public event EventHandler<BackupVolumeFileChanged> BackupVolumeFileChanged;

    public event EventHandler<LazarusErrorCode> BackupErrorEvent;

    public event EventHandler<BackupSessionProgress> BackupSessionProgressEvent;

    void OnBackupVolumeProgress(BackupVolumeProgress progress)
    {
      if (BackupVolumeProgressEvent != null) {
        BackupVolumeProgressEvent(this, progress);
      }
    }
    protected virtual void OnBackupVolumeFileChanged(BackupVolumeFileChanged e)
    {
      // Unlike the other raisers, this one is virtual, and it is called synchronously on the
      // engine's callback thread.
      BackupVolumeFileChanged?.Invoke(this, e);
    }

    void OnBackupError(LazarusErrorCode error)
    {
      if (BackupErrorEvent != null) {
        BackupErrorEvent(this, error);
      }
    }
    void OnBackupSessionProgress(BackupSessionProgress progress)
    {
      if (BackupSessionProgressEvent != null) {
        BackupSessionProgressEvent(this, progress);
      }
    }
    #endregion

    #region Restore external events

    public event EventHandler<RestoreProgress> RestoreProgressEvent;

    public event EventHandler<LazarusErrorCode> RestoreErrorEvent;

    void OnRestoreProgress(RestoreProgress progress)
    {
      if (RestoreProgressEvent != null) {
        RestoreProgressEvent(this, progress);
      }
    }

    void OnRestoreError(LazarusErrorCode error)
    {
      if (RestoreErrorEvent != null) {
        RestoreErrorEvent(this, error);
      }
    }
    #endregion

    #region Backup Events
    void lazarus_BackupVolumeProgress(BackupVolumeStage enStage, long total, long completed, LazarusReturnType ret, string retInfo, string currentVolumeName)
    {
      // The error is recorded before the progress event is raised. BackupVolumes returns the last
      // such code, so a later failure overwrites an earlier one.
      if (ret != LazarusReturnType.LBK_OK) {
        LastLazarusError = ret;
        LazarusErrorCode errRet = new LazarusErrorCode();
        errRet.Code = ret;
        errRet.CodeInfo = retInfo;
        errRet.VolumeName = currentVolumeName;
        OnBackupError(errRet);
      }
      // Raised on a pool task, so subscribers never stall the engine. As a result, several
      // progress events for one volume may arrive out of order or on different threads.
      Task.Run(() => {
        BackupVolumeProgress args = new BackupVolumeProgress();
        args.Stage = enStage;
        args.Total = total;
        args.Completed = completed;
        args.VolumeName = currentVolumeName;
        OnBackupVolumeProgress(args);
      });
      // Blocking here holds up the engine's callback thread, which pauses the backup while old
      // backups are being removed. Progress is raised on a pool task beforehand, so subscribers
      // still get the event even while this call is blocked.
      WaitWhilePausedForOldBackupRemoval();
    }

    /// <summary>
    /// Logs only when the event was unset on entry, so that in the normal unpaused case nothing is
    /// written for each progress callback.
    /// </summary>
    private void WaitWhilePausedForOldBackupRemoval()
    {
      bool alreadySet = pauseBackupIfWeAreRemovingOldBackupsNow.IsSet;
      if (!alreadySet) {
        this.LogVerbose(() => string.Format("About to lock on pauseBackupIfWeAreRemovingOldBackupsNow..."));
      }
      pauseBackupIfWeAreRemovingOldBackupsNow.Wait();
      if (!alreadySet) {
        this.LogVerbose(() => string.Format("Lock on pauseBackupIfWeAreRemovingOldBackupsNow passed."));
      }
    }

    void lazarus_BackupVolumeDiffFileProgress(DiffFileType fileType, ulong fileId, string filePath)
    {
      OnBackupVolumeFileChanged(new BackupVolumeFileChanged { FilePath = filePath, FileId = fileId, FileType = fileType });
    }

    void lazarus_BackupSessionProgress(BackupSessionStage stage, int totalVolumes, int currentVolume, string currentVolumeName, LazarusReturnType ret)
    {
      if (ret != LazarusReturnType.LBK_OK) {
        LastLazarusError = ret;
        LazarusErrorCode errRet = new LazarusErrorCode();
        errRet.Code = ret;
        errRet.VolumeName = currentVolumeName;
        OnBackupError(errRet);
      }
      BackupSessionProgress args = new BackupSessionProgress();
      args.Stage = stage;
      args.TotalVolumes = totalVolumes;
      args.CurrentVolume = currentVolume;
      args.VolumeName = currentVolumeName;
      OnBackupSessionProgress(args);
      // The pause check comes before the completion signal. A backup that reaches Completed while
      // paused therefore does not release the waiting BackupVolumes call until the pause is
      // lifted.
      WaitWhilePausedForOldBackupRemoval();
      // Only the Completed stage releases the thread blocked in BackupVolumes. Error codes alone
      // do not release it.
      if (stage == BackupSessionStage.Done) {
        _operationCompleted.Set();
      }
    }

    /// <summary>
    /// Returns  the array of hidden volumes path associated with specified array of volumes (only first volumes path on backup_set_path required).
    /// </summary>
    /// <param name="mainVolumes">Reference to LbkVolume array: only Path field must be set</param>
    /// <param name="hiddenVolumes">Reference to LbkHiddenVolume array: created by system, Application must destroy it by calling Lazarus_DestroyHiddenVolumes</param>
    /// <returns></returns>
    public LazarusReturnType GetBackupHiddenVolumes(String[] mainVolumes, out LbkVolumeInfo[] hiddenVolumes)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }

      List<LbkVolumeInfo> volumes = new List<LbkVolumeInfo>();
      // The engine calls back once for each hidden volume. The list gathers them, so the array is
      // empty when none are reported, even when ret is an error.
      LazarusReturnType ret = lazarus.GetBackupHiddenVolumes(mainVolumes, volInfo => volumes.Add(volInfo));
      hiddenVolumes = volumes.ToArray();
      return ret;
    }

    /// <summary>
    /// Validates a backup volume or reverse incremental backup
    /// </summary>
    /// <param name="volume">volume path</param>
    /// <param name="vhdxParent">
    /// On entry, parent path if some for the volume
    /// On return, the parent path found inside the volume file.If the path is different than the one you got on entry it is your responsibility to found the new position of the parent VHDX file.The output path should be used for any subsequent operations for the same volume.
    /// </param>
    /// <param name="bValid">flag that specify if the specified volume is valid for the specified parent (if any)</param>
    public LazarusReturnType ValidateVolume(String volume, String vhdxParent, out bool bValid)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }

      return lazarus.ValidateVolume(volume, vhdxParent, out bValid);
    }

    public LazarusReturnType BackupVolume(VolumeBackupInfo info)
    {
      return BackupVolumes(new[] { info });
    }

    public bool GetVssSnapshotName(uint volIdx, out string vssName)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }

      // Counts as success only when the engine returns OK and the name is non-empty.
      return lazarus.GetVSSName(out vssName, volIdx)== LazarusReturnType.LBK_OK && vssName!=string.Empty;
    }

    /// <summary>
    /// Gets next file from a previous return in Test Mode
    /// </summary>
    /// <param name="volIdx">Index of volume (from 0 to NumVolumes -1)</param>
    /// <param name="filename">output buffer for file data</param>
    /// <returns></returns>
    public bool GetNextFile(uint volIdx, out string filename)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      // False signals both an engine error and an empty name, so callers cannot tell the end of
      // the list from a failure.
      return lazarus.GetNextFile(out filename, volIdx) == LazarusReturnType.LBK_OK && filename != string.Empty;
    }

    public LazarusReturnType BackupVolume(string volume, string vhd, string parent, string vssOverride, DiffType diffType,
      VolumeFlags volumeFlags, BackupFlags backupFlags, string reverseChild)
    {
      return BackupVolume(volume, vhd, parent, vssOverride, diffType, new BackupOptions(){BackupFlags = backupFlags, VolumeFlags = volumeFlags}, reverseChild);
    }

    public LazarusReturnType BackupVolume(string volume, string vhd, string parent, string vssOverride, DiffType diffType, BackupOptions options, string reverseChild)
    {
      VolumeBackupInfo info = new VolumeBackupInfo() { Volume = volume, VHD = vhd, Parent = parent, VSSOverride = vssOverride, DiffType = diffType, Options = options, ReverseChild = reverseChild };
      return BackupVolume(info);
    }

    /// <summary>
    /// Starts backup thread to perform backup of specified volumes
    /// Funtia doar in Test Mode,callback.VolumeId is not used	
    /// </summary>
    /// <param name="volumes">array of input volume backup information</param>
    /// <returns></returns>
    public LazarusReturnType BackupVolumes(IEnumerable<VolumeBackupInfo> volumes)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }

      LazarusReturnType ret = lazarus.InitialiseBackup();
      if (ret != LazarusReturnType.LBK_OK) {
        return ret;
      }

      foreach (var volume in volumes) {
        // The root path is set again for each volume before AddVolume. VirtualBaseDirectory wins
        // when it is non-empty; otherwise BaseDirectory is used.
        SetRootPath(string.IsNullOrEmpty(volume.VirtualBaseDirectory) ? volume.BaseDirectory : volume.VirtualBaseDirectory);
        // Returning on the first failed AddVolume leaves the volumes added so far in the engine,
        // and the backup is never started.
        ret = lazarus.AddVolume(volume.Volume, volume.VirtualVHD, volume.VirtualParent, volume.VSSOverride, volume.DiffType, volume.Options.VolumeFlags, volume.Options.BackupFlags, volume.VirtualReverseChild);

        if (ret != LazarusReturnType.LBK_OK) {
          return ret;
        }
      }
      // The event has to be reset before StartBackup. Otherwise a completion signal from the
      // previous operation would let WaitOne return at once. Clearing LastLazarusError here means
      // a failure from an earlier run is not reported again.
      _operationCompleted.Reset();
      LastLazarusError = LazarusReturnType.LBK_OK;
      ret = lazarus.StartBackup();
      if (ret != LazarusReturnType.LBK_OK) {
        return ret;
      }
      // Blocks the caller until the session callback reports BackupSessionStage_Completed. If the
      // engine never reports that stage, this wait never returns. The error returned is the last
      // non-OK code any progress callback recorded during the run.
      _operationCompleted.WaitOne();
      return LastLazarusError;
    }

    /// <summary>
    /// Looks for reverse incrementals existing in the specified folder. For each reverse incremental found, a custom application-defined function is called. 
    /// Application's function should verify the existence of associated incremental and call Lazarus_RevertIncremental function if reverse method is LBK_REVERSE_CONSOLIDATE or call Lazarus_DestroyReverseIncremental function if reverse method is LBK_REVERSE_ROLLING_CONSOLIDATE or LBK_REVERSE_ROLLING_EVICT.
    /// Calling Lazarus_DestroyReverseIncremental for LBK_REVERSE_ROLLING_EVICT does not destroy the associated incremental (represenented by parent_path in delegate) but removes the association between the reverse incremental and parent volume / incremental.
    /// Funtia doar in Test Mode	
    /// </summary>
    /// <param name="folder">input folder path - all subfolders are parsed</param>
    /// <param name="reverseMethod">LBK_REVERSE_CONSOLIDATE, LBK_REVERSE_ROLLING_CONSOLIDATE or LBK_REVERSE_ROLLING_EVICT </param>
    /// <param name="reverseFlags">LBK_REVERSE_CFLAG_DELETE_TARGET to delete reverse incremental when operation completes (it is in incremental chain anymore)</param>
    /// <param name="reverseIncrementalsDelegate">called for each reverse incremental found</param>
    /// <returns></returns>
    public LazarusReturnType ManageReverseIncrementals(string folder, ReverseMethod reverseMethod, ReverseFlags reverseFlags, ReverseIncrementalsDelegate reverseIncrementalsDelegate)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }

      return lazarus.ManageReverseIncrementals(folder, reverseMethod, reverseFlags, reverseIncrementalsDelegate);
    }

    public LazarusReturnType GetParentPath(string childVhdxPath, out string parentPath, bool firstPath)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetParentPath(childVhdxPath, out parentPath, firstPath);
    }

    public LazarusReturnType RecoverParentVHDXFromMetadata(string parentVhdxPath, string childFolder, string reverseChildVhdxPath, ReverseFlags reverseFlags)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.RecoverParentVHDXFromMetadata(parentVhdxPath, childFolder, reverseChildVhdxPath, reverseFlags);
    }

    public LazarusReturnType ReconnectParent(String childVhdxPath, String newParentPath)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.ReconnectParent(childVhdxPath, newParentPath);
    }

    public LazarusReturnType GetVhdxParentId(String vhdxPath, out Guid guid)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetVhdxParentId(vhdxPath, out guid);
    }

    public LazarusReturnType GetVhdxId(String vhdxPath, out Guid guid)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetVhdxId(vhdxPath, out guid);
    }

    public LazarusReturnType RevertIncrementals(IEnumerable<VolumeBackupInfo> volumes)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      // Volumes are processed in sequence. An early return leaves the earlier volumes reverted and
      // the later ones untouched.
      foreach (VolumeBackupInfo volume in volumes) {
        if (!StringHelper.IsNullOrEmpty(volume.VirtualParent) && File.Exists(volume.VirtualParent)) {
          bool parentDeleted = false;
          String parentVhdxPath;
          LazarusReturnType ret = lazarus.GetParentPath(volume.VirtualParent, out parentVhdxPath, true);
          if (ret == LazarusReturnType.LBK_OK) {
            // A case-insensitive comparison: the parent's recorded child must be this volume's
            // VHDX before merging. This guards against merging into an unrelated image.
            if (String.Compare(volume.VirtualVHD, parentVhdxPath, true) != 0) {
              EventLog.LogDebug("LazarusHelper", "RevertIncrementals", String.Format("The child VHDX is unexpected '{0}' <> '{1}'",
                volume.VirtualVHD, parentVhdxPath));
              // A custom code outside the engine's own return values. Callers see it when the
              // child VHDX named by the parent differs from VirtualVHD, or when the file swap
              // below fails.
              return (LazarusReturnType)(-1000000);
            }
            // Merges the child into VirtualParent. The merged result is then moved over the parent
            // path, so VirtualVHD no longer exists after a successful revert.
            ret = lazarus.MergeVhdxToParent(volume.VirtualParent);
            if (ret != LazarusReturnType.LBK_OK) {
              EventLog.LogDebug("LazarusHelper", "RevertIncrementals", String.Format("Error merging child VHDX '{0}' to parent: {1}", volume.VirtualParent, ret));
              return ret;
            }
            try {
              // The parent file is deleted first because File.Move throws when the destination
              // exists. If the move then fails, the parent file is already gone.
              if (File.Exists(volume.VirtualParent)) File.Delete(volume.VirtualParent);
              File.Move(volume.VirtualVHD, volume.VirtualParent);
            }
            catch (Exception ex) {
              EventLog.LogError(ErrorLevel.Error, "LazarusHelper", "", string.Format("Failed to move reverted VHDX {0} to {1}",
                volume.VirtualVHD, volume.VirtualParent), ex);
              return (LazarusReturnType)(-1000000);
            }
            parentDeleted = true;
          }
          else {
            EventLog.LogDebug("LazarusHelper", "RevertIncrementals", String.Format("GetParentPath for parent '{0}' failed with error {1}", volume.VirtualParent, ret));
          }

          // A reverse child is re-linked to VirtualParent whether or not the merge above ran. This
          // keeps the chain pointing at the file now at that path.
          if (!StringHelper.IsNullOrEmpty(volume.VirtualReverseChild) && File.Exists(volume.VirtualReverseChild)) {
            // When no merge happened, the reverse child is checked first. A failed lookup skips
            // this volume, except for -998589, which still proceeds to the reconnect.
            if (!parentDeleted) {
              ret = lazarus.GetParentPath(volume.VirtualReverseChild, out parentVhdxPath, true);
              if (ret != LazarusReturnType.LBK_OK) {
                EventLog.LogDebug("LazarusHelper", "RevertIncrementals", String.Format("GetParentPath for reverse child '{0}' failed with error {1}", volume.VirtualReverseChild, ret));
                if ((int)ret != -998589) continue; //-998589: Could not find the parent on reverse child
              }
            }
            ret = lazarus.ReconnectParent(volume.VirtualReverseChild, volume.VirtualParent);
            if (ret != LazarusReturnType.LBK_OK) {
              EventLog.LogDebug("LazarusHelper", "RevertIncrementals", String.Format("Error reconnecting '{0}' to parent '{1}': {2}", volume.VirtualReverseChild, volume.VirtualParent,
                ret));
              // A reconnect failure aborts only after the parent was replaced. Otherwise it is
              // logged and the loop moves on to the next volume.
              if (parentDeleted) {
                return ret;
              }
            }
          }
        }
      }
      return LazarusReturnType.LBK_OK;
    }

    public void SetRootPath(string rootPath)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }

      lazarus.SetRootPath(rootPath);
    }

    public void SetTempPath(string tempPath)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetTempPath(tempPath);
    }

    /// <summary>
    /// Set auto save interval in MB.
    /// </summary>
    /// <param name="iAutoSaveIntervalMB">integer representing auto save interval in MB</param>
    public void SetAutoSaveIntervalMB(int iAutoSaveIntervalMB)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetAutoSaveIntervalMB(iAutoSaveIntervalMB);
    }

    public int GetAutoSaveIntervalMB()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetAutoSaveIntervalMB();
    }

    /// <summary>
    /// This function is used to enabled/disable retry if needed for file not found
    /// </summary>
    /// <param name="bEnabled">boolean representing enable state of the new feature</param>
    public void SetRetryIfPathNotFound(bool bEnabled)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetRetryIfPathNotFound(bEnabled);
    }

    public bool IsRetryIfPathNotFound()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.IsRetryIfPathNotFound();
    }

    /// <summary>
    /// This function is used to enabled/disable retry if a copy file operation fails
    /// </summary>
    /// <param name="bEnabled">boolean representing enable state of the new feature</param>
    public void SetRetryIfCopyFileFails(bool bEnabled)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetRetryIfCopyFileFails(bEnabled);
    }

    public bool IsRetryIfCopyFileFails()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.IsRetryIfCopyFileFails();
    }

    /// <summary>
    /// This function is used to enabled/disable retry if create reverse incremental fails
    /// WARNING: not all failures can be recovered just by retrying the operation
    /// </summary>
    /// <param name="bEnabled">boolean representing enable state of the new feature</param>
    public void SetRetryIfReverseIncrFails(bool bEnabled)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetRetryIfReverseIncrFails(bEnabled);
    }

    public bool IsRetryIfReverseIncrFails()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.IsRetryIfReverseIncrFails();
    }
    /// <summary>
    /// Funtia doar in Test Mode
    /// </summary>
    public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SimulateErrorsOnReverseIncrStep(createStep, revertStep);
    }

    /// <summary>
    /// Funtia doar in Test Mode
    /// </summary>
    public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep, int verifyStep)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SimulateErrorsOnReverseIncrStep(createStep, revertStep, verifyStep);
    }

    /// <summary>
    /// Funtia doar in Test Mode
    /// </summary>
    public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep, int verifyStep, int revertVerifyStep)
    {
      if (lazarus == null) {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SimulateErrorsOnReverseIncrStep(createStep, revertStep, verifyStep, revertVerifyStep);
    }

    /// <summary>
    /// Funtia doar in Test Mode
    /// </summary>
    public void SimulateErrorsConfig(SimulateErrorFlags simulateErrorFlags)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SimulateErrorsConfig(simulateErrorFlags);
    }

    public void SetReadCacheSizeMB(int iReadCacheSizeMB)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.SetReadCacheSizeMB(iReadCacheSizeMB);
    }

    public int GetReadCacheSizeMB()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetReadCacheSizeMB();
    }

    public BackupStatistics GetBackupStatistics()
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      uint new_sectorSize;
      ulong new_numSectorsWritten;
      ulong new_numSectorsReadFromParent;
      ulong new_numSectorsReadFromSource;

      lazarus.GetBackupStatistics(out new_sectorSize, out new_numSectorsWritten, out new_numSectorsReadFromParent, out new_numSectorsReadFromSource);
      return new BackupStatistics { SectorSize = new_sectorSize, NumSectorsWritten = new_numSectorsWritten, NumSectorsReadFromParent = new_numSectorsReadFromParent, NumSectorsReadFromSource = new_numSectorsReadFromSource };
    }

    /// <summary>
    /// Reads volume flags from LBK header  (encryption, fast backup  etc).
    /// </summary>
    /// <param name="inputImagePath">volume path</param>
    /// <param name="volumeFlags">volume flags</param>
    /// <returns></returns>
    public LazarusReturnType GetVolumeFlags(string inputImagePath, out VolumeFlags volumeFlags)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetVolumeFlags(inputImagePath, out volumeFlags);
    }

    /// <summary>
    /// Reads volume file system type from LBK header  (MBR, NTFS, FAT32, GPT, UNKNOWN etc).
    /// </summary>
    /// <param name="inputImagePath">volume path</param>
    /// <param name="volumeFileSystem">volume file system type</param>
    /// <returns></returns>
    public LazarusReturnType GetVolumeFileSystem(string inputImagePath, out FileSystemType volumeFileSystem)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.GetVolumeFileSystem(inputImagePath, out volumeFileSystem);
    }

    /// <summary>
    /// Create bootable images for multiple volumes. This function will create for each image provided a corresponding .vhd file that can be booted in a virtual machine.
    /// </summary>
    /// <param name="inputImages">array of bootable image arguments representing volumes to be converted to bootable images</param>
    /// <param name="outputPath">destination path for all images converted. image names will correspond to the initial images provided. e.g. if you have two volumes to convert that were named C: and D: the output path should contain C.vhd C_MBR.vhd D.vhd D_MBR.vhd. if the images are protected (with backup password) you also have to add license hidden files (C.cpt.lic, C_MBR.cpt.lic, D.cpt.lic, D_MBR.cpt.lic)</param>
    /// <param name="createBootableImagesDelegate"></param>
    public LazarusReturnType CreateBootableImages(LbkBootableImageArg[] inputImages, string outputPath, CreateBootableImagesDelegate createBootableImagesDelegate)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.CreateBootableImages(inputImages, outputPath, createBootableImagesDelegate);
    }

    /// <summary>
    /// Create bootable image from a source image file.
    /// </summary>
    /// <param name="sourceImagePath">image path to convert to bootable (vhd/vmd or LBK)</param>
    /// <param name="destinationImagePath">destination path for image converted or null to replace the existing one</param>
    /// <param name="createBootableImagesDelegate"></param>
    public LazarusReturnType CreateBootableImage(string sourceImagePath, string destinationImagePath, CreateBootableImagesDelegate createBootableImagesDelegate)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.CreateBootableImage(sourceImagePath, destinationImagePath, createBootableImagesDelegate);
    }

    public LazarusReturnType CreateDifferencingImage(string sourceImagePath, string destinationImagePath)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.CreateDifferencingImage(sourceImagePath, destinationImagePath);
    }

    /// <summary>
    /// Converts a VHDX image file to VMD
    /// </summary>
    /// <param name="sourceVhdx">image path to convert (VHDX)</param>
    /// <param name="destinationVmd">destination path for image converted (VMD)</param>
    /// <returns></returns>
    public LazarusReturnType ConvertVhdxToVmd(string sourceVhdx, string destinationVmd)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.ConvertVhdxToVmd(sourceVhdx, destinationVmd);
    }

    public LazarusReturnType RestoreVolume(string volume, string vhd, RestoreFlags restoreFlags)
    {
      VolumeRestoreInfo info = new VolumeRestoreInfo(){Volume = volume, VHD = vhd};
      return RestoreVolume(info, restoreFlags);
    }

    public LazarusReturnType RestoreVolume(VolumeRestoreInfo info, RestoreFlags restoreFlags)
    {
      return RestoreVolumes(new[] { info }, restoreFlags);
    }

    public LazarusReturnType RestoreVolumes(IEnumerable<VolumeRestoreInfo> volumes, RestoreFlags restoreFlags)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }

      LazarusReturnType ret = lazarus.InitialiseRestore();
      if (ret != LazarusReturnType.LBK_OK)
      {
        return ret;
      }
      foreach (VolumeRestoreInfo volume in volumes)
      {
        ret = lazarus.AddVolume(volume.Volume, volume.VHD);
        if (ret != LazarusReturnType.LBK_OK)
        {
          return ret;
        }
      }
      // Same ordering as in BackupVolumes. Reset the completion event and clear the last error
      // before starting, so that WaitOne waits for this restore only.
      _operationCompleted.Reset();
      LastLazarusError = 0;
      ret = lazarus.StartRestore(restoreFlags);
      if (ret != LazarusReturnType.LBK_OK)
      {
        return ret;
      }
      // Returns once lazarus_RestoreProgress sees RestoreStage_Completed. The result is the last
      // non-OK code reported by any restore callback, or zero if there was none.
      _operationCompleted.WaitOne();
      return LastLazarusError;
    }

    void lazarus_RestoreProgress(RestoreStage stage, int totalVolumes, int currentVolume, string volumeName, long total, long completed, LazarusReturnType ret)
    {
      if (ret != LazarusReturnType.LBK_OK) {
        LastLazarusError = ret;
        LazarusErrorCode errRet = new LazarusErrorCode();
        errRet.Code = ret;
        errRet.VolumeName = volumeName;
        OnRestoreError(errRet);
      }

      RestoreProgress args = new RestoreProgress();
      args.Stage = stage;
      args.CurrentVolume = currentVolume;
      args.TotalVolumes = totalVolumes;
      args.VolumeName = volumeName;
      args.Total = total;
      args.Completed = completed;
      
      OnRestoreProgress(args);
      // Restore callbacks never wait on the removal pause. Only backups are held up by
      // PauseBackupWhileRemovingOldBackups.
      if (stage == RestoreStage.Done) {
        _operationCompleted.Set();
      }
    }

    /// <summary>
    /// Initializes Test Restore mode
    /// </summary>
    /// <param name="vhdMountPointItems"></param>
    /// <returns></returns>
    ///<remarks>After initializations funtions for Test Restore you can use: Lazarus_VerifyTestRestoreFile,Lazarus_GetNextFile and Lazarus_CancelTestRestore  </remarks>
    public LazarusReturnType InitializeTestRestore(IEnumerable<Tuple<string, string>> vhdMountPointItems)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }

      // Returns after the relations are added. The relation pairs go to the engine in order, and
      // the first failure stops the loop with the others unadded.
      LazarusReturnType ret = lazarus.InitialiseTestRestore();
      if (ret != LazarusReturnType.LBK_OK) {
        return ret;
      }

      foreach (Tuple<string, string> vhdMount in vhdMountPointItems) {
        ret = lazarus.AddTestRestoreRelation(vhdMount.Item1, vhdMount.Item2);
        if (ret != LazarusReturnType.LBK_OK) {
          return ret;
        }
      }
      // With no relations, this is the result of InitialiseTestRestore.
      return ret;
    }

    /// <summary>
    /// Verifies a file (under restore image mounting point) saved.
    /// After verification, file content should match file content in source image file (without any modifications)
    /// </summary>
    /// <param name="file">file to verify (with path specified) - must be under restore image mounting point</param>
    /// <param name="bReadMainDataStreamOnly">bool representing if file should be verified for secondary streams as well (false) or only main data stream (true)</param>
    /// <param name="valid">out bool flag representing result of verification</param>
    /// <param name="verifiedBytes">output: numberOfBytesVerified</param>
    /// <returns>one of LazarusReturnType defines (LBK_RET_OK if everything was fine)</returns>
    public LazarusReturnType VerifyTestRestoreFile(string file, bool bReadMainDataStreamOnly, out bool valid, out ulong verifiedBytes)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      return lazarus.VerifyTestRestoreFile(file, bReadMainDataStreamOnly, out valid, out verifiedBytes);
    }
    #endregion

    #region Utils

    void lazarus_Log(LogLevel lvl, string msg)
    {
      LogEntry le = new LogEntry() { level = lvl, message = msg };
      // Enqueued on a pool task so the engine's log callback returns at once. Entries can
      // therefore reach the queue out of order, or after LogEntries has been read.
      Task.Run(() => {
        logEntries.Enqueue(le);
      });

    }

    /// <summary>
    /// Each read removes the returned entries from the queue, so two consumers each see only part
    /// of the log.
    /// </summary>
    public IEnumerable<LogEntry> LogEntries
    {
      get
      {
        List<LogEntry> entries = new List<LogEntry>();
        LogEntry entry;
        // The count taken at entry bounds the loop. Entries added while it drains are left for the
        // next call instead of extending this one indefinitely.
        for (int i = logEntries.Count;
            i > 0 && logEntries.TryDequeue(out entry);
            i--)
        {
          entries.Add(entry);
        }
        return entries;
      }
    }
    public void CancelBackup()
    {
      // Does nothing after Cleanup instead of throwing. The blocked BackupVolumes call still waits
      // for the Completed stage.
      if (lazarus != null)
      {
        lazarus.StopBackup();
      }
    }

    /// <summary>
    /// Called to stop running restore operation.
    /// </summary>
    /// <remarks>You have to call LazarusDestroy after this function to cleanup the memory (will put VHD mounting points as read-only)</remarks>
    public void CancelRestore()
    {
      if (lazarus != null)
      {
        lazarus.StopRestore();
      }
    }

    /// <summary>
    /// This function is used by Backup Tool (BackupCMD) to pass -Throttle command lime option to the helper
    /// </summary>
    /// <param name="throttle"></param>
    public void Configure(bool throttle, int throttleEvery)
    {
      if (lazarus == null)
      {
        throw new ObjectDisposedException("lazarus");
      }
      lazarus.Configure(throttle, throttleEvery);
    }

    /// <summary>
    /// true resets the event, so the next backup progress callback blocks. false sets it, which
    /// releases any blocked callbacks. Every pause must be matched by a release, or the backup
    /// stays blocked indefinitely.
    /// </summary>
    public void PauseBackupWhileRemovingOldBackups(bool pause)
    {
      this.LogVerbose(() => $"Lock: {pause}");
      this.LogDebug($"Lock: {pause}");

      if (pause) {
        pauseBackupIfWeAreRemovingOldBackupsNow.Reset();
      }
      else {
        pauseBackupIfWeAreRemovingOldBackupsNow.Set();
      }
    }
    #endregion
  }

  #region external events arguments

  /// <summary>
  /// Carries the failing code and volume. CodeInfo is filled only for volume-level backup errors.
  /// </summary>
  public class LazarusErrorCode : EventArgs
  {
    public LazarusReturnType Code;
    public string CodeInfo;
    public string VolumeName;
  }

  public class BackupVolumeProgress : EventArgs
  {
    public long Completed;
    public long Total;

    public BackupVolumeStage Stage;
    public string VolumeName;
  }

  public class BackupVolumeFileChanged : EventArgs
  {
    public DiffFileType FileType;
    public ulong FileId;
    public string FilePath;
  }

  public class BackupSessionProgress : EventArgs
  {
    public BackupSessionStage Stage;
    public int TotalVolumes;
    public int CurrentVolume;
    public string VolumeName;
  }
  public class RestoreProgress : EventArgs
  {
    public RestoreStage Stage;

    public int TotalVolumes;
    public int CurrentVolume;
    public string VolumeName;
    public long Completed;
    public long Total;
  }
  #endregion
}
