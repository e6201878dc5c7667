/*
 * Serves GET on /certificates to authenticated admins. It lists every certificate in the local
 * machine's personal store. ProcessGet opens that store, passes each X509Certificate2 through
 * MkCertificate to build a flat Certificate DTO, and closes the store in a finally block.
 * MkCertificate is public and static because the settings service also uses it to describe the
 * certificate the tunnel listener currently holds.
 */
namespace WelmeVio.WebServices.Api
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    using WelmeVio.Security.Cryptography;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface;
    using ServiceStack.ServiceInterface.ServiceModel;

    /// <summary>
    /// The available certificates
    /// </summary>
    [Authenticate]
    [RequiredRole(Roles.Admin)]
    [Route("/certificates", "GET", Summary = "Get list of certificates", Notes = "Returns the list of certificates from which the user can choose a certificate for HTTPS")]
    public class Certificates : IReturn<CertificatesResponse>
    {
    }

    /// <summary>
    /// Response containing all of the certificates
    /// </summary>
    public class CertificatesResponse : IHasResponseStatus
    {
        /// <summary>
        /// The certificates
        /// </summary>
        [Description("List of certificates in the local machine's personal certificate store")]
        public List<Certificate> Certificates { get; set; }

        public ResponseStatus ResponseStatus { get; set; }
    }

    /// <summary>
    /// Returns the list of digital certificates found in the local machines certificate store
    /// </summary>
    public class CertificatesService : RestServiceBase<Certificates, CertificatesResponse>
    {
        /// <summary>
        /// A new Helper is returned on every access, so no helper state carries over from one read
        /// to the next.
        /// </summary>
        protected override HelperBase RestServiceHelper { get { return new Helper(); } }

        /// <summary>
        /// A Helper class used to log helpful information such as X-WEBUI-REQUEST-UUID from the request header.
        /// </summary>
        public class Helper : HelperBase
        {
            protected override IEnumerable<string> GetKeyFields(Certificates request)
            {
                // Only CollectKeys supplies the key fields, since a Certificates request has no
                // fields of its own to add.
                return CollectKeys();
            }
        }
        /// <summary>
        /// Copies the readable fields one by one. X509Certificate is set to empty in the
        /// initializer and then overwritten below, so a returned DTO always holds the exported
        /// form.
        /// </summary>
        public static Certificate MkCertificate(X509Certificate2 x509cert)
        {
            Certificate cert = new Certificate
            {
                Thumbprint = x509cert.Thumbprint,
                SimpleName = x509cert.GetNameInfo(X509NameType.SimpleName, false),
                DisplayName = x509cert.GetDisplayName(),
                Issuer = x509cert.Issuer,
                NotBefore = x509cert.NotBefore,
                NotAfter = x509cert.NotAfter,
                X509Certificate = string.Empty
            };

            // SerializedCert exports the certificate as bytes, and base64 turns those bytes into
            // text that fits a string field.
            cert.X509Certificate = Convert.ToBase64String(x509cert.Export(X509ContentType.SerializedCert));
            return cert;
        }

        protected override CertificatesResponse ProcessGet(Certificates request)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            // OpenExistingOnly makes Open throw rather than create the store when it does not
            // exist.
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                // ToList runs the mapping now, while the store is still open, before the finally
                // block closes it; a deferred query would be read after Close.
                CertificatesResponse response = new CertificatesResponse
                {
                    Certificates = store.Certificates.OfType<X509Certificate2>().Select(MkCertificate).ToList()
                };
                return response;
            }
            finally
            {
                // Runs even when Export throws for some certificate, so the store is never left
                // open.
                store.Close();
            }
        }
    }
}
