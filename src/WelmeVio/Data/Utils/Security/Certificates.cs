using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace WelmeVio.Data.Utils.Security
{
	/// <summary>
	/// A certificate or a certificate store could not be read or opened.
	/// </summary>
	public class SecurityException : Exception
	{
		public SecurityException(string message)
			: base(message)
		{
		}

		public SecurityException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}

namespace WelmeVio.Data.Utils.Security.Certificates
{
	/// <summary>
	/// Where a certificate store lives.
	/// </summary>
	public enum StoreLocation
	{
		Unknown = 0,
		CurrentUser = 1,
		LocalMachine = 2
	}

	/// <summary>
	/// The checks a certificate chain verification may skip (the Windows chain policy flags).
	/// </summary>
	[Flags]
	public enum VerificationFlags
	{
		None = 0,
		IgnoreTimeNotValid = 0x1,
		IgnoreCtlTimeNotValid = 0x2,
		IgnoreTimeNotNested = 0x4,
		IgnoreInvalidBasicConstraints = 0x8,
		AllowUnknownCA = 0x10,
		IgnoreWrongUsage = 0x20,
		IgnoreInvalidName = 0x40,
		IgnoreInvalidPolicy = 0x80,
		IgnoreEndRevUnknown = 0x100,
		IgnoreCtlSignerRevUnknown = 0x200,
		IgnoreCARevUnknown = 0x400,
		IgnoreRootRevUnknown = 0x800,
		AllRevUnknown = 0xF00,
		IgnoreAll = 0xFFF
	}

	/// <summary>
	/// The result of a certificate chain verification.
	/// </summary>
	public enum CertificateStatus
	{
		ValidCertificate = 0,
		Expired,
		InvalidName,
		UntrustedRoot,
		InvalidChain,
		Revoked,
		OtherError
	}

	/// <summary>
	/// The side whose certificate is verified.
	/// </summary>
	public enum AuthType
	{
		Client = 1,
		Server = 2
	}

	/// <summary>
	/// A certificate, over the framework's X509Certificate2.
	/// </summary>
	public class Certificate
	{
		private X509Certificate2 m_certificate;

		public Certificate(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			m_certificate = certificate;
		}

		internal X509Certificate2 X509
		{
			get { return m_certificate; }
		}

		public static Certificate CreateFromPfxFile(string file, string password)
		{
			return CreateFromPfxFile(file, password, false);
		}

		public static Certificate CreateFromPfxFile(string file, string password, bool exportable)
		{
			return CreateFromPfxFile(ReadFile(file), password, exportable);
		}

		public static Certificate CreateFromPfxFile(byte[] file, string password)
		{
			return CreateFromPfxFile(file, password, false);
		}

		public static Certificate CreateFromPfxFile(byte[] file, string password, bool exportable)
		{
			X509Certificate2Collection collection = ImportPfx(file, password, exportable);
			foreach (X509Certificate2 certificate in collection)
			{
				if (certificate.HasPrivateKey)
					return new Certificate(certificate);
			}

			if (collection.Count == 0)
				throw new SecurityException("The PFX file holds no certificate.");

			return new Certificate(collection[0]);
		}

		public static Certificate CreateFromCerFile(string file)
		{
			return CreateFromCerFile(ReadFile(file));
		}

		public static Certificate CreateFromCerFile(byte[] file)
		{
			return CreateFromCerFile(file, 0, file.Length);
		}

		public static Certificate CreateFromCerFile(byte[] file, int offset, int size)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			byte[] data = new byte[size];
			Array.Copy(file, offset, data, 0, size);
			return Create(data);
		}

		public static Certificate CreateFromPemFile(string file)
		{
			return CreateFromPemFile(ReadFile(file));
		}

		/// <summary>
		/// Reads the first "BEGIN CERTIFICATE" block of a PEM file.
		/// </summary>
		public static Certificate CreateFromPemFile(byte[] file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			string text = Encoding.ASCII.GetString(file);
			const string begin = "-----BEGIN CERTIFICATE-----";
			const string end = "-----END CERTIFICATE-----";
			int start = text.IndexOf(begin, StringComparison.Ordinal);
			int stop = start < 0 ? -1 : text.IndexOf(end, start, StringComparison.Ordinal);
			if (start < 0 || stop < 0)
				throw new SecurityException("The PEM file holds no certificate.");

			return CreateFromBase64String(text.Substring(start + begin.Length, stop - start - begin.Length));
		}

		public static Certificate CreateFromBase64String(string rawString)
		{
			if (rawString == null)
				throw new ArgumentNullException("rawString");

			try
			{
				return Create(System.Convert.FromBase64String(rawString.Trim()));
			}
			catch (FormatException e)
			{
				throw new SecurityException("The certificate is not valid Base64.", e);
			}
		}

		public static Certificate CreateFromX509Certificate(X509Certificate certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			return new Certificate(new X509Certificate2(certificate));
		}

		private static Certificate Create(byte[] data)
		{
			try
			{
				return new Certificate(new X509Certificate2(data));
			}
			catch (CryptographicException e)
			{
				throw new SecurityException("The certificate could not be read.", e);
			}
		}

		internal static X509Certificate2Collection ImportPfx(byte[] file, string password, bool exportable)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			try
			{
				X509Certificate2Collection collection = new X509Certificate2Collection();
				collection.Import(file, password, exportable ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet);
				return collection;
			}
			catch (CryptographicException e)
			{
				throw new SecurityException("The PFX file could not be read.", e);
			}
		}

		internal static byte[] ReadFile(string file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			try
			{
				return File.ReadAllBytes(file);
			}
			catch (IOException e)
			{
				throw new SecurityException("The certificate file could not be read.", e);
			}
		}

		public DateTime GetEffectiveDate()
		{
			return m_certificate.NotBefore;
		}

		public DateTime GetExpirationDate()
		{
			return m_certificate.NotAfter;
		}

		public string GetName()
		{
			return m_certificate.Subject;
		}

		public string GetIssuerName()
		{
			return m_certificate.Issuer;
		}

		/// <summary>
		/// The key usage bits of the certificate (digital signature, key encipherment...), 0
		/// when it states none.
		/// </summary>
		public int GetIntendedKeyUsage()
		{
			foreach (X509Extension extension in m_certificate.Extensions)
			{
				X509KeyUsageExtension keyUsage = extension as X509KeyUsageExtension;
				if (keyUsage != null)
					return (int)keyUsage.KeyUsages;
			}

			return 0;
		}

		/// <summary>
		/// The object identifiers of the enhanced key usages the certificate is meant for.
		/// </summary>
		public string[] GetEnhancedKeyUsage()
		{
			ArrayList usages = new ArrayList();
			foreach (X509Extension extension in m_certificate.Extensions)
			{
				X509EnhancedKeyUsageExtension keyUsage = extension as X509EnhancedKeyUsageExtension;
				if (keyUsage == null)
					continue;

				foreach (Oid oid in keyUsage.EnhancedKeyUsages)
					usages.Add(oid.Value);
			}

			return (string[])usages.ToArray(typeof(string));
		}

		public byte[] GetCertHash()
		{
			return m_certificate.GetCertHash();
		}

		/// <summary>
		/// The subject key identifier, or null when the certificate has none.
		/// </summary>
		public byte[] GetKeyIdentifier()
		{
			foreach (X509Extension extension in m_certificate.Extensions)
			{
				X509SubjectKeyIdentifierExtension identifier = extension as X509SubjectKeyIdentifierExtension;
				if (identifier != null)
					return HexToBytes(identifier.SubjectKeyIdentifier);
			}

			return null;
		}

		private static byte[] HexToBytes(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);

			return bytes;
		}

		public override bool Equals(object obj)
		{
			Certificate other = obj as Certificate;
			return other != null && m_certificate.Equals(other.m_certificate);
		}

		public override int GetHashCode()
		{
			return m_certificate.GetHashCode();
		}

		public override string ToString()
		{
			return m_certificate.ToString();
		}

		/// <summary>
		/// The certificate as text; verbose adds its extensions and key.
		/// </summary>
		public string ToString(bool verbose)
		{
			return m_certificate.ToString(verbose);
		}
	}

	/// <summary>
	/// A store of certificates: a system store (over X509Store) or the certificates of a file.
	/// </summary>
	public class CertificateStore
	{
		private X509Certificate2Collection m_certificates;

		/// <summary>
		/// An empty store held in memory.
		/// </summary>
		public CertificateStore()
		{
			m_certificates = new X509Certificate2Collection();
		}

		public CertificateStore(string storeName)
			: this(StoreLocation.CurrentUser, storeName)
		{
		}

		public CertificateStore(StoreLocation location, string storeName)
		{
			if (storeName == null)
				throw new ArgumentNullException("storeName");

			try
			{
				X509Store store = new X509Store(storeName, location == StoreLocation.LocalMachine ? System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine : System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				try
				{
					m_certificates = new X509Certificate2Collection(store.Certificates);
				}
				finally
				{
					store.Close();
				}
			}
			catch (CryptographicException e)
			{
				throw new SecurityException("The certificate store could not be opened.", e);
			}
		}

		private CertificateStore(X509Certificate2Collection certificates)
		{
			m_certificates = certificates;
		}

		public static CertificateStore CreateFromPfxFile(string file, string password)
		{
			return CreateFromPfxFile(file, password, false);
		}

		public static CertificateStore CreateFromPfxFile(string file, string password, bool exportable)
		{
			return CreateFromPfxFile(Certificate.ReadFile(file), password, exportable);
		}

		public static CertificateStore CreateFromPfxFile(byte[] file, string password)
		{
			return CreateFromPfxFile(file, password, false);
		}

		public static CertificateStore CreateFromPfxFile(byte[] file, string password, bool exportable)
		{
			return new CertificateStore(Certificate.ImportPfx(file, password, exportable));
		}

		public static CertificateStore CreateFromCerFile(string file)
		{
			X509Certificate2Collection collection = new X509Certificate2Collection();
			collection.Add(Certificate.CreateFromCerFile(file).X509);
			return new CertificateStore(collection);
		}

		public Certificate[] EnumCertificates()
		{
			return EnumCertificates(null);
		}

		/// <summary>
		/// The certificates meant for all the given key usages (object identifiers); every one
		/// when keyUsages is null or empty.
		/// </summary>
		public Certificate[] EnumCertificates(string[] keyUsages)
		{
			ArrayList result = new ArrayList();
			foreach (X509Certificate2 x509 in m_certificates)
			{
				Certificate certificate = new Certificate(x509);
				if (keyUsages == null || keyUsages.Length == 0 || Array.TrueForAll(keyUsages, u => Array.IndexOf(certificate.GetEnhancedKeyUsage(), u) >= 0))
					result.Add(certificate);
			}

			return (Certificate[])result.ToArray(typeof(Certificate));
		}

		public Certificate FindCertificateByHash(byte[] hash)
		{
			if (hash == null)
				throw new ArgumentNullException("hash");

			foreach (X509Certificate2 x509 in m_certificates)
			{
				if (SameBytes(x509.GetCertHash(), hash))
					return new Certificate(x509);
			}

			return null;
		}

		public Certificate FindCertificateByKeyIdentifier(byte[] keyID)
		{
			if (keyID == null)
				throw new ArgumentNullException("keyID");

			foreach (X509Certificate2 x509 in m_certificates)
			{
				Certificate certificate = new Certificate(x509);
				if (SameBytes(certificate.GetKeyIdentifier(), keyID))
					return certificate;
			}

			return null;
		}

		public Certificate FindCertificateBySubjectName(string name)
		{
			return FindCertificateBySubjectName(name, null);
		}

		/// <summary>
		/// The next certificate after previous whose subject's common name is name.
		/// </summary>
		public Certificate FindCertificateBySubjectName(string name, Certificate previous)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			return FindAfter(previous, x509 => string.Equals(x509.GetNameInfo(X509NameType.SimpleName, false), name, StringComparison.OrdinalIgnoreCase));
		}

		public Certificate FindCertificateBySubjectString(string subject)
		{
			return FindCertificateBySubjectString(subject, null);
		}

		/// <summary>
		/// The next certificate after previous whose subject holds the text.
		/// </summary>
		public Certificate FindCertificateBySubjectString(string subject, Certificate previous)
		{
			if (subject == null)
				throw new ArgumentNullException("subject");

			return FindAfter(previous, x509 => x509.Subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		private Certificate FindAfter(Certificate previous, Predicate<X509Certificate2> match)
		{
			bool started = previous == null;
			foreach (X509Certificate2 x509 in m_certificates)
			{
				if (!started)
				{
					started = x509.Equals(previous.X509);
					continue;
				}

				if (match(x509))
					return new Certificate(x509);
			}

			return null;
		}

		private static bool SameBytes(byte[] a, byte[] b)
		{
			if (a == null || b == null || a.Length != b.Length)
				return false;

			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}

			return true;
		}
	}

	/// <summary>
	/// The chain of a certificate received from a server, verified by the framework's X509Chain.
	/// </summary>
	public class CertificateChain
	{
		private X509Certificate2 m_certificate;
		private X509Chain m_chain;
		private System.Net.Security.SslPolicyErrors m_errors;

		internal CertificateChain(X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
		{
			m_certificate = certificate;
			m_chain = chain;
			m_errors = errors;
		}

		/// <summary>
		/// Checks the chain for that server name, skipping the checks the flags name.
		/// </summary>
		public CertificateStatus VerifyChain(string server, AuthType type, VerificationFlags flags)
		{
			if ((flags & VerificationFlags.IgnoreInvalidName) == 0 && (m_errors & System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
				return CertificateStatus.InvalidName;

			if ((flags & (VerificationFlags.IgnoreTimeNotValid | VerificationFlags.IgnoreCtlTimeNotValid)) == 0)
			{
				if (DateTime.Now < m_certificate.NotBefore || DateTime.Now > m_certificate.NotAfter)
					return CertificateStatus.Expired;
			}

			if ((m_errors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0 && m_chain != null)
			{
				foreach (X509ChainStatus status in m_chain.ChainStatus)
				{
					switch (status.Status)
					{
						case X509ChainStatusFlags.NoError:
							break;
						case X509ChainStatusFlags.NotTimeValid:
						case X509ChainStatusFlags.NotTimeNested:
							if ((flags & (VerificationFlags.IgnoreTimeNotValid | VerificationFlags.IgnoreTimeNotNested)) == 0)
								return CertificateStatus.Expired;
							break;
						case X509ChainStatusFlags.UntrustedRoot:
						case X509ChainStatusFlags.PartialChain:
							if ((flags & VerificationFlags.AllowUnknownCA) == 0)
								return CertificateStatus.UntrustedRoot;
							break;
						case X509ChainStatusFlags.Revoked:
							return CertificateStatus.Revoked;
						case X509ChainStatusFlags.RevocationStatusUnknown:
						case X509ChainStatusFlags.OfflineRevocation:
							if ((flags & VerificationFlags.AllRevUnknown) == 0)
								return CertificateStatus.Revoked;
							break;
						case X509ChainStatusFlags.NotValidForUsage:
							if ((flags & VerificationFlags.IgnoreWrongUsage) == 0)
								return CertificateStatus.InvalidChain;
							break;
						default:
							if ((flags & VerificationFlags.IgnoreInvalidBasicConstraints) == 0)
								return CertificateStatus.InvalidChain;
							break;
					}
				}
			}

			return CertificateStatus.ValidCertificate;
		}
	}

	/// <summary>
	/// The names of the certificate authorities a server accepts client certificates from.
	/// </summary>
	public class DistinguishedNameList : ArrayList
	{
	}
}
