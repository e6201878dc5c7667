namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Specifies whether or not a file or a folder passed the filter.
   /// </summary>
   public enum FilterResult
   {
      /// <summary>
      /// The item did not pass the filter.
      /// </summary>
      Reject = 0,
      
      /// <summary>
      /// The item passed the filter.
      /// </summary>
      Accept = 1,
      
      /// <summary>
      /// The filter cannot be applied to the item.
      /// </summary>
      NotApplicable = 2
   }
}
