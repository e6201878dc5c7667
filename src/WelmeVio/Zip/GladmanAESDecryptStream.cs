using System;
using System.IO;
using System.Security.Cryptography;
using WelmeVio.Zip.Crypto;

namespace WelmeVio.Zip
{
    /// <summary>
    /// Reads and decrypts the cipher text of one WinZip AES entry (length bytes from the inner
    /// stream's position), keeping the HMAC of what it read. A password whose verifier differs
    /// from the stored one throws BadPasswordException. Closing it leaves the inner stream open.
    /// </summary>
    public class GladmanAESDecryptStream : Stream
    {
        private readonly Stream innerStream;
        private readonly HMACSHA1 mac;
        private readonly WinZipAesCtr ctr;
        private long remaining;

        public GladmanAESDecryptStream(string password, Stream innerStream, byte[] salt, byte[] passwordVerifier, long length)
        {
            // The engine is started by whoever decrypts (ZipFile starts it once); reading
            // without it is an error of the caller.
            Aes engine = GladmanWrapper.Engine(0);
            WinZipAesCrypto crypto = WinZipAesCrypto.FromSalt(password, salt);
            if (crypto.GeneratedPV[0] != passwordVerifier[0] || crypto.GeneratedPV[1] != passwordVerifier[1])
                throw new BadPasswordException("The password does not match the encrypted file.");
            this.innerStream = innerStream;
            this.remaining = length;
            mac = new HMACSHA1(crypto.MacKey);
            ctr = new WinZipAesCtr(engine, crypto.CipherKey);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count > remaining)
                count = (int)remaining;
            if (count <= 0)
                return 0;
            int read = innerStream.Read(buffer, offset, count);
            if (read <= 0)
                return 0;
            remaining -= read;
            mac.TransformBlock(buffer, offset, read, null, 0);
            ctr.Transform(buffer, offset, read);
            return read;
        }

        /// <summary>
        /// The first 10 bytes of the HMAC of the cipher text read, to compare with the stored code.
        /// </summary>
        public byte[] FinishDecryptAndGetMAC()
        {
            mac.TransformFinalBlock(new byte[0], 0, 0);
            byte[] code = new byte[10];
            Array.Copy(mac.Hash, code, 10);
            return code;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mac.Dispose();
                ctr.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
