namespace WelmeVio.Data.Legacy.Compression
{
   /// <summary>
   /// Specifies the level of compression to use when compressing data.
   /// </summary>
   public enum CompressionLevel
   {
      /// <summary>
      /// No compression is involved.
      /// </summary>
      None = 0,
      
      /// <summary>
      /// Best speed, at the price of compression.
      /// </summary>
      Lowest = 1,

      /// <summary>
      /// The default level, compromise between size and speed.
      /// </summary>
      Normal = 6,
      
      /// <summary>
      /// Best compression, at the price of speed.
      /// </summary>
      Highest = 9
   }
}
