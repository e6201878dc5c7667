/*
 * Reads and writes a list of file chunks, each an offset plus a chunk identifier, in one of two
 * binary layouts chosen by a version number written first. WriteToBinary picks version 1 when the
 * coordinator has immutability enabled and the legacy version 0 layout otherwise, while
 * ReadFromBinary accepts either. FromStream parses from the start of a stream, wraps read failures
 * in CloudFileChunkListInvalidException and rejects trailing bytes. FromStreamNoException turns a
 * failure into a logged null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WelmeVio.Chunking;
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
    internal class CloudFileChunkList
    {
        private const int LatestVersion = 1;
        private const int Version14_0_3 = 0;

        private readonly CloudCoordinator _coordinator;
        /// <summary>
        /// Held by reference as passed to the constructor; the properties below expose it directly
        /// and project it lazily, so each enumeration of ChunkIds or ChunkHashes reflects its
        /// current contents.
        /// </summary>
        private ICollection<ChunkIdAndInfo> _chunkIdsAndInfo;

        public ICollection<ChunkIdAndInfo> ChunkIdsAndInfo
        {
            get { return _chunkIdsAndInfo; }
        }

        public IEnumerable<ChunkIdentifier> ChunkIds
        {
            get { return ChunkIdsAndInfo.Select(chunkIdAndInfo => chunkIdAndInfo.ChunkId); }
        }

        public IEnumerable<ChunkHash> ChunkHashes
        {
            get { return ChunkIds.Select(id => id.Hash); }
        }

        public IEnumerable<ChunkHashAndInfo> ChunkHashesAndInfo
        {
            get { return ChunkIdsAndInfo.Select(chunkIdAndInfo => chunkIdAndInfo.ChunkHashAndInfo); }
        }

        public CloudFileChunkList(ICollection<ChunkIdAndInfo> chunkIdsAndInfo, CloudCoordinator coordinator)
        {
            _chunkIdsAndInfo = chunkIdsAndInfo;
            _coordinator = coordinator;
        }

        public void WriteToBinary(BinaryWriter bw)
        {
            // The layout follows coordinator state at write time, not the version the list was
            // read with, so a list read as version 1 can be written back as version 0.
            int version = _coordinator.IsImmutabilityEnabled ? 1 : 0;

            bw.Write(version);
            bw.Write(ChunkIdsAndInfo.Count);

            // Version 0 has a 40-byte zero-filled header after the count, which ReadFromBinary
            // skips.
            if (version == Version14_0_3)
            {
                bw.Write(new byte[8]);
                bw.Write(new byte[32]);
            }

            foreach (ChunkIdAndInfo chunkIdAndInfo in _chunkIdsAndInfo)
            {
                // Per chunk, version 0 writes hash, offset, original size and two zero longs;
                // version 1 writes the offset followed by the chunk identifier without all
                // content.
                if (version == Version14_0_3)
                {
                    chunkIdAndInfo.ChunkId.Hash.WriteToBinary(bw);
                }

                bw.Write(chunkIdAndInfo.Offset);

                if (version == Version14_0_3)
                {
                    bw.Write((long) chunkIdAndInfo.OriginalSize);

                    long dummy = 0;
                    bw.Write(dummy);
                    bw.Write(dummy);
                }

                if (version >= LatestVersion)
                {
                    chunkIdAndInfo.ChunkId.WriteToBinary(bw, allContent: false);
                }
            }
        }

        public static CloudFileChunkList ReadFromBinary(BinaryReader br, CloudCoordinator coordinator)
        {
            int version = br.ReadInt32();

            // Any value below LatestVersion, including a negative one, is read with the legacy
            // layout below.
            if (version > LatestVersion)
            {
                throw new ApplicationException(
                    $"{nameof(CloudFileChunkList)}: Unsupported file format version {version} > {LatestVersion}");
            }

            int numberOfChunks = br.ReadInt32();

            if (version < LatestVersion)
            {
                br.ReadBytes(8);
                br.ReadBytes(32);
            }

            var chunkIdsAndInfo = new List<ChunkIdAndInfo>();
            for (int chunkIndex = 0; chunkIndex < numberOfChunks; chunkIndex++)
            {
                ChunkHash hash = ChunkHash.Default;
                if (version < LatestVersion)
                {
                    hash = ChunkHash.ReadFromBinary(br);
                }

                long offset = br.ReadInt64();

                int originalSize = 0;
                if (version < LatestVersion)
                {
                    // The original size is stored as a long and narrowed to int to build the
                    // identifier from hash and size.
                    originalSize = (int) br.ReadInt64();
                    br.ReadInt64();
                    br.ReadInt64();
                }

                ChunkIdentifier chunkId;
                if (version < LatestVersion)
                {
                    chunkId = new ChunkIdentifier(hash, originalSize);
                }
                else
                {
                    chunkId = ChunkIdentifier.ReadFromBinary(br, allContent: false);
                }

                // The chunk index is the position in the stream, not a stored value, so the first
                // chunk read gets index 0.
                chunkIdsAndInfo.Add(new ChunkIdAndInfo(chunkIndex, offset, chunkId));
            }

            return new CloudFileChunkList(chunkIdsAndInfo, coordinator);
        }

        public static CloudFileChunkList FromStreamNoException(Stream s, ChunkHash hash, CloudCoordinator coordinator)
        {
            try
            {
                // The hash argument only labels log messages; it is not checked against the data.
                return FromStream(s, coordinator);
            }
            catch (CloudFileChunkListInvalidException ex)
            {
                LoggingHelper.LogVerbose(ex, () => $"Invalid file chunk list: {hash}");
            }
            catch (Exception ex)
            {
                // Because FromStream wraps read errors, this branch sees failures outside the
                // read, such as setting Position on a stream that cannot seek.
                LoggingHelper.LogError(ex, $"Failed reading file chunk list from stream: {hash}", ErrorLevel.Error);
            }

            return null;
        }

        public static CloudFileChunkList FromStream(Stream s, CloudCoordinator coordinator)
        {
            CloudFileChunkList fileChunkList;

            // Reading restarts at offset 0 whatever the caller's current position.
            s.Position = 0;
            try
            {
                // leaveOpen true keeps the caller's stream open after the reader is disposed, so
                // Length and Position stay usable below.
                using (var br = new BinaryReader(s, new UTF8Encoding(), true))
                {
                    fileChunkList = ReadFromBinary(br, coordinator);
                }
            }
            catch (Exception ex)
            {
                throw new CloudFileChunkListInvalidException(s.Length, s.Position, ex);
            }

            // A stream with bytes left over after the parsed list, for example 10 extra bytes, is
            // rejected as invalid rather than ignored.
            if (s.Position != s.Length)
            {
                throw new CloudFileChunkListInvalidException(s.Length, s.Position, null);
            }

            return fileChunkList;
        }
    }
}
