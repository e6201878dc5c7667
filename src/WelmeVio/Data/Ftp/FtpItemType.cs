namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Specifies the type of an item.
   /// </summary>
   public enum FtpItemType
   {
      /// <summary>
      /// The item's type is unknown.
      /// </summary>
      Unknown = 0,
      
      /// <summary>
      /// The item is a file.
      /// </summary>
      File = 1,
      
      /// <summary>
      /// The item is a folder.
      /// </summary>
      Folder = 2,
      
      /// <summary>
      /// The item is a link to a file or to a folder.
      /// </summary>
      Link = 3
   }
}
