namespace WelmeVio.Data.Ftp.Engine
{
   /// <summary>
   /// Internal delegate, visible only inside this assembly, unlike the public handler delegates.
   /// </summary>
   internal delegate void ProgressionEventHandler( object sender, ProgressionEventArgs e );
}
