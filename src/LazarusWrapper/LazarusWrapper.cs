/*
 * Wraps a native backup and restore engine, reached through Module1.LBK_* calls, behind managed
 * methods and events. Native callbacks use the GetCallback* delegate types: the handlers turn raw
 * char* text into strings, cast native enums to public ones and raise the matching event.
 * CallbackBackupBootVolumes and CallbackBackupDiffFiles return a bool telling the engine whether
 * to go on. Cancellation is one volatile flag shared by backup and restore: a Stop method sets it,
 * the next Start clears it, and those callbacks return its negation. Dispose, the finalizer and
 * both ReleaseOn* helpers all end in Cleanup.
 */
namespace LazarusWrapper { using msclr;
using std;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using RuntimeSupport;

    public class BackupStatistics
    {
        /// <summary>
        /// Public mutable counters of clusters with no locking, so code that reads and writes them
        /// on different threads has to synchronize itself.
        /// </summary>
        public ulong NumClustersZeroedByNTFS, NumClustersZeroedByIndex, NumClustersZeroedByMemcmp, NumClustersWritten, TotalClustersReadFromParent, TotalClustersReadFromSource;

        public BackupStatistics()
        {
            NumClustersZeroedByNTFS = 0;
            NumClustersZeroedByIndex = 0;
            NumClustersZeroedByMemcmp = 0;
            NumClustersWritten = 0;
            TotalClustersReadFromParent = 0;
            TotalClustersReadFromSource = 0;
        }
    }

    public partial class Lazarus : IDisposable 
    {
        /// <summary>
        /// Signature used to wrap the native function pointer that CallbackBackupBootVolumes
        /// receives as param; calling it hands a managed string back to native code.
        /// </summary>
        public delegate void BackupBootVolumesDelegate(string volumeName);
        /// <summary>
        /// U1 marshals the result as one byte. CallbackBackupBootVolumes returns false exactly when
        /// cancellation has been requested.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool GetCallbackBackupBootVolumesDelegate(void* param, char* pszVolume);
        /// <summary>
        /// Managed form of the session callback. Native stage and result values become
        /// BackupSessionStage and LazarusReturnType, as OnSessionProgress does.
        /// </summary>
        public delegate void BackupSessionEvent(BackupSessionStage enStage, int totalVolumes, int currentVolume, string volumeName, LazarusReturnType ret);
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool GetCallbackBackupSessionDelegate(void* param, LBK_BKP_SESSION_STAGE enStage);
        /// <summary>
        /// lastErrorInfo and volumeName arrive as char* in the native form and as strings here.
        /// </summary>
        public delegate void BackupVolumeEvent(BackupVolumeStage enStage, long total, long completed, LazarusReturnType lastError, string lastErrorInfo, string volumeName);
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool GetCallbackBackupVolumeDelegate(void* param, LBK_BKP_STAGE enStage, long total, long completed, tagLBKRET lastError, char* lastErrorInfo, char* volumeName);
        /// <summary>
        /// Raised by CallbackBackupDiffFiles, with the native file type cast to DiffFileType.
        /// </summary>
        public delegate void BackupDiffFileEvent(DiffFileType fileType, ulong fileId, string filePath);
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool GetCallbackBackupDiffFilesDelegate(void* param, LBK_DIFF_FILE_TYPE fileType, ulong fileId, char* filePath);
        /// <summary>
        /// Carries both the volume position (current of total) and a completed/total pair for
        /// progress within the restore.
        /// </summary>
        public delegate void RestoreProgressEvent(RestoreStage enStage, int totalVolumes, int currentVolume, string volumeName, long total, long completed, LazarusReturnType ret);
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe delegate bool GetCallbackRestoreDelegate(void* param, LBK_RST_STAGE enStage);
        /// <summary>
        /// The native log callback returns void, so, unlike the bool-returning callbacks, logging
        /// can't stop a run.
        /// </summary>
        public delegate void LogEvent(LogLevel level, string str);
        public unsafe delegate void GetLogCallbackDelegate(LBK_LOG_LEVEL level, char* str);

        /// <summary>
        /// Backing delegates for the public events. Each add or remove replaces the delegate as a
        /// whole rather than changing it.
        /// </summary>
        BackupSessionEvent m_BackupSessionEvent;
        BackupVolumeEvent m_BackupVolumeEvent;
        BackupDiffFileEvent m_BackupDiffFileEvent;
        RestoreProgressEvent m_RestoreProgressEvent;
        LogEvent m_LogEvent;

