using System.IO;
using WelmeVio.Data.Legacy.Utils.Exceptions;

namespace WelmeVio.Data.Legacy.Utils.Streams
{
    #region HeaderFooterStream Class

    /// <summary>
    /// Summary description for HeaderFooterStream.
    /// </summary>
    
    internal class HeaderFooterStream : Stream
    {
        // Fields
        private bool m_disposed;
        private Stream m_innerStream;

        /// <summary>
        /// Number of trailing bytes withheld from Read. Zero makes Read a plain pass-through to the
        /// inner stream.
        /// </summary>
        private int m_reservedFooter;
        /// <summary>
        /// Holds the last m_reservedFooter bytes read so far; once the data is exhausted these are
        /// the footer. m_bufferedFooterSize stays zero until the first Read with a footer and then
        /// equals m_reservedFooter.
        /// </summary>
        private byte[] m_bufferedFooter;
        private int m_bufferedFooterSize;

        private bool m_transient;
        /// <summary>
        /// Latched once Read returns 0, so later reads return 0 without touching the inner stream.
        /// </summary>
        private bool m_endOfStream;

        #region Constructors & Finalizer

        /// <summary>
        /// Seek, Length, Position and Write go straight to the inner stream, so only Read honours
        /// the reserved footer.
        /// </summary>
        public HeaderFooterStream(Stream innerStream )
        {
            if(innerStream == null)
            {
                throw new System.ArgumentNullException("innerStream");
            }
            m_innerStream = innerStream;
        }

        #endregion

        #region Implementation of Stream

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

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the inner stream which the filter was built around.
        /// </summary>
        public Stream InnerStream 
        {
            get 
            {
                CheckIfDisposed();
                return m_innerStream; 
            }
        }

