/*
 * Lists the IDs of VSS snapshots taken of one volume by resolving the stored mount-point path to a
 * volume name and keeping only snapshots whose original volume matches it.
 */
using System;
using System.Linq;
using WelmeVio.IO;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using WelmeVio.VSSInterop;
using WelmeVio.Replicator;

namespace WelmeVio.Restore
{
	///<summary>
	///This class manages the VSS snapshots associated with a volume path (not including any reparse points/junctions/folder mounts).
	///</summary>
	[Serializable]
	public class VolumeVssSnapshots
	{
		Path volumePath;

		public VolumeVssSnapshots(Path volumePath)
		{
			this.volumePath = volumePath;
		}

		public Guid[] GetVssSnapshotIDs()
		{
			var volumeName = Volume.GetVolumeNameFromMountPoint(volumePath.LogicalPath);
			// A mount point that cannot be resolved yields an empty array after a log entry, not
			// an exception.
			if (string.IsNullOrWhiteSpace(volumeName))
			{
				EventLog.AlternateLog("VolumeVssSnapshots", "Unable to get the volume name for " + volumePath.LogicalPath);
				return new Guid[] { };
			}

			using (IVssQuery query = VssFactory.CreateForQuery())
			{
				// Both names pass through Path.FromString before comparing, so the match relies on
				// Path equality instead of raw string comparison.
				var result = query
					.QuerySnapshots().Where(snapshot => Path.FromString(snapshot.OriginalVolumeName) == Path.FromString(volumeName))
					.Select(snapshot => snapshot.SnapshotId)
					.ToArray();

				return result;
			}
		}

		public Path VolumePath { get { return volumePath; } }
	}
}
