namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Specifies the type of an FTP reply.
   /// </summary>
   public enum FtpReplyType
   {
      /// <summary>
      /// The FTP reply is incomplete.
      /// </summary>
      Incomplete = 0,
      
      /// <summary>
      /// The requested action is initiated but will not perform until after the user
      /// has received a confirmation message. Another reply is expected before a new
      /// command can be issued.
      /// </summary>
      PositivePreliminary = 1,
      
      /// <summary>
      /// The requested action completed successfully. A new command can be sent.
      /// </summary>
      PositiveCompletion = 2,
      
      /// <summary>
      /// The requested action will be performed, but more information is required. Another
      /// reply is expected before proceeding.
      /// </summary>
      PositiveIntermediate = 3,
      
      /// <summary>
      /// The requested action is not taken. However, the error condition is transient and you should try
      /// the action at another time.
      /// </summary>
      TransientNegativeCompletion = 4,
      
      /// <summary>
      /// The requested action is not taken. The user should not repeat this command.
      /// </summary>
      PermanentNegativeCompletion = 5,
      
      /// <summary>
      /// The FTP reply is invalid.
      /// </summary>
      Invalid = 6,

      AwaitReply = 7
   }
}
