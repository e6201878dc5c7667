using System;
using System.Security.Cryptography;

namespace WelmeVio.Zip.Crypto
{
    /// <summary>
    /// AES in the counter mode of WinZip AES: a little-endian block counter from 1; the same
    /// transform encrypts and decrypts.
    /// </summary>
    internal class WinZipAesCtr : IDisposable
    {
        private readonly ICryptoTransform aes;
        private readonly byte[] counter = new byte[16];
        private readonly byte[] keyStream = new byte[16];
        private int used = 16;

        public WinZipAesCtr(byte[] key)
        {
            using (var algorithm = Aes.Create())
            {
                algorithm.Mode = CipherMode.ECB;
                algorithm.Padding = PaddingMode.None;
                aes = algorithm.CreateEncryptor(key, null);
            }
        }

        /// <summary>
        /// Counter mode on an AES context already set up for ECB without padding.
        /// </summary>
        public WinZipAesCtr(SymmetricAlgorithm engine, byte[] key)
        {
            aes = engine.CreateEncryptor(key, null);
        }

        public void Transform(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (used == 16)
                {
                    for (int c = 0; c < counter.Length && ++counter[c] == 0; c++)
                    {
                    }
                    aes.TransformBlock(counter, 0, 16, keyStream, 0);
                    used = 0;
                }
                buffer[offset + i] ^= keyStream[used++];
            }
        }

        public void Dispose()
        {
            aes.Dispose();
        }
    }
}
