namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Specifies the response to an error arising when performing a multiple file transfer.
   /// </summary>
   public enum MultipleFileTransferErrorAction
   {
      /// <summary>
      /// Cancels the pending operation and rolls back to it.
      /// </summary>
      Abort = 0,
      
      /// <summary>
      /// Retries performing the pending operation.
      /// </summary>
      Retry = 1,
      
      /// <summary>
      /// Continues with the next operation.
      /// </summary>
      Ignore = 2
   }
}
