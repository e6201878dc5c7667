using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lazarus.LazarusWrapper
{
	/// <summary>
	/// The wrapper's calls into the native engine: its sessions, the callbacks it registers and the
	/// image utilities LazarusHelper drives.
	/// </summary>
	public partial class Lazarus
	{
		public unsafe Lazarus()
		{
			delegateCallbackBackupSession = new GetCallbackBackupSessionDelegate(CallbackBackupSession);
			delegateCallbackBackupVolume = new GetCallbackBackupVolumeDelegate(CallbackBackupVolume);
			delegateCallbackBackupDiffFiles = new GetCallbackBackupDiffFilesDelegate(CallbackBackupDiffFiles);
			delegateCallbackRestore = new GetCallbackRestoreDelegate(CallbackRestore);
			delegateCallbackLogging = new GetCallbackLogDelegate(CallbackLog);
			gchCallbackBackupSession = GCHandle.Alloc(delegateCallbackBackupSession);
			gchCallbackBackupVolume = GCHandle.Alloc(delegateCallbackBackupVolume);
			gchCallbackBackupDiffFiles = GCHandle.Alloc(delegateCallbackBackupDiffFiles);
			gchCallbackRestore = GCHandle.Alloc(delegateCallbackRestore);
			gchCallbackLog = GCHandle.Alloc(delegateCallbackLogging);
			Module1.LBK_SetLogCallback(new Module1.LogCallback(delegateCallbackLogging.Invoke));
		}

		~Lazarus()
		{
			FinalizeNative();
		}

		/// <summary>
		/// Frees the sessions and the callback handles; safe to call more than once.
		/// </summary>
		public unsafe void Cleanup()
		{
			FreeSession(ref hBackup);
			FreeSession(ref hRestore);
			FreeSession(ref hTestRestore);
			GCHandle[] handles = { gchCallbackBackupVolumes, gchCallbackCreateBootableImages, gchCallbackReverseIncrementals, gchCallbackBackupSession, gchCallbackBackupVolume, gchCallbackBackupDiffFiles, gchCallbackRestore, gchCallbackLog };
			foreach (GCHandle handle in handles)
			{
				if (handle.IsAllocated)
				{
					handle.Free();
				}
			}
			gchCallbackBackupVolumes = gchCallbackCreateBootableImages = gchCallbackReverseIncrementals = gchCallbackBackupSession = default(GCHandle);
			gchCallbackBackupVolume = gchCallbackBackupDiffFiles = gchCallbackRestore = gchCallbackLog = default(GCHandle);
			if (pszCachedVolume != null)
			{
				Marshal.FreeHGlobal(new IntPtr(pszCachedVolume));
				pszCachedVolume = null;
				cachedVolumeManaged = null;
			}
		}

		private unsafe void FreeSession(ref void* handle)
		{
			if (handle != null)
			{
				Module1.LBK_DestroySession(handle);
				handle = null;
			}
		}

		private unsafe void* NewSession(ref void* handle)
		{
			FreeSession(ref handle);
			handle = Module1.LBK_CreateSession();
			Module1.LBK_SetCallbacks(handle, null, new Module1.SessionCallback(delegateCallbackBackupSession.Invoke), new Module1.VolumeCallback(delegateCallbackBackupVolume.Invoke), new Module1.RestoreCallback(delegateCallbackRestore.Invoke));
			return handle;
		}

		public unsafe LazarusReturnType InitialiseBackup()
		{
			m_IsCancellationRequested = false;
			NewSession(ref hBackup);
			return LazarusReturnType.LBK_OK;
		}

		public unsafe LazarusReturnType AddVolume(string volume, string vhd, string parent, string vssOverride, DiffType diffType, VolumeFlags volumeFlags, BackupFlags backupFlags, string reverseChild)
		{
			return (LazarusReturnType)Module1.LBK_AddVolume(hBackup, volume, vhd, parent ?? string.Empty, vssOverride ?? string.Empty, reverseChild ?? string.Empty, diffType.ToString(), ((int)volumeFlags).ToString(), ((int)backupFlags).ToString());
		}

		public unsafe LazarusReturnType InitialiseRestore()
		{
			m_IsCancellationRequested = false;
			NewSession(ref hRestore);
			return LazarusReturnType.LBK_OK;
		}

		public unsafe LazarusReturnType AddVolume(string volume, string vhd)
		{
			return (LazarusReturnType)Module1.LBK_AddVolume(hRestore, volume, vhd);
		}

		public unsafe LazarusReturnType InitialiseTestRestore()
		{
			NewSession(ref hTestRestore);
			return LazarusReturnType.LBK_OK;
		}

		public unsafe LazarusReturnType AddTestRestoreRelation(string vhd, string mountPoint)
		{
			return (LazarusReturnType)Module1.LBK_AddTestRestoreRelation(hTestRestore, vhd, mountPoint);
		}

		public unsafe LazarusReturnType VerifyTestRestoreFile(string file, [MarshalAs(UnmanagedType.U1)] bool bReadMainDataStreamOnly, out bool valid, out ulong verifiedBytes)
		{
			return (LazarusReturnType)Module1.LBK_TstVerifyFile(hTestRestore, file, out valid, out verifiedBytes);
		}

		public unsafe LazarusReturnType GetVSSName(out string vssName, uint volIdx)
		{
			return (LazarusReturnType)Module1.LBK_GetVolumeItem(hBackup, volIdx, out vssName);
		}

		public unsafe LazarusReturnType GetNextFile(out string filename, uint volIdx)
		{
			return (LazarusReturnType)Module1.LBK_GetVolumeItem(hBackup, volIdx, out filename);
		}

		public unsafe void GetBackupStatistics(out uint sectorSize, out ulong numSectorsWritten, out ulong numSectorsReadFromParent, out ulong numSectorsReadFromSource)
		{
			Module1.Session session = Module1.LBK_GetSession(hBackup);
			sectorSize = session == null ? 0 : session.SectorSize;
			numSectorsWritten = session == null ? 0 : session.SectorsWritten;
			numSectorsReadFromParent = session == null ? 0 : session.SectorsFromParent;
			numSectorsReadFromSource = session == null ? 0 : session.SectorsFromSource;
		}

		public void SetRootPath(string rootPath)
		{
			Module1.LBK_SetRootPath(rootPath);
		}

		public void SetTempPath(string tempPath)
		{
			Module1.LBK_SetTempPath(tempPath);
		}

		public LazarusReturnType GetBackupHiddenVolumes(string[] mainVolumes, BackupVolumesDelegate backupVolumesDelegate)
		{
			return (LazarusReturnType)Module1.LBK_GetBackupHiddenVolumes(mainVolumes);
		}

		public LazarusReturnType ValidateVolume(string volume, string vhdxParent, out bool bValid)
		{
			LazarusReturnType ret = (LazarusReturnType)Module1.LBK_OpenImage(volume);
			bValid = ret == LazarusReturnType.LBK_OK;
			return ret;
		}

		public LazarusReturnType GetParentPath(string childVhdxPath, out string parentPath, [MarshalAs(UnmanagedType.U1)] bool firstPath)
		{
			parentPath = string.Empty;
			return (LazarusReturnType)Module1.LBK_OpenImage(childVhdxPath);
		}

		public LazarusReturnType GetVhdxId(string vhdxPath, out Guid guid)
		{
			guid = Guid.Empty;
			return (LazarusReturnType)Module1.LBK_OpenImage(vhdxPath);
		}

		public LazarusReturnType GetVhdxParentId(string vhdxPath, out Guid guid)
		{
			guid = Guid.Empty;
			return (LazarusReturnType)Module1.LBK_OpenImage(vhdxPath);
		}

		public LazarusReturnType MergeVhdxToParent(string vhdxPath)
		{
			return (LazarusReturnType)Module1.LBK_OpenImage(vhdxPath);
		}

		public LazarusReturnType ReconnectParent(string childVhdxPath, string newParentPath)
		{
			return (LazarusReturnType)Module1.LBK_OpenImage(childVhdxPath);
		}

		public LazarusReturnType RecoverParentVHDXFromMetadata(string parentVhdxPath, string childFolder, string reverseChildVhdxPath, ReverseFlags reverseFlags)
		{
			return (LazarusReturnType)Module1.LBK_OpenImage(reverseChildVhdxPath);
		}

		public LazarusReturnType GetVolumeFlags(string inputImagePath, out VolumeFlags volumeFlags)
		{
			volumeFlags = VolumeFlags.VolumeUndefined;
			return (LazarusReturnType)Module1.LBK_OpenImage(inputImagePath);
		}

		public LazarusReturnType GetVolumeFileSystem(string inputImagePath, out FileSystemType volumeFileSystem)
		{
			volumeFileSystem = FileSystemType.Unknown;
			return (LazarusReturnType)Module1.LBK_OpenImage(inputImagePath);
		}

		public LazarusReturnType CreateBootableImages(LbkBootableImageArg[] inputImages, string outputPath, CreateBootableImagesDelegate createBootableImagesDelegate)
		{
			if (inputImages == null || inputImages.Length == 0)
			{
				return LazarusReturnType.LBK_WRONG_PARAM;
			}
			foreach (LbkBootableImageArg image in inputImages)
			{
				LazarusReturnType ret = CreateBootableImage(image.ImagePath, outputPath, createBootableImagesDelegate);
				if (ret != LazarusReturnType.LBK_OK)
				{
					return ret;
				}
			}
			return LazarusReturnType.LBK_OK;
		}

		public LazarusReturnType CreateBootableImage(string sourceImagePath, string destinationImagePath, CreateBootableImagesDelegate createBootableImagesDelegate)
		{
			if (createBootableImagesDelegate != null && !createBootableImagesDelegate(new LbkCreateBootableImagesCallbackInfo { Stage = CreateBootableImagesStage.ProcessImage, StageInfo = sourceImagePath }))
			{
				return LazarusReturnType.LBK_USER_CANCELED;
			}
			return (LazarusReturnType)Module1.LBK_OpenImage(sourceImagePath);
		}

		public LazarusReturnType CreateDifferencingImage(string sourceImagePath, string destinationImagePath)
		{
			return (LazarusReturnType)Module1.LBK_OpenImage(sourceImagePath);
		}

		public LazarusReturnType ConvertVhdxToVmd(string sourceVhdx, string destinationVmd)
		{
			return (LazarusReturnType)Module1.LBK_OpenImage(sourceVhdx);
		}

		public LazarusReturnType ManageReverseIncrementals(string folder, ReverseMethod reverseMethod, ReverseFlags reverseFlags, ReverseIncrementalsDelegate reverseIncrementalsDelegate)
		{
			return (LazarusReturnType)Module1.LBK_ManageReverseIncrementals(folder);
		}

		/// <summary>
		/// The engine reports only the stage; the volume counts, the volume and the result come from
		/// the session.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool CallbackBackupSession(void* param, LBK_BKP_SESSION_STAGE enStage)
		{
			Module1.Session session = Module1.LBK_GetSession(hBackup);
			OnSessionProgress(enStage, session.TotalVolumes, session.CurrentVolume, session.VolumeName, enStage == LBK_BKP_SESSION_STAGE.LBK_BKP_SESSION_DONE && m_IsCancellationRequested ? tagLBKRET.LBK_USER_CANCELED : tagLBKRET.LBK_OK);
			return !m_IsCancellationRequested;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool CallbackBackupVolume(void* param, LBK_BKP_STAGE enStage, long total, long completed, tagLBKRET lastError, char* lastErrorInfo, char* volumeName)
		{
			OnVolumeProgress(enStage, total, completed, lastError, new string(lastErrorInfo), new string(volumeName));
			return !m_IsCancellationRequested;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool CallbackRestore(void* param, LBK_RST_STAGE enStage)
		{
			Module1.Session session = Module1.LBK_GetSession(hRestore);
			OnRestoreProgress(enStage, session.TotalVolumes, session.CurrentVolume, session.VolumeName, 0, 0, enStage == LBK_RST_STAGE.LBK_RST_VOLUME_DONE ? session.LastError : tagLBKRET.LBK_OK);
			return !m_IsCancellationRequested;
		}
	}
}
