// Stand-in for the Lazarus native imaging engine (the C++ library that src/Lazarus's C++/CLI wrapper,
// Lazarus.LazarusWrapper.Lazarus, calls through Module1): it images Windows volumes into VHDX files
// through VSS snapshots and raw volume access, and reads, chains and merges those VHDX files.
// None of that can be had here: the engine keeps its settings and its backup, restore and test-restore
// sessions (volumes, callbacks, statistics) as the native one does and calls the wrapper back through the
// function pointers it registered, but a volume opens only on Windows, so each volume of a session ends
// with the engine's volume error, and an image file that exists can't be read (raw VHDX open error).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

public enum tagLBKRET
{
	LBK_OK = 0,
	LBK_USER_CANCELED = 1223,
	LBK_UNDEFINED_ERROR = -1000000,
	LBK_VOLUME_PATH_NOT_FOUND = -999887,
	LBK_WRONG_PARAM = -999800,
	LBK_TEST_CAN_NOT_CHECK_FILE = -999794,
	LBK_CANNOT_LOAD_VSS = -999699,
	LBK_VOLUME_OPEN_ERR = -999493,
	LBK_NTFS_FILE_NOT_FOUND = -999294,
	LBK_IMAGEDATA_FILE_NOT_FOUND_ERROR = -999195,
	LBK_RAW_VHDX_OPEN_ERROR = -999176,
}

public enum LBK_BKP_SESSION_STAGE { LBK_BKP_SESSION_NONE = 0, LBK_BKP_SESSION_PROCESSING_VOLUMES = 10, LBK_BKP_SESSION_NEXT_VOLUME = 20, LBK_BKP_SESSION_UNUSED = 30, LBK_BKP_SESSION_DONE = 40 }

public enum LBK_BKP_STAGE { LBK_BKP_NONE = 0, LBK_BKP_CREATE_SNAPSHOT, LBK_BKP_CREATE_VIRTUAL_DISK, LBK_BKP_CREATE_PARTITIONS, LBK_BKP_COPYING_DATA, LBK_BKP_VERIFICATION, LBK_BKP_DIFF_FILES, LBK_BKP_DONE }

public enum LBK_DIFF_FILE_TYPE { LBK_DIFF_FILE_ADDED, LBK_DIFF_FILE_REMOVED, LBK_DIFF_FILE_MODIFIED }

public enum LBK_RST_STAGE { LBK_RST_NONE = 0, LBK_RST_PROCESSING_VOLUMES = 3, LBK_RST_PROCESS_VOLUME = 4, LBK_RST_VOLUME_DONE = 10, LBK_RST_DONE = 15 }

public enum LIB_LOG_LEVEL { LIB_LOG_NONE, LIB_LOG_ERROR, LIB_LOG_WARNING, LIB_LOG_INFO, LIB_LOG_DEBUG }

[Flags]
public enum _LBK_SIMULATE_ERROR_FLAGS { LBK_SIMULATE_DISABLE_ALL = 0, LBK_SIMULATE_ENABLE_ALL = 0xFF }

[Flags]
public enum _LBK_RST_FLAGS { LBK_RST_DEFAULT = 0, LBK_RST_VERIFY = 1, LBK_RST_RANDOMIZE_ALL_IDS = 2, LBK_RST_FORCE_PARTITIONING = 4 }

public unsafe struct LBK_VolumeInfo
{
	public char* Name;
	public char* Nick;
	public uint Flags;
	public byte IsCritical;
}

public unsafe struct _LBK_ReverseIncrementalsCallbackInfo
{
	public int Stage;
	public char* StageInfo;
	public ulong Total;
	public ulong Completed;
}

public unsafe struct _LBK_CreateBootableImagesCallbackInfo
{
	public int Stage;
	public char* StageInfo;
}

/// <summary>The native engine's entry points, as the wrapper calls them.</summary>
public static unsafe class Module1
{
	[return: MarshalAs(UnmanagedType.U1)] public delegate bool SessionCallback(void* param, LBK_BKP_SESSION_STAGE stage);
	[return: MarshalAs(UnmanagedType.U1)] public delegate bool VolumeCallback(void* param, LBK_BKP_STAGE stage, long total, long completed, tagLBKRET lastError, char* lastErrorInfo, char* volumeName);
	[return: MarshalAs(UnmanagedType.U1)] public delegate bool RestoreCallback(void* param, LBK_RST_STAGE stage);
	public delegate void LogCallback(LIB_LOG_LEVEL level, char* message);

	/// <summary>A backup, restore or test-restore session, as the engine's handle stands for it.</summary>
	public class Session
	{
		public readonly List<string[]> Volumes = new List<string[]>();
		public readonly Dictionary<string, string> Relations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public void* Param;
		public SessionCallback SessionCallback;
		public VolumeCallback VolumeCallback;
		public RestoreCallback RestoreCallback;
		public int TotalVolumes, CurrentVolume;
		public string VolumeName = string.Empty;
		public tagLBKRET LastError;
		public uint SectorSize;
		public ulong SectorsWritten, SectorsFromParent, SectorsFromSource;
	}

