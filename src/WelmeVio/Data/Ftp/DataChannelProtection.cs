namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Specifies the protection of the data channel.
   /// </summary>
   public enum DataChannelProtection
   {
      /// <summary>
      /// No protection is used.
      /// </summary>
      Clear = 0,
      
      /// <summary>
      /// Data integrity protection is used.
      /// </summary>
      Integrity = 1,
      
      /// <summary>
      /// Data confidentiality protection is used.
      /// </summary>
      Confidential = 2,
      
      /// <summary>
      /// Confidentiality and data integrity protection are used.
      /// </summary>
      Private = 3
   }
}
