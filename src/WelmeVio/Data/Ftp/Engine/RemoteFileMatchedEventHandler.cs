namespace WelmeVio.Data.Ftp.Engine
{
   /// <summary>
   /// Internal delegate, visible only inside this assembly, unlike the public handler delegates.
   /// </summary>
   internal delegate void RemoteFileMatchedEventHandler( object sender, RemoteFileMatchedEventArgs e );
}
