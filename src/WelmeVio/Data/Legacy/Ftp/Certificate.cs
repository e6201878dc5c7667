/*
 * Wraps a certificate object from the Utils security library behind FTP-facing factory methods and
 * read-only properties. Each static factory checks its arguments, hands parsing to the matching
 * inner factory, and passes the result through CreateFromMentalisCertificate, which returns null
 * when the inner factory returns null. Any exception raised inside a factory's try block is
 * rethrown as FtpSslException with the original as its inner exception, so load failures surface
 * as one exception type. After construction the wrapper keeps the same inner object; the property
 * getters turn inner failures into default values, while ToString lets them propagate.
 */
using System;
using System.Linq;

namespace WelmeVio.Data.Legacy.Ftp
{
    using Utils = WelmeVio.Data.Utils;
    /// <summary>Represents an X.509 certificate.</summary>
    public class Certificate
    {
        /// <summary>Creates a Certificate instance from a PFX file.</summary>
        public static Certificate CreateFromPfxFile(string filename, string password)
        {
            // These checks sit before the try block, so ArgumentNullException and
            // ArgumentException reach the caller as they are and are not wrapped in
            // FtpSslException; an empty password passes, and only a null one is rejected.
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (filename.Length == 0)
                throw new ArgumentException("The filename cannot be empty.", "filename");
            if (password == null)
                throw new ArgumentNullException("password");

            // The catch wraps every exception from the inner factory, including argument errors it
            // raises itself, so callers cannot tell a bad file from a wrong password by exception
            // type alone; they have to inspect InnerException.
            try
            {
                // If the inner factory returns null, the caller receives null rather than an
                // exception, so the result must be checked before use.
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPfxFile(filename, password));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a PFX file.</summary>
        public static Certificate CreateFromPfxFile(string filename, string password, bool exportable)
        {
            // Same checks as the two-argument overload; they are repeated here because this
            // overload does not delegate to it.
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (filename.Length == 0)
                throw new ArgumentException("The filename cannot be empty.", "filename");
            if (password == null)
                throw new ArgumentNullException("password");

            try
            {
                // The exportable flag is passed to the inner overload unchanged; it is not
                // interpreted anywhere in this class.
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPfxFile(filename, password, exportable));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a raw byte array of a PFX file.</summary>
        public static Certificate CreateFromPfxFile(byte[] fileData, string password)
        {
            // The byte-array overloads reject a null array and a zero-length array before parsing,
            // so an empty buffer fails with ArgumentException and not FtpSslException.
            if (fileData == null)
                throw new ArgumentNullException("fileData");
            if (fileData.Length == 0)
                throw new ArgumentException("The fileData cannot be empty.", "fileData");
            if (password == null)
                throw new ArgumentNullException("password");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPfxFile(fileData, password));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a raw byte array of a PFX file.</summary>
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
                // Apart from the exportable flag, this path is identical to the other byte-array
                // PFX overload, including the wrapping of failures.
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPfxFile(fileData, password, exportable));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a Base64 string.</summary>
        public static Certificate CreateFromBase64String(string certificate)
        {
            // Only null and empty strings are rejected here; a non-empty string that is not valid
            // Base64 fails inside the inner factory and arrives as FtpSslException.
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            if (certificate.Length == 0)
                throw new ArgumentException("The certificate cannot be empty.", "certificate");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromBase64String(certificate));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a CER file.</summary>
        public static Certificate CreateFromCerFile(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (filename.Length == 0)
                throw new ArgumentException("The filename cannot be empty.", "filename");

            try
            {
                // A missing or unreadable file is not detected up front; the resulting error comes
                // from the inner factory and is wrapped.
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromCerFile(filename));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a raw byte array.</summary>
        public static Certificate CreateFromCerFile(byte[] fileData)
        {
            if (fileData == null)
                throw new ArgumentNullException("fileData");
            if (fileData.Length == 0)
                throw new ArgumentException("The fileData cannot be empty.", "fileData");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromCerFile(fileData));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a raw byte array.</summary>
        public static Certificate CreateFromCerFile(byte[] fileData, int offset, int count)
        {
            // Only the whole array is checked: offset and count are not validated here, so
            // out-of-range values, or a count of 0 on a non-empty array, go to the inner factory
            // and any exception it throws is wrapped in FtpSslException.
            if (fileData == null)
                throw new ArgumentNullException("fileData");
            if (fileData.Length == 0)
                throw new ArgumentException("The fileData cannot be empty.", "fileData");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromCerFile(fileData, offset, count));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from a PEM file.</summary>
        public static Certificate CreateFromPemFile(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");
            if (filename.Length == 0)
                throw new ArgumentException("The filename cannot be empty.", "filename");

            try
            {
                // PEM parsing follows the same pattern as the CER path: the filename is checked
                // here, and the content is checked only by the inner factory.
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPemFile(filename));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from raw byte array.</summary>
        public static Certificate CreateFromPemFile(byte[] fileData)
        {
            if (fileData == null)
                throw new ArgumentNullException("fileData");
            if (fileData.Length == 0)
                throw new ArgumentException("The fileData cannot be empty.", "fileData");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromPemFile(fileData));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }
        /// <summary>Creates a Certificate instance from an X509Certificate object.</summary>
        public static Certificate CreateFromX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            // The platform X509Certificate is converted by the inner library; this wrapper never
            // holds the platform object itself.
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            try
            {
                return CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate.CreateFromX509Certificate(certificate));
            }
            catch (Exception e) { throw new FtpSslException("An error occurred while creating a certificate.", e); }
        }

