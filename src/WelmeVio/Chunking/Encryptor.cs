/*
 * Builds an AES transform pair for one chunk, keyed by the caller's Key with the first half of the
 * chunk hash as IV, and wraps output streams to encrypt or decrypt into them.
 */
using WelmeVio.Encryption;
using System;
using System.IO;
using System.Security.Cryptography;

namespace WelmeVio.Chunking
{
    internal class Encryptor : IDisposable
    {
        private readonly AesCryptoServiceProvider aes;
        private readonly ICryptoTransform encryptor;
        private readonly ICryptoTransform decryptor;

        public Encryptor(Key key, ChunkHash hash)
        {
            aes = new AesCryptoServiceProvider();
            aes.Key = key.Bytes;
            // The IV setter rejects any length but the 16-byte AES block, so GetFirstHalf must
            // yield 16 bytes; with the same key and hash, the same content always encrypts to the
            // same bytes.
            aes.IV = hash.GetFirstHalf();
            encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
        }

        public CryptoStream Encrypt(Stream outStream)
        {
            return new CryptoStream(outStream, encryptor, CryptoStreamMode.Write, true);
        }

        public CryptoStream Decrypt(Stream outStream)
        {
            // Decrypt also uses Write mode: ciphertext is written in and plaintext lands in
            // outStream, which stays open after the wrapper is disposed.
            return new CryptoStream(outStream, decryptor, CryptoStreamMode.Write, true);
        }

        public void Dispose()
        {
            encryptor.Dispose();
            decryptor.Dispose();
            aes.Dispose();
        }
    }
}
