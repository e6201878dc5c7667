/*
 * Write side of backup metadata: the backup document, each writer's metadata XML and name, and
 * each component's name, instance id, logical path and caption.
 */
using System;

namespace WelmeVio.VSSInterop
{
    public interface IVssMetadataSaver
    {
        bool HasSystemStateBackup { set; }

        void SaveBackupDocument( string backupDocumentXml );

        void SaveWriterMetadata( Guid writerGuid, string metadataXml );

        void SaveWriterName( Guid writerId, string writerName, bool isSystemStateWriter );

        void SaveWriterComponent( Guid writerGuid, string name, Guid instanceId, string logicalPath, string caption );
    }
}
