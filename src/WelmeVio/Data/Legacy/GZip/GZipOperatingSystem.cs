/*
 * Byte codes naming the operating system in a GZip header, with 255 meaning unknown.
 */
namespace WelmeVio.Data.Legacy.GZip
{
   internal enum GZipOperatingSystem : byte
   {
      Fat = 0,
      Amiga = 1,
      Vms = 2,
      Unix = 3,
      VmCms = 4,
      Atari = 5,
      Hpfs = 6,
      Macintosh = 7,
      ZSystem = 8,
      CPM = 9,
      Tops20 = 10,
      Ntfs = 11,
      QDos = 12,
      Risk = 13,
      Unknown = 255
   }
}
