using System;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Event data that lets a handler supply a client certificate. The initial value may be null,
	/// and the setter accepts null.
	/// </summary>
	public class CertificateRequiredEventArgs : EventArgs
	{
		internal CertificateRequiredEventArgs(Certificate certificate)
		{
			m_certificate = certificate;
		}

		private Certificate m_certificate;

		/// <summary>
		/// Gets or sets a <see cref="Certificate"/> object that represents the client certificate when the client is
		/// authenticating itself to a server.
		/// </summary>
		public Certificate Certificate
		{
			get { return m_certificate; }
			set { m_certificate = value; }
		}
	}
}
