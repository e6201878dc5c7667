/*
 * Builds an RSA provider from PEM text, as a public or private key.
 */
using System.Security.Cryptography;

namespace WelmeVio.ConfigTransfer.Management
{
    internal interface IRsaKeyManager
    {
        RSACryptoServiceProvider GetCryptoServiceProvider(string pemFileContents, bool isPrivate);
    }
}
