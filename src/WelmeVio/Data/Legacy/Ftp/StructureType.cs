/*
 * Internal structure types: file (0), record (1) and page (2).
 */
namespace WelmeVio.Data.Legacy.Ftp
{
   internal enum StructureType
   {
      File = 0,
      Record = 1,
      Page = 2
   }
}
