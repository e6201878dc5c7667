using WelmeVio.Functional;
using System;
using System.IO;
using WelmeVio.Encryption;
using System.Security.Cryptography;

namespace WelmeVio.Chunking {

    /// <summary>
    /// Handles generation of chunk encryption keys, and their encryption with a password.
    /// </summary>
    public class KeyManager {

        const int PBKDF2_ITERATIONS_VERSION_0 = 10000;
        const int PBKDF2_ITERATIONS_VERSION_CURRENT = 256000;

        const int SALT_SIZE_VERSION_0 = 8;
        const int SALT_SIZE_VERSION_CURRENT = 32;

        public static Key GenerateNewKey() {
            // Chunk keys reuse the 32-byte salt constant, matching the length Key requires.
            var key_bytes = new byte[SALT_SIZE_VERSION_CURRENT];
            using (var rng = new RNGCryptoServiceProvider()) {
                rng.GetBytes(key_bytes);
            }
            return new Key(key_bytes);
        }

        public static EncryptedKeyInfo EncryptKey(string password, Key k1) {

            // Generate the AES IV
            var aesIV = new byte[128 / 8];
            using (var rng = new RNGCryptoServiceProvider()) {
                rng.GetBytes(aesIV);
            }

            // Generate the encryption key, and the password hashing key
            byte[] salt;
            byte[] aesKey;
            byte[] hashKey;
            // This constructor makes a random 32-byte salt, which must be stored, since decryption
            // cannot re-derive either key without it.
            using (var pbkdf = new Rfc2898DeriveBytes(password, SALT_SIZE_VERSION_CURRENT, PBKDF2_ITERATIONS_VERSION_CURRENT)) {
                var bytes = pbkdf.GetBytes(64); // first 32 bytes are the aes key, second 32 bytes are the password hashing key
                aesKey = new byte[SALT_SIZE_VERSION_CURRENT];
                hashKey = new byte[SALT_SIZE_VERSION_CURRENT];
                Array.ConstrainedCopy(bytes, 0, aesKey, 0, SALT_SIZE_VERSION_CURRENT);
                Array.ConstrainedCopy(bytes, SALT_SIZE_VERSION_CURRENT, hashKey, 0, SALT_SIZE_VERSION_CURRENT);
                salt = pbkdf.Salt;
            }

            // Encrypt k1
            var ms = new MemoryStream();
            using (var aes = new AesCryptoServiceProvider()) {
                using (var enc = aes.CreateEncryptor(aesKey, aesIV))
                using (var cs = new CryptoStream(ms, enc, CryptoStreamMode.Write)) {
                    // AES with default CBC and PKCS7 padding turns the 32-byte key into 48 bytes;
                    // disposing the CryptoStream writes that final block before ToArray.
                    cs.Write(k1.Bytes, 0, k1.Bytes.Length);
                }
            }
            var encryptedKey = ms.ToArray();
            
            // The hash key is saved as the check value DecryptKey compares against.
            return new EncryptedKeyInfo(new Salt(salt), new ChunkHash(hashKey), new IV(aesIV), encryptedKey);
        }

        public static Maybe<Key> DecryptKey(string password, EncryptedKeyInfo info) {

            // Derive the encryption key and the hash check key from the password and salt
            byte[] aesKey = new byte[SALT_SIZE_VERSION_CURRENT];
            byte[] hashKey = new byte[SALT_SIZE_VERSION_CURRENT];
            // The stored version picks the iteration count; version 0 data was stretched with
            // 10000 rounds and an 8-byte salt.
            using (var dk = new Rfc2898DeriveBytes(password, info.Salt.Bytes, GetIterations(info.Version))) {
                var bytes = dk.GetBytes(64);
                Array.ConstrainedCopy(bytes, 0, aesKey, 0, SALT_SIZE_VERSION_CURRENT);
                Array.ConstrainedCopy(bytes, SALT_SIZE_VERSION_CURRENT, hashKey, 0, SALT_SIZE_VERSION_CURRENT);
            }

            // Compare the derived hash check key to the one we have saved as part of the encrypted key info
            var loadedHash = new ChunkHash(hashKey);
            // A wrong password stops here, before any decryption is attempted.
            if (loadedHash != info.PasswordCheckHash)
                return Maybe<Key>.Nothing;

            // Decrypt k1
            var ms = new MemoryStream();
            using (var aes = new AesCryptoServiceProvider())
            using (var dec = aes.CreateDecryptor(aesKey, info.IV.Bytes))
            using (var cs = new CryptoStream(ms, dec, CryptoStreamMode.Write)) {
                // Disposing the stream flushes the last block and strips padding, turning 48 bytes
                // back into the 32 Key requires.
                cs.Write(info.EncryptedKey, 0, info.EncryptedKey.Length);
            }

            // Return the decrypted data as the k1 key
            return new Key(ms.ToArray());
        }

        /// <summary>
        /// Any version other than 0 gets the current values.
        /// </summary>
        static int GetIterations(int version) {
            return version == 0 ? PBKDF2_ITERATIONS_VERSION_0 : PBKDF2_ITERATIONS_VERSION_CURRENT;
        }

        internal static int GetSaltSize(int version) {
            return version == 0 ? SALT_SIZE_VERSION_0 : SALT_SIZE_VERSION_CURRENT;
        }
    }
}
