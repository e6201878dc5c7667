/*
 * Managed enums whose values are cast directly to and from native stage, result and flag codes, so
 * their numeric values, not only their names, must match the native definitions.
 */
using System;

namespace Lazarus.LazarusWrapper
{
	public enum FileSystemType
	{
		Unknown,
		Raw,
		Fat,
		Fat32,
		Ntfs,
		Cdfs,
		Udf,
		Exfat,
		Csvfs,
		Refs,
		FatOrFat32
	}
	/// <summary>
	/// Values are spaced by 10, and a LBK_BKP_SESSION_STAGE value is cast straight into this enum.
	/// </summary>
	public enum BackupSessionStage
	{
		None = 0,
		ProcessingVolumes = 10,
		NextVolume = 20,
		Unused = 30,
		Done = 40
	}
	public enum BackupVolumeStage
	{
		None = 0,
		CreateSnapshot,
		CreateVirtualDisk,
		CreatePartitions,
		CopyingData,
		Verification,
		DiffFiles,
		Done,
		UseImageAsParent,
		CreatingVmdStart,
		CreatingVmdEnd,
		CreateRevIncStart,
		CreateRevIncProgressCopy,
		CreateRevIncProgressMerge,
		CreateRevIncEnd
	}
	/// <summary>
	/// Cast from LBK_DIFF_FILE_TYPE in CallbackBackupDiffFiles, so the implicit values 0, 1 and 2
	/// must follow the native order.
	/// </summary>
	public enum DiffFileType
	{
		DiffFileAdded,
		DiffFileRemoved,
		DiffFileModified
	}
	/// <summary>
	/// Bit flags meant to be combined: Verify | DiffFiles is 3. The value 64 is not assigned to any
	/// member.
	/// </summary>
	[Flags]
	public enum BackupFlags
	{
		None = 0,
		Verify = 1,
		DiffFiles = 2,
		SaveHiddenPerVolume = 4,
		DiscardShadow = 8,
		NoVSS = 16,
		NoCmp = 32,
		UseParentVss = 128,
		CreateVmdFilesEmpty = 256,
		CreateVmdFilesFull = 512,
		SkipVhdxCreation = 1024,
		CreateIncrementalHiddenFiles = 2048,
		CreateReverseIncremental = 4096,
		ReverseIncrementalAtTheEndOfSession = 8192,
		SkipVhdxCreationKeepFile = 0x4000,
		NoIndex = 0x8000,
		UseSimpleLayout = 0x10000,
		IgnoreParentIndex = 0x20000,
		VerifyParentIndex = 0x40000,
		VerifyIndex = 0x80000,
		IgnoreSameClustersOnCompare = 0x100000
	}
	public enum DiffType
	{
		None,
		PlainCmp,
		OptimCmp
	}
	/// <summary>
	/// Stage values run from 0 to 12 and are reported in LbkCreateBootableImagesCallbackInfo.Stage.
	/// </summary>
	public enum CreateBootableImagesStage
	{
		None = 0,
		CheckInputArgs = 1,
		Processing = 2,
		ProcessImage = 3,
		ProcessImageRestore = 4,
		ProcessingDone = 5,
		RegistryChanges = 6,
		RegistryChangesForImage = 7,
		RegistryChangesDone = 8,
		PatchOSDiskLayouts = 9,
		PatchOSDiskLayout = 10,
		PatchOSDiskLayoutsDone = 11,
		Done = 12
	}
}
