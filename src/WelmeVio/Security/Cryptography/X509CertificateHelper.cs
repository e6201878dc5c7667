using System.Linq;
using System.Security.Cryptography.X509Certificates;
using WelmeVio.Functional;

namespace WelmeVio.Security.Cryptography
{
    /// <summary>
    /// Certificate lookups and names for choosing a certificate (the web services' HTTPS).
    /// </summary>
    public static class X509CertificateHelper
    {
        /// <summary>
        /// The certificate with this thumbprint in the store; empty when the store holds none
        /// (or the thumbprint is empty).
        /// </summary>
        public static Maybe<X509Certificate2> GetCertificateFromThumbprint(this string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                return Maybe<X509Certificate2>.Nothing;
            }

            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint.Replace(" ", string.Empty), false)
                    .Cast<X509Certificate2>()
                    .FirstOrNothing();
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// The name to show for a certificate: its friendly name, else its subject's simple name.
        /// </summary>
        public static string GetDisplayName(this X509Certificate2 certificate)
        {
            return string.IsNullOrEmpty(certificate.FriendlyName)
                ? certificate.GetNameInfo(X509NameType.SimpleName, false)
                : certificate.FriendlyName;
        }
    }
}
