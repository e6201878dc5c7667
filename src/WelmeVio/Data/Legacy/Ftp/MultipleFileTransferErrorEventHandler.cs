namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Represents a method handling a MultipleFileTransferError event.
   /// </summary>
   public delegate void MultipleFileTransferErrorEventHandler( object sender, MultipleFileTransferErrorEventArgs e );
}
