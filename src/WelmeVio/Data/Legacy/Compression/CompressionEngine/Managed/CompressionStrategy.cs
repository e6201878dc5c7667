/*
 * Codes choosing a compression strategy, where 0 selects the default.
 */
namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{
   internal enum CompressionStrategy
   {
      Z_FILTERED = 1,
      Z_HUFFMAN_ONLY = 2,
      Z_DEFAULT_STRATEGY = 0,
   }
}
