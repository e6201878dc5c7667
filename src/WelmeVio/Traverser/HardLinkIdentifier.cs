/*
 * Gives a file a value identity made of a volume serial number and a file index; Equals, ==, !=
 * and the hash code all compare only these two numbers, so equal instances act as one key in
 * hash-based collections.
 */
using System;

namespace WelmeVio.Traverser
{
    public class HardLinkIdentifier : IEquatable<HardLinkIdentifier>
    {
        private readonly uint volumeSerialNumber;
        private readonly ulong fileIndex;

        public HardLinkIdentifier(uint volumeSerialNumber, ulong fileIndex)
        {
            this.volumeSerialNumber = volumeSerialNumber;
            this.fileIndex = fileIndex;
        }

        public uint VolumeSerialNumber => volumeSerialNumber;

        public ulong FileIndex => fileIndex;

        public bool Equals(HardLinkIdentifier other)
        {
            return other != null &&
                   volumeSerialNumber == other.volumeSerialNumber &&
                   fileIndex == other.fileIndex;
        }

        public override bool Equals(object obj)
        {
            // Any null or non-HardLinkIdentifier argument becomes null here, which Equals then
            // rejects.
            var hardLinkIdentifier = obj as HardLinkIdentifier;
            return Equals(hardLinkIdentifier);
        }

        public static bool operator ==(HardLinkIdentifier a, HardLinkIdentifier b)
        {
            // ReferenceEquals runs first, so two nulls are equal and a null left side gives false.
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }
        public static bool operator !=(HardLinkIdentifier a, HardLinkIdentifier b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // XOR gives equal instances equal hashes, but distinct pairs may collide: (1,1) and
            // (2,2) both hash to 0.
            return volumeSerialNumber.GetHashCode() ^ fileIndex.GetHashCode();
        }

        public override string ToString()
        {
            return $"{volumeSerialNumber}:{fileIndex}";
        }

        private HardLinkIdentifier()
            : this(0, 0)
        {
        }

        public static readonly HardLinkIdentifier Empty = new HardLinkIdentifier();
    }
}
