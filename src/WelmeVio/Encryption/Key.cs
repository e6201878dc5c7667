/*
 * Wraps a 32-byte AES key and compares keys by byte content, so two keys with equal bytes are
 * equal.
 */
using System;
using System.Linq;

namespace WelmeVio.Encryption
{
    public struct Key : IEquatable<Key>
    {
        public Key(byte[] bytes)
        {
            if (bytes.Length != 32)
            {
                throw new ArgumentException("Key should be 32 bytes");
            }

            this.Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public override int GetHashCode()
        {
            var result = 0;

            // Eight 4-byte words cover all 32 bytes, which the constructor guarantees.
            for (var i = 0; i < 8; i++)
            {
                result ^= BitConverter.ToInt32(this.Bytes, i * 4);
            }

            return result;
        }

        public bool Equals(Key other)
        {
            return this.Bytes.SequenceEqual(other.Bytes);
        }

        public override bool Equals(object obj)
        {
            return obj is Key && this.Equals((Key)obj);
        }

        public static bool operator ==(Key a, Key b)
        {
            // As a struct, Key is never null, so the operators skip the null checks that Hash
            // needs.
            return a.Equals(b);
        }

        public static bool operator !=(Key a, Key b)
        {
            return !(a.Equals(b));
        }
    }
}
