namespace WelmeVio.Data.Compression
{
    /// <summary>
    /// Overrides only Method and MaxWindowBits, matching ManagedDeflate64Compressor, so the
    /// inherited decoder uses method 9 and a 65536-byte window.
    /// </summary>
    internal class ManagedDeflate64Decompressor : ManagedDeflateDecompressor
    {
        public ManagedDeflate64Decompressor() : base()
        {
        }

        /// <summary>Initializes a new instance of the ManagedDeflate64Decompressor class specifying whether to use zlib headers.</summary>
        /// <param name="useZlibHeaders">true if using zlib headers; false otherwise.</param>
        public ManagedDeflate64Decompressor(bool useZlibHeaders) : base(useZlibHeaders)
        {
        }

        /// <summary>
        /// Gets the compression method
        /// </summary>
        public override int Method
        {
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
