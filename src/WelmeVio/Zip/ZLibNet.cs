using WelmeVio.Data;

namespace WelmeVio.Zip
{
    /// <summary>Compression level of the deflate algorithm</summary>
    public enum ZLibCompressionLevel : int
    {
        /// <summary>no compression</summary>
        Z_NO_COMPRESSION = 0,

        /// <summary>fastest compression</summary>
        Z_BEST_SPEED = 1,

        /// <summary>strongest compression</summary>
        Z_BEST_COMPRESSION = 9,

        /// <summary>default compression level</summary>
        Z_DEFAULT_COMPRESSION = -1
    }

    /// <summary>Status and error codes of the zlib library</summary>
    public enum ZLibError : int
    {
        /// <summary>ok status</summary>
        Z_OK = 0,
        /// <summary>
        /// Codes match zlib's status values: positive values are non-error states, and negative
        /// values are errors.
        /// </summary>
        Z_STREAM_END = 1,
        Z_NEED_DICT = 2,
        Z_ERRNO = -1,
        Z_STREAM_ERROR = -2,
        Z_DATA_ERROR = -3,
        Z_MEM_ERROR = -4,
        Z_BUF_ERROR = -5,
        Z_VERSION_ERROR = -6
    }
}
