using System;

using WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed;
using static WelmeVio.Data.Compression.CompressionEngine.Managed.BZLib;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Compression.CompressionEngine.Managed;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// Provides an instance of a BZip2 compressor that uses a .NET implementation of the BZLib library.
    /// </summary>
    internal class ManagedBZip2Compressor : Compressor
    {
        /// <summary>
        /// Engine state carried across calls. m_compressionBuffer is reused and returned directly
        /// as output, so the caller must consume it before the next call. m_flushCalled records
        /// that the last non-final call was an empty flush.
        /// </summary>
        private bz_stream m_bzstream;
        private byte[] m_compressionBuffer;
        private bool m_flushCalled;

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Compressor class with the specified configuration.
        /// </summary>
        /// <param name="compressionLevel">the Huffman block size 1..9</param>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <param name="workFactor">the worst case compression behavior 0..250</param>
        /// <param name="verbosity">debug message level</param>
        /// <exception cref="CompressionException">if a compression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during compression such as a memory allocation failure</exception>
        public ManagedBZip2Compressor(int compressionLevel, char bSmallSig, int workFactor, int verbosity)
        {
            try
            {
                m_bzstream = new bz_stream();
                BZReturnValue bzReturnValue = BZLib.BZ2_bzCompressInit(ref m_bzstream, compressionLevel, verbosity, workFactor, bSmallSig);

                if (bzReturnValue != BZReturnValue.BZ_OK)
                {
                    throw new CompressionException("Unable to initialize the managed BZip2 compression engine.");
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
        /// Initializes a new instance of the ManagedBZip2Compressor class with the specified configuration.
        /// </summary>
        /// <param name="compressionLevel">the Huffman block size 1..9</param>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <param name="workFactor">the worst case compression behavior 0..250</param>
        /// <exception cref="CompressionException">if a compression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during compression such as a memory allocation failure</exception>
        public ManagedBZip2Compressor(int compressionLevel, char bSmallSig, int workFactor)
            : this(compressionLevel, bSmallSig, workFactor, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Compressor class with the specified configuration.
        /// </summary>
        /// <param name="compressionLevel">the Huffman block size 1..9</param>
        /// <param name="bSmallSig">true to trade off speed for lesser memory usage using an alternative decompression algorithm</param>
        /// <exception cref="CompressionException">if a compression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during compression such as a memory allocation failure</exception>
        public ManagedBZip2Compressor(int compressionLevel, char bSmallSig) : this(compressionLevel, bSmallSig, 0, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ManagedBZip2Compressor class with the specified configuration.
        /// </summary>
        /// <param name="compressionLevel">the Huffman block size 1..9</param>
        /// <exception cref="CompressionException">if a compression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during compression such as a memory allocation failure</exception>
        public ManagedBZip2Compressor(int compressionLevel) : this(compressionLevel, (char) 0, 0, 0)
        {
        }

        /// <summary>
        /// Compresses a specific count of bytes.
        /// </summary>
        /// <param name="buffer">the buffer from which to copy data</param>
        /// <param name="offset">the offset at which to start copying</param>
        /// <param name="count">the number of bytes to compress</param>
        /// <param name="endOfData">true to finish compressing any remaining data and flush any buffer; false otherwise</param>
        /// <param name="compressed">a buffer containing the compressed bytes</param>
        /// <returns>the number of compressed bytes available in the output buffer</returns>
        /// <exception cref="CompressionException">if a compression error occurs</exception>
        /// <exception cref="CompressionInternalException">if an unexpected internal error occurs during compression such as a memory allocation failure</exception>
        public override int Compress(byte[] buffer, int offset, int count, bool endOfData, out byte[] compressed)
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

            try
            {
                // Get an output buffer or reuse the last one if it's large enough
                int newLength = 0;

                // A repeated empty, non-final call right after a flush has nothing new, so it
                // returns no output without calling the engine.
                if (count == 0 && m_flushCalled && !endOfData)
                {
                    // BZ2_bzFlush called again, no need to reallocate the destination buffer
                    compressed = new byte[0];
                    return 0;
                }

                if (count > 0)
                {
                    // Output size estimate for the input. For example, 9000 bytes give 9000 + 1000
                    // + 12 = 10012.
                    newLength = count + (count / 9) + 12;
                }
                else
                {
                    // An empty call, whether flush or finish, starts from 64 KiB.
                    const int defaultBufferSize = 64 * 1024;
                    newLength = defaultBufferSize;
                }

                // Init Compression BZip2 stream instance
                if (count > 0)
                {
                    m_bzstream.next_in = buffer;
                    m_bzstream.next_in_index = (uint) offset;
                    m_bzstream.avail_in = (uint) count;
                }
                else
                {
                    // Flush and finish calls give the engine no input.
                    m_bzstream.next_in = null;
                    m_bzstream.next_in_index = 0;
                    m_bzstream.avail_in = 0;
                }

                if (m_compressionBuffer == null || m_compressionBuffer.Length < newLength)
                {
                    m_compressionBuffer = new byte[newLength];
                }
                else
                {
                    // A larger existing buffer is reused in full, so avail_out covers its whole
                    // length.
                    newLength = m_compressionBuffer.Length;
                }

                // Keep track of the total output before this call
                ulong total_out_before = m_bzstream.total_out;

                // Call BZip2 compression
                BZReturnValue bzReturnValue = BZReturnValue.BZ_FINISH_OK;

                if (endOfData)
                {
                    do
                    {
                        // Each finish pass first grows the target by 64 KiB, so even the first
                        // pass has 64 KiB beyond the estimate. Bytes already produced are copied
                        // into the larger array.
                        newLength += 64 * 1024;

                        if (m_compressionBuffer.Length < newLength)
                        {
                            byte[] extendedBuffer = new byte[newLength];
                            m_compressionBuffer.CopyTo(extendedBuffer, 0);
                            m_compressionBuffer = extendedBuffer;
                        }

                        // Set parameters to BZ2_bzCompress() method
                        m_bzstream.next_out = m_compressionBuffer;
                        // The output index resumes after the bytes already produced in this call,
                        // so a grown buffer continues where the last pass stopped.
                        m_bzstream.next_out_index = (uint) (m_bzstream.total_out - total_out_before);
                        m_bzstream.avail_out = (uint) newLength - (uint) (m_bzstream.total_out - total_out_before);

                        // Call Compress
                        bzReturnValue = BZLib.BZ2_bzCompress(ref m_bzstream, BZActions.BZ_FINISH);
                    } while (bzReturnValue == BZReturnValue.BZ_FINISH_OK);

                    if (bzReturnValue == BZReturnValue.BZ_STREAM_END)
                    {
                        // We got the result now
                        newLength = (int) (m_bzstream.total_out - total_out_before);
                        // The engine is ended after finishing, so this compressor cannot be used
                        // for further data.
                        BZLib.BZ2_bzCompressEnd(ref m_bzstream);
                    }
                    else
                    {
                        if (bzReturnValue == BZReturnValue.BZ_FINISH_OK)
                        {
                            BZLib.BZ2_bzCompressEnd(ref m_bzstream);
                            throw new CompressionException("BZIP2: Out of compressor buffer");
                        }
                        else
                        {
                            BZLib.BZ2_bzCompressEnd(ref m_bzstream);
                            throw new CompressionException("BZIP2: Expected end of stream not found");
                        }
                    }
                }
                else
                {
                    // Call Compress
                    BZActions bzAction = BZActions.BZ_RUN;
                    // Cleared on every non-final call so that a later empty call flushes again.
                    m_flushCalled = false;

                    if (count == 0)
                    {
                        m_flushCalled = true;
                        bzAction = BZActions.BZ_FLUSH;
                    }

                    while (true)
                    {
                        // Set parameters to be used to BZ2_bzCompress() method
                        m_bzstream.next_out = m_compressionBuffer;
                        m_bzstream.next_out_index = (uint) (m_bzstream.total_out - total_out_before);
                        m_bzstream.avail_out = (uint) newLength - (uint) (m_bzstream.total_out - total_out_before);

                        // Call BZ2_bzCompress
                        bzReturnValue = BZLib.BZ2_bzCompress(ref m_bzstream, bzAction);

                        // Output is full while input or flush output remains: grow by 64 KiB and
                        // call again with the same input.
                        if (m_bzstream.avail_out == 0 && (m_bzstream.avail_in != 0 || bzReturnValue == BZReturnValue.BZ_FLUSH_OK))
                        {
                            // The buffer space needs to be larger
                            newLength += 64 * 1024;

                            if (m_compressionBuffer.Length < newLength)
                            {
                                byte[] extendedBuffer = new byte[newLength];
                                m_compressionBuffer.CopyTo(extendedBuffer, 0);
                                m_compressionBuffer = extendedBuffer;
                            }

                            continue;
                        }

                        // Leave the loop unless the engine reports BZ_FLUSH_OK, which means flush
                        // output is still pending.
                        if (m_bzstream.avail_out != 0 || m_bzstream.avail_in == 0)
                        {
                            if (BZReturnValue.BZ_FLUSH_OK != bzReturnValue)
                                break;
                        }
                    }

                    if (bzReturnValue == BZReturnValue.BZ_RUN_OK || bzReturnValue == BZReturnValue.BZ_FLUSH_OK)
                    {
                        newLength = (int) (m_bzstream.total_out - total_out_before);
                    }
                    else
                    {
                        throw new CompressionException("BZIP2: Expected end of stream not found");
                    }
                }

                // Success
                compressed = m_compressionBuffer;
                // Only the first newLength bytes of the shared buffer belong to this call.
                return newLength;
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
    }
}
