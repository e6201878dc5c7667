using System;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.Data.Legacy;

namespace WelmeVio.Data.Legacy.Ftp
{
	using Utils = WelmeVio.Data.Utils;
	/// <summary>Provides access to X.509 certificate stores, which contain certificates, revocation lists and certificate trust information.</summary>
	/// <remarks>Use this class to open a certificate store. You open a certificate store 
	/// to verify client or serve identity during private communication or open a 
	/// store to obtain a certificate when signing code.</remarks>
	public class CertificateStore
	{
		/// <summary>
		/// Every operation of this wrapper is delegated to this store.
		/// </summary>
		private Utils.Security.Certificates.CertificateStore m_innerStore = null;

		/// <summary>Creates a CertificateStore instance from a PFX file.</summary>
		public static CertificateStore CreateFromPfxFile(string filename, string password)
		{
			// The argument checks run before the try block, so these exceptions reach the caller
			// unwrapped.
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");
			if (password == null)
				throw new ArgumentNullException("password");

			// Any failure from the inner store surfaces as FtpSslException, with the original
			// exception as its inner exception.
			try
			{
				return CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(filename, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e); 
			}
		}
		/// <summary>Creates a CertificateStore instance from a PFX file.</summary>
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
				return CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(filename, password, exportable));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e); 
			}
		}
		/// <summary>Creates a CertificateStore instance from a raw byte array.</summary>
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
				return CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(fileData, password));
			}
			catch (Exception e)
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e); 
			}
		}
		/// <summary>Creates a CertificateStore instance from a raw byte array.</summary>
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
				return CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore.CreateFromPfxFile(fileData, password, exportable));
			}
			catch (Exception e) 
			{
				throw new FtpSslException("An error occurred while creating a certificate.", e); 
			}
		}
		/// <summary>Creates a CertificateStore instance from a CER file.</summary>
		public static CertificateStore CreateFromCerFile(string filename)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (filename.Length == 0)
				throw new ArgumentException("The filename cannot be empty.", "filename");

			try
			{
				return CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore.CreateFromCerFile(filename));
			}
			catch (Exception e) 
			{ 
				throw new FtpSslException("An error occurred while creating a certificate.", e); 
			}
		}

		/// <summary>
		/// A null inner store yields null rather than an exception, so callers of the factories
		/// must check for null.
		/// </summary>
		private static CertificateStore CreateFromMentalisStore(Utils.Security.Certificates.CertificateStore innerStore)
		{
			if (innerStore == null)
				return null;
			return new CertificateStore(innerStore);
		}

		/// <summary>Creates a new instance of the CertificateStore class.</summary>
		/// <param name="storeName">Name of the Certificate Store to open.</param>
		public CertificateStore(string storeName)
		{
			try
			{
				m_innerStore = new Utils.Security.Certificates.CertificateStore(storeName);
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
		}
		/// <summary>Creates a new instance of the CertificateStore class.</summary>
		/// <param name="location">A CertificateStoreLocation value, that indicates where the store is located.</param>
		/// <param name="storeName">Name of the Certificate Store to open.</param>
		public CertificateStore(CertificateStoreLocation location, string storeName)
		{
			try
			{
				// The cast maps the enum by numeric value. Both location enums must keep matching
				// values.
				m_innerStore = new Utils.Security.Certificates.CertificateStore((Utils.Security.Certificates.StoreLocation)location, storeName);
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
		}
		/// <summary>Creates a new instance of the CertificateStore class.</summary>
		public CertificateStore()
		{
			try
			{
				m_innerStore = new Utils.Security.Certificates.CertificateStore();
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
		}
		/// <summary>Creates a new instance of the CertificateStore class.</summary>
		private CertificateStore(Utils.Security.Certificates.CertificateStore innerStore)
		{
			// Instances always wrap a non-null store.
			if (innerStore == null)
				throw new ArgumentNullException("innerStore");
			m_innerStore = innerStore;
		}
		/// <summary>Gets all certificates contained in the current Certificate Store.</summary>
		/// <returns>List of Certificate objects.</returns>
		public Certificate[] GetCertificates()
		{
			try
			{
				Utils.Security.Certificates.Certificate[] l_certs = m_innerStore.EnumCertificates();
				// A null result from the inner store is reported as an empty array, never as null.
				int count = (l_certs == null) ? 0 : l_certs.Length;
				Certificate[] result = new Certificate[count];
				for (int i = 0; i < count; i++)
					result[i] = new Certificate(l_certs[i]);
				return result;
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}

		/// <summary>Gets all the certificates in the store that have certain key usages.</summary>
		/// <param name="keyUsages">Array of key usage strings for which to search.</param>
		/// <returns>An list of certificates in the store that have a subset of the 
		/// specified key usages. The list will be empty if no certificates with a subset 
		/// of the specified key usages exist in the store.</returns>
		public Certificate[] GetCertificatesByKeyUsage(string[] keyUsages)
		{
			try
			{
				Utils.Security.Certificates.Certificate[] l_certs = m_innerStore.EnumCertificates(keyUsages);
				int count = (l_certs == null) ? 0 : l_certs.Length;
				Certificate[] result = new Certificate[count];
				for (int i = 0; i < count; i++)
					result[i] = new Certificate(l_certs[i]);
				return result;
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}

		/// <summary>Gets a Certificate object identified by the certificate's SHA-1 hash.</summary>
		/// <param name="hash">Byte array that represents the SHA-1 hash, also known as the thumbprint.
		/// This hash can be obtained from the X509Certificate.GetCertHash or X509Certificate.GetCertHashString method.</param>
		/// <returns>Certificate object identified by the SHA-1 hash.</returns>
		public Certificate GetCertificateByHash(byte[] hash)
		{
			try
			{
				// Returns null when no certificate has this hash.
				Utils.Security.Certificates.Certificate l_cert = m_innerStore.FindCertificateByHash(hash);
				return ((l_cert == null)? null : new Certificate(l_cert));
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}

		/// <summary>Gets a Certificate object identified by the certificate's X509v3 subject key identifier.</summary>
		/// <param name="keyID">The X509v3 subject key identifier.</param>
		/// <returns>Certificate object identified by the subject key identifier.
		/// This Certificate object is contained in this store.</returns>
		public Certificate GetCertificateByKeyIdentifier(byte[] keyID)
		{
			try
			{
				// Returns null when no certificate has this key identifier.
				Utils.Security.Certificates.Certificate l_cert = m_innerStore.FindCertificateByKeyIdentifier(keyID);
				return ((l_cert == null) ? null : new Certificate(l_cert));
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}

		/// <summary>Gets a collection of Certificate objects identified by the specified certificate subject name.</summary>
		/// <param name="name">The subject name of the certificate to find.</param>
		/// <returns>A collection of Certificate objects identified by the certificate subject name.
		/// Any and all certificates for which subject name matches name will
		/// be returned.</returns>
		public Certificate[] GetCertificatesBySubjectName(string name)
		{
			try
			{
				// The first search has no start point. Each later call passes the previous match
				// to continue from it, and null ends the loop.
				Utils.Security.Certificates.Certificate l_cert = m_innerStore.FindCertificateBySubjectName(name);
				if(l_cert == null)
					return new Certificate[0];
				// Collects every match. An empty array is returned when there are none, never
				// null.
				System.Collections.ArrayList results = new System.Collections.ArrayList();
				while (l_cert != null)
				{
					results.Add(new Certificate(l_cert));
					l_cert = m_innerStore.FindCertificateBySubjectName(name, l_cert);
				}
				return (Certificate[])results.ToArray(typeof(Certificate));
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}

		/// <summary>Gets a collection of Certificate objects identified by the specified certificate subject.</summary>
		/// <param name="subject">The subject of the certificate to find.</param>
		/// <returns>A collection of Certificate objects identified by the certificate subject.
		/// Any and all certificates for which subject matches will
		/// be returned.</returns>
		public Certificate[] GetCertificatesBySubjectString(string subject)
		{
			try
			{
				// Same search pattern as the subject name lookup.
				Utils.Security.Certificates.Certificate l_cert = m_innerStore.FindCertificateBySubjectString(subject);
				if(l_cert == null)
					return new Certificate[0];
				System.Collections.ArrayList results = new System.Collections.ArrayList();
				while (l_cert != null)
				{
					results.Add(new Certificate(l_cert));
					l_cert = m_innerStore.FindCertificateBySubjectString(subject, l_cert);
				}
				return (Certificate[])results.ToArray(typeof(Certificate));
			}
			catch (Exception e) { throw new FtpSslException("An error occurred while retrieving certificates from the certificate store.", e); }
		}
	}

	/// <summary>Represents the name of a certificate store.</summary>
	/// <remarks>Mentalis.Security gives developers access to a number of certificate store names
	/// that contain collections of X509 certificates. The CertificateStoreName class
	/// is a wrapper class that is included for clarity. </remarks>
	public sealed class CertificateStoreName
	{
		/// <summary>
		/// Has a private constructor because the class only exposes static names.
		/// </summary>
		private CertificateStoreName() {}
		/// <summary>Gets the name of the Certification Authority store.</summary>
		public static string CAStore { get { return "CA"; } }

		/// <summary>Gets the name of the Personal certificate store.</summary>
		public static string MyStore { get { return "My"; } }
		/// <summary>Gets the name of the Root certificate store.</summary>
		public static string RootStore { get { return "Root"; } }
		/// <summary>Gets the name of the Trusted certificate store.</summary>
		public static string TrustStore { get { return "Trust"; } }
		/// <summary>Gets the name of the certificate store that is not trusted.</summary>
		public static string UntrustedStore { get { return "Disallowed"; } }
		/// <summary>Gets the name of the software publisher certificate store.</summary>
		public static string SoftwarePublisherStore { get { return "SPC"; } }
	}
}
