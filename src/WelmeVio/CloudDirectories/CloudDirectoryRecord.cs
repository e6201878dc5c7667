using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelmeVio.BA.Core;
using WelmeVio.Chunking;
using WelmeVio.Traverser;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// One directory as stored in the cloud: the records of its files and of its subdirectories,
    /// written as a single object whose name is the keyed hash of its bytes. Identical directories
    /// therefore give the same object and are stored once.
    /// </summary>
    internal class CloudDirectoryRecord
    {
        public const int CurrentVersion = 7;

        private readonly CloudCoordinator _coordinator;
        private readonly Lazy<byte[]> _bytes;
        private readonly Lazy<ChunkHash> _hash;

        public CloudDirectoryRecord(bool includesSecurityInfo, ChunkIdentifier ntfsStreamsId, CloudFileRecord[] files, CloudFileRecord[] directories, CloudCoordinator coordinator)
        {
            IncludesSecurityInfo = includesSecurityInfo;
            NtfsStreamsId = ntfsStreamsId;
            Files = files ?? new CloudFileRecord[0];
            Directories = directories ?? new CloudFileRecord[0];
            _coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
            _bytes = new Lazy<byte[]>(ToBytes);
            _hash = new Lazy<ChunkHash>(() =>
            {
                using (var ms = new MemoryStream(_bytes.Value))
                {
                    return _coordinator.FileStreamer.ComputeHash(ms);
                }
            });
        }

        /// <summary>
        /// True when the directory's security and alternate streams were stored with it; they are
        /// then in the object named by NtfsStreamsHash.
        /// </summary>
        public bool IncludesSecurityInfo { get; }

        public ChunkIdentifier NtfsStreamsId { get; }

        public ChunkHash NtfsStreamsHash => NtfsStreamsId.Hash;

        public CloudFileRecord[] Files { get; }

        public CloudFileRecord[] Directories { get; }

        public ChunkHash Hash => _hash.Value;

        private byte[] ToBytes()
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, new UTF8Encoding(), true))
                {
                    bw.Write(CurrentVersion);
                    bw.Write(IncludesSecurityInfo);
                    NtfsStreamsId.WriteToBinary(bw);
                    bw.Write(Files.Length);
                    foreach (var f in Files)
                    {
                        f.WriteToBinary(bw, CurrentVersion);
                    }
                    bw.Write(Directories.Length);
                    foreach (var d in Directories)
                    {
                        d.WriteToBinary(bw, CurrentVersion);
                    }
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Uploads the record unless the container already holds it, and returns its identifier.
        /// </summary>
        public Task<ChunkIdentifier> Synchronise(FileIdentifier fileId, CancellationToken cancellationToken, TransferStats2 stats)
        {
            var ms = new MemoryStream(_bytes.Value);
            return _coordinator.SynchroniseChunk(fileId, Hash, cancellationToken, stats, ms, false);
        }

        public static CloudDirectoryRecord FromStream(Stream s, CloudCoordinator coordinator)
        {
            using (var br = new BinaryReader(s, new UTF8Encoding(), true))
            {
                var version = br.ReadInt32();
                if (version > CurrentVersion)
                {
                    throw new ApplicationException($"{nameof(CloudDirectoryRecord)}: Unsupported file format version {version} > {CurrentVersion}");
                }
                var includesSecurityInfo = br.ReadBoolean();
                var ntfsStreamsId = ChunkIdentifier.ReadFromBinary(br);
                var files = Enumerable.Range(0, br.ReadInt32()).Select(i => CloudFileRecord.ReadFromBinary(br, version)).ToArray();
                var directories = Enumerable.Range(0, br.ReadInt32()).Select(i => CloudFileRecord.ReadFromBinary(br, version)).ToArray();
                return new CloudDirectoryRecord(includesSecurityInfo, ntfsStreamsId, files, directories, coordinator);
            }
        }

        public static async Task<CloudDirectoryRecord> FromChunkId(ChunkIdentifier chunkId, CloudCoordinator coordinator, CancellationToken cancellationToken)
        {
            using (var ms = await coordinator.DownloadChunk(chunkId, cancellationToken))
            {
                return FromStream(ms, coordinator);
            }
        }
    }
}
