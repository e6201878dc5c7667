using System.Collections.Generic;
using System.IO;
using MountToolLib.Traverser;
using WelmeVio.FileCatalogue;
using WelmeVio.VSSInterop;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.Restore
{
	/// <summary>
	/// What a backup's catalogue is made from or read back from.
	/// </summary>
	public static partial class BackupCatalogueHelper
	{
		/// <summary>
		/// True where an image backup's VHD files must be read through the snapshot taken of the
		/// destination after the backup rather than from the destination itself: the snapshot is
		/// of the volume holding the backup, and a backed-up volume's VHD(X) file is gone from
		/// vhdDirectory or was written after the snapshot was taken (so it no longer holds this
		/// backup). False without a snapshot.
		/// </summary>
		public static bool MustUseSnapshotForCataloguing(VssSnapshotProperties snapshot, IEnumerable<WinImageBackupVolumeInfo> volumes, Path vhdDirectory, Path backupBaseDirectory)
		{
			if (snapshot == null || !snapshot.PathMatchesOriginalVolume(backupBaseDirectory))
				return false;
			foreach (WinImageBackupVolumeInfo volume in volumes)
			{
				string vhd = VhdTraverser.LocateVhdOrVhdxFile(vhdDirectory, volume.VolumeGUID.ToString()).LogicalPath;
				if (!File.Exists(vhd) || File.GetLastWriteTimeUtc(vhd) > snapshot.CreationTimestamp.ToUniversalTime())
					return true;
			}
			return false;
		}
	}
}
