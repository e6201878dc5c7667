namespace WelmeVio.Data.Compression
{
    /// <summary>
    /// Provides an abstract base class for compression engine wrappers.
    /// </summary>
    public abstract class Compressor
    {
        /// <summary>
        /// When overridden in a derived class compresses a specific count of bytes.
        /// </summary>
        /// <param name="buffer">the buffer from which to copy data</param>
        /// <param name="offset">the offset at which to start copying</param>
        /// <param name="count">the number of bytes to compress</param>
        /// <param name="endOfData">true to finish compressing any remaining data and flush any buffer; false otherwise</param>
        /// <param name="compressed">a buffer containing the compressed bytes</param>
        /// <returns>the number of compressed bytes available in the output buffer</returns>
        public abstract int Compress(byte[] buffer, int offset, int count, bool endOfData, out byte[] compressed);
    }
}
