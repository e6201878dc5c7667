using System;

namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Specifies the scope to apply to a filter.
   /// </summary>
   [Flags]
   public enum FilterScope
   {
      /// <summary>
      /// The filter applies to files.
      /// </summary>
      File = 1,
      
      /// <summary>
      /// The filter applies to folders.
      /// </summary>
      Folder = 2,
      
      /// <summary>
      /// The filter applies to both files and folders.
      /// </summary>
      All = File | Folder,
      
      /// <summary>
      /// The filter applies everywhere.
      /// </summary>
      Recurse = 4
   }
}
