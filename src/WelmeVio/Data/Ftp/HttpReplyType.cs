namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Specifies the category of an HTTP reply.
   /// </summary>
   public enum HttpReplyType
   {
      /// <summary>
      /// Values 1 to 5 match the first digit of the HTTP status code.
      /// </summary>
      Unknown = 0,
      
      Informational = 1,
      
      Success = 2,
      
      Redirection = 3,
      
      ClientError = 4,
      
      ServerError = 5,
      
      Undefined = 6
   }
}
