/*
 * Holds a 16-byte MD5 value as four uints, with conversion to and from byte arrays, hex strings,
 * binary streams and Base64, plus value equality and hashing. The all-zero value is Default,
 * meaning no hash, and the extension methods test for it; matching extensions cover ChunkHash.
 * Byte-array input and GetBytes output swap each 4-byte group, so on a little-endian machine each
 * part holds its bytes most significant first and ToHashString prints the bytes in their original
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NumberStyles = System.Globalization.NumberStyles;
using WelmeVio.Text;


namespace WelmeVio.Chunking
{
    public static class HashMD5Extensions
    {
        public static bool HasValue(this HashMD5 value)
        {
            // HasValue is false only for the all-zero hash.
            return value != HashMD5.Default;
        }

        public static bool IsDefault(this HashMD5 value)
        {
            return value == HashMD5.Default;
        }
    }

    public struct HashMD5 : IEquatable<HashMD5>
    {
        public static byte[] ComputeHash(Stream stream)
        { 
            // Rewinds before hashing so the whole stream is covered, and again afterwards so the
            // caller can read it from the start.
            stream.Position = 0;
            byte[] hash = new WelmeVio.Cloud.ThirdParty.MD5.MD5Managed().ComputeHash(stream);
            stream.Position = 0;
            return hash;
        }

        public static HashMD5 Compute(MemoryStream stream)
        {
            return new HashMD5(ComputeHash(stream));
        }

        public const int Length = 128 / 8; // 128bits
        private readonly uint _part0;
        private readonly uint _part1;
        private readonly uint _part2;
        private readonly uint _part3;

        /// <summary>
        /// All-zero value used as no hash; ToString prints it as {D} and GetHashCode returns 0 for
        /// it.
        /// </summary>
        public static HashMD5 Default
        {
            get { return new HashMD5(0, 0, 0, 0); }
        }

        public unsafe HashMD5(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length != HashMD5.Length)
            {
                throw new ArgumentException(string.Format("Hash should be {0} bytes", HashMD5.Length));
            }

            // Each 4-byte group is read in machine order and swapped; on a little-endian machine
            // the bytes 01 02 03 04 become part 0x01020304.
            fixed (byte* ptr = bytes)
            {
                this._part0 = ChunkUtils.SwapEndianness(*(uint*)ptr);
                this._part1 = ChunkUtils.SwapEndianness(*(uint*)(ptr + 4)); ;
                this._part2 = ChunkUtils.SwapEndianness(*(uint*)(ptr + 8)); ;
                this._part3 = ChunkUtils.SwapEndianness(*(uint*)(ptr + 12));
            }
        }

        public HashMD5(string hashString)
        {
            // Each piece from Substrings(8) is parsed as hex and swapped, and each part below is
            // swapped back, so a part equals the hex value of its piece: "0a0b0c0d..." gives part0
            // 0x0A0B0C0D, matching ToHashString.
            var parts = hashString.Substrings(8).Select(s =>
            {
                var part = uint.Parse(s, NumberStyles.AllowHexSpecifier);
                return ChunkUtils.SwapEndianness(part);
            });
            var e = parts.GetEnumerator();
            e.MoveNext();
            this._part0 = ChunkUtils.SwapEndianness(e.Current);
            e.MoveNext();
            this._part1 = ChunkUtils.SwapEndianness(e.Current);
            e.MoveNext();
            this._part2 = ChunkUtils.SwapEndianness(e.Current);
            e.MoveNext();
            this._part3 = ChunkUtils.SwapEndianness(e.Current);
            e.Dispose();
        }

        public HashMD5(uint part0, uint part1, uint part2, uint part3)
        {
            this._part0 = part0;
            this._part1 = part1;
            this._part2 = part2;
            this._part3 = part3;
        }

        private uint GetPart(int index)
        {
            switch (index)
            {
                case 0: return this._part0;
                case 1: return this._part1;
                case 2: return this._part2;
                case 3: return this._part3;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Reads the four parts in the same order WriteToBinary writes them.
        /// </summary>
        public static HashMD5 ReadFromBinary(BinaryReader br)
        {
            return new HashMD5(br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32(), br.ReadUInt32());
        }

        public void WriteToBinary(BinaryWriter bw)
        {
            // BinaryWriter writes each uint little-endian, so part 0x01020304 is stored as 04 03
            // 02 01, the reverse of GetBytes' order for that group.
            for (int i = 0; i < 4; i++)
            {
                bw.Write(this.GetPart(i));
            }
        }

        public override int GetHashCode()
        {
            // Only Default hashes to 0, since a mix of 0 for any other value is mapped to -1
            // below.
            if (this.IsDefault()) return 0;
            int hash;
            unchecked // allow overflow
            {
                uint mix = 17;
                for (int i = 0; i < 4; i++)
                {
                    // Example: parts (1, 0, 0, 0) give 17*23+1 = 392, then 9016, 207368 and
                    // finally 4769464.
                    mix = mix * 23 + this.GetPart(i);
                }
                hash = (int)mix;
            }
            if (hash == 0) hash = -1;
            return hash;
        }

        public bool Equals(HashMD5 other)
        {
            for (int i = 0; i < 4; i++)
            {
                if (this.GetPart(i) != other.GetPart(i)) return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is HashMD5 && this.Equals((HashMD5)obj);
        }

        public static bool operator ==(HashMD5 l, HashMD5 r)
        {
            return l.Equals(r);
        }

        public static bool operator !=(HashMD5 l, HashMD5 r)
        {
            return !(l == r);
        }

        /// <summary>
        /// The error flag makes comparing a nullable HashMD5 with == or != fail to compile instead
        /// of calling these bodies.
        /// </summary>
        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(System.Nullable<HashMD5> l, HashMD5 r)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(HashMD5 l, System.Nullable<HashMD5> r)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator ==(System.Nullable<HashMD5> l, System.Nullable<HashMD5> r)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(System.Nullable<HashMD5> l, HashMD5 r)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(HashMD5 l, System.Nullable<HashMD5> r)
        {
            throw new NotSupportedException();
        }

        [Obsolete("Review the code. Not supported.", true)]
        public static bool operator !=(System.Nullable<HashMD5> l, System.Nullable<HashMD5> r)
        {
            throw new NotSupportedException();
        }

        public string ToHashString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                // Each part prints as eight lowercase hex digits, so the string is always 32
                // characters.
                sb.Append(string.Format("{0:x8}", this.GetPart(i)));
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            if (this.IsDefault()) return "{D}";
            return this.ToHashString();
        }

        private uint GetPartSwap(int index)
        {
            return ChunkUtils.SwapEndianness(GetPart(index));
        }

        private unsafe byte[] GetBytes()
        {
            var bytes = new byte[HashMD5.Length];
            fixed (byte* ptr = bytes)
            {
                // Writes each swapped part in machine order; on a little-endian machine this
                // restores the bytes the byte-array constructor was given.
                for (int i = 0; i < 4; i++)
                {
                    *((int*)(ptr + i * 4)) = (int)this.GetPartSwap(i);
                }
            }
            return bytes;
        }

        public string ToBase64String()
        {
            return Convert.ToBase64String(this.GetBytes());
        }
    }


    /// <summary>
    /// ChunkHash counterparts of the extensions above, treating ChunkHash.Default as no value.
    /// </summary>
    public static class ChunkHashExtensions
    {
        public static bool HasValue(this ChunkHash hash)
        {
            return (hash != ChunkHash.Default);
        }

        public static bool IsDefault(this ChunkHash hash)
        {
            return (hash == ChunkHash.Default);
        }
    }

}