        /// <summary>
        /// Opaque native handles, passed unchanged to LBK_BkpStart and LBK_RstStart.
        /// </summary>
        unsafe void* hBackup;
        unsafe void* hRestore;
        /// <summary>
        /// Written by the Stop and Start methods and read by the callbacks. Because it is volatile,
        /// a write on one thread is visible to callbacks running on another thread without a lock.
        /// </summary>
        volatile bool m_IsCancellationRequested;

        /// <summary>
        /// A delegate handed to native code must stay reachable for as long as the engine can call
        /// it; these fields hold those instances.
        /// </summary>
        GetCallbackBackupBootVolumesDelegate delegateCallbackBackupBootVolumes;
        GetCallbackBackupSessionDelegate delegateCallbackBackupSession;
        GetCallbackBackupVolumeDelegate delegateCallbackBackupVolume;
        GetCallbackBackupDiffFilesDelegate delegateCallbackBackupDiffFiles;
        GetCallbackRestoreDelegate delegateCallbackRestore;
        GetLogCallbackDelegate delegateCallbackLogging;

        /// <summary>
        /// One handle per callback delegate above, named to match.
        /// </summary>
        GCHandle gchCallbackBackupBootVolumes, gchCallbackBackupSession, gchCallbackBackupVolume, gchCallbackBackupDiffFiles, gchCallbackRestore, gchCallbackLog;

        /// <summary>
        /// Written only by Configure. m_lastThrottledEvent holds a boxed DateTime because its
        /// declared type is ValueType.
        /// </summary>
        private bool m_Throttle;
        private int m_ThrottleEvery;
        private ValueType m_lastThrottledEvent;

        private String cachedVolumeManaged;
        private unsafe char* pszCachedVolume;

        /// <summary>
        /// Runs only if Dispose wasn't called, since Dispose suppresses finalization. It then calls
        /// Cleanup on the finalizer thread.
        /// </summary>
        ~Lazarus()
        {
            Cleanup();
        }

        private void ReleaseOnDispose()
        {
            Cleanup();
        }

        private void ReleaseOnFinalize()
        {
            Cleanup();
        }
        
        /// <summary>
        /// Stores the switch and interval as given, with no range check, and restarts the throttle
        /// clock at the current local time.
        /// </summary>
        public void Configure([MarshalAs(UnmanagedType.U1)] bool throttle, int throttleEvery)
        {
            m_Throttle = throttle;
            m_ThrottleEvery = throttleEvery;
            m_lastThrottledEvent = DateTime.Now; ;
        }

        /// <summary>
        /// Clears the cancel flag before starting, so a Stop from an earlier run doesn't cancel
        /// this one. The native result is cast by value to LazarusReturnType.
        /// </summary>
        public unsafe LazarusReturnType StartBackup()
        {
            m_IsCancellationRequested = false;
            return (LazarusReturnType)Module1.LBK_BkpStart(hBackup);
        }

        /// <summary>
        /// Zeroes auto-save and turns off path retry before setting the flag. These calls take no
        /// handle, so the settings aren't tied to hBackup, and StartBackup doesn't restore them;
        /// set them again before reuse.
        /// </summary>
        public void StopBackup()
        {
            Module1.LBK_SetAutoSaveIntervalMB(0);
            Module1.LBK_SetRetryIfPathNotFound(false);
            m_IsCancellationRequested = true;
        }
        
        /// <summary>
        /// Passed straight through without validation; StopBackup later overwrites it with 0.
        /// </summary>
        public void SetAutoSaveIntervalMB(int iAutoSaveIntervalMB)
        {
            Module1.LBK_SetAutoSaveIntervalMB(iAutoSaveIntervalMB);
        }

        public int GetAutoSaveIntervalMB()
        {
            return Module1.LBK_GetAutoSaveIntervalMB();
        }
        