        /// <summary>
        /// Every factory funnels through here; because null is handled before the constructor is
        /// called, the constructor's ArgumentNullException cannot be triggered from a factory.
        /// </summary>
        private static Certificate CreateFromMentalisCertificate(Utils.Security.Certificates.Certificate inner)
        {
            if (inner == null)
                return null;
            return new Certificate(inner);
        }

        /// <summary>
        /// The only instance state. It is assigned only in the constructor, so for every instance
        /// built through the constructor it is non-null, and the getters below depend on that.
        /// </summary>
        Utils.Security.Certificates.Certificate m_certificate = null;

        /// <summary>Creates a new instance of the Certificate class.</summary>
        /// <remarks>Don't create an instance of the Certificate class in your source code.
        /// Instead you can load a certificate using the static CreateFromXX methods of this class,
        /// which load certificates from files, strings and byte arrays.</remarks>
        internal Certificate(Utils.Security.Certificates.Certificate certificate)
        {
            // Rejecting null here is what keeps m_certificate non-null; the getters and ToString
            // dereference it without checking.
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            m_certificate = certificate;
        }

        /// <summary>Gets the date on which the certificate becomes valid.</summary>
        public DateTime EffectiveDate
        {
            get
            {
                try
                {
                    // Any failure reading the date becomes DateTime.MinValue, so callers should
                    // treat MinValue as "unavailable" and not as a real start date.
                    return m_certificate.GetEffectiveDate();
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>Gets the date after which the certificate expires.</summary>
        public DateTime ExpirationDate
        {
            get
            {
                try
                {
                    // On failure this also returns DateTime.MinValue, a date that is already in
                    // the past, so a naive "expired?" check on an unreadable certificate reports
                    // it as expired.
                    return m_certificate.GetExpirationDate();
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>Gets name of the certificate authority that issued the X.509v3 certificate.</summary>
        public string IssuerName
        {
            get
            {
                try
                {
                    // A read failure yields String.Empty, which cannot be told apart from a
                    // certificate whose issuer name really is empty.
                    return m_certificate.GetIssuerName(); 
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Internal only; it exposes the inner key-usage value as a raw int without interpreting
        /// any bits.
        /// </summary>
        internal int KeyUsage
        {
            get
            {
                try
                {
                    // Returns 0 if the inner call throws, so a 0 result means either that no usage
                    // value was returned or that reading it failed.
                    return m_certificate.GetIntendedKeyUsage(); 
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>Gets the name of the certificate.</summary>
        public string Name
        {
            get
            {
                try
                {
                    // Same pattern as IssuerName: on failure the name is reported as String.Empty
                    // rather than as an error.
                    return m_certificate.GetName();
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>Displays the certificate information.</summary>
        public override string ToString()
        {
            // Unlike the properties, this call is not guarded, so an exception from the inner
            // ToString reaches the caller unwrapped and not as FtpSslException.
            return m_certificate.ToString(true);
        }

        /// <summary>
        /// Gives code in the same assembly the exact inner instance that was passed to the
        /// constructor; changes made through it affect what this wrapper reports.
        /// </summary>
        internal Utils.Security.Certificates.Certificate InnerCertificate
        {
            get
            {
                return m_certificate;
            }
        }
    }
}
