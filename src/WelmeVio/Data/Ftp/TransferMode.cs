namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Modes selected by the FTP MODE command: stream, block or compressed.
   /// </summary>
   public enum TransferMode
   {
      Stream = 0,

      ZLibCompressed = 1,

      Default = Stream
   }
}
