/*
 * Integer compression levels from 0 to 9, with -1 selecting the default level.
 */
namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{
   internal enum CompressionLevel
   {
      Z_NO_COMPRESSION = 0,
      Z_BEST_SPEED = 1,
      Z_BEST_COMPRESSION = 9,
      Z_DEFAULT_COMPRESSION = -1,
   }
}
