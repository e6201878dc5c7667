/*
 * Wraps a native backup and restore library for managed callers: configuration calls are forwarded
 * to Module1's LBK_ functions, and native progress and log callbacks come back as .NET events.
 * Native-facing delegate types take raw char* strings and return one-byte booleans. Instances of
 * these delegates are held in fields, each with a matching GCHandle field. Callback handlers copy
 * native strings into managed strings, cast native enums to their managed counterparts by numeric
 * value, and raise the matching event. StopBackup and StopRestore set a shared volatile flag, and
 * the diff-file callback reports its negation back to the native caller.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Lazarus.LazarusWrapper
{
	/// <summary>
	/// Volume description passed to BackupVolumesDelegate; Flags uses the VolumeFlags enum.
	/// </summary>
	public class LbkVolumeInfo
	{
		public string Name;
		public string Nick;
		public VolumeFlags Flags;
		public bool IsCritical;
	}
	/// <summary>
	/// One image entry for bootable-image creation: its path plus critical and hidden markers.
	/// </summary>
	public class LbkBootableImageArg
	{
		public string ImagePath;
		public bool IsCritical;
		public bool IsHidden;
	}
	public class LbkCreateBootableImagesCallbackInfo
	{
		public CreateBootableImagesStage Stage;
		public string StageInfo;
	}
	/// <summary>
	/// Progress snapshot for reverse incrementals, where Completed counts toward Total.
	/// </summary>
	public class LbkReverseIncrementalsCallbackInfo
	{
		public ReverseIncrementalsStage Stage;
		public string StageInfo;
		public ulong Total;
		public ulong Completed;
	}
	public partial class Lazarus : IDisposable
	{
		public delegate void BackupVolumesDelegate(LbkVolumeInfo volumeInfo);

		/// <summary>
		/// U1 marshals the bool return as a single byte, so the native side must read a one-byte
		/// boolean.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool ReverseIncrementalsDelegate(LbkReverseIncrementalsCallbackInfo info);

		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool CreateBootableImagesDelegate(LbkCreateBootableImagesCallbackInfo info);

		/// <summary>
		/// Public event signatures; the On* helpers and the callback handlers fill their arguments
		/// in the order declared here.
		/// </summary>
		public delegate void BackupSessionEvent(BackupSessionStage A_0, int A_1, int A_2, string A_3, LazarusReturnType A_4);

		public delegate void BackupVolumeEvent(BackupVolumeStage A_0, long A_1, long A_2, LazarusReturnType A_3, string A_4, string A_5);

		public delegate void BackupDiffFileEvent(DiffFileType A_0, ulong A_1, string A_2);

		public delegate void RestoreProgressEvent(RestoreStage A_0, int A_1, int A_2, string A_3, long A_4, long A_5, LazarusReturnType A_6);

		public delegate void LogEvent(LogLevel A_0, string A_1);

		/// <summary>
		/// Backing fields for the public events; each is null until a handler is added.
		/// </summary>
		private Lazarus.BackupSessionEvent backupSessionProgressHandler;

		private Lazarus.BackupVolumeEvent backupVolumeProgressHandler;

		private Lazarus.BackupDiffFileEvent backupDiffFileHandler;

		private Lazarus.RestoreProgressEvent restoreProgressHandler;

		private Lazarus.LogEvent logHandler;

		private unsafe void* hBackup;

		private unsafe void* hRestore;

		private unsafe void* hTestRestore;

		/// <summary>
		/// Volatile so that a write by StopBackup or StopRestore on one thread is seen by callback
		/// reads on another thread.
		/// </summary>
		private volatile bool m_IsCancellationRequested;

		private bool m_Throttle;

		private int m_ThrottleEvery;

		/// <summary>
		/// Holds a boxed DateTime, stamped by Configure.
		/// </summary>
		private ValueType m_lastThrottledEvent;

		private string cachedVolumeManaged;

		private unsafe char* pszCachedVolume;

		/// <summary>
		/// Instances of the native-facing delegate types, one field per callback kind.
		/// </summary>
		private Lazarus.GetCallbackBackupVolumesDelegate delegateCallbackBackupVolumes;

		private Lazarus.GetCallbackCreateBootableImagesDelegate delegateCallbackCreateBootableImages;

		private Lazarus.GetCallbackReverseIncrementalsDelegate delegateCallbackReverseIncrementals;

		private Lazarus.GetCallbackBackupSessionDelegate delegateCallbackBackupSession;

		private Lazarus.GetCallbackBackupVolumeDelegate delegateCallbackBackupVolume;

		private Lazarus.GetCallbackBackupDiffFilesDelegate delegateCallbackBackupDiffFiles;

		private Lazarus.GetCallbackRestoreDelegate delegateCallbackRestore;

		private Lazarus.GetCallbackLogDelegate delegateCallbackLogging;

		/// <summary>
		/// GCHandle fields, paired one-to-one by name with the eight delegate fields above.
		/// </summary>
		private GCHandle gchCallbackBackupVolumes;

		private GCHandle gchCallbackCreateBootableImages;

		private GCHandle gchCallbackReverseIncrementals;

		private GCHandle gchCallbackBackupSession;

		private GCHandle gchCallbackBackupVolume;

		private GCHandle gchCallbackBackupDiffFiles;

		private GCHandle gchCallbackRestore;

		private GCHandle gchCallbackLog;

		/// <summary>
		/// Native-facing signatures; each char* is read as a null-terminated UTF-16 string, because
		/// C# char is a UTF-16 code unit.
		/// </summary>
		public unsafe delegate void GetCallbackLogDelegate(LIB_LOG_LEVEL A_0, char* A_1);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackRestoreDelegate(void* A_0, LBK_RST_STAGE A_1);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackBackupDiffFilesDelegate(void* A_0, LBK_DIFF_FILE_TYPE A_1, ulong A_2, char* A_3);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackBackupVolumeDelegate(void* A_0, LBK_BKP_STAGE A_1, long A_2, long A_3, tagLBKRET A_4, char* A_5, char* A_6);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackBackupSessionDelegate(void* A_0, LBK_BKP_SESSION_STAGE A_1);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackBackupVolumesDelegate(void* A_0, LBK_VolumeInfo* A_1);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackReverseIncrementalsDelegate(void* A_0, _LBK_ReverseIncrementalsCallbackInfo* A_1);

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe delegate bool GetCallbackCreateBootableImagesDelegate(void* A_0, _LBK_CreateBootableImagesCallbackInfo* A_1);

		private void Destroy()
		{
			Cleanup();
		}

		private void FinalizeNative()
		{
			Cleanup();
		}

		/// <summary>
		/// Stores the throttle switch and interval, and resets the last-throttled time to the
		/// current local time.
		/// </summary>
		public void Configure([MarshalAs(UnmanagedType.U1)] bool throttle, int throttleEvery)
		{
			m_Throttle = throttle;
			m_ThrottleEvery = throttleEvery;
			DateTime dateTime = DateTime.Now;
			m_lastThrottledEvent = dateTime;
		}

		/// <summary>
		/// Passes the hBackup handle to LBK_BkpStart and casts the native result code straight to
		/// LazarusReturnType.
		/// </summary>
		public unsafe LazarusReturnType StartBackup()
		{
			return (LazarusReturnType)Module1.LBK_BkpStart(hBackup);
		}

		/// <summary>
		/// These four calls take no handle, so they change library-wide settings rather than only
		/// the running backup; a later backup keeps auto-save at 0 and all three retries off until
		/// the setters are called again. The cancellation flag is set last.
		/// </summary>
		public void StopBackup()
		{
			Module1.LBK_SetAutoSaveIntervalMB(0);
			Module1.LBK_SetRetryIfPathNotFound(false);
			Module1.LBK_SetRetryIfCopyFileFails(false);
			Module1.LBK_SetRetryIfReverseIncrFails(false);
			m_IsCancellationRequested = true;
		}

		/// <summary>
		/// The setters and getters below forward their value to the native library as is, with no
		/// range checks.
		/// </summary>
		public void SetAutoSaveIntervalMB(int iAutoSaveIntervalMB)
		{
			Module1.LBK_SetAutoSaveIntervalMB(iAutoSaveIntervalMB);
		}

		public int GetAutoSaveIntervalMB()
		{
			return Module1.LBK_GetAutoSaveIntervalMB();
		}

		public void SetRetryIfPathNotFound([MarshalAs(UnmanagedType.U1)] bool bEnabled)
		{
			Module1.LBK_SetRetryIfPathNotFound(bEnabled);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsRetryIfPathNotFound()
		{
			return Module1.LBK_IsRetryIfPathNotFound();
		}

		public void SetRetryIfCopyFileFails([MarshalAs(UnmanagedType.U1)] bool bEnabled)
		{
			Module1.LBK_SetRetryIfCopyFileFails(bEnabled);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsRetryIfCopyFileFails()
		{
			return Module1.LBK_IsRetryIfCopyFileFails();
		}

		public void SetRetryIfReverseIncrFails([MarshalAs(UnmanagedType.U1)] bool bEnabled)
		{
			Module1.LBK_SetRetryIfReverseIncrFails(bEnabled);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsRetryIfReverseIncrFails()
		{
			return Module1.LBK_IsRetryIfReverseIncrFails();
		}

		/// <summary>
		/// The shorter overloads pass 0 for the steps they omit; for example, (2, 3) sends (2, 3,
		/// 0, 0).
		/// </summary>
		public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep, int verifyStep, int revertVerifyStep)
		{
			Module1.LBK_SimulateErrorsOnReverseIncrStep(createStep, revertStep, verifyStep, revertVerifyStep);
		}

		public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep, int verifyStep)
		{
			Module1.LBK_SimulateErrorsOnReverseIncrStep(createStep, revertStep, verifyStep, 0);
		}

		public void SimulateErrorsOnReverseIncrStep(int createStep, int revertStep)
		{
			Module1.LBK_SimulateErrorsOnReverseIncrStep(createStep, revertStep, 0, 0);
		}

		/// <summary>
		/// The cast keeps the numeric flag bits, so SimulateErrorFlags must match
		/// _LBK_SIMULATE_ERROR_FLAGS bit for bit.
		/// </summary>
		public void SimulateErrorsConfig(SimulateErrorFlags simulateErrorFlags)
		{
			Module1.LBK_SimulateErrorsConfig((_LBK_SIMULATE_ERROR_FLAGS)simulateErrorFlags);
		}

		public void SetReadCacheSizeMB(int iReadCacheSizeMB)
		{
			Module1.LBK_SetReadCacheBufSizeMB(iReadCacheSizeMB);
		}

		public int GetReadCacheSizeMB()
		{
			return Module1.LBK_GetReadCacheBufSizeMB();
		}

		/// <summary>
		/// RestoreFlags is cast by value to _LBK_RST_FLAGS and passed with hRestore.
		/// </summary>
		public unsafe LazarusReturnType StartRestore(RestoreFlags restoreFlags)
		{
			return (LazarusReturnType)Module1.LBK_RstStart(hRestore, (_LBK_RST_FLAGS)restoreFlags);
		}

		/// <summary>
		/// Only sets the cancellation flag; unlike StopBackup, it leaves the auto-save and retry
		/// settings unchanged.
		/// </summary>
		public void StopRestore()
		{
			m_IsCancellationRequested = true;
		}

		/// <summary>
		/// Synchronized accessors lock on the instance, so concurrent adds and removes cannot lose
		/// a handler.
		/// </summary>
		public virtual event BackupSessionEvent BackupSessionProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { backupSessionProgressHandler = (BackupSessionEvent)Delegate.Combine(backupSessionProgressHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { backupSessionProgressHandler = (BackupSessionEvent)Delegate.Remove(backupSessionProgressHandler, value); }
		}

		/// <summary>
		/// Copying the field to a local first means that a handler removed between the null check
		/// and the call cannot cause a null invocation.
		/// </summary>
		[SpecialName]
		protected virtual void raise_BackupSessionProgress(BackupSessionStage value0, int value1, int value2, string value3, LazarusReturnType value4)
		{
			BackupSessionEvent s = backupSessionProgressHandler;
			if (s != null)
			{
				s(value0, value1, value2, value3, value4);
			}
		}

		public virtual event BackupVolumeEvent BackupVolumeProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { backupVolumeProgressHandler = (BackupVolumeEvent)Delegate.Combine(backupVolumeProgressHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { backupVolumeProgressHandler = (BackupVolumeEvent)Delegate.Remove(backupVolumeProgressHandler, value); }
		}

		[SpecialName]
		protected virtual void raise_BackupVolumeProgress(BackupVolumeStage value0, long value1, long value2, LazarusReturnType value3, string value4, string value5)
		{
			BackupVolumeEvent s = backupVolumeProgressHandler;
			if (s != null)
			{
				s(value0, value1, value2, value3, value4, value5);
			}
		}

		public virtual event BackupDiffFileEvent BackupVolumeDiffFileProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { backupDiffFileHandler = (BackupDiffFileEvent)Delegate.Combine(backupDiffFileHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { backupDiffFileHandler = (BackupDiffFileEvent)Delegate.Remove(backupDiffFileHandler, value); }
		}

		[SpecialName]
		protected virtual void raise_BackupVolumeDiffFileProgress(DiffFileType value0, ulong value1, string value2)
		{
			BackupDiffFileEvent s = backupDiffFileHandler;
			if (s != null)
			{
				s(value0, value1, value2);
			}
		}

		public virtual event RestoreProgressEvent RestoreProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { restoreProgressHandler = (RestoreProgressEvent)Delegate.Combine(restoreProgressHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { restoreProgressHandler = (RestoreProgressEvent)Delegate.Remove(restoreProgressHandler, value); }
		}

		[SpecialName]
		protected virtual void raise_RestoreProgress(RestoreStage value0, int value1, int value2, string value3, long value4, long value5, LazarusReturnType value6)
		{
			RestoreProgressEvent s = restoreProgressHandler;
			if (s != null)
			{
				s(value0, value1, value2, value3, value4, value5, value6);
			}
		}

		public virtual event LogEvent Log
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { logHandler = (LogEvent)Delegate.Combine(logHandler, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { logHandler = (LogEvent)Delegate.Remove(logHandler, value); }
		}

		[SpecialName]
		protected virtual void raise_Log(LogLevel value0, string value1)
		{
			LogEvent s = logHandler;
			if (s != null)
			{
				s(value0, value1);
			}
		}

		/// <summary>
		/// new string(char*) copies characters up to the first null, and a null pointer yields an
		/// empty string. Once a stop has been requested, the method returns false to the native
		/// caller.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool CallbackBackupDiffFiles(void* param, LBK_DIFF_FILE_TYPE fileType, ulong fileId, char* filePath)
		{
			string managedFilePath = new string(filePath);
			raise_BackupVolumeDiffFileProgress((DiffFileType)fileType, fileId, managedFilePath);
			return !m_IsCancellationRequested;
		}

		/// <summary>
		/// Has no return value, so the log callback cannot carry the cancellation flag back.
		/// </summary>
		private unsafe void CallbackLog(LIB_LOG_LEVEL lvl, char* str)
		{
			string message = new string(str);
			raise_Log((LogLevel)lvl, message);
		}

		/// <summary>
		/// The On* helpers cast native enums and return codes by numeric value, so the managed
		/// enums must keep the same numbering as the native ones.
		/// </summary>
		private void OnSessionProgress(LBK_BKP_SESSION_STAGE enStage, int totalVolumes, int currentVolume, string volumeName, tagLBKRET ret)
		{
			raise_BackupSessionProgress((BackupSessionStage)enStage, totalVolumes, currentVolume, volumeName, (LazarusReturnType)ret);
		}

		private void OnVolumeProgress(LBK_BKP_STAGE enStage, long total, long completed, tagLBKRET lastError, string lastErrorInfo, string volumeName)
		{
			raise_BackupVolumeProgress((BackupVolumeStage)enStage, total, completed, (LazarusReturnType)lastError, lastErrorInfo, volumeName);
		}

		private void OnDiffFile(DiffFileType fileType, ulong fileId, string filePath)
		{
			raise_BackupVolumeDiffFileProgress(fileType, fileId, filePath);
		}

		private void OnRestoreProgress(LBK_RST_STAGE enStage, int totalVolumes, int currentVolume, string volumeName, long total, long completed, tagLBKRET ret)
		{
			raise_RestoreProgress((RestoreStage)enStage, totalVolumes, currentVolume, volumeName, total, completed, (LazarusReturnType)ret);
		}

		private void OnLog(LogLevel level, string str)
		{
			raise_Log(level, str);
		}

		/// <summary>
		/// The attribute lets corrupted-state exceptions thrown while this method runs reach
		/// handlers in it on .NET Framework. Cleanup runs on both paths.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				Cleanup();
			}
			else
			{
				Cleanup();
			}
		}

		/// <summary>
		/// Finalization is suppressed only after Dispose(true) returns; if Cleanup throws, the
		/// finalizer stays registered.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
