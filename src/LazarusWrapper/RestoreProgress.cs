/*
 * Two enums name the stages of a restore session and of restoring a single volume.
 */
namespace LazarusWrapper
{
	public enum RestoreSessionStage
	{
		None,
		ProcessingVolumes,
		Done,
		NextVolume,
		BareMetalPreparingDisk,
		BareMetalDiskLayoutDone,
	}

	public enum RestoreVolumeStage
	{
		None,
		MountVirtualDisk,
		CopyingData,
		LockingVolume,
		Done,
	}
}
