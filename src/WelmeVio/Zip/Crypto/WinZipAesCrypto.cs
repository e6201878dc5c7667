using System;
using System.Security.Cryptography;

namespace WelmeVio.Zip.Crypto
{
    /// <summary>
    /// The keys of one WinZip AES entry: a random salt, and from it and the password (PBKDF2,
    /// HMAC-SHA1, 1000 rounds) the AES key, the HMAC key and the 2-byte password verifier.
    /// </summary>
    public class WinZipAesCrypto
    {
        private const int Iterations = 1000;

        public byte[] Salt { get; private set; }
        public byte[] GeneratedPV { get; private set; }
        public byte[] CipherKey { get; private set; }
        public byte[] MacKey { get; private set; }

        private WinZipAesCrypto(string password, byte[] salt, int keyBits)
        {
            int keyBytes = keyBits / 8;
            Salt = salt;
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                byte[] keys = derive.GetBytes(2 * keyBytes + 2);
                CipherKey = new byte[keyBytes];
                MacKey = new byte[keyBytes];
                GeneratedPV = new byte[2];
                Array.Copy(keys, 0, CipherKey, 0, keyBytes);
                Array.Copy(keys, keyBytes, MacKey, 0, keyBytes);
                Array.Copy(keys, 2 * keyBytes, GeneratedPV, 0, 2);
            }
        }

        /// <summary>
        /// New keys for an entry to encrypt: the salt is half the key length (16 bytes for 256 bits).
        /// </summary>
        public static WinZipAesCrypto Generate(string password, int keyBits)
        {
            byte[] salt = new byte[keyBits / 16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            return new WinZipAesCrypto(password, salt, keyBits);
        }

        /// <summary>
        /// The keys of an entry to decrypt, from the salt stored before its data.
        /// </summary>
        public static WinZipAesCrypto FromSalt(string password, byte[] salt)
        {
            return new WinZipAesCrypto(password, salt, salt.Length * 16);
        }
    }
}
