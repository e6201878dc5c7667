namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Represents a method handling a ReplyReceived event.
   /// </summary>
   public delegate void ReplyReceivedEventHandler( object sender, ReplyReceivedEventArgs e );
}
