using System;
using System.IO;
using System.Security.Cryptography;

namespace WelmeVio.Zip.Crypto
{
    /// <summary>
    /// Encrypts what is written to it into the inner stream (WinZip AES: counter mode, HMAC-SHA1
    /// over the cipher text). Closing it leaves the inner stream open and makes the 10-byte
    /// authentication code available.
    /// </summary>
    public class WinZipAesCipherStream : Stream
    {
        private readonly Stream innerStream;
        private readonly WinZipAesCtr ctr;
        private readonly HMACSHA1 mac;
        private byte[] finalAuthentication;

        public WinZipAesCipherStream(Stream innerStream, WinZipAesCrypto crypto, CryptoMode mode)
        {
            if (mode != CryptoMode.Encrypt)
                throw new NotSupportedException("WinZipAesCipherStream encrypts only; entries are decrypted through GladmanAESDecryptStream.");
            this.innerStream = innerStream;
            ctr = new WinZipAesCtr(crypto.CipherKey);
            mac = new HMACSHA1(crypto.MacKey);
        }

        /// <summary>
        /// The first 10 bytes of the HMAC, known once the stream is closed.
        /// </summary>
        public byte[] FinalAuthentication
        {
            get
            {
                if (finalAuthentication == null)
                    throw new InvalidOperationException("The authentication code is known only after Close.");
                return finalAuthentication;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] cipher = new byte[count];
            Array.Copy(buffer, offset, cipher, 0, count);
            ctr.Transform(cipher, 0, count);
            mac.TransformBlock(cipher, 0, count, null, 0);
            innerStream.Write(cipher, 0, count);
        }

        public override void Close()
        {
            if (finalAuthentication == null)
            {
                mac.TransformFinalBlock(new byte[0], 0, 0);
                finalAuthentication = new byte[10];
                Array.Copy(mac.Hash, finalAuthentication, 10);
                mac.Dispose();
                ctr.Dispose();
            }
            base.Close();
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { innerStream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
