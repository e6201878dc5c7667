namespace WelmeVio.Data.Legacy.Tar
{
   /// <summary>
   /// Specifies the type of the item.
   /// </summary>
   public enum HeaderType : byte
   {
      /// <summary>
      /// The item is a normal file.
      /// </summary>
      File = ( byte ) '0',
      
      /// <summary>
      /// The item is a link to a file already archived.
      /// </summary>
      LinkFile = ( byte ) '1',
      
      /// <summary>
      /// The item is a symbolic link to a file already archived.
      /// </summary>
      SymbolicLink = ( byte ) '2',
      
      /// <summary>
      /// The item is a character special device.
      /// </summary>
      CharacterSpecialDevice = ( byte ) '3',
      
      /// <summary>
      /// The item is a block special device.
      /// </summary>
      BlockSpecialDevice = ( byte ) '4',
      
      /// <summary>
      /// The item is a directory.
      /// </summary>
      Directory = ( byte ) '5',
      
      /// <summary>
      /// The item is a FIFO special file.
      /// </summary>
      FIFOSpecialFile = ( byte ) '6',
      
      /// <summary>
      /// The item is a contiguous file.
      /// </summary>
      ContiguousFile = ( byte ) '7'
   }
}
