#region Using directives

using System;
using System.IO;
using WelmeVio.Data.Utils.Exceptions;

#endregion

namespace WelmeVio.Data.Utils.Streams
{ 
    /// <summary>
    /// The stream that can be used for reading/writing from/to records with headers and footers.
    /// </summary>
    internal class HeaderFooterStream : Stream
    {
        #region Fields

        /// <summary>
        /// The disposed flag. If it is set to true, the object has been disposed of.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// The underlying stream.
        /// </summary>
        private Stream m_innerStream;
        /// <summary>
        /// The reserved size of the footer.
        /// </summary>
        private int m_reservedFooter;
        /// <summary>
        /// The footer that have been read but not returned yet.
        /// </summary>
        private byte[] m_bufferedFooter;
        /// <summary>
        /// The number of bytes that are buffered.
        /// </summary>
        private int m_bufferedFooterSize;
        /// <summary>
        /// The transient stream flag. If the flag is set to true,
        /// the inner stream won't be closed upon disposal.
        /// </summary>
        private bool m_transient = false;
        /// <summary>
        /// The end of record stream flag. If it is set to true, the end
        /// of record has been reached.
        /// </summary>
        private bool m_endOfStream = false;

        #endregion

        /// <summary>
        /// The HeaderFooterStream constructor.
        /// </summary>
        /// <param name="innerStream">The inner stream.</param>
        public HeaderFooterStream(Stream innerStream)
        {
            // Ensure that the inner stream is valid.
            if (innerStream == null)
            {
                // Every member relies on m_innerStream being non-null until disposal.
                // CheckIfDisposed treats null as an error.
                throw new ArgumentNullException("innerStream");
            }

            // Save the input stream.
            m_innerStream = innerStream;
        }

        #region Supporting properties

