namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Specifies the response to a verification process on a file or a folder.
   /// </summary>
   public enum VerificationAction
   {
      /// <summary>
      /// Accepts the transfer.
      /// </summary>
      Accept = 0,
      
      /// <summary>
      /// Rejects the transfer.
      /// </summary>
      Reject = 1,
      
      /// <summary>
      /// Verifies the item again.
      /// </summary>
      VerifyAgain = 2
   }
}
