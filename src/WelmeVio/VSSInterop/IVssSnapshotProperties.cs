/*
 * Read-only properties of one snapshot: its ids, device object, original volume, the originating
 * and service machines, exposure, provider, attributes, creation time and state.
 */
using System;
using WelmeVio.Traverser;

namespace WelmeVio.VSSInterop
{
    public interface IVssSnapshotProperties
    {
        Guid SnapshotId { get; }

        Guid SnapshotSetId { get; }

        long SnapshotsCount { get; }

        string SnapshotDeviceObject { get; }

        string OriginalVolumeName { get; }

        string OriginatingMachine { get; }

        string ServiceMachine { get; }

        string ExposedName { get; }

        string ExposedPath { get; }

        Guid ProviderId { get; }

        VSS_VOLUME_SNAPSHOT_ATTRIBUTES SnapshotAttributes { get; }

        DateTime CreationTimestamp { get; }

        VSS_SNAPSHOT_STATE Status { get; }

        /// <summary>
        /// Takes a Traverser Path and reports whether it matches the snapshot's original volume.
        /// </summary>
        bool PathMatchesOriginalVolume( Path path );
    }
}
