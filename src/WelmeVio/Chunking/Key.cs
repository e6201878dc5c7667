/*
 * Holds a 32-byte key as a value type compared by content. The constructor rejects any other
 * length, and equality and hashing both read the same bytes, so equal keys always hash alike.
 */
using System;
using System.Linq;

namespace WelmeVio.Chunking {
    public struct Key : IEquatable<Key> {

        readonly byte[] bytes;

        public Key(byte[] bytes) {
            if (bytes.Length != 32)
                throw new ArgumentException("Key should be 32 bytes");

            this.bytes = bytes;
        }

        public byte[] Bytes {
            get {
                // A default instance has no array, so a new 32-byte array is returned in its
                // place.
                return this.bytes ?? new byte[32];
            }
        }

        public override int GetHashCode() {
            int checksum = 0;
            // XORs the eight 4-byte words, so all 32 bytes feed the hash.
            for (int i = 0; i < 8; i++) {
                checksum ^= BitConverter.ToInt32(Bytes, i * 4);
            }
            return checksum;
        }

        public bool Equals(Key other) {
            return Bytes.SequenceEqual(other.Bytes);
        }

        public override bool Equals(object obj) {
            return obj is Key && this.Equals((Key)obj);
        }

        public static bool operator ==(Key a, Key b) {
            return a.Equals(b);
        }

        public static bool operator !=(Key a, Key b) {
            return !a.Equals(b);
        }
    }
}
