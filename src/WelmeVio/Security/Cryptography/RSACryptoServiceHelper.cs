using System;
using System.Security.Cryptography;
using System.Text;

namespace WelmeVio.Security.Cryptography
{
    /// <summary>
    /// Keeps secrets such as passwords encrypted while they are held: each holder has its own RSA
    /// key container, and the text is kept as the base64 of its RSA encryption.
    /// </summary>
    public static class RSACryptoServiceHelper
    {
        /// <summary>A new, unique key container name.</summary>
        public static string GetNewContainerName()
        {
            return "WelmeVio_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>The RSA provider whose key is kept in the named container.</summary>
        public static RSACryptoServiceProvider CreateServiceProvider(string containerName)
        {
            CspParameters parameters = new CspParameters();
            parameters.KeyContainerName = containerName;
            return new RSACryptoServiceProvider(parameters);
        }

        public static string Encrypt(RSACryptoServiceProvider provider, string text)
        {
            if (text == null)
                return null;
            return Convert.ToBase64String(provider.Encrypt(Encoding.UTF8.GetBytes(text), true));
        }

        public static string Decrypt(RSACryptoServiceProvider provider, string encryptedText)
        {
            if (encryptedText == null)
                return null;
            return Encoding.UTF8.GetString(provider.Decrypt(Convert.FromBase64String(encryptedText), true));
        }

        /// <summary>True when the text is not one this provider's key encrypted.</summary>
        public static bool IsTextUnableToBeDecrypted(RSACryptoServiceProvider provider, string encryptedText)
        {
            try
            {
                Decrypt(provider, encryptedText);
                return false;
            }
            catch (FormatException)
            {
                return true;
            }
            catch (CryptographicException)
            {
                return true;
            }
        }
    }
}
