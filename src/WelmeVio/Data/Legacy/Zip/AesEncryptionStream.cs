/*
 * Wraps an inner stream in AES zip encryption in one direction, fixed at construction. Writing
 * emits a random salt, a 2-byte password verifier, the ciphertext and finally a 10-byte HMAC-SHA1
 * code; reading consumes the same layout. The constructor derives the encryption key, the
 * authentication key and the verifier from the password and salt, in that order, so both
 * directions obtain identical keys. Read and Write run bytes through the shared counter-mode
 * transform and the HMAC, and the HMAC always covers the ciphertext. The authentication code is
 * only written or checked when the stream is closed, so callers must Close or Dispose it to finish
 * an entry.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Encryption;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Zip
{
    internal class AesEncryptionStream : Stream
    {
        /// <summary>
        /// Guards Dispose so the footer is written or checked once, since Stream.Close calls
        /// Dispose(true) again after this class's own call.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Number of leading HMAC-SHA1 bytes kept as the authentication code; the full 20-byte hash
        /// is truncated to this.
        /// </summary>
        private const int AuthenticationCodeLength = 10;

        private Stream m_innerStream;
        /// <summary>
        /// Non-null only in read mode, and its presence is the mode flag tested by CanRead,
        /// CanWrite, Flush, Read, Write and Dispose.
        /// </summary>
        private HeaderFooterStream m_footerStream; // If reading
        private RijndaelCtrMode m_rijndael;
        private HMACSHA1 m_hmacSha1;

        public AesEncryptionStream(Stream innerStream, string password, int strength, bool writing)
        {
            if (innerStream == null)
                throw new ArgumentException("innerStream");
            if (writing && !innerStream.CanWrite)
                throw new ArgumentException("The inner stream must be writable.", "innerStream");
            if (!writing && !innerStream.CanRead)
                throw new ArgumentException("The inner stream must be readable.", "innerStream");
            if (password == null)
                throw new ArgumentNullException("password");
            if (password.Length == 0)
                throw new ArgumentException("The password cannot be empty.", "password");
            if (strength != 128 && strength != 192 && strength != 256)
                throw new ArgumentException("The strength must be 128, 192 or 256.", "strength");

            // Finished with validation

            this.m_innerStream = innerStream;

            // The salt is half as long as the key: 128 gives 8 bytes, 192 gives 12 and 256 gives
            // 16.
            byte[] salt = new byte[strength / 16]; // For 128, we only the first 128 div by 16 -- ie, 8

            if (writing)
            {
                // Writing picks a fresh random salt and stores it first, ahead of the verifier.
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                rng.GetBytes(salt);
                innerStream.Write(salt, 0, salt.Length);
            }
            else
            {
                // Loops because Read may return fewer bytes than asked; a zero return means the
                // stream ended inside the salt.
                int todo = salt.Length;
                while (todo > 0)
                {
                    int n = innerStream.Read(salt, salt.Length - todo, todo);
                    if (n == 0)
                        throw new IOException("Unexpected end of stream while reading encrypted stream.");
                    todo -= n;
                }
            }

            // The three GetBytes calls draw consecutive bytes from one derivation, so their order
            // must match in both modes; for strength 256 that is 32 encryption bytes, 32
            // authentication bytes, then 2 verifier bytes.
            DeriveBytesRfc2898 derive = new DeriveBytesRfc2898(password, salt);
            int keyByteCount = strength / 8;
            byte[] keyEncryption = derive.GetBytes(keyByteCount);     // Encrypt archive
            byte[] keyAuthentication = derive.GetBytes(keyByteCount); // Authenticate archive
            byte[] keyVerifier = derive.GetBytes(2);

            if (writing)
            {
                innerStream.Write(keyVerifier, 0, keyVerifier.Length);
            }
            else
            {
                byte[] testVerifierKey = new byte[2];
                // A short read of one byte is completed by a second read for the remaining byte.
                int count = innerStream.Read(testVerifierKey, 0, 2);
                if (count == 1)
                    count = innerStream.Read(testVerifierKey, 1, 1);
                if (count == 0)
                    throw new IOException("Unexpected end of stream while reading encrypted stream.");
                // A wrong password is rejected here, before any data is decrypted.
                if (keyVerifier[0] != testVerifierKey[0] || keyVerifier[1] != testVerifierKey[1])
                    throw new InvalidDecryptionPasswordException("The provided password does not match the verifier key.");
            }

            this.m_rijndael = new RijndaelCtrMode(keyEncryption, 16);
            this.m_hmacSha1 = new HMACSHA1(keyAuthentication);

            // Setup reading stream last, since it throws if data is wrong.
            if (!writing)
            {
                this.m_footerStream = new HeaderFooterStream(this.m_innerStream);
                // ReservedFooter makes the wrapper withhold the trailing 10-byte code from Read,
                // so GetFooter can hand it over at Dispose.
                this.m_footerStream.ReservedFooter = AuthenticationCodeLength;
            }

        }

        /// <summary>
        /// Read mode is exactly the case where the footer wrapper exists.
        /// </summary>
        public override bool CanRead
        {
            get { return m_footerStream != null; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return m_footerStream == null; }
        }

        public override long Length
        {
            get { throw new NotSupportedException("Cannot return the length of an AesEncryptionStream."); }
        }

        public override long Position
        {
            get { throw new NotSupportedException("Cannot return the position of an AesEncryptionStream."); }
            set { throw new NotSupportedException("Cannot seek in an AesEncryptionStream."); }
        }

        /// <summary>
        /// In read mode the flush goes to the footer wrapper, which sits over the inner stream.
        /// </summary>
        public override void Flush()
        {
            if (m_footerStream == null)
                m_innerStream.Flush();
            else
                m_footerStream.Flush();
        }

        /// <summary>
        ///   <para>Reads a number of bytes from the encrypted stream and advances the current position within the stream by the number of bytes read.</para>
        /// </summary>
        /// <param name="buffer">
        ///   <para>The target buffer to place read data into.</para>
        /// </param>
        /// <param name="offset">
        ///     <para>The offset into <paramref name="buffer"/> at which the 
        ///       data begins.</para>
        /// </param>
        /// <param name="count">
        ///     <para>The maximum number of bytes to read.</para>
        /// </param>
        /// <returns>
        ///     <para>The actual number of bytes read.</para>
        ///   </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_footerStream == null)
                throw new NotSupportedException("Cannot read from this stream. It is open for writing.");

            // Data comes through the footer wrapper so the trailing code never reaches the caller;
            // 0 marks the end of the encrypted data.
            int actual = m_footerStream.Read(buffer, offset, count);

            if (actual > 0)
            {
                // The HMAC must see the ciphertext before it is decrypted in place, matching
                // Write, which hashes after encrypting.
                m_hmacSha1.TransformBlock(buffer, offset, actual, buffer, offset);
                // The same Encrypt call as in Write is applied in place; here it turns ciphertext
                // back into plaintext.
                m_rijndael.Encrypt(buffer, offset, actual);
            }

            return actual;
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException("Cannot seek in an AesEncryptionStream.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("Cannot set the length of an AesEncryptionStream.");
        }

        /// <summary>
        /// Encrypts the caller's buffer in place, so after the call the bytes from offset to
        /// offset+count hold ciphertext, not the original data.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_footerStream != null)
                throw new NotSupportedException("Cannot write in this stream. It is open for reading.");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (offset < 0)
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset cannot be less than zero.");
            if (count < 0)
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count cannot be less than zero.");
            if (count > (buffer.Length - offset))
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count exceeds the buffer's remaining length after offset.");

            if (count > 0)
            {
                // Encrypting before hashing makes the MAC cover ciphertext, which is what Read
                // hashes.
                m_rijndael.Encrypt(buffer, offset, count);
                m_hmacSha1.TransformBlock(buffer, offset, count, buffer, offset);
            }
            m_innerStream.Write(buffer, offset, count);
        }

        ~AesEncryptionStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose(true) writes or checks the authentication code and closes the inner stream;
        /// base.Close then calls Dispose again, which the m_disposed flag turns into a no-op.
        /// </summary>
        public override void Close()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Write mode: the final HMAC over all ciphertext is truncated to 10 bytes and
                    // appended after the data.
                    if (m_footerStream == null)
                    {
                        // Write the authentication value out as the last 10 bytes of an encrypted stream

                        m_hmacSha1.TransformFinalBlock(new byte[0], 0, 0);
                        byte[] hash = m_hmacSha1.Hash;
                        if (hash.Length < AuthenticationCodeLength)
                            throw new FileSystemInternalException("Unexpected HMACSHA1 authentication value length.");
                        m_innerStream.Write(hash, 0, AuthenticationCodeLength);
                    }
                    else
                    {
                        // Read mode: the footer is compared with the hash of every byte that
                        // passed through Read, so it matches only if the data was read to its end
                        // before closing.
                        byte[] reservedFooter = new byte[m_footerStream.ReservedFooter];
                        m_footerStream.GetFooter(reservedFooter, 0);
                        // Validated the auth field at the end!
                        m_hmacSha1.TransformFinalBlock(new byte[0], 0, 0);
                        byte[] hash = m_hmacSha1.Hash;
                        if (hash.Length < reservedFooter.Length)
                            throw new FileSystemInternalException("Unexpected HMACSHA1 authentication value length.");

                        for (int i = 0; i < reservedFooter.Length; i++)
                        {
                            if (hash[i] != reservedFooter[i])
                                throw new ZipIOException("The calculated authentication value does not match the reported value.");
                        }
                    }
                    // Closing the inner stream here means this stream owns it.
                    m_innerStream.Close();
                    m_rijndael.Dispose();
                }
                // On the finalizer path (disposing false) only references are dropped and no
                // footer is written or checked.
                m_innerStream = null;
                m_rijndael = null;
                m_hmacSha1 = null;

                m_disposed = true;
            }
        }

        private void CheckIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("ChecksumStream", "Cannot access a stream once it has been closed.");
        }
    }
}
