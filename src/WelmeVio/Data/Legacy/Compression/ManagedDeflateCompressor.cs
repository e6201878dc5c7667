/*
 * Compresses data in chunks with a managed zlib-style deflate engine that the constructor sets up
 * once through XZLib.DeflateInit2. Each Compress call feeds one input chunk into the same z_stream
 * and returns the output produced so far in a reused internal buffer. A call with data uses
 * Z_NO_FLUSH, an empty non-final call does a sync flush, and endOfData finishes the stream with
 * Z_FINISH. Engine exceptions are rethrown unchanged when ExceptionFilter marks them public, and
 * otherwise wrapped in CompressionInternalException.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// Summary description for ManagedDeflateCompressor.
    /// </summary>
    internal class ManagedDeflateCompressor : Compressor
    {
        #region Private Variables

        // Our deflate stream which is used for compression.
        private z_stream_s          m_zstream;
        /// <summary>
        /// Output buffer kept across calls and handed back to the caller; its contents are
        /// overwritten by the next Compress call.
        /// </summary>
        private byte[]              m_compressionBuffer;
        /// <summary>
        /// Set after an empty, non-final call has done a sync flush, so a second empty call in a
        /// row returns nothing instead of flushing again.
        /// </summary>
        private bool					m_flushCalled;

        #endregion

        #region Constructors & Destructor

        public ManagedDeflateCompressor( int compressionLevel ) :
            this(compressionLevel, false)
        { }

        public ManagedDeflateCompressor( int compressionLevel, bool useZlibHeaders )
        {
            try
            {
                // Create all the dependent streams.
                m_zstream = new WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed.z_stream_s();
                // As in zlib, a positive value asks for zlib headers and a negative one for raw
                // deflate, e.g. 15 becomes -15 without headers.
                int windowBits = useZlibHeaders ? MaxWindowBits : -MaxWindowBits;

                // Method and MaxWindowBits are virtual, so a subclass can change the method id and
                // window size passed here; 8 is the memory level.
                if(XZLib.DeflateInit2(
                    m_zstream, compressionLevel, this.Method, windowBits,
                    8, CompressionStrategy.Z_DEFAULT_STRATEGY ) != ReturnCode.Z_OK)
                {
                    throw new CompressionException
                        ("Unable to initialize the managed deflate compression engine.");
                }
            }
            catch(CompressionException)
            {
                // Rethrow the exception.
                throw;
            }
            catch(System.Exception nativeException)
            {
                // Exceptions marked public propagate unchanged; any others are wrapped so callers
                // see only compression exception types.
                if(ExceptionFilter.IsPublicException(nativeException))
                {
                    throw;
                }
                throw new CompressionInternalException(nativeException);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Method id handed to DeflateInit2; 8 is the zlib deflate method.
        /// </summary>
        public virtual int Method { get { return 8; } }

        /// <summary>
        /// Base-2 log of the window size, so 15 means a 32768-byte window.
        /// </summary>
        public virtual int MaxWindowBits { get { return 15; } }

        #endregion

        #region IDataTransform Members

        /// <summary>
        /// Returns how many bytes at the start of compressed belong to this call; the array itself
        /// may be longer.
        /// </summary>
        public override int Compress(
            byte[] buffer, int offset, int count, bool endOfData, out byte[] compressed)
        {
            if ( buffer == null )
            {
                throw new System.ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if(offset < 0)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException(
                    "offset", offset, "The offset parameter must be zero.");
            }

            if(count < 0)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException(
                    "count", count, "The count parameter cannot be less than zero.");
            }
            // Written as a subtraction so that offset plus count cannot overflow.
            if(count > buffer.Length - offset)
            {
                WelmeVio.Data.Legacy.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException(
                    "count", count, "The count parameter exceeds the buffer's remaining length after offset.");
            }

            try
            {
                int compressedSize = 0;

                // Repeated empty non-final calls leave the stream untouched and return zero bytes.
                if (count == 0 && m_flushCalled && !endOfData)
                {
                    compressed = new byte[0];
                    return 0;
                }

                if(count > 0)
                {
                    // Initial output estimate of count plus about one ninth plus 12, e.g. 900
                    // input bytes gives 900 + 100 + 12 = 1012.
                    compressedSize = (count + (count / 9)) + 12;
                    m_zstream.next_in = buffer;
                    m_zstream.next_in_index = (uint)offset;
                    m_zstream.avail_in = (uint)count;
                }
                else
                {
                    // This means that someone has called Flush on
                    // the compression stream in turn.
                    compressedSize = 0x10000;
                    m_zstream.next_in = null;
                    m_zstream.next_in_index = 0;
                    m_zstream.avail_in = 0;
                }

                // The buffer only grows; when it is already large enough, its whole length is
                // offered as output space.
                if(m_compressionBuffer == null || m_compressionBuffer.Length < compressedSize)
                {
                    m_compressionBuffer = new byte[compressedSize];
                }
                else
                {
                    compressedSize = m_compressionBuffer.Length;
                }

                m_zstream.next_out = m_compressionBuffer;
                m_zstream.next_out_index = 0;
                m_zstream.avail_out = (uint)compressedSize;

                // total_out counts bytes over the whole stream, so this snapshot lets the bytes
                // written by this call be taken as the difference.
                ulong amountCompressed = m_zstream.total_out;

                if(endOfData)
                {
                    // let the compressor finish.
                    ReturnCode retVal = XZLib.Deflate(m_zstream,FlushValue.Z_FINISH);

                    // Under Z_FINISH, Z_OK means output space ran out first; the buffer grows by
                    // 65536 bytes, keeps what was written and resumes after it, e.g. a full
                    // 1012-byte buffer becomes 66548 bytes with index 1012 and 65536 bytes free.
                    while(retVal == ReturnCode.Z_OK)
                    {
                        compressedSize = compressedSize + 0x10000;

                        // create a resized buffer and copy the data back in
                        byte[] tempBuffer = new byte[compressedSize];
                        m_compressionBuffer.CopyTo(tempBuffer, 0);

                        m_compressionBuffer = tempBuffer;
                        // we need to inform it of this change
                        m_zstream.next_out = m_compressionBuffer;
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - amountCompressed);
                        m_zstream.avail_out = (uint)compressedSize - (uint)(m_zstream.total_out - amountCompressed);

                        retVal = XZLib.Deflate(m_zstream, FlushValue.Z_FINISH);
                    }

                    // Only Z_STREAM_END counts as a finished stream.
                    if(retVal == ReturnCode.Z_STREAM_END)
                    {
                        compressedSize = (int)(m_zstream.total_out - amountCompressed);
                    }
                    else
                    {
                        throw new CompressionException("Expected end of stream not found");
                    }
                }
                else
                {
                    FlushValue flush = FlushValue.Z_NO_FLUSH;
                    // Cleared on every non-final call, so a later empty call flushes again.
                    m_flushCalled = false;
                    if (count == 0)
                    {
                        // we've flushed the data
                        m_flushCalled = true;
                        flush = FlushValue.Z_SYNC_FLUSH;
                    }

                    ReturnCode retVal = XZLib.Deflate(m_zstream, flush);

                    // Growth here is needed only while input remains and the output space is full.
                    while(m_zstream.avail_out == 0 && m_zstream.avail_in != 0)
                    {
                        compressedSize = compressedSize + 0x10000;

                        // create a resized buffer and copy the data back in
                        byte[] tempBuffer = new byte[compressedSize];
                        m_compressionBuffer.CopyTo(tempBuffer, 0);

                        m_compressionBuffer = tempBuffer;
                        // we need to inform it of this change
                        m_zstream.next_out = m_compressionBuffer;
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - amountCompressed);
                        m_zstream.avail_out = (uint)compressedSize - (uint)(m_zstream.total_out - amountCompressed);

                        retVal = XZLib.Deflate(m_zstream, flush);
                    }

                    // Any return other than Z_OK is treated as a failure.
                    if(retVal == ReturnCode.Z_OK)
                    {
                        compressedSize = (int)(m_zstream.total_out - amountCompressed);
                    }
                    else
                    {
                        throw new CompressionException("Expected end of stream not found");
                    }
                }

                // The caller receives the internal buffer itself rather than a trimmed copy.
                compressed = m_compressionBuffer;
                return compressedSize;
            }
            catch(CompressionException)
            {
                // Rethrow the exception
                throw;
            }
            catch(System.Exception nativeException)
            {
                if(ExceptionFilter.IsPublicException(nativeException))
                {
                    throw;
                }
                throw new CompressionInternalException(nativeException);
            }
        }

        #endregion
    }
}