        /// <summary>
        /// Gets or sets the amount of data to reserve as a footer after
        /// the stream data has been read. The data can be read after the stream
        /// data has been read.
        /// </summary>
        public int ReservedFooter 
        {
            get 
            { 
                CheckIfDisposed();
                return m_reservedFooter; 
            }
            set 
            { 
                CheckIfDisposed();
                if(value < 0)
                {
                    ThrowException.ThrowArgumentOutOfRangeException(
                        "ReservedFooter", 
                        value, 
                        "The reserved footer size must be greater than zero.");
                }

                // Once bytes are held back, changing the size would lose or misalign them, so the
                // size can only change before the first Read with a footer. Zero is accepted and
                // disables holding back.
                if(m_bufferedFooterSize > 0)
                {
                    throw new System.NotSupportedException("An attempt was made to set the reserved footer twice.");
                }

                m_reservedFooter = value; 
                m_bufferedFooter = new byte[value];
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the stream is transient. 
        /// If the stream is transient the inner stream will not be closed
        /// when this stream is closed.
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

        #endregion

        #region Methods

        /// <summary>
        /// See Stream.Flush() for details.
        /// </summary>
        public override void Flush()
        {
            CheckIfDisposed();
            m_innerStream.Flush();
        }

        /// <summary>
        /// Forwards the seek call to the internal stream.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek( long offset, SeekOrigin origin )
        {
            CheckIfDisposed();
            return m_innerStream.Seek( offset, origin );
        }

        /// <summary>
        /// Forwards the set length call to the internal stream.
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength( long value )
        {
            CheckIfDisposed();
            m_innerStream.SetLength( value );
        }

        #endregion

        #region Implementation of Stream Read & Write

        /// <summary>
        /// See Stream.Read() for details.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read( byte[] buffer, int offset, int count )
        {
            CheckIfDisposed();

            if(m_endOfStream)
            {
                return 0;
            }

            int actualRead = 0;
            if(m_reservedFooter == 0)
            {
                // This means that there is no footer 
                actualRead = m_innerStream.Read( buffer, offset, count );
            }
            else
            {
                // There is a reserved footer so we need to ensure that the footer data 
                // is not read into the buffer.
                byte[] tempBuffer = buffer;
                int tempOffset = offset;
                int tempCount = count;
                bool requiredCopy = false;

                // The caller's buffer must have room for the held bytes plus at least one new byte
                // to return. If count does not exceed the footer, read through a scratch buffer of
                // m_reservedFooter + count bytes instead; e.g. footer 4, count 3 uses 7 bytes and
                // returns at most 3.
                if(count <= m_reservedFooter)
                {
                    // This means that we have to ensure that the footer data 
                    // is or is not read into the buffer. We create a temporary
                    // buffer and then transfer the data into the buffer through
                    // it.
                    tempBuffer = new byte[m_reservedFooter + count];
                    tempOffset = 0;
                    tempCount = m_reservedFooter + count;
                    requiredCopy = true;
                }

                // Bytes held back by the previous call come first, since they precede anything
                // read now.
                if(m_bufferedFooterSize > 0)
                {
                    System.Array.Copy( m_bufferedFooter, 0, tempBuffer, tempOffset, m_bufferedFooterSize );
                    tempOffset += m_bufferedFooterSize;
                    tempCount -= m_bufferedFooterSize;
                }

                actualRead = m_bufferedFooterSize;
                // Keep reading until the buffer is full or the inner stream ends, so the tail held
                // back really is the last bytes seen.
                while(tempCount > 0)
                {
                    int readCount = 0;
    
                    readCount = m_innerStream.Read( tempBuffer, tempOffset, tempCount );

                    if(readCount == 0)
                    {
                        break;
                    }
                    actualRead += readCount;
                    tempOffset += readCount;
                    tempCount -= readCount;
                }

                // Fewer bytes in total than the footer size means the stream cannot even hold its
                // footer.
                if(actualRead < m_reservedFooter)
                {
                    throw new System.IO.IOException("There is not enough data in the stream.");
                }

                // Copy the last m_reservedFooter bytes read back into the local
                // buffer so we can return it away.
                System.Array.Copy( tempBuffer, tempOffset-m_reservedFooter, m_bufferedFooter, 0, m_reservedFooter );
                // The held bytes are removed from the count returned. Example: footer 4, count 10:
                // 4 held bytes plus up to 6 new ones fill the buffer, the last 4 are kept and 6
                // are returned. When the inner stream is exhausted only the held bytes remain, so
                // 0 is returned and the footer is final.
                m_bufferedFooterSize = m_reservedFooter;
                actualRead -= m_reservedFooter;

                if(requiredCopy)
                {
                    // Copy the data to the caller's buffer.
                    System.Array.Copy( tempBuffer, 0, buffer, offset, actualRead );
                }
            }

            // Any zero result latches end of stream, including one from a zero count.
            if(actualRead == 0)
            {
                m_endOfStream = true;
            }

            return actualRead;
        }

        /// <summary>
        /// See Stream.Write() for details.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write( byte[] buffer, int offset, int count )
        {
            CheckIfDisposed();

            m_innerStream.Write( buffer, offset, count );
        }

        /// <summary>
        /// Gets the footer data read from the underlying stream. This
        /// method can only be called after the stream has been read
        /// and the entire data from the stream is read.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetFooter(byte[] buffer, int index)
        {
            CheckIfDisposed();
            if(buffer == null)
            {
                throw new System.ArgumentNullException("buffer");
            }

            if(index < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("index", index, "The index cannot be less than zero.");
            }

            // The destination must fit all reserved bytes from index. Before Read has returned 0,
            // the copied bytes are only the latest held-back tail.
            if(buffer.Length - index < ReservedFooter)
            {
                throw new System.ArgumentException("The buffer cannot hold all the buffered footer.", "buffer");
            }

            if(ReservedFooter > 0)
            {
                System.Array.Copy(m_bufferedFooter, 0, buffer, index, ReservedFooter);
            }
            return ReservedFooter;
        }

        #endregion

        #region Stream Overrides

        /// <summary>
        /// Destroys the instance of the <see cref="HeaderFooterStream"/> class.
        /// </summary>
        ~HeaderFooterStream()
		{
			// Simply call Dispose(false).
			Dispose(false);
		}

        /// <summary>
        /// <see cref="System.IO.Stream.Close()"/>
        /// </summary>
        public override void Close()
        {
            // Dispose(true) lets a non-transient stream close its inner stream, so the finalizer
            // is no longer needed.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Dispose(bool)"/>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if(!m_disposed)
            {
                // On the finalizer path the inner stream is never closed, and a transient stream
                // never closes it either.
                if(disposing && !m_transient)
                {
                    m_innerStream.Close();
                }

                // Clearing the reference makes every later member call fail in CheckIfDisposed.
                m_innerStream = null;
                m_disposed    = true;
            }
        }

        #endregion

        #region Miscellaneous Private & Protected Methods

        /// <summary>
        /// Checks whether the object has been disposed or not. If it has been
        /// disposed it throws an exception.
        /// </summary>
        private void CheckIfDisposed()
        {
            if(m_disposed)
            {
                throw new System.ObjectDisposedException("TransientStream", "Cannot access a " +
                    "stream once it has been closed.");
            }

            if(m_innerStream == null)
            {
                throw new System.InvalidOperationException("An attempt was made " +
                    "to dispose of a non-initialized FormattedChecksumStream.");
            }
        }

        #endregion
    }

    #endregion
}
