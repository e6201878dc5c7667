using System;
using WelmeVio.Data.Utils.Security.Certificates;
using System.Collections;

namespace WelmeVio.Data.Ftp
{
	/// <summary>
	/// Provides a mechanism to enumerate a certificate store.
	/// </summary>
	public class CertificateStore
	{
		/// <summary>
		/// Retrieves a <see cref="CertificateStore"/> instance by reading from a PFX file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <returns>
		/// The <see cref="CertificateStore"/> instance.
		/// </returns>
		public static CertificateStore CreateFromPfxFile(string filename, string password)
		{
			// The store factories follow the same pattern as Certificate: arguments are validated
			// outside the try block, and inner failures are wrapped in FtpSslException.
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(filename, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a <see cref="CertificateStore"/> instance by reading from a PFX file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <param name="exportable">Specifies whether the certificate can be exported</param>
		/// <returns>
		/// The <see cref="CertificateStore"/> instance.
		/// </returns>
		/// <remarks>
		/// Setting the <i>exportable</i> to <i>true</i> means that the certificate can be
		/// exported while still retaining the private key.
		/// </remarks>
		public static CertificateStore CreateFromPfxFile(string filename, string password, bool exportable)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(filename, password, exportable));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a <see cref="CertificateStore"/> instance by reading from an array of bytes.
		/// </summary>
		/// <param name="fileData">A byte array that represents the PFX file.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <returns>
		/// The <see cref="CertificateStore"/> instance.
		/// </returns>
		public static CertificateStore CreateFromPfxFile(byte[] fileData, string password)
		{
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The file data cannot be empty.", "fileData");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(fileData, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Retrieves a <see cref="CertificateStore"/> instance by reading from an array of bytes.
		/// </summary>
		/// <param name="fileData">A byte array that represents the PFX file.</param>
		/// <param name="password">Specifies the password used to decrypt the PFX file.</param>
		/// <param name="exportable">Specifies whether the certificate can be exported</param>
		/// <returns>
		/// The <see cref="CertificateStore"/> instance.
		/// </returns>
		/// <remarks>
		/// Setting the <i>exportable</i> to <i>true</i> means that the certificate can be
		/// exported while still retaining the private key.
		/// </remarks>
		public static CertificateStore CreateFromPfxFile(byte[] fileData, string password, bool exportable)
		{
			if (fileData == null)
				throw new ArgumentNullException("fileData");
			if (fileData.Length == 0)
				throw new ArgumentException("The file data cannot be empty.", "fileData");
			if (password == null)
				throw new ArgumentNullException("password");

			try
			{
				return CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(fileData, password, exportable));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}
		/// <summary>
		/// Retrieves a <see cref="CertificateStore"/> instance by reading from a CER file.
		/// </summary>
		/// <param name="filename">The name of the file on disk to load.</param>
		/// <returns>
		/// The <see cref="CertificateStore"/> instance.
		/// </returns>
		public static CertificateStore CreateFromCerFile(string filename)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
 
			try
			{
				return CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore.CreateFromCerFile(filename));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// A null inner store maps to a null result instead of reaching the private constructor,
		/// which would throw.
		/// </summary>
		private static CertificateStore CreateFromMentalisStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore innerStore)
		{
			if (innerStore == null)
				return null;
			else
				return new CertificateStore(innerStore);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificateStore"/> class from a <see cref="CertificateStoreName"/>.
		/// </summary>
		/// <param name="storeName">The name of a certificate store to open.</param>
		public CertificateStore(string storeName)
		{
			try
			{
				// storeName is not validated here; names such as those in CertificateStoreName are
				// passed through unchanged to the inner store.
				m_innerStore = new WelmeVio.Data.Utils.Security.Certificates.CertificateStore(storeName);
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificateStore"/> class from a <see cref="CertificateStoreLocation"/> and a
		/// <see cref="CertificateStoreName"/>.
		/// </summary>
		/// <param name="location">The location of the certificate store to open.</param>
		/// <param name="storeName">The name of a certificate store to open.</param>
		public CertificateStore(CertificateStoreLocation location, string storeName)
		{
			try
			{
				// This cast assumes CertificateStoreLocation and the inner StoreLocation share the
				// same underlying values.
				m_innerStore = new WelmeVio.Data.Utils.Security.Certificates.CertificateStore((WelmeVio.Data.Utils.Security.Certificates.StoreLocation)location, storeName);
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CertificateStore"/> class.
		/// </summary>
		public CertificateStore()
		{
			try
			{
				m_innerStore = new WelmeVio.Data.Utils.Security.Certificates.CertificateStore();
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e);
			}
		}

		private CertificateStore(WelmeVio.Data.Utils.Security.Certificates.CertificateStore innerStore)
		{
			if (innerStore == null)
				throw new ArgumentNullException("innerStore");

			m_innerStore = innerStore;
		}

		/// <summary>
		/// Gets an enumerator that represents all of the certificates in the <see cref="CertificateStore"/>.
		/// </summary>
		/// <returns>
		/// An array of <see cref="Certificate"/> objects.
		/// </returns>
		public Certificate[] GetCertificates()
		{
			try
			{
				// A null result from EnumCertificates is treated as an empty store, so this method
				// returns an empty array and never null.
				WelmeVio.Data.Utils.Security.Certificates.Certificate[] certs = m_innerStore.EnumCertificates();
				int count = certs != null ? certs.Length : 0;
				Certificate[] myCerts = new Certificate[count];

				for (int i = 0; i < count; i++)
					myCerts[i] = new Certificate(certs[i]);

				return myCerts;
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		/// <summary>
		/// Gets an enumerator that represents a subset of the certificates in the store containing all the specified key usage types specified.
		/// </summary>
		/// <param name="keyUsages">Specifies which certificates to enumerate.</param>
		/// <returns>An array of <see cref="Certificate"/> objects.</returns>
		/// <remarks>
		/// Pass an array with one or more OIDs representing the key usages of the certificates you want to obtain.
		/// </remarks>
		public Certificate[] GetCertificatesByKeyUsage(string[] keyUsages)
		{
			try
			{
				// keyUsages is passed through unchecked; null handling is left to the inner store.
				WelmeVio.Data.Utils.Security.Certificates.Certificate[] certs = m_innerStore.EnumCertificates(keyUsages);
				int count = certs != null ? certs.Length : 0;
				Certificate[] myCerts = new Certificate[count];

				for (int i = 0; i < count; i++)
					myCerts[i] = new Certificate(certs[i]);

				return myCerts;
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		/// <summary>
		/// Gets a <see cref="Certificate"/> by searching for the hash of a public key that exists in the certificate store.
		/// </summary>
		/// <param name="hash">The unique hash of the certificate to find.</param>
		/// <returns>The <see cref="Certificate"/> that contains the certificate to find.</returns>
		/// <remarks>
		/// <para>
		/// The <i>hash</i> array is the 160-bit Secure Hash Algorithm 1 (SHA-1) hash of the public key of the target certificate.
		/// </para>
		/// <para>
		/// This method will only find the first certificate that has the matching hash.
		/// </para>
		/// </remarks>
		public Certificate GetCertificateByHash(byte[] hash)
		{
			try
			{
				// Returns null when no certificate has the given hash, so only inner failures
				// become FtpSslException.
				WelmeVio.Data.Utils.Security.Certificates.Certificate cert = m_innerStore.FindCertificateByHash(hash);
				return cert == null ? null : new Certificate(cert);
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		/// <summary>
		/// Gets a <see cref="Certificate"/> by the key identifier of a public key stored in the certificate store
		/// </summary>
		/// <param name="keyID">The subject's 20 byte key identifier</param>
		/// <returns>The <see cref="Certificate"/> that contains the certificate to find.</returns>
		/// <remarks>
		/// This method will only find the first certificate whose public key matches the specified key identifier.
		/// </remarks>
		public Certificate GetCertificateByKeyIdentifier(byte[] keyID)
		{
			try
			{
				WelmeVio.Data.Utils.Security.Certificates.Certificate cert = m_innerStore.FindCertificateByKeyIdentifier(keyID);
				return cert == null ? null : new Certificate(cert);
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		/// <summary>
		/// Gets all certificates that have the given string in their subject. The algorithm is not case sensitive.
		/// </summary>
		/// <param name="name">The string to look for, can be the common name (CN) of the subject, or the email of hte subject, etc</param>
		/// <returns>Returns an empty array if no certificates could be found.</returns>
		public Certificate[] GetCertificatesBySubjectName(string name)
		{
			try
			{
				// The inner Find call is iterative: each call passes the previous match to resume
				// the search after it, and a null result ends the loop. An empty array is returned
				// when nothing matches.
				WelmeVio.Data.Utils.Security.Certificates.Certificate cert = m_innerStore.FindCertificateBySubjectName(name);
				if (cert == null)
					return new Certificate[0];

				ArrayList matches = new ArrayList();

				while (cert != null)
				{
					matches.Add(new Certificate(cert));
					// Passing cert continues the search after the current match. If the previous
					// certificate were omitted, the same first match would be found forever.
					cert = m_innerStore.FindCertificateBySubjectName(name, cert);
				}

				return (Certificate[])matches.ToArray(typeof(Certificate));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		/// <summary>
		/// Gets all certificates that have the given string in their subject. The algorithm is not case sensitive.
		/// </summary>
		/// <param name="subject">The string to look for, can be any part of the subject.</param>
		/// <returns>Returns an empty array if no certificates could be found.</returns>
		public Certificate[] GetCertificatesBySubjectString(string subject)
		{
			try
			{
				WelmeVio.Data.Utils.Security.Certificates.Certificate cert = m_innerStore.FindCertificateBySubjectString(subject);
				if (cert == null)
					return new Certificate[0];

				ArrayList matches = new ArrayList();

				while (cert != null)
				{
					matches.Add(new Certificate(cert));
					// Resumes the substring search after the current match until it returns null.
					cert = m_innerStore.FindCertificateBySubjectString(subject, cert);
				}

				return (Certificate[])matches.ToArray(typeof(Certificate));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e);
			}
		}

		private WelmeVio.Data.Utils.Security.Certificates.CertificateStore m_innerStore;
	}
}
