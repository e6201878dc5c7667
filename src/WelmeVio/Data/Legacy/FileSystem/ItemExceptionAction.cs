namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Specifies the response to an exception arising when performing an operation on a file or a folder.
   /// </summary>
   public enum ItemExceptionAction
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
