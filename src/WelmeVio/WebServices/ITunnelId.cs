namespace WelmeVio.WebServices
{
    using System.Security.Cryptography;

    /// <summary>
    /// Represents everything needed to identify a tunnel, which is what is used in the hashdictionary
    /// </summary>
    public interface ITunnelId
    {
        /// <summary>
        /// Gets a value indicating whether using HTTPS or not.
        /// </summary>
        bool UseHttps { get; }

        /// <summary>
        /// Gets the hostname.
        /// </summary>
        string Hostname { get; }

        /// <summary>
        /// Gets the port.
        /// </summary>
        int Port { get; }
    }

    /// <summary>
    /// Represents the additional tunnel information required when a tunnel is created.
    /// </summary>
    public interface ITunnelInfo : ITunnelId
    {
        /// <summary>
        /// Gets the certificate thumbprint to allow or null if any thumbprint will do.
        /// </summary>
        string ThumbprintToAllow { get; }

        /// <summary>
        /// Gets the rsa key.
        /// </summary>
        RSA RsaKey { get; }
    }
}
