namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Represents a method handling a CommandSent event.
   /// </summary>
   public delegate void CommandSentEventHandler( object sender, CommandSentEventArgs e );
}
