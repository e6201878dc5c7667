/*
 * Creates random 32-byte keys and wraps or unwraps them under a password. EncryptKey runs PBKDF2
 * with a fresh random salt and splits the 64-byte output: the first 32 bytes form the AES key and
 * the last 32 are stored as a password-check hash, and the key is then encrypted under a random
 * IV. DecryptKey derives the same bytes again from the stored salt and the iteration count for the
 * record's version, and it returns Nothing on a check mismatch before any decryption.
 */
using WelmeVio.Functional;
using System;
using System.IO;
using System.Security.Cryptography;

namespace WelmeVio.Encryption
{
    public class KeyManager
    {
        private const int PBKDF2_ITERATIONS_VERSION_0 = 10000;

        private const int PBKDF2_ITERATIONS_VERSION_CURRENT = 256000;
        private const int SALT_SIZE_VERSION_0 = 8;
        private const int SALT_SIZE_VERSION_CURRENT = 32;

        public static Key GenerateNewKey()
        {
            // The salt-size constant is reused here because it equals the 32 bytes that Key
            // requires.
            var saltSeed = new byte[SALT_SIZE_VERSION_CURRENT];

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(saltSeed);
            }

            return new Key(saltSeed);
        }

        public static EncryptedKeyInfo EncryptKey(string password, Key k1)
        {
            // IV, Key seed, operations seed
            var ivSeed = new byte[16];
            byte[] saltSeed;
            byte[] opSeed;
            byte[] encryptedKey;

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(ivSeed);
            }

            var saltKeySeed = new byte[SALT_SIZE_VERSION_CURRENT];
            opSeed = new byte[SALT_SIZE_VERSION_CURRENT];
            // This constructor makes a random salt of the given size, which is read back through
            // rb1.Salt before disposal.
            using (var rb1 = new Rfc2898DeriveBytes(password, SALT_SIZE_VERSION_CURRENT, PBKDF2_ITERATIONS_VERSION_CURRENT))
            {
                // The 64 bytes are split into a 32-byte AES-256 key and a 32-byte check value,
                // which is never used for encryption.
                var saltKeys = rb1.GetBytes(64);
                Array.ConstrainedCopy(saltKeys, 0, saltKeySeed, 0, SALT_SIZE_VERSION_CURRENT);
                Array.ConstrainedCopy(saltKeys, SALT_SIZE_VERSION_CURRENT, opSeed, 0, SALT_SIZE_VERSION_CURRENT);

                saltSeed = rb1.Salt;
            }

            // With the AES defaults (CBC and PKCS7), the 32-byte key encrypts to 48 bytes.
            // Disposing the CryptoStream writes that final padded block and closes ms, and ToArray
            // still works on a closed MemoryStream.
            var ms = new MemoryStream();
            using (var ep = new AesCryptoServiceProvider())
            using (var ce2 = ep.CreateEncryptor(saltKeySeed, ivSeed))
            {
                using (var cs = new CryptoStream(ms, ce2, CryptoStreamMode.Write))
                {
                    cs.Write(k1.Bytes, 0, k1.Bytes.Length);
                }
            }

            encryptedKey = ms.ToArray();

            return new EncryptedKeyInfo(new Salt(saltSeed), new Hash(opSeed), new IV(ivSeed), encryptedKey);
        }

        public static Maybe<Key> DecryptKey(string password, EncryptedKeyInfo info)
        {
            var saltKeySeed = new byte[SALT_SIZE_VERSION_CURRENT];
            var opSeed = new byte[SALT_SIZE_VERSION_CURRENT];

            // Both the stored salt and the version-specific iteration count are needed; a version
            // 0 record uses 10000 iterations and an 8-byte salt.
            using (var rb1 = new Rfc2898DeriveBytes(password, info.Salt.Bytes, GetIterations(info.Version)))
            {
                var saltKeys = rb1.GetBytes(64);
                Array.ConstrainedCopy(saltKeys, 0, saltKeySeed, 0, SALT_SIZE_VERSION_CURRENT);
                Array.ConstrainedCopy(saltKeys, SALT_SIZE_VERSION_CURRENT, opSeed, 0, SALT_SIZE_VERSION_CURRENT);
            }

            // A mismatch means the password is wrong, so Nothing is returned without trying to
            // decrypt.
            if (new Hash(opSeed) != info.PasswordCheckHash)
            {
                return Maybe<Key>.Nothing;
            }

            var ms = new MemoryStream();
            using (var ep = new AesCryptoServiceProvider())
            {
                using (var ce = ep.CreateDecryptor(saltKeySeed, info.IV.Bytes))
                {
                    // Disposal flushes the last block and removes the padding, which leaves the 32
                    // original key bytes.
                    using (var cs = new CryptoStream(ms, ce, CryptoStreamMode.Write))
                    {
                        cs.Write(info.EncryptedKey, 0, info.EncryptedKey.Length);
                    }
                }
            }

            var decryptedKey = ms.ToArray();

            // The Key constructor throws if the decrypted length is not 32.
            return new Key(decryptedKey);
        }

        private static int GetIterations(int version)
        {
            // Any version other than 0 uses the current count.
            switch (version)
            {
                case 0:
                    return PBKDF2_ITERATIONS_VERSION_0;

                default:
                    return PBKDF2_ITERATIONS_VERSION_CURRENT;
            }
        }

        /// <summary>
        /// ReadFromBinary calls this before it reads the salt bytes.
        /// </summary>
        internal static int GetSaltSize(int version)
        {
            switch (version)
            {
                case 0:
                    return SALT_SIZE_VERSION_0;

                default:
                    return SALT_SIZE_VERSION_CURRENT;
            }
        }
    }
}
