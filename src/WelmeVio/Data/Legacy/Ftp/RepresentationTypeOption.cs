/*
 * Options that can accompany a representation type, numbered 0 to 3, with 0 as the default.
 */
namespace WelmeVio.Data.Legacy.Ftp
{
   internal enum RepresentationTypeOption
   {
      Default = 0,
      NonPrint = 1,
      TelnetFormatEffectors = 2,
      CarriageControl = 3
   }
}
