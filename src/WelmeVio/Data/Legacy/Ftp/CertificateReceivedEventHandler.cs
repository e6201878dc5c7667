namespace WelmeVio.Data.Legacy.Ftp
{
   /// <summary>
   /// Represents a method handling a CertificateReceived event.
   /// </summary>
   public delegate void CertificateReceivedEventHandler( object sender, CertificateReceivedEventArgs e );
}
