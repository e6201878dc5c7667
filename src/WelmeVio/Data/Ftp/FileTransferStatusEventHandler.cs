namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Represents a method handling a FileTransferStatus event.
   /// </summary>
   public delegate void FileTransferStatusEventHandler( object sender, FileTransferStatusEventArgs e );
}