        /// <summary>
        /// Determines whether the stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // CanRead comes from the inner stream unchanged. Footer handling does not affect
                // it.
                return m_innerStream.CanRead;
            }
        }

        /// <summary>
        /// Determines whether the stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // CanSeek comes from the inner stream unchanged. Seeking does not take the
                // held-back bytes into account.
                return m_innerStream.CanSeek;
            }
        }

        /// <summary>
        /// Determines whether the stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // Writes pass straight through, so CanWrite is the inner stream's value.
                return m_innerStream.CanWrite;
            }
        }

        /// <summary>
        /// Gets the length of a stream.
        /// </summary>
        public override long Length
        {
            // This is the length of the inner stream, footer included.
            get 
            { 
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // Return the inner stream length. 
                return m_innerStream.Length; 
            }
        }

        /// <summary>
        /// Gets the position of the stream.
        /// </summary>
        public override long Position
        {
            // This is the inner stream's position. During footer reads it is already past the
            // bytes held back.
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // Return the inner stream position.
                return m_innerStream.Position;
            }
            // Moving the position does not clear the held-back footer or the end flag. Reads after
            // a move still start with footer bytes buffered earlier.
            set
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // Set the inner stream position.
                m_innerStream.Position = value;
            }
        }

        /// <summary>
        /// Inner stream.
        /// </summary>
        public Stream InnerStream
        {
            // Reading from this stream directly bypasses the held-back footer and the end flag.
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                return m_innerStream;
            }
        }

        /// <summary>
        /// The size of the footer. Once reserved, this property is read-only.
        /// </summary>
        public int ReservedFooter
        {
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                return m_reservedFooter;
            }
            // The size must be set before the first Read for the trailer to be held back from the
            // start of the data.
            set
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();
                
                // Check if the value is valid. 
                if (value < 0)
                {
                    // Zero passes this check and turns footer handling off.
                    ThrowException.ThrowArgumentOutOfRangeException(
                        "ReservedFooter", value, "The reserved footer size must be greater than zero."
                    );
                }

                // Check if the value has already been set.
                if (m_bufferedFooterSize != 0)
                {
                    // m_bufferedFooterSize becomes nonzero only after the first Read with a footer
                    // reserved. Before that the size may be set any number of times. After it, any
                    // attempt to set it throws, including one with the same value.
                    throw new NotSupportedException(
                        "An attempt was made to set the reserved footer twice."
                    );
                }

                // Set the value and initialize the data structures.
                m_reservedFooter = value;
                // Allocating a new array discards the old one. The check above allows this only
                // while nothing has been held back yet.
                m_bufferedFooter = new byte[value];
            }
        }

        /// <summary>
        /// The transient stream. If this property is set to true, 
        /// the input stream isn't going to be closed upon disposal. 
        /// </summary>
        public bool Transient
        {
            get
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                return m_transient;
            }
            // Dispose reads this flag only when called with disposing true. The finalizer never
            // closes the inner stream.
            set
            {
                // Ensure that object has not been disposed.
                CheckIfDisposed();

                // Save the value.
                m_transient = value;
            }
        }

        #endregion

        #region Supporting methods

        /// <summary>
        /// Flushes the underlying stream.
        /// </summary>
        public override void Flush()
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Flush the stream.
            m_innerStream.Flush();
        }

        /// <summary>
        /// Sets the position of a stream.
        /// </summary>
        /// <param name="offset">The new position within the stream.</param>
        /// <param name="origin">The base origin.</param>
        /// <returns>The new position.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Return the requested seek position.
            return m_innerStream.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of a stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Set the length. 
            m_innerStream.SetLength(value);
        }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the 
        /// position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes.</param>
        /// <param name="offset">The zero-based byte offset in array at which to begin storing the data read from the stream.</param>
        /// <param name="count">An integer specifying the maximum number of bytes to be read from the stream.</param>
        /// <returns>
        /// The number of bytes read from the stream.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Ensure that there is still some data to read.
            if (m_endOfStream == true)
            {
                // The end of the stream has been reached.
                return 0;
            }

            // Once a call has returned 0, the end flag makes every later call return 0 without
            // touching the inner stream.
            int readLength = 0;
            // With no footer reserved, data passes straight through and nothing is buffered. A
            // zero from the inner stream still sets the end flag below.
            if (ReservedFooter == 0)
            {
                // Use the regular Read method.
                readLength = m_innerStream.Read(buffer, offset, count);
            }
            else
            {
                // The buffer that is going to be use for storing data.
                byte[] src = buffer;
                // The offset.
                int off = offset;
                // The maximum length.
                int len = count;
                // The temporary buffer flag. If flag is set to true,
                // the temporary buffer will be used.
                bool usingTemporaryBuffer = false;

                // Since the requested count cannot hold more than the footer, use a temporary buffer.
                if (count <= ReservedFooter)
                {
                    // Create the temporary buffer.
                    src = new byte[ReservedFooter + count];

                    // Set the offsets and limits.
                    off = 0;
                    // The temporary buffer has room for the held-back bytes plus count, so up to
                    // count bytes are left for the caller. With ReservedFooter 4 and count 2, it
                    // holds 6 bytes: 4 go back into the footer and at most 2 are returned.
                    len = ReservedFooter + count;

                    // Remember that the temporary buffer is used.
                    usingTemporaryBuffer = true;
                }

                // Check if there is any buffered data.
                if (m_bufferedFooterSize > 0)
                {
                    // Copy the buffered data.
                    Array.Copy(
                        m_bufferedFooter, 0, src, off,
                        m_bufferedFooterSize
                    );
                    // Increase the offset.
                    off += m_bufferedFooterSize;
                    // Decrease the length.
                    len -= m_bufferedFooterSize;
                }

                // Save the number of bytes that have been read.
                readLength = m_bufferedFooterSize;

                // Read from the stream until it is all read or there is nothing to read.
                while (len > 0)
                {
                    // Read from the underlying stream.
                    int retVal = m_innerStream.Read(src, off, len);
                    // A zero from the inner stream means it has no more data. Any other count is
                    // kept and the loop goes on, because a single Read may return fewer bytes than
                    // asked. The held-back bytes must be the last ones actually read, not the end
                    // of an unfilled area.
                    if (retVal == 0)
                    {
                        // If the length is zero, there is nothing left to read from the stream.
                        break;
                    }

                    // Increase the number of bytes that have been read.
                    readLength += retVal;
                    // Increase the offset.
                    off += retVal;
                    // Decrease the length (we can still read max "len"). 
                    len -= retVal;
                }

                // There is not enough data in the stream.
                if (readLength < m_reservedFooter)
                {
                    // This happens only when the buffered bytes plus the new ones total fewer than
                    // ReservedFooter. That can only be the first read after a footer is reserved,
                    // when the inner stream holds fewer bytes than the footer. After that the
                    // buffered size always equals ReservedFooter.
                    throw new IOException(
                        "There is not enough data in the stream."
                    );
                }

                // Copy the footer.
                Array.Copy(
                    src, off - m_reservedFooter, 
                    m_bufferedFooter, 0, ReservedFooter
                );
                // The held-back bytes are the last ReservedFooter bytes read so far. With
                // ReservedFooter 4 and count 10, the first call reads 10 bytes into the caller's
                // buffer, keeps bytes 6..9 as the footer and returns 6. The next call puts those 4
                // bytes at the front and reads up to 6 more.
                m_bufferedFooterSize = ReservedFooter;
                // Decrease the read length so only the data length is returned.
                readLength -= ReservedFooter;

                // Check if a temporary buffer was used.
                if (usingTemporaryBuffer == true)
                {
                    // Copy the read data length.
                    Array.Copy(src, 0, buffer, offset, readLength);
                }
            }

            // If nothing was read, there is no data left apart from the buffered footer.
            // Evaluate it as the end of the stream.
            if (readLength == 0)
            {
                // Set this flag so the the reader can return appropriate data.
                m_endOfStream = true;
            }
            
            // Return the number of bytes that have been read.
            return readLength;
        }

        /// <summary>
        /// Writes data to the underlying stream and advances the current position by the number of written bytes.
        /// </summary>
        /// <param name="buffer">This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in array at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Write the buffer.
            m_innerStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Copies the held-back footer and returns ReservedFooter. The bytes are the last
        /// ReservedFooter bytes seen by the latest Read. They are the record's trailer only after
        /// Read has returned 0. Before the first read nothing has been held back.
        /// </summary>
        public int GetFooter(byte[] buffer, int index)
        {
            // Ensure that object has not been disposed.
            CheckIfDisposed();

            // Check parameters first.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (index < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException(
                    "index", index, "The index cannot be less than zero."
                );
            }
            // This check also catches an index past the end of the buffer, because the difference
            // becomes negative. With a 10-byte buffer, index 8 and a 4-byte footer, only 2 bytes
            // fit, so it throws.
            if (buffer.Length - index < ReservedFooter)
            {
                throw new ArgumentException(
                    "The buffer cannot hold all the buffered footer.", "buffer"
                );
            }

            // Copy the data.
            if (ReservedFooter > 0)
            {
                // When no footer size has been set, m_bufferedFooter is still null. This check
                // keeps Array.Copy from being called with a null source.
                Array.Copy(
                    m_bufferedFooter, 0, 
                    buffer, index, ReservedFooter
                );
            }

            // Return the number of bytes that have been copied.
            return ReservedFooter;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Destructor.
        /// </summary>
        ~HeaderFooterStream()
        {
            // Perform the cleanup with no transient handling.
            Dispose(false);
        }

        /// <summary>
        /// Disposes the stream by closing the inner stream unless it is transient.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Check if the object has already been disposed of.
            if (m_disposed == false)
            {
                // The object has not been disposed of yet. Check if the call originates from the
                // destructor or from the method call.
                if (disposing == true && m_transient == false)
                {
                    // The Dispose method is called from within the code. Therefore, it is necessary
                    // to close the output stream.
                    m_innerStream.Close();
                }

                // Remove the input stream.
                m_innerStream = null;

                // Mark the object as disposed.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Checks if the object has been disposed of.
        /// </summary>
        private void CheckIfDisposed()
        {
            // Check if the object has been disposed of.
            if (m_disposed == true)
            {
                // Throw the exception.
                throw new ObjectDisposedException(
                    "TransientStream", "Cannot access a stream once it has been closed."
                );
            }
            // Check if the object has been initialized properly.
            if (m_innerStream == null)
            {
                // Throw the exception.
                throw new InvalidOperationException(
                    "An attempt was made to dispose of a non-initialized FormattedChecksumStream."
                );
            }
        }

        #endregion
    }
}
