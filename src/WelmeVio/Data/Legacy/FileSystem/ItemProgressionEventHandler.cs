namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Represents a method handling a ItemProgression event.
   /// </summary>
   public delegate void ItemProgressionEventHandler( object sender, ItemProgressionEventArgs e );
}
