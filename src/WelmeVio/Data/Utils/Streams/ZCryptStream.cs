using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Utils.Streams
{
    internal class ZCryptStream : global::System.IO.Stream
    {
        private bool m_disposed;
        private global::System.IO.Stream m_innerStream;
        private ZCrypt m_zcrypt;
        private bool m_transient;
        private bool m_headerWritten;
        private byte[] m_header = new byte[0];

        public ZCryptStream(global::System.IO.Stream inner, string password, long userSeed, bool encrypt)
        {
            if (inner == null)
            {
                throw new global::System.ArgumentNullException("inner");
            }
            if (password == null)
            {
                throw new global::System.ArgumentNullException("password");
            }
            if (password.Length == 0)
            {
                throw new global::System.ArgumentException("The password is an empty string.", "password");
            }
            m_innerStream = inner;
            if (encrypt)
            {
                // Encrypting: ZCrypt hands back the header that Write must put in front of the
                // data.
                m_zcrypt = new ZCrypt(password, userSeed, out m_header);
            }
            else
            {
                // Decrypting: ZCrypt receives the inner stream itself and no header comes back, so
                // m_header stays empty.
                m_zcrypt = new ZCrypt(inner, password, userSeed);
            }
        }
        public override bool CanRead
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanRead;
            }
        }
        public override bool CanSeek
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanSeek;
            }
        }
        public override bool CanWrite
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanWrite;
            }
        }
        /// <summary>
        /// This is the inner stream's length. When encrypting, it includes the header bytes once
        /// they have been written.
        /// </summary>
        public override long Length
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.Length;
            }
        }
        public override long Position
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.Position;
            }
            set
            {
                CheckIfDisposed();
                m_innerStream.Position = value;
            }
        }
        /// <summary>
        /// When true, disposing this stream leaves the inner stream open for the caller to keep
        /// using.
        /// </summary>
        public bool Transient
        {
            get
            {
                CheckIfDisposed();
                return m_transient;
            }
            set
            {
                CheckIfDisposed();
                m_transient = value;
            }
        }
        public override void Flush()
        {
            CheckIfDisposed();
            m_innerStream.Flush();
        }
        /// <summary>
        /// Seek, Position and SetLength go straight to the inner stream and leave m_zcrypt
        /// untouched. Moving the position does not move the cipher with it.
        /// </summary>
        public override long Seek(long offset, global::System.IO.SeekOrigin origin)
        {
            CheckIfDisposed();
            return m_innerStream.Seek(offset, origin);
        }
        public override void SetLength(long value)
        {
            CheckIfDisposed();
            m_innerStream.SetLength(value);
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            // CanRead is checked before the buffer arguments, so an unreadable stream reports
            // NotSupportedException even when the arguments are also bad.
            if (!CanRead)
            {
                throw new global::System.NotSupportedException("The stream does not support reading.");
            }
            ValidateBufferArguments(buffer, offset, count);
            // Only the bytes actually read are decrypted. Read may return fewer than count, and
            // passing count would transform buffer bytes that were never filled. A result of zero
            // means end of stream and skips Decrypt entirely.
            int bytesRead = m_innerStream.Read(buffer, offset, count);
            if (bytesRead != 0)
            {
                m_zcrypt.Decrypt(buffer, offset, bytesRead);
            }
            return bytesRead;
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            if (!CanWrite)
            {
                throw new global::System.NotSupportedException("The stream does not support writing.");
            }
            ValidateBufferArguments(buffer, offset, count);
            // The header from the encrypting constructor goes out once, ahead of the first data
            // bytes, so even a zero-length Write emits it. If Write is never called, no header is
            // written at all. In decrypt mode m_header stays the empty array from its initializer
            // and nothing is prepended.
            if (!m_headerWritten && m_header.Length != 0)
            {
                m_innerStream.Write(m_header, 0, m_header.Length);
                m_headerWritten = true;
            }
            // Crypt gets the caller's buffer and that same range is written next. The transform
            // therefore has to work in place on that range for the output to carry the transformed
            // bytes.
            m_zcrypt.Crypt(buffer, offset, count);
            m_innerStream.Write(buffer, offset, count);
        }
        /// <summary>
        /// Close goes to Dispose(true) and suppresses the finalizer. Stream.Dispose() calls Close,
        /// so it ends here too.
        /// </summary>
        public override void Close()
        {
            Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }
        ~ZCryptStream()
        {
            Dispose(false);
        }
        /// <summary>
        /// Runs its body once. m_disposed makes a later Close, Dispose or the finalizer return
        /// early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            try
            {
                // Flush failures are swallowed so disposal still reaches the close and the field
                // reset. Letting one escape here would leave the stream half disposed.
                Flush();
            }
            catch
            {
            }
            // The inner stream is closed only on an explicit Close or Dispose, and never when
            // Transient is set. From the finalizer it is another managed object that may already
            // have been finalized.
            if (disposing && !m_transient)
            {
                m_innerStream.Close();
            }
            // From here on every member that calls CheckIfDisposed throws ObjectDisposedException,
            // Transient included.
            m_innerStream = null;
            m_disposed = true;
        }
        private static void ValidateBufferArguments(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new global::System.ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                WelmeVio.Data.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset cannot be less than zero.");
            }
            if (count < 0)
            {
                WelmeVio.Data.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count cannot be less than zero.");
            }
            // Written as a subtraction so offset + count cannot overflow. With a 16-byte buffer
            // and offset 4, count 13 fails because 13 > 12. An offset past the end makes the right
            // side negative, so any count fails.
            if (count > buffer.Length - offset)
            {
                WelmeVio.Data.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count exceeds the buffer's remaining length after offset.");
            }
        }
        private void CheckIfDisposed()
        {
            if (m_disposed)
            {
                throw new global::System.ObjectDisposedException("ZCryptStream", "Cannot access a stream once it has been closed.");
            }
        }
    }
}

namespace WelmeVio.Data.Utils.Streams
{
	/// <summary>
	/// The traditional zip encryption cannot go on: no password, or one that does not open the data.
	/// </summary>
	public class ZCryptException : ZipException
	{
		public ZCryptException(string message)
			: base(message)
		{
		}
	}
}
