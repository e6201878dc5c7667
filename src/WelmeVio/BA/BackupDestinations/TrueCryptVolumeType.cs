/*
 * TrueCrypt volume kinds: file container or disk partition.
 */
using System;

namespace WelmeVio.BA.BackupDestinations
{
	[Serializable]
	public enum TrueCryptVolumeType
	{
		FileContainer,
		DiskPartition
	}
}
