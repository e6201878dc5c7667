/*
 * Flush codes numbered 0 to 4, from no flush through finish.
 */
namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{
   internal enum FlushValue
   {
      Z_NO_FLUSH = 0,
      Z_PARTIAL_FLUSH = 1,
      Z_SYNC_FLUSH = 2,
      Z_FULL_FLUSH = 3,
      Z_FINISH = 4,
   }
}
