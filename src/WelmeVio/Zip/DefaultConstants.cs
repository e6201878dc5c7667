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

        /// <summary>
        /// The size of the output blocks the inflater fills when a file is restored.
        /// </summary>
        public const int InflaterOutputBlockSize = 2 * DeflateBlockSize;

        /// <summary>
        /// Names in the archive use forward slashes, as the ZIP format asks.
        /// </summary>
        public const string ZipDirectorySeparator = "/";

        /// <summary>
        /// The extension of the file that holds an archive's central directory on its own (tape).
        /// </summary>
        public const string ZipCentralDirectoryFileExtension = ".cd";

        /// <summary>
        /// Entry names and comments without the UTF-8 flag are in the DOS code page of the ZIP
        /// format (437).
        /// </summary>
        public static readonly System.Text.Encoding DefaultEncoding = System.Text.Encoding.GetEncoding(437);

        public const ZLibCompressionLevel DefaultZLibCompressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;

        /// <summary>
        /// Files read ahead by the input streamer while the compressors are busy.
        /// </summary>
        public const int MaxNumberOfInputStreamInfoInQueue = 100;

        public const int DefaultNumberOfCompressorThreads = 1;

        public const int MaxNumberOfCompressorThreadsAllowed = 16;

        /// <summary>
        /// Above this many skipped files a backup is reported as failed rather than with warnings.
        /// </summary>
        public const ulong MaxSkippedFilesAllowed = 1000;

        /// <summary>
        /// The most files whose archive bit could not be reset that are listed in the report.
        /// </summary>
        public const int MaxArchiveBitErrorsRecorded = 100;
    }
}
