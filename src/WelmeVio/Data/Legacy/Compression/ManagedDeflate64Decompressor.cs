using WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// Summary description for ManagedDeflate64Decompressor.
    /// </summary>
    internal class ManagedDeflate64Decompressor : ManagedDeflateDecompressor
    {
        #region Constructors & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedDeflate64Decompressor"/> class.
        /// </summary>
        public ManagedDeflate64Decompressor() :
            base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedDeflate64Decompressor"/> class.
        /// </summary>
        /// <param name="useZlibHeaders"></param>
        public ManagedDeflate64Decompressor(bool useZlibHeaders) :
            base(useZlibHeaders)
        { }

        #endregion

        /// <summary>
        /// Method 9 is the ZIP code for Deflate64, whose 64 KB window needs 16 window bits against
        /// 15 for plain deflate.
        /// </summary>
        public override int Method { get { return 9; } }

        public override int MaxWindowBits { get { return 16; } }
    }
}
