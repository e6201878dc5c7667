namespace WelmeVio.Data.Ftp
{
   /// <summary>
   /// Represents a method handling a CertificateRequired event.
   /// </summary>
   public delegate void CertificateRequiredEventHandler( object sender, CertificateRequiredEventArgs e );
}
