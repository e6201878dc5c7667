namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Represents a method handling a ByteProgression event.
   /// </summary>
   public delegate void ByteProgressionEventHandler( object sender, ByteProgressionEventArgs e );
}
