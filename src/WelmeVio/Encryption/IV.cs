/*
 * Wraps a 16-byte initialization vector, the AES block size, and rejects any other length.
 */
using System;

namespace WelmeVio.Encryption
{
    public struct IV
    {
        public IV(byte[] bytes)
        {
            if (bytes.Length != 16)
            {
                throw new ArgumentException("IV should be 16 bytes");
            }

            this.Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
