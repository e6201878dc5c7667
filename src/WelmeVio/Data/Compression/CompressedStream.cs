using System;
using System.IO;
using System.Reflection;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Compression
{
    /// <summary>
    /// Stream that compresses data written to it and decompresses data read from it
    /// </summary>
    public class CompressedStream : Stream
    {
        private Stream              m_stream;
        private Compressor          m_compressor;
        private Decompressor        m_decompressor;
        private bool                m_delayedInitialization;
        /// <summary>
        /// Raw bytes read from the inner stream, up to 32768 at a time. m_compressedOffset and
        /// m_compressedCount mark the part not yet handed to the decompressor.
        /// </summary>
        private byte[]              m_compressed = new byte[CompressedStream.m_readSize];
        private CompressionMethod   m_compressionMethod;
        private CompressionLevel    m_compressionLevel;
        /// <summary>
        /// Output of the last Decompress call. m_decompressedOffset and m_decompressedCount mark
        /// the part not yet copied to a caller, so it survives from one Read to the next.
        /// </summary>
        private byte[]              m_decompressed;
        private int                 m_decompressedCount;
        private int                 m_decompressedOffset;
        private int                 m_compressedCount;
        private int                 m_compressedOffset;
        /// <summary>
        /// Set when the inner stream returns 0 bytes or the decompressor reports the end of the
        /// compressed data. Dispose also sets it, so the final Write tells the compressor to
        /// finish.
        /// </summary>
        private bool                m_endOfData;
        private const  int          m_readSize = 32768;
        private bool                m_transient;
        /// <summary>
        /// Bytes that followed the end of the compressed data. It starts empty and becomes null
        /// once GetRemainingStream has handed it out.
        /// </summary>
        private byte[]              m_remainingBytes = new byte[0];
        private bool                m_noCompression;
        private bool                m_disposed;
        private bool                m_dataWritten;
        private bool                m_useZlibHeaders;
        /// <summary>
        /// Static, so the PPMd assembly is looked up once and then shared by every instance.
        /// </summary>
        private static Assembly     m_ppmdAssembly;

        /// <summary>
        /// Initializes a CompressedStream instance using the Deflated compression method at the highest compression level
        /// </summary>
        /// <param name="inner">the inner data stream</param>
        /// <exception cref="ArgumentNullException">if the inner stream is null</exception>
        public CompressedStream(Stream inner) : this(inner, CompressionMethod.Deflated, CompressionLevel.Highest)
        {
        }

        /// <summary>
        /// Initializes a CompressedStream instance with compressed data to be decompressed
        /// </summary>
        /// <param name="inner">the inner data stream</param>
        /// <param name="method">the compression method to be used</param>
        /// <param name="level">the compression level to be used</param>
        /// <exception cref="ArgumentNullException">if the inner stream is null</exception>
        public CompressedStream(Stream inner, CompressionMethod method, CompressionLevel level) : this(inner, (Compressor) null, (Decompressor) null)
        {
            // A method value above 127 stands for the member plus 128 and requests zlib headers.
            // The 128 is removed before the value is validated.
            if ((int) method > 127)
            {
                m_useZlibHeaders = true;
                method -= 128;
            }

            // With zlib headers, Stored or level None still go through an engine instead of
            // passing bytes straight through.
            bool forceDelayedInitialization = m_useZlibHeaders;

            // A level above 127 is the level plus 128 and likewise forces the engine path. Only
            // the method is checked; the level goes to the compressor as an int.
            if ((int) level > 127)
            {
                forceDelayedInitialization = true;
                level -= 128;
            }

            if (!Enum.IsDefined(typeof(CompressionMethod), method))
            {
                ThrowException.ThrowArgumentOutOfRangeException("method", method, "The compression method is not a valid CompressionMethod member.");
            }

            m_compressionMethod = method;
            m_compressionLevel = level;
            // Engines are created on the first Read or Write, so this instance can serve either
            // direction. CanRead and CanWrite rely on this flag.
            m_delayedInitialization = true;

            if (!forceDelayedInitialization)
            {
                // Pass-through mode: Read and Write go straight to the inner stream and no engine
                // is ever created.
                if (m_compressionMethod == CompressionMethod.Stored || level == CompressionLevel.None)
                {
                    m_noCompression = true;
                }
            }
        }

        /// <summary>
        /// Initializes a CompressedStream instance with data to be compressed using a specified Compressor.
        /// </summary>
        /// <param name="inner">the inner data stream</param>
        /// <param name="compressor">the compressor to be used</param>
        /// <exception cref="ArgumentNullException">if the inner parameter is null</exception>
        public CompressedStream(Stream inner, Compressor compressor) : this(inner, compressor, (Decompressor) null)
        {
        }

        /// <summary>
        /// Initializes a CompressedStream instance with compressed data to be decompressed using a specified Decompressor.
        /// </summary>
        /// <param name="inner">the inner data stream</param>
        /// <param name="decompressor">the decompressor to be used</param>
        /// <exception cref="ArgumentNullException">if the inner parameter is null</exception>
        public CompressedStream(Stream inner, Decompressor decompressor) : this(inner, (Compressor) null, decompressor)
        {
        }

        /// <summary>
        /// Initializes a CompressedStream instance with compressed data to be decompressed using a specified Decompressor and
        /// a specified Compressor in order to be recompressed.
        /// </summary>
        /// <param name="inner">the inner data stream</param>
        /// <param name="compressor">the compressor to be used</param>
        /// <param name="decompressor">the decompressor to be used</param>
        /// <exception cref="ArgumentNullException">if the inner parameter is null</exception>
        public CompressedStream(Stream inner, Compressor compressor, Decompressor decompressor)
        {
            // Check the parameters
            if (inner == null)
            {
                throw new ArgumentNullException("inner", "The inner stream parameter cannot be null.");
            }

            try
            {
                // Initialize the CompressedStream instance
                m_stream = inner;
                m_compressor = compressor;
                m_decompressor = decompressor;
            }
            catch (Exception e)
            {
                if (ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }

                throw new CompressionInternalException("An unexpected internal failure prevented the CompressedStream object from being initialized properly.", e);
            }
        }

        #region Stream methods

        /// <summary>
        /// Gets a value indicating whether the CompressedStream will decompress the current inner stream.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                this.CheckIfDisposed();

                if (m_noCompression)
                {
                    return m_stream.CanRead;
                }

                // When engines were supplied explicitly, the delayed flag is false and reading
                // needs a decompressor.
                return m_stream.CanRead && (m_delayedInitialization || m_decompressor != null);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the CompressedStream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                this.CheckIfDisposed();

                // Always false.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the CompressedStream will compress data to the current inner stream.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                this.CheckIfDisposed();

                if (m_noCompression)
                {
                    return m_stream.CanWrite;
                }

                return m_stream.CanWrite && (m_delayedInitialization || m_compressor != null);
            }
        }

        /// <summary>
        /// Gets the inner stream from which to decompress data from or to compress data to.
        /// </summary>
        public Stream InnerStream => this.m_stream;

        /// <summary>
        /// Throws NotSupportedException because a CompressedStream object does not support this method.
        /// </summary>
        /// <exception cref="NotSupportedException">every time this function is called</exception>
        public override long Length
        {
            get { throw new NotSupportedException("A CompressedStream object is not seekable."); }
        }

        /// <summary>
        /// Throws NotSupportedException because a CompressedStream object does not support this method.
        /// </summary>
        /// <exception cref="NotSupportedException">every time this function is called</exception>
        public override long Position
        {
            get { throw new NotSupportedException("A CompressedStream object is not seekable."); }
            set { throw new NotSupportedException("A CompressedStream object is not seekable."); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the base stream can be closed when the CompressedStream object is disposed.
        /// </summary>
        public bool Transient
        {
            get
            {
                this.CheckIfDisposed();
                return m_transient;
            }

            set
            {
                this.CheckIfDisposed();
                m_transient = value;
            }
        }

        /// <summary>
        /// Writes the buffered pending output to the underlying stream and flushes it as well.
        /// </summary>
        public override void Flush()
        {
            this.CheckIfDisposed();

            if (!m_noCompression)
            {
                // An empty Write makes the engine emit what it has buffered. Nothing is sent
                // before the first non-empty Write.
                if (m_dataWritten && this.CanWrite)
                {
                    this.Write(new byte[0], 0, 0);
                }
            }

            m_stream.Flush();
        }

        /// <summary>
        /// Throws NotSupportedException as CompressedStream is not a seekable stream.
        /// </summary>
        /// <param name="offset">ignored</param>
        /// <param name="origin">ignored</param>
        /// <exception cref="NotSupportedException">every time this function is called</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("A CompressedStream object is not seekable.");
        }

        /// <summary>
        /// Throws NotSupportedException as CompressedStream is not a seekable stream.
        /// </summary>
        /// <param name="value">ignored</param>
        /// <exception cref="NotSupportedException">every time this function is called</exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("A CompressedStream object is not seekable.");
        }

        /// <summary>
        /// Reads a sequence of bytes from the inner stream and decompresses it after having advanced the position within the stream
        /// by the number of bytes read
        /// </summary>
        /// <param name="buffer">the array of bytes to receive the decompressed bytes read from the inner stream</param>
        /// <param name="offset">the location in buffer to receive the bytes read from the inner stream</param>
        /// <param name="count">the number of decompressed bytes to read from the inner stream</param>
        /// <returns>the number of bytes actually read, or 0 if the end of the inner stream was reached</returns>
        /// <exception cref="NotSupportedException">if the inner stream does not support reading or if not instanced with compressed data</exception>
        /// <exception cref="ArgumentNullException">if the buffer parameter is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the offset or count parameter are less than zero or if offset plus count are greater than the
        /// buffer length</exception>
        /// <exception cref="ObjectDisposedException">if the CompressedStream instance had already been closed.</exception>
        /// <exception cref="IOException">if an I/O error occurs</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            this.CheckIfDisposed();

            if (m_noCompression)
            {
                // Pass-through skips the argument checks below and relies on the inner stream's
                // own Read.
                return m_stream.Read(buffer, offset, count);
            }

            if (!this.CanRead)
            {
                throw new NotSupportedException("This CompressedStream object does not support reading or decompressing.");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter cannot be less than zero.");
            }

            if (count < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
            }

            if (count > (buffer.Length - offset))
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
            }

            try
            {
                // Initialize the Decompressor object instance if not already done so
                if (m_decompressor == null)
                {
                    // The engine is created on the first Read and kept. BWT uses the BZip2 engine
                    // with bSmallSig set to 1.
                    switch (m_compressionMethod)
                    {
                        case CompressionMethod.Deflated:
                            m_decompressor = new ManagedDeflateDecompressor(m_useZlibHeaders);
                            break;

                        case CompressionMethod.Deflated64:
                            m_decompressor = new ManagedDeflate64Decompressor(m_useZlibHeaders);
                            break;

                        case CompressionMethod.BZip2:
                            m_decompressor = new ManagedBZip2Decompressor();
                            break;

                        case CompressionMethod.BWT:
                            m_decompressor = new ManagedBZip2Decompressor((char) 1);
                            break;

                        case CompressionMethod.PPMd:
                            // The PPMd engine lives in a separate assembly that is found by name
                            // on first use.
                            if (m_ppmdAssembly == null)
                            {
                                m_ppmdAssembly = this.LoadAssemblyByDisplayName("WelmeVio.Data.Compression.PPMd");
                            }

                            m_decompressor = new ManagedPPMdDecompressor(m_ppmdAssembly);
                            break;

                        default:
                            throw new CompressionInternalException("Unknown CompressionMethod value");
                    }
                }

                // Loop until enough bytes have been read
                int readBytes = 0;

                while (true)
                {
                    // Any bytes left in the output buffer of the decompression engine ?
                    if (m_decompressedCount > 0)
                    {
                        // Output left over from an earlier pass or call is served first, never
                        // more than the caller still wants.
                        int copyCount = count > m_decompressedCount ? m_decompressedCount : count;

                        if (copyCount > 0)
                        {
                            Buffer.BlockCopy(m_decompressed, m_decompressedOffset, buffer, offset, copyCount);
                            m_decompressedOffset += copyCount;
                            m_decompressedCount -= copyCount;

                            offset += copyCount;
                            count -= copyCount;

                            readBytes += copyCount;

                            // The buffer is released once drained, so the next pass asks the
                            // engine for more.
                            if (m_decompressedCount == 0)
                            {
                                // Reset the buffer
                                m_decompressed = null;
                                m_decompressedOffset = 0;
                            }
                        }
                    }
                    else if (m_decompressedCount == 0)
                    {
                        m_decompressed = null;
                    }

                    // Is there anything left to read ?
                    if (count == 0 || m_endOfData)
                    {
                        // Stop when the request is filled or the data has ended. Output still
                        // buffered at that point is served by the next Read.
                        break;
                    }

                    // Read some more bytes, if necessary
                    if (m_compressedCount == 0)
                    {
                        // Refill only when the previous block is used up. A 0-byte read marks end
                        // of data, but Decompress is still called once below with an empty chunk
                        // and endOfData true so the engine can finish.
                        m_compressedOffset = 0;
                        m_compressedCount = m_stream.Read(m_compressed, 0, m_compressed.Length);
                        m_endOfData = m_compressedCount == 0;
                    }

                    // Send it to the Decompressor object to decompress main data for transmission to calling function
                    int chunk = m_compressedCount > 1024 ? 1024 : m_compressedCount;
                    int remaining = 0;

                    // At most 1024 compressed bytes go to the engine per pass, so a full
                    // 32768-byte block takes 32 passes. endOfData is passed by ref so the engine
                    // can set it when it finds the end of the compressed stream.
                    m_decompressedCount = m_decompressor.Decompress(m_compressed, m_compressedOffset, chunk, ref m_endOfData,
                                                                    out m_decompressed, out remaining);

                    if (remaining > 0)
                    {
                        // remaining counts bytes at the tail of this chunk that lie past the end
                        // of the compressed data. For example, with a chunk at offset 2048 of size
                        // 1024 and remaining 100, bytes 2972 to the end of the read block are kept.
                        m_remainingBytes = new byte[remaining + m_compressedCount - chunk];
                        Buffer.BlockCopy(m_compressed, m_compressedOffset + chunk - remaining, m_remainingBytes, 0, m_remainingBytes.Length);
                    }

                    m_compressedOffset += chunk;
                    m_compressedCount -= chunk;
                }

                return readBytes;
            }
            catch (IOException)
            {
                // CompressionException and CompressionInternalException derive from IOException,
                // so engine errors pass through here unchanged.
                throw;
            }
            catch (Exception e)
            {
                if (ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }

                throw new CompressionInternalException(e);
            }
        }

        /// <summary>
        /// Compresses a sequence of bytes to be written to the inner stream after having advanced the position within the stream by the
        /// number of bytes written.
        /// </summary>
        /// <param name="buffer">the array of bytes to compress</param>
        /// <param name="offset">the location in buffer from which to copy bytes</param>
        /// <param name="count">the number of bytes to compress to the inner stream from the source array of bytes</param>
        /// <exception cref="NotSupportedException">if the inner stream does not support writing or if not instanced to compress data</exception>
        /// <exception cref="ArgumentNullException">if the buffer parameter is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">if the offset or count parameter are less than zero or if offset plus count are greater than the
        /// buffer length</exception>
        /// <exception cref="ObjectDisposedException">if the CompressedStream instance had already been closed.</exception>
        /// <exception cref="IOException">if an I/O error occurs</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.CheckIfDisposed();

            if (m_noCompression)
            {
                m_stream.Write(buffer, offset, count);
                return;
            }

            // Validate parameters
            if (!this.CanWrite)
            {
                throw new NotSupportedException("This CompressedStream object does not support writing or compressing.");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter cannot be less than zero.");
            }

            if (count < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
            }

            if (count > (buffer.Length - offset))
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
            }

            try
            {
                if (!m_dataWritten)
                {
                    // Latches true on the first non-empty Write. Empty Writes before that create
                    // no engine and write nothing.
                    m_dataWritten = count > 0;
                }

                if (m_dataWritten)
                {
                    // Initialize the Compressor object instance if not already done so
                    if (m_compressor == null)
                    {
                        switch (m_compressionMethod)
                        {
                            case CompressionMethod.Deflated:
                                m_compressor = new ManagedDeflateCompressor((int) m_compressionLevel, m_useZlibHeaders);
                                break;

                            case CompressionMethod.Deflated64:
                                m_compressor = new ManagedDeflate64Compressor((int) m_compressionLevel, m_useZlibHeaders);
                                break;

                            case CompressionMethod.BZip2:
                                m_compressor = new ManagedBZip2Compressor((int) m_compressionLevel);
                                break;

                            case CompressionMethod.BWT:
                                m_compressor = new ManagedBZip2Compressor((int) m_compressionLevel, (char) 1);
                                break;

                            case CompressionMethod.PPMd:
                                if (m_ppmdAssembly == null)
                                {
                                    m_ppmdAssembly = this.LoadAssemblyByDisplayName("WelmeVio.Data.Compression.PPMd");
                                }

                                m_compressor = new ManagedPPMdCompressor(m_ppmdAssembly);
                                break;

                            default:
                                throw new CompressionInternalException("Unknown CompressionMethod value");
                        }
                    }

                    // Send it to the Compressor object
                    byte[] zip = null;
                    // m_endOfData is only true on the call made from Dispose, which makes the
                    // engine complete its output. The returned array may be the engine's reused
                    // buffer, so it is written out at once.
                    int zipBytes = m_compressor.Compress(buffer, offset, count, m_endOfData, out zip);

                    if (zipBytes > 0)
                    {
                        // Write the zip bytes to the real stream
                        m_stream.Write(zip, 0, zipBytes);
                    }
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (NotSupportedException e)
            {
                // A NotSupportedException from the engine or the inner stream is rethrown with
                // this stream's own message, keeping the original as the inner exception.
                throw new NotSupportedException("This CompressedStream object does not support writing or compressing.", e);
            }
            catch (Exception e)
            {
                if (ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }

                throw new CompressionInternalException(e);
            }
        }

        #endregion

        #region CompressedStream methods

        /// <summary>
        /// Gets a stream instance positionned at the beginning of any remaining uncompressed bytes.
        /// </summary>
        /// <returns>a stream instance</returns>
        /// <exception cref="InvalidOperationException">if Transient is false or if the end of the compressed stream has not been reached</exception>
        public Stream GetRemainingStream()
        {
            this.CheckIfDisposed();

            // Transient is required so that Dispose does not close the inner stream the returned
            // stream is built on.
            if (!this.Transient)
            {
                throw new InvalidOperationException("An attempt was made to access the remaining data while the CompressedStream is not transient.");
            }

            if (!m_endOfData)
            {
                throw new InvalidOperationException("An attempt was made to access the remaining stream before the end of the CompressedStream was reached.");
            }

            // Single use: the leftover array is released after the first call.
            if (m_remainingBytes == null)
            {
                throw new NotSupportedException("GetRemainingStream can only be called once.");
            }

            Stream result = new CombinedStream(m_remainingBytes, m_stream);
            m_remainingBytes = null;

            return result;
        }
        #endregion

        #region IDisposable methods

        private CompressedStream()
        {
        }

        /// <summary>
        /// Finalizes the object
        /// </summary>
        ~CompressedStream()
        {
            // Finalizer path: it still tries to finish written data, but errors are dropped and
            // the inner stream is not closed.
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanged resources used by the Stream
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                try
                {
                    if (m_dataWritten)
                    {
                        // End of data is set before Flush so the final empty Write tells the
                        // compressor to complete its output.
                        m_endOfData = true;
                        this.Flush();
                    }
                }
                catch (NotSupportedException)
                {
                    // Swallow that one
                }
                catch (Exception e)
                {
                    // Exceptions are rethrown only from Dispose(true). From the finalizer they are
                    // dropped.
                    if (disposing)
                    {
                        if (ExceptionFilter.IsPublicException(e))
                        {
                            throw;
                        }

                        throw new CompressionInternalException(e);
                    }
                }

                if (disposing)
                {
                    // When Transient is true, the inner stream is left open for
                    // GetRemainingStream.
                    if (!m_transient)
                    {
                        m_stream.Close();
                    }

                    IDisposable target = m_compressor as IDisposable;

                    if (target != null)
                    {
                        target.Dispose();
                    }

                    if (((target = m_decompressor as IDisposable)) != null)
                    {
                        target.Dispose();
                    }

                    // Ensure that the engine will be recreated if the next access is before the reusable CompressedStream is garbage collected
                    m_compressor = null;
                    m_decompressor = null;
                }

                // m_stream is dropped on both paths. Any member that calls CheckIfDisposed throws
                // after this.
                m_stream = null;
                m_disposed = true;
            }
        }

        private void CheckIfDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("CompressedStream", "Cannot access a stream once it has been closed.");
            }
        }
        #endregion

        /// <summary>
        /// Returns the first loaded assembly whose simple name contains the text. Otherwise it
        /// tries AppDomain.Load, then Assembly.Load, swallowing load errors, and returns null if
        /// all three fail.
        /// </summary>
        private Assembly LoadAssemblyByDisplayName(string assemblyDisplayName)
        {
            Assembly result = null;

            // First search already loaded assemblies
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly thisAssembly in assemblies)
            {
                // This is a substring match, so any loaded assembly whose name merely includes the
                // text is also accepted.
                if (thisAssembly.GetName().Name.Contains(assemblyDisplayName))
                {
                    result = thisAssembly;
                    break;
                }
            }

            if (result == null)
            {
                try
                {
                    result = AppDomain.CurrentDomain.Load(assemblyDisplayName);
                }
                catch (Exception)
                {
                    // No op ...
                }
            }

            if (result == null)
            {
                try
                {
                    result = Assembly.Load(assemblyDisplayName);
                }
                catch (Exception)
                {
                    // No op ...
                }
            }

            return result;
        }
    }
}
