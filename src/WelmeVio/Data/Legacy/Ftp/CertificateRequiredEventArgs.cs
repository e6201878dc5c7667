using System;

namespace WelmeVio.Data.Legacy.Ftp
{
	/// <summary>Event arguments generated when a certificate is required to authenticate with an SSL server.</summary>
	public class CertificateRequiredEventArgs : EventArgs
	{
		private Certificate m_certificate;
		internal CertificateRequiredEventArgs(Certificate certificate) : base()
		{
			// May be null. A handler can leave it unset when it has no certificate to offer.
			m_certificate = certificate;
		}
		/// <summary>Gets or sets the certificate to send to the SSL server when the server requires client authentication.</summary>
		/// <remarks>Set the certificate to null if you don't know which certificate to send.</remarks>
		public Certificate Certificate { get { return m_certificate; } set { m_certificate = value; } }
	}
}