        /// <summary>
        /// StopBackup resets this to false.
        /// </summary>
        public void SetRetryIfPathNotFound([MarshalAs(UnmanagedType.U1)] bool bEnabled)
        {
            Module1.LBK_SetRetryIfPathNotFound(bEnabled);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRetryIfPathNotFound()
        {
            return Module1.LBK_IsRetryIfPathNotFound();
        }
        
        /// <summary>
        /// Forwarded unchecked to the native read-cache setting. Unlike the two settings above,
        /// StopBackup leaves it alone.
        /// </summary>
        public void SetReadCacheSizeMB(int iReadCacheSizeMB)
        {
            Module1.LBK_SetReadCacheBufSizeMB(iReadCacheSizeMB);
        }

        public int GetReadCacheSizeMB()
        {
            return Module1.LBK_GetReadCacheBufSizeMB();
        }


        /// <summary>
        /// Flags and boot type reach the engine as raw uint values. Clearing the cancel flag first
        /// works as in StartBackup.
        /// </summary>
        public unsafe LazarusReturnType StartRestore(RestoreFlags restoreFlags, RestoreBootType restoreBoot)
        {
            m_IsCancellationRequested = false;
            return (LazarusReturnType)Module1.LBK_RstStart(hRestore, (uint)restoreFlags, (uint)restoreBoot);
        }

        /// <summary>
        /// Stop only sets the shared flag; the next backup or restore start on this instance
        /// clears it.
        /// </summary>
        public void StopRestore()
        {
            // Because the flag is shared, this also makes the backup callbacks on this instance
            // report cancellation.
            m_IsCancellationRequested = true;
        }

        /// <summary>
        /// Synchronized accessors lock on this instance, so concurrent subscribers don't lose
        /// updates. Combine and Remove build new delegates rather than changing the old one.
        /// </summary>
        public virtual event BackupSessionEvent BackupSessionProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_BackupSessionEvent = (BackupSessionEvent) Delegate.Combine(m_BackupSessionEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_BackupSessionEvent = (BackupSessionEvent) Delegate.Remove(m_BackupSessionEvent, value); }
        } 

        /// <summary>
        /// Copies the field to a local first, so a handler removed on another thread between the
        /// check and the call can't leave a null to invoke. With no subscribers, the event is
        /// dropped.
        /// </summary>
        protected virtual void raise_BackupSessionProgress(BackupSessionStage value0, int value1, int value2, string value3, LazarusReturnType value4)
        {
            BackupSessionEvent backupSessionEvent = m_BackupSessionEvent;
            if (backupSessionEvent != null)
            {
                backupSessionEvent(value0, value1, value2, value3, value4);
            }
        }

        /// <summary>
        /// Same locked add and remove pattern as BackupSessionProgress.
        /// </summary>
        public virtual event BackupVolumeEvent BackupVolumeProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_BackupVolumeEvent = (BackupVolumeEvent) Delegate.Combine(m_BackupVolumeEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_BackupVolumeEvent = (BackupVolumeEvent) Delegate.Remove(m_BackupVolumeEvent, value); }
        } 

        /// <summary>
        /// Same copy-then-invoke pattern as raise_BackupSessionProgress.
        /// </summary>
        protected virtual void raise_BackupVolumeProgress(BackupVolumeStage value0, long value1, long value2, LazarusReturnType value3, string value4, string value5)
        {
            BackupVolumeEvent backupVolumeEvent = m_BackupVolumeEvent;
            if (backupVolumeEvent != null)
            {
                backupVolumeEvent(value0, value1, value2, value3, value4, value5);
            }
        }

