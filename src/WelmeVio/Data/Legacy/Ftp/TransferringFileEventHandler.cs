namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Represents a method handling a TransferringFile event.
   /// </summary>
   public delegate void TransferringFileEventHandler( object sender, TransferringFileEventArgs e );
}
