namespace WelmeVio.Data.Compression
{
    /// <summary>
    /// Provides an abstract base class for decompression engine wrappers.
    /// </summary>
    public abstract class Decompressor
    {
        /// <summary>
        /// When overridden in a derived class decompress a specific count of bytes.
        /// </summary>
        /// <param name="buffer">the buffer from which to copy data</param>
        /// <param name="offset">the offset at which to start copying</param>
        /// <param name="count">the number of bytes to decompress</param>
        /// <param name="endOfData">true if the data to decompress includes the end of a compressed stream</param>
        /// <param name="decompressed">a buffer containing the decompressed bytes</param>
        /// <param name="remaining">when endOfData is true, specifies the remaining bytes after the end of the compressed stream</param>
        /// <returns>the number of decompressed bytes available in the output buffer</returns>
        public abstract int Decompress(byte[] buffer, int offset, int count, ref bool endOfData, out byte[] decompressed, out int remaining);
    }
}
