/*
 * Wraps a byte array of fixed length, 32 bytes unless another length is given, with value
 * equality, lowercase hex formatting and hex parsing. Equality and the == operators compare byte
 * contents, and the operators also handle null on either side. Parse turns a hex string into bytes
 * and then applies the same length check as the constructors.
 */
using WelmeVio.Text;
using System;
using System.Linq;

namespace WelmeVio.Encryption
{
    public class Hash : IEquatable<Hash>
    {
        private const int DefaultHashLengthBytes = 32;
        /// <summary>
        /// Built with length 0 so that the zero-length array passes the length check.
        /// </summary>
        private static Hash emptyHash = new Hash(0, new byte[0] { });
        private string hashString;

        public Hash(byte[] bytes)
            : this(DefaultHashLengthBytes, bytes)
        {
        }

        /// <summary>
        /// The initializer is overwritten by whichever constructor runs, so the value always comes
        /// from a constructor argument.
        /// </summary>
        private readonly int HashLengthBytes = DefaultHashLengthBytes;

        public Hash(int hashLengthBytes, byte[] bytes)
        {
            this.HashLengthBytes = hashLengthBytes;

            if (bytes.Length != this.HashLengthBytes)
            {
                throw new ArgumentException(
                    $"Hash should be {HashLengthBytes} bytes");
            }

            this.Bytes = bytes;
        }

        protected Hash()
            : this(new byte[DefaultHashLengthBytes])
        {
        }

        /// <summary>
        ///     The empty, zero-length hash value.
        /// </summary>
        public static Hash Empty => emptyHash;

        public byte[] Bytes { get; }

        public override int GetHashCode()
        {
            var result = 0;

            // Only whole 4-byte groups are XORed, so any trailing bytes are ignored, and Empty
            // hashes to 0.
            for (var i = 0; i < this.Bytes.Length / 4; i++)
            {
                result ^= BitConverter.ToInt32(this.Bytes, i * 4);
            }

            return result;
        }

        public bool Equals(Hash other)
        {
            if ((object)other == null)
            {
                return false;
            }

            return this.Bytes.SequenceEqual(other.Bytes);
        }

        public override bool Equals(object obj)
        {
            return obj is Hash && this.Equals((Hash)obj);
        }

        public static bool operator ==(Hash a, Hash b)
        {
            if ((object)a == null)
            {
                return (object)b == null;
            }

            return a.Equals(b);
        }

        public static bool operator !=(Hash a, Hash b)
        {
            return !(a == b);
        }

        /// <summary>
        /// True only for a zero-length hash, because equality compares contents and not the
        /// reference.
        /// </summary>
        public bool IsEmpty => this == Empty;

        public override string ToString()
        {
            // The hex string is built on first use and then reused; for example, the bytes 0x0A
            // and 0xFF give "0aff".
            return this.hashString ?? (this.hashString =
                string.Concat(this.Bytes.Select(b => b.ToString("x2"))));
        }

        public static Hash Parse(string hashString)
        {
            return Hash.Parse(Hash.DefaultHashLengthBytes, hashString);
        }

        public static Hash Parse(int hashLengthBytes, string hashString)
        {
            var bytes = ParseToByteArray(hashString);

            // A wrong byte count throws ArgumentException here, and a non-hex piece throws
            // FormatException in byte.Parse.
            return new Hash(hashLengthBytes, bytes);
        }

        protected static byte[] ParseToByteArray(string hashString)
        {
            return StringHelper.Substrings(hashString, 2)
                .Select(s => byte.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier))
                .ToArray();
        }
    }
}
