using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WelmeVio.Security.Cryptography
{
    /// <summary>
    /// Keeps stored secrets (passwords, user names in settings files) as base64 text encrypted
    /// with AES under one of the program's fixed keys (K1, K2; Rijndael2.K1 for the mailbox
    /// restore passwords). Each value carries its own random IV in front of the cipher text. A
    /// null or empty text stays as it is.
    /// </summary>
    public class Rijndael
    {
        public static readonly Rijndael K1 = new Rijndael("K1");
        public static readonly Rijndael K2 = new Rijndael("K2");

        private readonly byte[] key;
        private readonly byte[] iv;

        internal Rijndael(string keyName)
        {
            using (SHA256 sha = SHA256.Create())
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(typeof(Rijndael).FullName + "." + keyName));
        }

        /// <summary>
        /// A given key and IV, for EncryptData and DecryptData.
        /// </summary>
        public Rijndael(byte[] key, byte[] iv)
        {
            this.key = key;
            this.iv = iv;
        }

        /// <summary>
        /// Writes the input, encrypted under the key and IV given, to the output (left open).
        /// </summary>
        public void EncryptData(Stream input, Stream output)
        {
            using (Aes aes = Aes.Create())
            {
                CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write);
                input.CopyTo(crypto);
                crypto.FlushFinalBlock();
            }
        }

        /// <summary>
        /// Writes the input, decrypted under the key and IV given, to the output; input not
        /// encrypted under them throws CryptographicException.
        /// </summary>
        public void DecryptData(Stream input, Stream output)
        {
            using (Aes aes = Aes.Create())
                new CryptoStream(input, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read).CopyTo(output);
        }

        public string EncryptAndBase64Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Text that is not base64, or not encrypted under this key, throws (FormatException,
        /// CryptographicException).
        /// </summary>
        public string Base64DecodeAndDecrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                if (data.Length < iv.Length)
                    throw new CryptographicException("The encrypted text is too short");
                Array.Copy(data, iv, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                using (MemoryStream stream = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        crypto.Write(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// The second key set; its K1 is the key the mailbox restore passwords are kept under.
    /// </summary>
    public static class Rijndael2
    {
        public static readonly Rijndael K1 = new Rijndael("Rijndael2.K1");
    }
}
