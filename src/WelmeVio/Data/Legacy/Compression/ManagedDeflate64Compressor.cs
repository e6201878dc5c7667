namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// Provides an instance of a deflate64 compressor.
    /// </summary>
    internal class ManagedDeflate64Compressor : ManagedDeflateCompressor
    {
        /// <summary>
        /// Initializes a new instance of the ManagedDeflate64Compressor class with the specified configuration.
        /// </summary>
        /// <param name="compressionLevel">the compression level to use 0..9</param>
        public ManagedDeflate64Compressor(int compressionLevel) : base(compressionLevel)
        {
        }

        /// <summary>Initializes a new instance of the ManagedDeflate64Compressor class specifying whether to use zlib headers.</summary>
        /// <param name="compressionLevel">the compression level to use 0..9</param>
        /// <param name="useZlibHeaders">true if using zlib headers; false otherwise.</param>
        public ManagedDeflate64Compressor(int compressionLevel, bool useZlibHeaders) : base(compressionLevel, useZlibHeaders)
        {
        }

        /// <summary>
        /// Gets the compression method
        /// </summary>
        public override int Method
        {
            // Deflate64 uses method 9 and 16 window bits, a 65536-byte window, in place of the
            // values from ManagedDeflateCompressor. All other behaviour is inherited.
            get { return 9; }
        }

        /// <summary>
        /// Gets the max window bits
        /// </summary>
        public override int MaxWindowBits
        {
            get { return 16;}
        }
    }
}
