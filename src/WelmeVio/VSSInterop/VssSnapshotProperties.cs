/*
 * Serializable, read-only record of one VSS snapshot's properties, set once in the constructor.
 * Its only logic, PathMatchesOriginalVolume, decides by comparing volume GUIDs whether a given
 * path lies on the volume the snapshot was taken of.
 */
using System;

using WelmeVio.IO;
using WelmeVio.Traverser;

namespace WelmeVio.VSSInterop
{
    [Serializable]
    public class VssSnapshotProperties : IVssSnapshotProperties
    {
        /// <summary>
        /// Stores every argument as given; nothing is normalized or validated.
        /// </summary>
        public VssSnapshotProperties( Guid snapshotId, Guid snapshotSetId, long snapshotsCount, string snapshotDeviceObject, string originalVolumeName, string originatingMachine, string serviceMachine, string exposedName, string exposedPath, Guid providerId, VSS_VOLUME_SNAPSHOT_ATTRIBUTES snapshotAttributes, DateTime creationTimestamp, VSS_SNAPSHOT_STATE status )
        {
            this.snapshotId = snapshotId;
            this.snapshotSetId = snapshotSetId;
            this.snapshotsCount = snapshotsCount;
            this.snapshotDeviceObject = snapshotDeviceObject;
            this.originalVolumeName = originalVolumeName;
            this.originatingMachine = originatingMachine;
            this.serviceMachine = serviceMachine;
            this.exposedName = exposedName;
            this.exposedPath = exposedPath;
            this.providerId = providerId;
            this.snapshotAttributes = snapshotAttributes;
            this.creationTimestamp = creationTimestamp;
            this.status = status;
        }

        public Guid SnapshotId { get { return snapshotId; } }

        public Guid SnapshotSetId { get { return snapshotSetId; } }

        public long SnapshotsCount { get { return snapshotsCount; } }

        public string SnapshotDeviceObject { get { return snapshotDeviceObject; } }

        public string OriginalVolumeName { get { return originalVolumeName; } }

        public string OriginatingMachine { get { return originatingMachine; } }

        public string ServiceMachine { get { return serviceMachine; } }

        public string ExposedName { get { return exposedName; } }

        public string ExposedPath { get { return exposedPath; } }

        public Guid ProviderId { get { return providerId; } }

        public VSS_VOLUME_SNAPSHOT_ATTRIBUTES SnapshotAttributes { get { return snapshotAttributes; } }

        public DateTime CreationTimestamp { get { return creationTimestamp; } }

        public VSS_SNAPSHOT_STATE Status { get { return status; } }


        // volume comparison
        public bool PathMatchesOriginalVolume( Path path )
        {
            // In practice the first GUID of OriginalVolumeName decides: each branch inside
            // returns, and the loop only moves on when the resolved volume name yields no GUID. If
            // OriginalVolumeName yields no GUID at all, control falls through to the throw.
            foreach ( Guid g in Path.FromString( OriginalVolumeName ).VolumeGuid )
            {
                // Direct match when the path itself already carries that volume GUID.
                foreach ( Guid g2 in path.VolumeGuid )
                    if ( g2 == g )
                        return true;

                // Otherwise it resolves the path's volume root to a volume name, so both sides can
                // be compared by GUID.
                var volumeName = Volume.GetVolumeName( path.VolumeRoot.LogicalPath );

                // A root that cannot be resolved counts as a different volume.
                if ( string.IsNullOrEmpty( volumeName ) )
                    return false;

                // Only the first GUID of the resolved name is compared, and the result returns at
                // once.
                foreach ( Guid g2 in Path.FromString( volumeName ).VolumeGuid )
                    return g2 == g;
            }

            // Reached only when no GUID could be compared at all, so callers must expect this
            // exception.
            throw new InvalidOperationException();
        }

        private Guid snapshotId;
        private Guid snapshotSetId;
        private long snapshotsCount;
        private string snapshotDeviceObject;
        private string originalVolumeName;
        private string originatingMachine;
        private string serviceMachine;
        private string exposedName;
        private string exposedPath;
        private Guid providerId;
        private VSS_VOLUME_SNAPSHOT_ATTRIBUTES snapshotAttributes;
        private DateTime creationTimestamp;
        private VSS_SNAPSHOT_STATE status;
    }
}
