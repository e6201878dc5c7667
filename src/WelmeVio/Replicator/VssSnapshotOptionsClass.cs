using System;
using WelmeVio.VSSInterop;

namespace WelmeVio.Replicator
{
    /// <summary>
    /// The snapshot settings of one replication: a full backup with writers, not persistent.
    /// </summary>
    [Serializable]
    public class VssSnapshotOptions : IVssSnapshotOptions
    {
        public bool NoWriters { get; set; }

        public bool PersistentSnapshots { get; set; }

        public bool ExposeSnapshots { get; set; }

        public bool KeepSnapshots { get; set; }

        public VssBackupType BackupType { get; set; } = VssBackupType.VSS_BT_FULL;

        public WriterComponentFailureHandler WriterComponentFailureFunc { get; set; }

        public WriterFailureHandler WriterFailureFunc { get; set; }
    }
}
