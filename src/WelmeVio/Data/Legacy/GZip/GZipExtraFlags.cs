/*
 * Byte-sized flag bits marking maximum or fastest compression in GZip extra flags.
 */
using System;

namespace WelmeVio.Data.Legacy.GZip
{
   [Flags]
   internal enum GZipExtraFlags : byte
   {
      None = 0,
      MaximumCompression = 2,
      FastestCompression = 4
   }
}
