namespace WelmeVio.Zip
{
    /// <summary>
    /// Sizes the zip engine works with.
    /// </summary>
    public static class DefaultConstants
    {
        /// <summary>
        /// The size of the blocks of source data deflated at a time.
        /// </summary>
        public const int DeflateBlockSize = 64 * 1024;

        /// <summary>
        /// The room a deflated block may need: zlib's bound for a block of DeflateBlockSize
        /// (stored blocks add a few bytes when the data does not compress).
        /// </summary>
        public const int DeflateDestBlockSize = DeflateBlockSize + (DeflateBlockSize >> 12) + (DeflateBlockSize >> 14) + (DeflateBlockSize >> 25) + 13;
    }
}
