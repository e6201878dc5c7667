/*
 * Turns PEM text returned by the web service into an RSACryptoServiceProvider by reading it with
 * BouncyCastle and converting the key to .NET RSA parameters.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using System.IO;
using System.Security.Cryptography;

namespace WelmeVio.ConfigTransfer.Management
{
    internal class RsaKeyManager : IRsaKeyManager
    {
        public RSACryptoServiceProvider GetCryptoServiceProvider(string pemFileContents, bool isPrivate)
        {
            using (var stream = new StringReader(pemFileContents))
            {
                object key = new PemReader(stream).ReadObject();
                // The cast must match what PemReader returns: isPrivate needs
                // RsaPrivateCrtKeyParameters and public needs RsaKeyParameters, otherwise an
                // InvalidCastException is thrown.
                var parameters = isPrivate
                    ? Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key)
                    : Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters((RsaKeyParameters)key);

                // The provider is returned undisposed and belongs to the caller.
                var cryptoServiceProvider = new RSACryptoServiceProvider();
                cryptoServiceProvider.ImportParameters(parameters);

                return cryptoServiceProvider;
            }
        }
    }
}
