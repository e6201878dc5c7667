namespace WelmeVio.WebServices.Api
{
    using System;

    using WelmeVio.Settings;

    /// <summary>
    /// Represents a management certificate
    /// </summary>
    [Serializable]
    public class Certificate
    {
        /// <summary>
        /// The certificate's thumbprint
        /// </summary>
        [Setting]
        private string thumbprint = string.Empty;

        /// <summary>
        /// The certificate's display name
        /// </summary>
        [Setting]
        private string displayName = string.Empty;

        /// <summary>
        /// The certificate's simple name, which should be a host name
        /// </summary>
        [Setting]
        private string simpleName = string.Empty;

        /// <summary>
        /// The certificate's issuing authority
        /// </summary>
        [Setting]
        private string issuer = string.Empty;

        /// <summary>
        /// The time from which the certificate is valid
        /// </summary>
        [Setting]
        private DateTime notBefore = DateTime.MinValue;

        /// <summary>
        /// The certificate's expiry date
        /// </summary>
        [Setting]
        private DateTime notAfter = DateTime.MinValue;

        /// <summary>
        /// The certificate's X509Certificate object
        /// </summary>
        [Setting]
        private string x509Certificate = string.Empty;

        /// <summary>
        /// Get or set the certificate's thumbprint
        /// </summary>
        public string Thumbprint
        {
            // Filled from X509Certificate2.Thumbprint, a hex string, and used as the key for HTTPS
            // certificate lookup.
            get { return this.thumbprint; }
            set { this.thumbprint = value; }
        }

        /// <summary>
        /// Get or set the certificate's display name
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }

        /// <summary>
        /// Get or set the certificate's simple name
        /// </summary>
        public string SimpleName
        {
            get { return this.simpleName; }
            set { this.simpleName = value; }
        }

        /// <summary>
        /// Get or set the certificate's issuing authority
        /// </summary>
        public string Issuer
        {
            get { return this.issuer; }
            set { this.issuer = value; }
        }

        /// <summary>
        /// Get or set the time from which the certificate is valid
        /// </summary>
        public DateTime NotBefore
        {
            // DateTime.MinValue means the value was never set.
            get { return this.notBefore; }
            set { this.notBefore = value; }
        }

        /// <summary>
        /// Get or set the certificate's expiry date
        /// </summary>
        public DateTime NotAfter
        {
            get { return this.notAfter; }
            set { this.notAfter = value; }
        }

        /// <summary>
        /// Get or set the certificate's X509Certificate object
        /// </summary>
        public string X509Certificate
        {
            // Holds the certificate in serialized form as Base64, not an object, and is empty
            // until filled.
            get { return this.x509Certificate; }
            set { this.x509Certificate = value; }
        }
    }
}
