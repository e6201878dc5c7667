/*
 * Snapshot backup on top of IVssQuery: mark volumes supported or not, add volumes and selections,
 * take the snapshot, map a volume to its snapshot device and id, and record each instance's
 * result. Exposure and deletion settings are write-only, and the backup document and per-writer
 * metadata come back as XML.
 */
using System;
using System.Collections.Generic;

namespace WelmeVio.VSSInterop
{
    public interface IVssBackup : IVssQuery, IVss, IDisposable
    {
        void SetUnsupportedVolume( string volume );

        bool IsVolumeSupported( string volume );

        Guid AddVolume( string volume );

        bool AddSelections( IVssExpandedSelections selections );

        void DoSnapshot();

        string GetDeviceName( string volume );

        void SetBackupSucceeded( IComponentInstance component, VssSuccessStatus succeeded );

        void BackupComplete();

        string SaveAsXML();

        IDictionary<Guid, string> GetWriterMetadataXML();

        ExposureType ExposureType { set; }

        string ExposureTemplate { set; }

        bool DeleteSnapshots { set; }

        Guid GetSnapshotId( string volume );
    }
}
