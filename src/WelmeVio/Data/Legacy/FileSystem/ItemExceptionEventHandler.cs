namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Represents a method handling a ItemException event.
   /// </summary>
   public delegate void ItemExceptionEventHandler( object sender, ItemExceptionEventArgs e );
}