        /// <summary>
        /// The event name differs from its delegate type, which is BackupDiffFileEvent.
        /// </summary>
        public virtual event BackupDiffFileEvent BackupVolumeDiffFileProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_BackupDiffFileEvent = (BackupDiffFileEvent) Delegate.Combine(m_BackupDiffFileEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_BackupDiffFileEvent = (BackupDiffFileEvent) Delegate.Remove(m_BackupDiffFileEvent, value); }
        } 

        protected virtual void raise_BackupVolumeDiffFileProgress(DiffFileType value0, ulong value1, string value2)
        {
            BackupDiffFileEvent backupDiffFileEvent = m_BackupDiffFileEvent;
            if (backupDiffFileEvent != null)
            {
                backupDiffFileEvent(value0, value1, value2);
            }
        }

        /// <summary>
        /// Restore progress subscribers, combined under the same instance lock.
        /// </summary>
        public virtual event RestoreProgressEvent RestoreProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_RestoreProgressEvent = (RestoreProgressEvent) Delegate.Combine(m_RestoreProgressEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_RestoreProgressEvent = (RestoreProgressEvent) Delegate.Remove(m_RestoreProgressEvent, value); }
        } 

        protected virtual void raise_RestoreProgress(RestoreStage value0, int value1, int value2, string value3, long value4, long value5, LazarusReturnType value6)
        {
            RestoreProgressEvent restoreProgressEvent = m_RestoreProgressEvent;
            if (restoreProgressEvent != null)
            {
                restoreProgressEvent(value0, value1, value2, value3, value4, value5, value6);
            }
        }

        /// <summary>
        /// Log subscribers. They are raised from CallbackLog and OnLog.
        /// </summary>
        public virtual event LogEvent Log
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_LogEvent = (LogEvent) Delegate.Combine(m_LogEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_LogEvent = (LogEvent) Delegate.Remove(m_LogEvent, value); }
        } 

        protected virtual void raise_Log(LogLevel value0, string value1)
        {
            LogEvent logEvent = m_LogEvent;
            if (logEvent != null)
            {
                logEvent(value0, value1);
            }
        }

        /// <summary>
        /// param is a native function pointer, not context data: it is wrapped as
        /// BackupBootVolumesDelegate and called with the volume name. The method returns true to
        /// continue and false after a stop request.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool CallbackBackupBootVolumes(void* param, char* pszVolume)
        {
            // new String(char*) copies up to the terminating null; a null pointer gives an empty
            // string.
            String str = new String(pszVolume);
            IntPtr ptr = new IntPtr(param);
            // The pointer is wrapped again on every call and must point to a function matching
            // BackupBootVolumesDelegate.
            BackupBootVolumesDelegate backupBootVolumes = (BackupBootVolumesDelegate)Marshal.GetDelegateForFunctionPointer(ptr, typeof(BackupBootVolumesDelegate));
            backupBootVolumes(str);
            return !m_IsCancellationRequested;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool CallbackBackupDiffFiles(void* param, LBK_DIFF_FILE_TYPE fileType, ulong fileId, char* filePath)
        {
            String str = new String(filePath);
            // Raises the event directly rather than through OnDiffFile; the cast keeps the native
            // file type's numeric value.
            raise_BackupVolumeDiffFileProgress((DiffFileType)fileType, fileId, str);

            // Read after the handlers return, so a handler that calls StopBackup or StopRestore
            // cancels at this very step.
            return !m_IsCancellationRequested;
        }

        /// <summary>
        /// Log callbacks return nothing, so cancellation isn't checked here.
        /// </summary>
        private unsafe void CallbackLog(LBK_LOG_LEVEL lvl, char* str)
        {
            String message = new String(str);
            raise_Log((LogLevel)lvl, message);
        }


        // OnEvent methods
        void OnSessionProgress(LBK_BKP_SESSION_STAGE enStage, int totalVolumes, int currentVolume, string volumeName, tagLBKRET ret)
        {
            // Enum casts keep numeric values: native stage 2 becomes BackupSessionStage 2. Both
            // enums must therefore number their members alike, and the same holds for tagLBKRET
            // and LazarusReturnType.
            raise_BackupSessionProgress((BackupSessionStage)enStage, totalVolumes, currentVolume, volumeName, (LazarusReturnType)ret);
        }

        /// <summary>
        /// Converts stage and error by value, and passes the strings through as they are.
        /// </summary>
        void OnVolumeProgress(LBK_BKP_STAGE enStage, long total, long completed, tagLBKRET lastError, string lastErrorInfo, string volumeName)
        {
            raise_BackupVolumeProgress((BackupVolumeStage)enStage, total, completed, (LazarusReturnType)lastError, lastErrorInfo, volumeName);
        }

        /// <summary>
        /// Takes a DiffFileType that is already converted, unlike CallbackBackupDiffFiles, which
        /// does the cast itself.
        /// </summary>
        void OnDiffFile(DiffFileType fileType, ulong fileId, string filePath)
        {
            raise_BackupVolumeDiffFileProgress(fileType, fileId, filePath);
        }

        /// <summary>
        /// Same by-value casts for the restore stage and result.
        /// </summary>
        void OnRestoreProgress(LBK_RST_STAGE enStage, int totalVolumes, int currentVolume, string volumeName, long total, long completed, tagLBKRET ret)
        {
            raise_RestoreProgress((RestoreStage)enStage, totalVolumes, currentVolume, volumeName, total, completed, (LazarusReturnType)ret);
        }

        /// <summary>
        /// The level arrives already as a LogLevel, so no cast is needed here.
        /// </summary>
        void OnLog(LogLevel level, string str)
        {
            raise_Log(level, str);
        }

        //
        // IDisposable
        //

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose ([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches call Cleanup. On the finalizer path, other managed objects may already
            // be finalized, so Cleanup must not rely on them.
            if (disposing)
            {
                Cleanup();
            }
            else
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Calling Dispose twice runs Cleanup twice, so Cleanup has to tolerate repeated calls.
        /// </summary>
        public void Dispose ()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
