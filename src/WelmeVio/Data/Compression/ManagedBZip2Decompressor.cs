using System;

using WelmeVio.Data.Compression.CompressionEngine.Managed;
using static WelmeVio.Data.Compression.CompressionEngine.Managed.BZLib;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Compression
{
    /// <summary>
    /// Provides an instance of a BZip2 decompressor that uses a .NET implementation of the BZLib library.
    /// </summary>
    internal class ManagedBZip2Decompressor : Decompressor
    {
        /// <summary>
        /// Engine state carried across calls. m_decompressionBuffer is reused and returned directly
        /// as output.
        /// </summary>
        private bz_stream m_bzstream;
        private byte[] m_decompressionBuffer;

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Decompressor class with the specified configuration.
        /// </summary>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <param name="small">allows the decoder to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <param name="verbosity">debug message level</param>
        /// <exception cref="CompressionException">if a decompression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during decompression such as a memory allocation failure</exception>
        public ManagedBZip2Decompressor(char bSmallSig, bool small, int verbosity)
        {
            try
            {
                m_bzstream = new bz_stream();
                BZReturnValue bzReturnValue = BZLib.BZ2_bzDecompressInit(ref m_bzstream, verbosity, small, bSmallSig);

                if (bzReturnValue != BZReturnValue.BZ_OK)
                {
                    throw new CompressionException("Unable to initialize the managed BZip2 decompression engine.");
                }
            }
            catch (CompressionException)
            {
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
        /// Initializes a new instance of the ManagedBZip2Decompressor class with the specified configuration.
        /// </summary>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <param name="small">allows the decoder to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <exception cref="CompressionException">if a decompression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during decompression such as a memory allocation failure</exception>
        public ManagedBZip2Decompressor(char bSmallSig, bool small) : this(bSmallSig, small, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Decompressor class with the specified configuration.
        /// </summary>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <exception cref="CompressionException">if a decompression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during decompression such as a memory allocation failure</exception>
        public ManagedBZip2Decompressor(char bSmallSig) : this(bSmallSig, false, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Decompressor class.
        /// </summary>
        /// <exception cref="CompressionException">if a decompression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during decompression such as a memory allocation failure</exception>
        public ManagedBZip2Decompressor()
            : this((char) 0, false, 0)
        {
        }

        /// <summary>
        /// Decompress a specific count of bytes.
        /// </summary>
        /// <param name="buffer">the buffer from which to copy data</param>
        /// <param name="offset">the offset at which to start copying</param>
        /// <param name="count">the number of bytes to decompress</param>
        /// <param name="endOfData">true if the data to decompress includes the end of a compressed stream</param>
        /// <param name="decompressed">a buffer containing the decompressed bytes</param>
        /// <param name="remaining">when endOfData is true, specifies the remaining bytes after the end of the compressed stream</param>
        /// <returns>the number of decompressed bytes available in the output buffer</returns>
        /// <exception cref="CompressionException">if a decompression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during decompression such as a memory allocation failure</exception>
        public override int Decompress(byte[] buffer, int offset, int count, ref bool endOfData, out byte[] decompressed, out int remaining)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if (offset < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter must be zero.");
            }

            if (count < 0)
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
            }

            if (count > (buffer.Length - offset))
            {
                ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
            }

            // Empty input before any byte has been consumed is treated as an empty stream:
            // endOfData is set and nothing is returned.
            if (count == 0 && (m_bzstream.total_in == 0))
            {
                endOfData = true;
                decompressed = new byte[0];
                remaining = 0;
                return 0;
            }

            int newLength = 0;

            try
            {
                // Get an output buffer
                newLength = count * 2;

                // Set parameters for the Decompression
                m_bzstream.next_in = buffer;
                m_bzstream.next_in_index = (uint) offset;
                m_bzstream.avail_in = (uint) count;

                if (count == 0)
                {
                    const int defaultBufferSize = 64 * 1024;
                    // An empty call later in the stream starts from 64 KiB.
                    newLength = defaultBufferSize;
                }

                if (m_decompressionBuffer == null || m_decompressionBuffer.Length < newLength)
                {
                    m_decompressionBuffer = new byte[newLength];
                }
                else
                {
                    // A larger existing buffer is reused in full.
                    newLength = m_decompressionBuffer.Length;
                }

                m_bzstream.next_out = m_decompressionBuffer;
                m_bzstream.next_out_index = 0;
                m_bzstream.avail_out = (uint) newLength;

                // Keep track about top output length
                ulong total_out_before = m_bzstream.total_out;
                int padding = endOfData ? 1 : 0;

                // Call BZip2 Decompress
                if (endOfData)
                {
                    // On the end-of-data path the engine is given the input copied into an array
                    // one byte longer, so avail_in is count + 1.
                    byte[] decompressionBufferWithEOS = new byte[count + 1];

                    if (count > 0)
                    {
                        Array.Copy(buffer, offset, decompressionBufferWithEOS, 0, count);
                    }

                    m_bzstream.next_in = decompressionBufferWithEOS;
                    m_bzstream.next_in_index = 0;
                    m_bzstream.avail_in = (uint) (count + 1);
                    BZReturnValue bzReturnValue = BZLib.BZ2_bzDecompress(ref m_bzstream);

                    // Keep calling while the engine reports progress or a full output buffer.
                    while (bzReturnValue == BZReturnValue.BZ_OK || bzReturnValue == BZReturnValue.BZ_OUTBUFF_FULL)
                    {
                        m_bzstream.next_out = m_decompressionBuffer;
                        m_bzstream.next_out_index = (uint) (m_bzstream.total_out - total_out_before);
                        m_bzstream.avail_out = (uint) newLength - (uint) (m_bzstream.total_out - total_out_before);
                        ulong test = m_bzstream.total_out;
                        bzReturnValue = BZLib.BZ2_bzDecompress(ref m_bzstream);

                        // A call that produces no new output and reports no error ends the loop as
                        // if the stream end had been reached.
                        if (test == m_bzstream.total_out)
                        {
                            if (bzReturnValue == BZReturnValue.BZ_OK || bzReturnValue == BZReturnValue.BZ_OUTBUFF_FULL)
                            {
                                bzReturnValue = BZReturnValue.BZ_STREAM_END;
                            }
                        }
                        else if (m_bzstream.avail_in != 0)
                        {
                            // Growth doubles the buffer while it is below 256 MiB and adds 128 MiB
                            // after that. For example, 4096 becomes 8192 and 256 MiB becomes 384
                            // MiB. Output already produced is copied over.
                            newLength += (newLength < 256 * 1024 * 1024) ? newLength : 128 * 1024 * 1024;
                            byte[] extendedBuffer = new byte[newLength];
                            m_decompressionBuffer.CopyTo(extendedBuffer, 0);
                            m_decompressionBuffer = extendedBuffer;
                        }
                    }

                    if (bzReturnValue == BZReturnValue.BZ_STREAM_END)
                    {
                        // We got the result now
                        newLength = (int) (m_bzstream.total_out - total_out_before);

                        // The engine is ended after the final call, so this decompressor cannot be
                        // used again.
                        BZLib.BZ2_bzDecompressEnd(ref m_bzstream);
                    }
                    else
                    {
                        BZLib.BZ2_bzDecompressEnd(ref m_bzstream);
                        throw new CompressionException("BZIP2: Expected end of stream not found");
                    }
                }
                else
                {
                    BZReturnValue bzReturnValue;

                    // Loop until enough data is decompressed
                    do
                    {
                        // Set parameters to BZ2_bzDecompress() method
                        m_bzstream.next_out = m_decompressionBuffer;
                        m_bzstream.next_out_index = (uint) (m_bzstream.total_out - total_out_before);
                        m_bzstream.avail_out = (uint) newLength - (uint) (m_bzstream.total_out - total_out_before);

                        // Call BZip2 Decompress
                        bzReturnValue = BZLib.BZ2_bzDecompress(ref m_bzstream);

                        if (m_bzstream.avail_in != 0)
                        {
                            newLength += (newLength < 256 * 1024 * 1024) ? newLength : 128 * 1024 * 1024;
                            byte[] extendedBuffer = new byte[newLength];
                            m_decompressionBuffer.CopyTo(extendedBuffer, 0);
                            m_decompressionBuffer = extendedBuffer;
                        }
                    } while (m_bzstream.avail_out == 0 && m_bzstream.avail_in > 0 && bzReturnValue == BZReturnValue.BZ_OK);

                    // Check return status
                    if (bzReturnValue == BZReturnValue.BZ_OK)
                    {
                        // We got the result now
                        newLength = (int) (m_bzstream.total_out - total_out_before);
                    }
                    else if (bzReturnValue == BZReturnValue.BZ_STREAM_END)
                    {
                        // We got the result now
                        newLength = (int) (m_bzstream.total_out - total_out_before);
                        // Reaching the stream end mid-input is reported through the ref flag, so
                        // CompressedStream stops reading.
                        endOfData = true;
                    }
                    else
                    {
                        throw new CompressionException("BZIP2: Expected end of stream not found");
                    }
                }

                // Return the decompressed buffer
                if (newLength > 0)
                {
                    decompressed = m_decompressionBuffer;
                }
                else
                {
                    // Null when nothing was produced; the caller then holds a count of 0.
                    decompressed = null;
                }

                // Input the engine did not consume. After the stream end these are the bytes past
                // the compressed data, which CompressedStream keeps as leftover.
                remaining = Math.Max(0, (int) m_bzstream.avail_in - padding);
            }
            catch (CompressionException)
            {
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

            return newLength;
        }
    }
}
