/*
 * Works with existing snapshots: lists snapshots and providers, looks up one snapshot's properties
 * or device name by id, exposes it at a path and returns a string, and unexposes or deletes it.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssQuery : IVss, IDisposable
    {
        ICollection< IVssSnapshotProperties > QuerySnapshots();

        IVssSnapshotProperties GetSnapshotProperties( Guid snapshotId );

        ICollection< IVssProviderProperties > QueryProviders();

        String GetDeviceName( Guid snapshotId );

        String ExposeSnapshot( Guid snapshotId, ExposureType exposureType, String path );

        void UnexposeSnapshot( Guid snapshotId );

        void DeleteSnapshot( Guid snapshotId );
    }
}
