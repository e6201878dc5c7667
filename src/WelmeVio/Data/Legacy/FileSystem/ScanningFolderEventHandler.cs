namespace WelmeVio.Data.Legacy.FileSystem
{
   /// <summary>
   /// Represents a method handling a ScanningFolder event.
   /// </summary>
   public delegate void ScanningFolderEventHandler( object sender, ScanningFolderEventArgs e );
}
