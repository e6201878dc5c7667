// Stand-in for the Volume Shadow Copy service wrapper (WelmeVio.VSSWrapper, a native wrapper of
// Windows VSS that no registry serves and that needs Windows): a "snapshot" of a volume here is
// the live volume itself. There are no writers, so the writer metadata is empty. It implements
// the interop interfaces of src/WelmeVio/VSSInterop and so is compiled into the library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WelmeVio.VSSInterop;

namespace WelmeVio.VSSWrapper
{
    public class BackupComponentsSnapshot : IVssBackup
    {
        private readonly bool noWriters;
        private readonly bool persistentSnapshots;
        private readonly VssBackupType backupType;
        private readonly Guid snapshotSetId = Guid.NewGuid();
        private readonly Dictionary<string, Guid> snapshots = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> unsupported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, string> exposed = new Dictionary<Guid, string>();
        private DateTime snapshotTime;

        public BackupComponentsSnapshot(bool noWriters, bool persistentSnapshots, bool clientAccessible, bool queryOnly,
            ICollection<Guid> allowedProviders, VssBackupType backupType, int gatherWriterMetadataTimeoutMs, int operationTimeoutMs)
        {
            this.noWriters = noWriters;
            this.persistentSnapshots = persistentSnapshots;
            this.backupType = backupType;
        }

        public event WriterFailureHandler OnWriterFailure { add { } remove { } }

        public event WriterComponentFailureHandler OnWriterComponentFailure { add { } remove { } }

        public ExposureType ExposureType { private get; set; }

        public string ExposureTemplate { private get; set; }

        public bool DeleteSnapshots { private get; set; }

        public WriterMetadataCollection GetWriterMetadata()
        {
            return new WriterMetadataCollection();
        }

        public IDictionary<Guid, string> GetWriterMetadataXML()
        {
            return new Dictionary<Guid, string>();
        }

        public void SetUnsupportedVolume(string volume)
        {
            unsupported.Add(volume);
        }

        public bool IsVolumeSupported(string volume)
        {
            return !unsupported.Contains(volume);
        }

        public Guid AddVolume(string volume)
        {
            if (!snapshots.TryGetValue(volume, out var id))
                snapshots[volume] = id = Guid.NewGuid();
            return id;
        }

        public bool AddSelections(IVssExpandedSelections selections)
        {
            return true;
        }

        public void DoSnapshot()
        {
            snapshotTime = DateTime.UtcNow;
        }

        /// <summary>
        /// The live volume stands for its snapshot.
        /// </summary>
        public string GetDeviceName(string volume)
        {
            return volume;
        }

        public string GetDeviceName(Guid snapshotId)
        {
            return snapshots.First(s => s.Value == snapshotId).Key;
        }

        public Guid GetSnapshotId(string volume)
        {
            return snapshots[volume];
        }

        public void SetBackupSucceeded(IComponentInstance component, VssSuccessStatus succeeded)
        {
        }

        public void BackupComplete()
        {
        }

        /// <summary>
        /// The backup components document: the snapshot set and its volumes.
        /// </summary>
        public string SaveAsXML()
        {
            return new XElement("BACKUP_COMPONENTS",
                new XAttribute("snapshotSetId", snapshotSetId.ToString("B")),
                new XAttribute("backupType", backupType),
                new XAttribute("noWriters", noWriters),
                snapshots.Select(s => new XElement("SNAPSHOT", new XAttribute("volume", s.Key), new XAttribute("id", s.Value.ToString("B"))))).ToString();
        }

        public ICollection<IVssSnapshotProperties> QuerySnapshots()
        {
            return snapshots.Select(s => GetSnapshotProperties(s.Value)).ToList();
        }

        public IVssSnapshotProperties GetSnapshotProperties(Guid snapshotId)
        {
            var volume = GetDeviceName(snapshotId);
            exposed.TryGetValue(snapshotId, out var exposedName);
            var attributes = persistentSnapshots ? VSS_VOLUME_SNAPSHOT_ATTRIBUTES.VSS_VOLSNAP_ATTR_PERSISTENT : 0;
            return new VssSnapshotProperties(snapshotId, snapshotSetId, snapshots.Count, volume, volume, Environment.MachineName, Environment.MachineName,
                exposedName, exposedName, Guid.Empty, attributes, snapshotTime, VSS_SNAPSHOT_STATE.VSS_SS_CREATED);
        }

        public ICollection<IVssProviderProperties> QueryProviders()
        {
            return new List<IVssProviderProperties>();
        }

        /// <summary>
        /// Exposing the live volume is just naming it.
        /// </summary>
        public string ExposeSnapshot(Guid snapshotId, ExposureType exposureType, string path)
        {
            return exposed[snapshotId] = GetDeviceName(snapshotId);
        }

        public void UnexposeSnapshot(Guid snapshotId)
        {
            exposed.Remove(snapshotId);
        }

        public void DeleteSnapshot(Guid snapshotId)
        {
            foreach (var volume in snapshots.Where(s => s.Value == snapshotId).Select(s => s.Key).ToList())
                snapshots.Remove(volume);
        }

        public void Dispose()
        {
        }
    }
}
