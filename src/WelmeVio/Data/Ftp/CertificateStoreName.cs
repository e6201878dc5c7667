namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Specifies the name of the certificate store opened by <see cref="CertificateStore"/>.
	/// </summary>
	public sealed class CertificateStoreName
	{
		/// <summary>
		/// The class holds only static name constants, so construction is blocked.
		/// </summary>
		private CertificateStoreName()
		{
			// cannot create an instance
		}

		/// <summary>
		/// Certificate Authority certificates.
		/// </summary>
		public static string CAStore
		{
			get { return "CA"; }
		}

		/// <summary>
		/// Certificates with associated private keys.
		/// </summary>
		public static string MyStore
		{
			get { return "My"; }
		}

		/// <summary>
		/// Self-signed root certificates of trusted certificate authorities.
		/// </summary>
		public static string RootStore
		{
			get { return "Root"; }
		}

		/// <summary>
		/// Certificates in the Trust list.
		/// </summary>
		public static string TrustStore
		{
			get { return "Trust"; }
		}

		/// <summary>
		/// Certificates that cannot be trusted.
		/// </summary>
		public static string UntrustedStore
		{
			// The public name says Untrusted, but the store it opens is named "Disallowed".
			get { return "Disallowed"; }
		}

		/// <summary>
		/// Software publisher certificates
		/// </summary>
		public static string SoftwarePublisherStore
		{
			get { return "SPC"; }
		}
	}
}
