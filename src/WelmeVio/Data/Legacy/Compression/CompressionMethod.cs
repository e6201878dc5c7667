namespace WelmeVio.Data.Legacy.Compression
{
   /// <summary>
   /// Specifies the method to use when compressing data.
   /// </summary>
   public enum CompressionMethod
   {
      /// <summary>
      /// No compression is applied.
      /// </summary>
      Stored = 0,

      /// <summary>
      /// <a href="http://www.ietf.org/rfc/rfc1951.txt">"Deflate"</a> compression, using a window of 32 KB
      /// (RFC 1951 5.1).  
      /// </summary>
      Deflated = 8,

      /// <summary>
      /// "Deflate64" compression, using a window of 64 KB
      /// (method 9). This is an unofficial extension of the Deflate algorithm.
      /// </summary>
      Deflated64 = 9,

      BZip2 = 12,

      BWT = 21,

      PPMd = 98
   }
}
