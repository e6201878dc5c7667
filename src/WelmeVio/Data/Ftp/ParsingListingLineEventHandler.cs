namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Represents a method handling a ParsingListingLine event.
   /// </summary>
   public delegate void ParsingListingLineEventHandler( object sender, ParsingListingLineEventArgs e );
}
