using System.IO;

namespace WelmeVio.Zip
{
    /// <summary>
    /// The four-byte signatures that open each ZIP record, and the scans for them.
    /// </summary>
    public static class HeaderSignature
    {
        public static readonly byte[] LocalFile = { 0x50, 0x4b, 0x03, 0x04 };
        public static readonly byte[] CentralFile = { 0x50, 0x4b, 0x01, 0x02 };
        public static readonly byte[] EndOfCentralDirectoryRecord = { 0x50, 0x4b, 0x05, 0x06 };
        public static readonly byte[] Zip64EndOfCentralDirectoryRecord = { 0x50, 0x4b, 0x06, 0x06 };
        public static readonly byte[] Zip64EndOfCentralDirectoryLocator = { 0x50, 0x4b, 0x06, 0x07 };

        /// <summary>
        /// Reads forward from the stream's position up to the signature; true with the position
        /// just after it, false at the end of the stream.
        /// </summary>
        public static bool ScanSignature(byte[] signature, Stream stream)
        {
            int matched = 0;
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == signature[matched])
                {
                    if (++matched == signature.Length)
                        return true;
                }
                else
                    matched = b == signature[0] ? 1 : 0;
            }
            return false;
        }

        /// <summary>
        /// Reads four bytes at the stream's position; true when they are the signature.
        /// </summary>
        public static bool ReadVerifyHeaderSignature(byte[] signature, Stream stream)
        {
            byte[] read = new byte[signature.Length];
            int count = 0, n;
            while (count < read.Length && (n = stream.Read(read, count, read.Length - count)) > 0)
                count += n;
            if (count < read.Length)
                return false;
            for (int i = 0; i < read.Length; i++)
                if (read[i] != signature[i])
                    return false;
            return true;
        }
    }
}