	static int autoSaveIntervalMB, readCacheBufSizeMB;
	static bool retryIfPathNotFound, retryIfCopyFileFails, retryIfReverseIncrFails;
	static int[] simulatedReverseIncrSteps = new int[4];
	static _LBK_SIMULATE_ERROR_FLAGS simulatedErrors;
	static LogCallback logCallback;
	static string rootPath = string.Empty, tempPath = Path.GetTempPath();

	public static void LBK_SetAutoSaveIntervalMB(int mb) { autoSaveIntervalMB = mb; }
	public static int LBK_GetAutoSaveIntervalMB() { return autoSaveIntervalMB; }
	public static void LBK_SetReadCacheBufSizeMB(int mb) { readCacheBufSizeMB = mb; }
	public static int LBK_GetReadCacheBufSizeMB() { return readCacheBufSizeMB; }
	public static void LBK_SetRetryIfPathNotFound(bool enabled) { retryIfPathNotFound = enabled; }
	public static bool LBK_IsRetryIfPathNotFound() { return retryIfPathNotFound; }
	public static void LBK_SetRetryIfCopyFileFails(bool enabled) { retryIfCopyFileFails = enabled; }
	public static bool LBK_IsRetryIfCopyFileFails() { return retryIfCopyFileFails; }
	public static void LBK_SetRetryIfReverseIncrFails(bool enabled) { retryIfReverseIncrFails = enabled; }
	public static bool LBK_IsRetryIfReverseIncrFails() { return retryIfReverseIncrFails; }
	public static void LBK_SimulateErrorsOnReverseIncrStep(int createStep, int revertStep, int verifyStep, int revertVerifyStep) { simulatedReverseIncrSteps = new[] { createStep, revertStep, verifyStep, revertVerifyStep }; }
	public static void LBK_SimulateErrorsConfig(_LBK_SIMULATE_ERROR_FLAGS flags) { simulatedErrors = flags; }
	public static void LBK_SetRootPath(string path) { rootPath = path ?? string.Empty; }
	public static void LBK_SetTempPath(string path) { tempPath = path ?? string.Empty; }
	public static void LBK_SetLogCallback(LogCallback callback) { logCallback = callback; }

	public static void* LBK_CreateSession() { return GCHandle.ToIntPtr(GCHandle.Alloc(new Session())).ToPointer(); }
	public static Session LBK_GetSession(void* handle) { return handle == null ? null : (Session)GCHandle.FromIntPtr(new IntPtr(handle)).Target; }
	public static void LBK_DestroySession(void* handle) { if (handle != null) GCHandle.FromIntPtr(new IntPtr(handle)).Free(); }

	public static void LBK_SetCallbacks(void* handle, void* param, SessionCallback session, VolumeCallback volume, RestoreCallback restore)
	{
		Session s = LBK_GetSession(handle);
		s.Param = param; s.SessionCallback = session; s.VolumeCallback = volume; s.RestoreCallback = restore;
	}

