using System;
using System.IO;

namespace WelmeVio.Data.Ftp.Engine
{
    /// <summary>
    /// Intercepts a given stream to allow a specific encoding and a compression
    /// to be applied to the data being passed through the stream.
    /// </summary>
    internal abstract class FtpDataStream : System.IO.Stream
    {
        // Object declarations
        private bool m_disposed;
        /// <summary>
        /// Owned by this wrapper: disposing the wrapper closes it.
        /// </summary>
        private Stream m_innerStream;

        /// <summary>
        /// Initializes the FtpDataStream object.
        /// </summary>
        /// <param name="innerStream">The stream to intercept.</param>
        public FtpDataStream(Stream innerStream)
        {
            if (innerStream == null)
                throw new ArgumentNullException("innerStream");
            m_innerStream = innerStream;
        }

        #region Diposal

        /// <summary>
        /// Gets whether this stream can be read from.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Every member checks disposal first, so use after Close throws
                // ObjectDisposedException instead of touching the cleared inner stream.
                CheckIfDisposed();
                // Capabilities, length and position are those of the inner stream, even when a
                // derived class changes the bytes that pass through.
                return m_innerStream.CanRead;
            }
        }

        /// <summary>
        /// Gets whether this stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanSeek;
            }
        }

        /// <summary>
        /// Gets whether this stream can be written to.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.CanWrite;
            }
        }

        /// <summary>
        /// Gets the length of this stream.
        /// </summary>
        public override long Length
        {
            get
            {
                CheckIfDisposed();
                return m_innerStream.Length;
            }
        }

        /// <summary>
        /// Gets/sets the current position of the stream.
        /// </summary>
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
        /// Flushes the internal stream.
        /// </summary>
        public override void Flush()
        {
            CheckIfDisposed();
            m_innerStream.Flush();
        }

        /// <summary>
        /// Seeks a specific position in the stream.
        /// </summary>
        /// <param name="offset">The position to seek to.</param>
        /// <param name="origin">The origin where the position is located.</param>
        /// <returns>The new position in the stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            CheckIfDisposed();
            return m_innerStream.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The size of the new stream.</param>
        public override void SetLength(long value)
        {
            CheckIfDisposed();
            m_innerStream.SetLength(value);
        }

        /// <summary>
        /// Reads data from the inner stream.
        /// </summary>
        /// <param name="buffer">The buffer to start filling.</param>
        /// <param name="offset">The offset into the buffer at which the stream begins.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            // This base passes bytes through unchanged; any encoding is left to overriding
            // classes.
            return m_innerStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Writes data to the inner stream.
        /// </summary>
        /// <param name="buffer">The buffer to write data from.</param>
        /// <param name="offset">The offset into the buffer at which the stream begins.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckIfDisposed();
            m_innerStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Reads a byte from the inner stream.
        /// </summary>
        /// <returns>The number of bytes read or -1 if there is no more data.</returns>
        public override int ReadByte()
        {
            CheckIfDisposed();
            return m_innerStream.ReadByte();
        }

        /// <summary>
        /// Writes a byte to the inner stream.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public override void WriteByte(byte value)
        {
            CheckIfDisposed();
            m_innerStream.WriteByte(value);
        }

        /// <summary>
        /// Disposes of unmanaged and optionally managed resources.
        /// </summary>
        /// <param name="disposing">true to release managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Flush the rest of the stream
                try
                {
                    // Buffered data is flushed before the inner stream is closed. A flush failure,
                    // including one on the finalizer path, is ignored so disposal always
                    // completes.
                    Flush();
                }
                catch
                {
                }
                // The inner stream is closed only on explicit disposal. From the finalizer it may
                // already have been finalized itself.
                if (disposing)
                {
                    // Close the inner stream
                    m_innerStream.Close();
                }

                // Release unmanaged resources
                m_innerStream = null;

                // Make sure this stuff doesn't get called again
                m_disposed = true;
            }
        }

        /// <summary>
        /// Checks if this object has been destroyed and throws an ObjectDisposedException if it has.
        /// </summary>
        private void CheckIfDisposed()
        {
            if (m_disposed)
                throw new ObjectDisposedException("TransientStream", "Cannot access a stream once it has been closed.");
        }

        /// <summary>
        /// Prevents creation of the object without an inner stream.
        /// </summary>
        private FtpDataStream()
        {
        }

        /// <summary>
        /// Destroys this object.
        /// </summary>
        ~FtpDataStream()
        {
            // Dispose of unmanaged resources
            Dispose(false);
        }

        #endregion
    }
}
