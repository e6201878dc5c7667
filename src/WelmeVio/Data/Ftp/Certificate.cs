using System;
using WelmeVio.Data.Utils.Security.Certificates;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Specifies a public-key certificate based on the X.509 certificate format,
	/// which can be used for authentication or encryption.
	/// </summary>

	public class Certificate
	{
		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a PFX file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromPfxFile(string filename, string password)
		{
			// Each factory validates its arguments before the try block, so null or empty input
			// surfaces as ArgumentNullException or ArgumentException rather than being wrapped in
			// FtpSslException.
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
			if (password == null)
				throw new ArgumentNullException("password");

			// Any failure from the inner library, whether a missing file, a wrong password or
			// malformed data, is rethrown as FtpSslException with the original kept as the inner
			// exception.
			try
			{
				// If the inner factory returns null, CreateFromMentalisCertificate passes the null
				// through, so callers can receive null instead of an exception.
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPfxFile(filename, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a PFX file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <param name="exportable">Specifies whether the certificate can be exported</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		/// <remarks>
		/// Setting the <i>exportable</i> to <i>true</i> means that the certificate can be
		/// exported while still retaining the private key.
		/// </remarks>
		public static Certificate CreateFromPfxFile(string filename, string password, bool exportable)
		{
			// Same validation as the two-argument overload; only the exportable flag is forwarded
			// in addition.
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPfxFile(filename, password, exportable));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from an array of bytes.
		/// </summary>
		/// <param name="fileData">The binary data of the PFX file.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromPfxFile(byte[] fileData, string password)
		{
			// An empty array is rejected here, so the inner parser never sees zero-length input.
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The fileData cannot be empty.", "fileData");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPfxFile(fileData, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from an array of bytes.
		/// </summary>
		/// <param name="fileData">The binary data of the PFX file.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <param name="exportable">Specifies whether the certificate can be exported</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		/// <remarks>
		/// Setting the <i>exportable</i> to <i>true</i> means that the certificate can be
		/// exported while still retaining the private key.
		/// </remarks>
		public static Certificate CreateFromPfxFile(byte[] fileData, string password, bool exportable)
		{
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The fileData cannot be empty.", "fileData");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPfxFile(fileData, password, exportable));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a Base64-encoded string.
		/// </summary>
		/// <param name="certificate">The Base64-encoded certificate data.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromBase64String(string certificate)
		{
			// Only null and empty are checked here; whether the text is valid Base64 is left to
			// the inner parser, whose failure becomes FtpSslException.
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			if (certificate.Length == 0)
				throw new ArgumentException("The certificate cannot be empty.", "certificate");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromBase64String(certificate));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}


		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a CER file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromCerFile(string filename)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromCerFile(filename));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a .cer or .der file.
		/// </summary>
		/// <param name="fileData">The binary data of the .cer or .der file.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromCerFile(byte[] fileData)
		{
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The fileData cannot be empty.", "fileData");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromCerFile(fileData));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a region of bytes.
		/// </summary>
		/// <param name="fileData">The byte array that contains the certificate data.</param>
		/// <param name="offset">The start position within the array of the certificate data.</param>
		/// <param name="count">The length of the certificate data.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromCerFile(byte[] fileData, int offset, int count)
		{
			// offset and count are not range-checked here; an out-of-range region fails inside the
			// inner call and is wrapped as FtpSslException.
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The fileData cannot be empty.", "fileData");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromCerFile(fileData, offset, count));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from a PEM file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromPemFile(string filename)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPemFile(filename));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a public <see cref="Certificate"/> instance by reading from an array of bytes.
		/// </summary>
		/// <param name="fileData">The binary data of the PEM file.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromPemFile(byte[] fileData)
		{
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The fileData cannot be empty.", "fileData");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromPemFile(fileData));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Converts a <see cref="System.Security.Cryptography.X509Certificates.X509Certificate"/> instance to a <see cref="Certificate"/> instance.
		/// </summary>
		/// <param name="certificate">The <see cref="System.Security.Cryptography.X509Certificates.X509Certificate"/> instance to convert.</param>
		/// <returns>
		/// The <see cref="Certificate"/> instance.
		/// </returns>
		public static Certificate CreateFromX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate certificate)
		{
			// A null X509Certificate is rejected before any conversion is attempted.
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			try
			{
				return CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate.CreateFromX509Certificate(certificate));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Every instance wraps a non-null inner certificate, so the property getters can
		/// dereference m_certificate without a null check.
		/// </summary>
		internal Certificate(WelmeVio.Data.Utils.Security.Certificates.Certificate certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			m_certificate = certificate;
		}

		private WelmeVio.Data.Utils.Security.Certificates.Certificate m_certificate;

		/// <summary>
		/// Gets the creation date of the <see cref="Certificate"/>.
		/// </summary>
		public DateTime EffectiveDate
		{
			// Getters never throw: a failure in the inner certificate yields DateTime.MinValue, so
			// callers cannot tell an unreadable date from a genuine minimum.
			get
			{
				try
				{
					return m_certificate.GetEffectiveDate();
				}
				catch (Exception)
				{
					return DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// Gets the expiration date of the <see cref="Certificate"/>.
		/// </summary>
		public DateTime ExpirationDate
		{
			get
			{
				try
				{
					return m_certificate.GetExpirationDate();
				}
				catch (Exception)
				{
					return DateTime.MinValue;
				}
			}
		}

		/// <summary>
		/// Gets a <see cref="String"/> value that contains the name of the authority that issued the <see cref="Certificate"/>.
		/// </summary>
		public string IssuerName
		{
			// On failure this returns an empty string rather than throwing.
			get
			{
				try
				{
					return m_certificate.GetIssuerName();
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns 0 when the key usage cannot be read, which is indistinguishable from a
		/// certificate with no usage bits set.
		/// </summary>
		internal int KeyUsage
		{
			get
			{
				try
				{
					return m_certificate.GetIntendedKeyUsage();
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets a <see cref="String"/> that contains the common name of the certificate issuer.
		/// </summary>
		public string Name
		{
			get
			{
				try
				{
					return m_certificate.GetName();
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns a string representation of the <see cref="Certificate"/>.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Unlike the property getters, this has no try/catch, so an exception from the inner
			// certificate reaches the caller.
			return m_certificate.ToString(true);
		}

		internal WelmeVio.Data.Utils.Security.Certificates.Certificate InnerCertificate
		{
			get { return m_certificate; }
		}

		/// <summary>
		/// Turns a null inner certificate into a null result, because the constructor would
		/// otherwise throw ArgumentNullException.
		/// </summary>
		private static Certificate CreateFromMentalisCertificate(WelmeVio.Data.Utils.Security.Certificates.Certificate inner)
		{
			if (inner == null)
				return null;
			else
				return new Certificate(inner);
		}
	}
}
