namespace WelmeVio.Data.Compression
{
   /// <summary>
   /// Specifies the type of checksum.
   /// </summary>
   public enum ChecksumType
   {
      /// <summary>
      /// Specifies that the Adler32 checksum is to be used.
      /// </summary>
      Adler32 = 0,

      /// <summary>
      /// Specifies that the CRC32 checksum is to be used.
      /// </summary>
      CRC32 = 1
   }
}
