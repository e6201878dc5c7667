using System;
using System.Collections;
using System.IO;
using WelmeVio.Chunking;
using WelmeVio.Logging;

namespace WelmeVio.CloudDirectories
{
    /// <summary>
    /// A set of chunk hashes that may answer "present" for a hash never added but never answers
    /// "absent" for one that was. The positions are taken from the parts of the chunk hash
    /// itself, which is already uniformly distributed.
    /// </summary>
    internal class BloomFilter
    {
        private const int CurrentVersion = 1;
        public const int DefaultBitCount = 1 << 24;
        public const int DefaultHashCount = 4;

        private readonly BitArray _bits;
        private readonly int _hashCount;
        private long _count;

        public BloomFilter()
            : this(DefaultBitCount, DefaultHashCount)
        {
        }

        public BloomFilter(int bitCount, int hashCount)
        {
            if (bitCount <= 0) throw new ArgumentOutOfRangeException(nameof(bitCount));
            if (hashCount <= 0 || hashCount > 8) throw new ArgumentOutOfRangeException(nameof(hashCount));
            _bits = new BitArray(bitCount);
            _hashCount = hashCount;
        }

        private BloomFilter(BitArray bits, int hashCount, long count)
        {
            _bits = bits;
            _hashCount = hashCount;
            _count = count;
        }

        /// <summary>
        /// Number of Add calls that set at least one new bit.
        /// </summary>
        public long Count
        {
            get { lock (_bits) { return _count; } }
        }

        private int Position(ChunkHash hash, int index)
        {
            return (int)(hash.GetPart(index) % (uint)_bits.Length);
        }

        public void Add(ChunkHash hash)
        {
            lock (_bits)
            {
                var added = false;
                for (var i = 0; i < _hashCount; i++)
                {
                    var p = Position(hash, i);
                    if (!_bits[p])
                    {
                        _bits[p] = true;
                        added = true;
                    }
                }
                if (added)
                {
                    _count++;
                }
            }
        }

        public bool Contains(ChunkHash hash)
        {
            return Contains(hash, false);
        }

        public bool Contains(ChunkHash hash, bool logMissing)
        {
            bool result = true;
            lock (_bits)
            {
                for (var i = 0; i < _hashCount && result; i++)
                {
                    result = _bits[Position(hash, i)];
                }
            }
            if (!result && logMissing)
            {
                EventLog.LogDebugVerbose(nameof(BloomFilter), $"Not in filter: {hash}");
            }
            return result;
        }

        public void WriteToStream(Stream s)
        {
            using (var bw = new BinaryWriter(s, System.Text.Encoding.UTF8, true))
            {
                lock (_bits)
                {
                    var bytes = new byte[(_bits.Length + 7) / 8];
                    _bits.CopyTo(bytes, 0);
                    bw.Write(CurrentVersion);
                    bw.Write(_bits.Length);
                    bw.Write(_hashCount);
                    bw.Write(_count);
                    bw.Write(bytes);
                }
            }
        }

        public static BloomFilter ReadFromStream(Stream s)
        {
            using (var br = new BinaryReader(s, System.Text.Encoding.UTF8, true))
            {
                var version = br.ReadInt32();
                if (version > CurrentVersion)
                {
                    throw new ApplicationException($"{nameof(BloomFilter)}: Unsupported file format version {version} > {CurrentVersion}");
                }
                var bitCount = br.ReadInt32();
                var hashCount = br.ReadInt32();
                var count = br.ReadInt64();
                var bytes = br.ReadBytes((bitCount + 7) / 8);
                if (bytes.Length != (bitCount + 7) / 8)
                {
                    throw new EndOfStreamException($"{nameof(BloomFilter)}: truncated");
                }
                var bits = new BitArray(bytes) { Length = bitCount };
                return new BloomFilter(bits, hashCount, count);
            }
        }
    }

    /// <summary>
    /// Wraps a stored filter while an integrity test walks the backup: it records every distinct
    /// hash the walk finds in the filter, so CheckTrack can tell whether the walk reached as many
    /// entries as the filter holds.
    /// </summary>
    internal class BloomFilterTesting
    {
        private readonly BloomFilter _filter;
        private readonly System.Collections.Concurrent.ConcurrentDictionary<ChunkHash, bool> _found = new System.Collections.Concurrent.ConcurrentDictionary<ChunkHash, bool>();

        public BloomFilterTesting(BloomFilter filter)
        {
            _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        public bool Contains(ChunkHash hash)
        {
            var result = _filter.Contains(hash, true);
            if (result)
            {
                _found[hash] = true;
            }
            return result;
        }

        public bool CheckTrack()
        {
            return _found.Count >= _filter.Count;
        }
    }
}
