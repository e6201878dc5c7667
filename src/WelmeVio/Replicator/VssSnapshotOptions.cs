/*
 * Splits VSS snapshot settings into a read-only view and a settable one, where IVssSnapshotOptions
 * redeclares each property with new to add a setter, so code holding only the read-only type
 * cannot change options. IVssSnapshotStats separately reports the snapshot's byte size and whether
 * it is incremental.
 */
using WelmeVio.VSSInterop;
using WelmeVio.Traverser;

namespace WelmeVio.Replicator
{
    public interface IVssSnapshotStats
    {
        ulong BytesInSnapshot { get; }
        bool IsIncremental { get; }
    }

    public interface IVssSnapshotOptionsReadOnly
    {
        bool NoWriters { get; }

        bool PersistentSnapshots { get; }

        bool ExposeSnapshots { get; }

        bool KeepSnapshots { get; }

        VssBackupType BackupType { get; }

        WriterComponentFailureHandler WriterComponentFailureFunc { get; }

        WriterFailureHandler WriterFailureFunc { get; }
    }

    public interface IVssSnapshotOptions : IVssSnapshotOptionsReadOnly
    {
        /// <summary>
        /// Because new hides rather than overrides, one public property with a getter and setter
        /// satisfies both interfaces.
        /// </summary>
        new bool NoWriters { get; set; }

        new bool PersistentSnapshots { get; set; }

        new bool ExposeSnapshots { get; set; }

        new bool KeepSnapshots { get; set; }

        new VssBackupType BackupType { get; set; }

        new WriterComponentFailureHandler WriterComponentFailureFunc { get; set; }

        new WriterFailureHandler WriterFailureFunc { get; set; }
    }
}
