/*
 * Byte-sized GZip header flags, where each member is a single bit so that several can combine.
 */
using System;

namespace WelmeVio.Data.Legacy.GZip
{
   [Flags]
   internal enum GZipFlags : byte
   {
      None = 0,
      IsTextFile = 1,
      HasHeaderChecksum = 2,
      HasExtraHeader = 4,
      HasFilename = 8,
      HasComment = 16
   }
}
