/*
 * Result codes where 0 means success, the positive values mean end of stream or a needed
 * dictionary, and the negative values mean errors.
 */
namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{
   internal enum ReturnCode
   {
      Z_OK = 0,
      Z_STREAM_END = 1,
      Z_NEED_DICT = 2,
      Z_ERRNO = -1,
      Z_STREAM_ERROR = -2,
      Z_DATA_ERROR = -3,
      Z_MEM_ERROR = -4,
      Z_BUF_ERROR = -5,
      Z_VERSION_ERROR = -6,
      Z_INTERNAL_ERROR = -7,
   }
}
