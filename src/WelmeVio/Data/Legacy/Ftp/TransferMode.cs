/*
 * Transfer modes numbered 0 to 3, where Default is an alias for Stream.
 */
namespace WelmeVio.Data.Legacy.Ftp
{
   internal enum TransferMode
   {
      Stream = 0,
      Block = 1,
      Compressed = 2,

      ZLibCompressed = 3,

      Default = Stream
   }
}
