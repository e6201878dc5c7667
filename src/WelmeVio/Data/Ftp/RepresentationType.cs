namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Specifies the representation type of a transfer.
   /// </summary>
   public enum RepresentationType
   {
      /// <summary>
      /// ASCII text is transferred. Line breaks in the text might be transformed into a 
      /// platform-specific equivalent, if the
      /// FTP server supports this.
      /// </summary>
      Ascii = 0,
      
      /// <summary>
      /// The file is transferred without transformation. Necessary for transferring
      /// files such as images or any other file format.
      /// </summary>
      Binary = 1
   }
}
