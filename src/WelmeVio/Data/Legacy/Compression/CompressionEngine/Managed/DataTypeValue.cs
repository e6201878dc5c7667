/*
 * Codes describing input data as binary (0), ASCII (1) or unknown (2).
 */
namespace WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed
{
   internal enum DataTypeValue
   {
      Z_BINARY = 0,
      Z_ASCII = 1,
      Z_UNKNOWN = 2,
   }
}
