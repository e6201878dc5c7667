using System;

namespace WelmeVio.Zip
{
    /// <summary>
    /// Names one file on NTFS: its volume's serial number and its file index; the hard links
    /// of a file share it.
    /// </summary>
    public struct UniqueFileID : IEquatable<UniqueFileID>
    {
        private readonly uint volumeSerialNumber;
        private readonly ulong fileIndex;

        public UniqueFileID(uint volumeSerialNumber, ulong fileIndex)
        {
            this.volumeSerialNumber = volumeSerialNumber;
            this.fileIndex = fileIndex;
        }

        public bool Equals(UniqueFileID other)
        {
            return volumeSerialNumber == other.volumeSerialNumber && fileIndex == other.fileIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is UniqueFileID && Equals((UniqueFileID)obj);
        }

        public override int GetHashCode()
        {
            return volumeSerialNumber.GetHashCode() ^ fileIndex.GetHashCode();
        }
    }
}