	/// <summary>Adds a volume to a backup (volume, vhd, parent, vss, reverse child) or restore (volume, vhd) session.</summary>
	public static tagLBKRET LBK_AddVolume(void* handle, params string[] paths)
	{
		if (handle == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]) || paths.Length > 1 && string.IsNullOrEmpty(paths[1])) return tagLBKRET.LBK_WRONG_PARAM;
		LBK_GetSession(handle).Volumes.Add(paths);
		return tagLBKRET.LBK_OK;
	}

	public static tagLBKRET LBK_AddTestRestoreRelation(void* handle, string vhd, string mountPoint)
	{
		if (handle == null || string.IsNullOrEmpty(vhd) || string.IsNullOrEmpty(mountPoint)) return tagLBKRET.LBK_WRONG_PARAM;
		LBK_GetSession(handle).Relations[mountPoint] = vhd;
		return tagLBKRET.LBK_OK;
	}

	/// <summary>
	/// Runs the session on a thread of its own, as the engine does: each volume is snapshotted and opened,
	/// which needs Windows, so each ends at once with the volume error; then the session is done.
	/// </summary>
	public static tagLBKRET LBK_BkpStart(void* handle) { return Start(handle, false); }
	public static tagLBKRET LBK_RstStart(void* handle, _LBK_RST_FLAGS flags) { return Start(handle, true); }

	static tagLBKRET Start(void* handle, bool restore)
	{
		Session s = LBK_GetSession(handle);
		if (s == null || s.Volumes.Count == 0) return tagLBKRET.LBK_WRONG_PARAM;
		new Thread(() => Run(s, restore)) { IsBackground = true, Name = "Lazarus engine" }.Start();
		return tagLBKRET.LBK_OK;
	}

	static void Run(Session s, bool restore)
	{
		s.TotalVolumes = s.Volumes.Count;
		s.LastError = tagLBKRET.LBK_OK;
		if (!Stage(s, restore, 0)) return;
		for (int i = 0; i < s.Volumes.Count; i++) {
			s.CurrentVolume = i + 1;
			s.VolumeName = s.Volumes[i][0];
			s.LastError = Directory.Exists(s.VolumeName) || File.Exists(s.VolumeName) ? tagLBKRET.LBK_VOLUME_OPEN_ERR : tagLBKRET.LBK_VOLUME_PATH_NOT_FOUND;
			Log(LIB_LOG_LEVEL.LIB_LOG_ERROR, (restore ? "Restore" : "Backup") + " of volume " + s.VolumeName + " failed: the volume can't be opened (" + s.LastError + ")");
			if (!restore) {
				fixed (char* info = s.LastError.ToString(), name = s.VolumeName) {
					bool go = s.VolumeCallback(s.Param, LBK_BKP_STAGE.LBK_BKP_DONE, 0, 0, s.LastError, info, name);
					if (!go) break;
				}
			}
			if (!Stage(s, restore, 1)) break;
		}
		Stage(s, restore, 2);
	}

	static bool Stage(Session s, bool restore, int step)
	{
		if (restore) {
			LBK_RST_STAGE stage = step == 0 ? LBK_RST_STAGE.LBK_RST_PROCESSING_VOLUMES : step == 1 ? LBK_RST_STAGE.LBK_RST_VOLUME_DONE : LBK_RST_STAGE.LBK_RST_DONE;
			return s.RestoreCallback(s.Param, stage);
		}
		LBK_BKP_SESSION_STAGE sessionStage = step == 0 ? LBK_BKP_SESSION_STAGE.LBK_BKP_SESSION_PROCESSING_VOLUMES : step == 1 ? LBK_BKP_SESSION_STAGE.LBK_BKP_SESSION_NEXT_VOLUME : LBK_BKP_SESSION_STAGE.LBK_BKP_SESSION_DONE;
		return s.SessionCallback(s.Param, sessionStage);
	}

	static void Log(LIB_LOG_LEVEL level, string message)
	{
		if (logCallback == null) return;
		fixed (char* text = message) {
			logCallback(level, text);
		}
	}

	/// <summary>The name of a volume's snapshot or the next changed file of a session's volume: none without VSS.</summary>
	public static tagLBKRET LBK_GetVolumeItem(void* handle, uint volIdx, out string item)
	{
		item = string.Empty;
		Session s = LBK_GetSession(handle);
		if (s == null || volIdx >= s.Volumes.Count) return tagLBKRET.LBK_WRONG_PARAM;
		return tagLBKRET.LBK_CANNOT_LOAD_VSS;
	}

	public static tagLBKRET LBK_TstVerifyFile(void* handle, string file, out bool valid, out ulong verifiedBytes)
	{
		valid = false;
		verifiedBytes = 0;
		if (LBK_GetSession(handle) == null || string.IsNullOrEmpty(file)) return tagLBKRET.LBK_WRONG_PARAM;
		return File.Exists(file) ? tagLBKRET.LBK_TEST_CAN_NOT_CHECK_FILE : tagLBKRET.LBK_NTFS_FILE_NOT_FOUND;
	}

	/// <summary>Opens an image file (VHDX/VMD/LBK) to read or change it: one that exists can't be parsed here.</summary>
	public static tagLBKRET LBK_OpenImage(string path)
	{
		if (string.IsNullOrEmpty(path)) return tagLBKRET.LBK_WRONG_PARAM;
		return File.Exists(path) ? tagLBKRET.LBK_RAW_VHDX_OPEN_ERROR : tagLBKRET.LBK_IMAGEDATA_FILE_NOT_FOUND_ERROR;
	}

	/// <summary>Lists the hidden volumes on the disks of the given volumes: none can be read here.</summary>
	public static tagLBKRET LBK_GetBackupHiddenVolumes(string[] mainVolumes)
	{
		if (mainVolumes == null || mainVolumes.Length == 0) return tagLBKRET.LBK_WRONG_PARAM;
		return tagLBKRET.LBK_VOLUME_PATH_NOT_FOUND;
	}

	/// <summary>Looks for reverse incrementals under a folder: their VHDX files can't be parsed here.</summary>
	public static tagLBKRET LBK_ManageReverseIncrementals(string folder)
	{
		if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return tagLBKRET.LBK_WRONG_PARAM;
		foreach (string file in Directory.EnumerateFiles(folder, "*.vhdx", SearchOption.AllDirectories)) return tagLBKRET.LBK_RAW_VHDX_OPEN_ERROR;
		return tagLBKRET.LBK_OK;
	}

	// C runtime helpers of the mixed-mode module: free a native buffer, copy and drop an exception_ptr.
	public static void abu(void* ptr) { if (ptr != null) Marshal.FreeHGlobal(new IntPtr(ptr)); }
	public static void __ExceptionPtrCopy(void* target, void* source) { Buffer.MemoryCopy(source, target, 16, 16); }
	public static void __ExceptionPtrDestroy(void* ptr) { *(long*)ptr = 0; *((long*)ptr + 1) = 0; }
}
