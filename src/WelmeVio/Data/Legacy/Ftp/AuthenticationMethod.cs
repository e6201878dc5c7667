namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Specifies the authentication method.
   /// </summary>
   public enum AuthenticationMethod
   {
      /// <summary>
      /// No authentication method is used.
      /// </summary>
      None = 0,
      
      /// <summary>
      /// Ssl is 1. Renumbering changes the meaning of any integer cast to this enum.
      /// </summary>
      Ssl = 1,
      
      /// <summary>
      /// The connection is encrypted using the AUTH TLS protocol command. 
      /// </summary>
      Tls = 2,

      Clear = None
   }
}
