/*
 * Compresses data over successive calls with a managed zlib-style deflate engine, keeping one
 * z_stream_s alive so each call continues the same compressed stream. The constructor initializes
 * that stream once. Compress then points the stream at the caller's input and at a reused output
 * buffer. It runs deflate with no flush for data, a sync flush for an empty call, or a finish when
 * endOfData is true, and grows the output buffer in 64 KB steps when it fills. The output of each
 * call is measured as the growth of the stream's total_out counter during that call.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Compression.CompressionEngine.Managed;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Compression
{
    internal class ManagedDeflateCompressor : Compressor
    {

        /// <summary>
        /// Deflate state shared by every Compress call; its total_out counter keeps rising across
        /// calls, so each call measures its own output as a difference from a snapshot.
        /// </summary>
        private z_stream_s m_zstream; 
        /// <summary>
        /// Output buffer reused across calls and replaced only when a call needs more room, so the
        /// array handed back by Compress is overwritten by the next call.
        /// </summary>
        private byte[] m_compressionBuffer;
        /// <summary>
        /// Set by an empty non-final call after it sync-flushes, so that later empty non-final
        /// calls return nothing instead of flushing again; the next non-final call that reaches
        /// deflate resets it.
        /// </summary>
        private bool m_flushCalled;

        public ManagedDeflateCompressor(int compressionLevel)
            : this(compressionLevel, false)
        {

        }

        public ManagedDeflateCompressor(int compressionLevel, bool useZlibHeaders)
        {
            try
            {
                m_zstream = new z_stream_s();
                // A negative window size selects raw deflate output with no zlib header or
                // checksum, per the zlib convention; e.g. useZlibHeaders false gives -15.
                int windowBits = useZlibHeaders ? MaxWindowBits : -MaxWindowBits;

                // Arguments are the level, method 8, the signed window size, a memory level of 8
                // and the default strategy; any nonzero result means the stream could not be set
                // up.
                if (XZLib.DeflateInit2(m_zstream, compressionLevel, Method, windowBits, 8, CompressionStrategy.Z_DEFAULT_STRATEGY) != 0)
                {
                    throw new CompressionException("Unable to initialize the managed deflate compression engine.");
                }
            }
            catch (CompressionException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Exceptions the filter judges public pass through unchanged; anything else is
                // wrapped so callers only see compression exception types.
                if (WelmeVio.Data.Utils.Exceptions.ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }
                else
                {
                    throw new CompressionInternalException(e);
                }
            }
        }


        /// <summary>
        /// Compression method id passed to DeflateInit2 by the constructor; 8 is deflate in the
        /// zlib numbering.
        /// </summary>
        public virtual int Method
        {
            get
            {
                return 8;
            }
        }


        /// <summary>
        /// Base-2 log of the window size, 15 meaning a 32 KB window; the constructor signs it to
        /// choose between zlib headers and raw output.
        /// </summary>
        public virtual int MaxWindowBits
        {
            get
            {
                return 15;
            }
        }

        public override int Compress(byte[] buffer, int offset, int count, bool endOfData, out byte[] compressed)
        {
            
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "The buffer parameter cannot be null.");
            }

            if (offset < 0)
            {
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter must be zero.");
            }

            if (count < 0)
            {
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
            }

            if (count > (buffer.Length - offset))
            {
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
            }

            try
            {
                int returnSize = 0;

                // After a sync flush, repeated empty non-final calls have nothing new to emit, so
                // they return an empty array and 0 without touching the stream.
                if (count == 0 && m_flushCalled == true && endOfData == false)
                {
                    compressed = new byte[0];
                    return 0;
                }

                if (count > 0)
                {
                    // calculate the minimum size of the buffer needed
                    // for Deflate64 compressor
                    returnSize = count + (count / 9) + 12;

                    // Input is read straight from the caller's array at offset; the engine
                    // advances next_in_index and lowers avail_in as it consumes bytes.
                    m_zstream.next_in = buffer;
                    m_zstream.next_in_index = (uint)offset;
                    m_zstream.avail_in = (uint)count;
                }
                else // flush
                {
                    // An empty call has no input to size from, so a flat 64 KB of output room is
                    // offered for whatever the flush or finish emits.
                    returnSize = 0x10000;
                    m_zstream.next_in = null;
                    m_zstream.next_in_index = 0;
                    m_zstream.avail_in = 0;
                }

                // The buffer is replaced only when too small, otherwise its full length is offered
                // as room; e.g. count 900 asks for 900 + 100 + 12 = 1012 bytes, and a 4096-byte
                // buffer from an earlier call is reused with avail_out 4096.
                if ((m_compressionBuffer == null) || (m_compressionBuffer.Length < returnSize))
                {
                    m_compressionBuffer = new byte[returnSize];
                }
                else
                {
                    returnSize = m_compressionBuffer.Length;
                }

                m_zstream.next_out = m_compressionBuffer;
                m_zstream.next_out_index = 0;
                m_zstream.avail_out = (uint)returnSize;


                // grab the current count of total out bytes
                ulong totalOutCurrent = m_zstream.total_out;

                // Z_FINISH returns Z_OK while it still has output to write, so each pass grows the
                // buffer by 64 KB, keeps the bytes already written, and resumes right after them.
                if (endOfData == true)
                {
                    var returnCode = XZLib.Deflate(m_zstream, FlushValue.Z_FINISH);

                    // DeflateCloseStream                    
                    while (returnCode == ReturnCode.Z_OK)
                    {
                        returnSize += (0x10000);
                        // resize the output buffer
                        var savedBuffer = new byte[returnSize];
                        m_compressionBuffer.CopyTo(savedBuffer, 0);
                        m_compressionBuffer = savedBuffer;

                        m_zstream.next_out = m_compressionBuffer;
                        // Writing resumes after this call's output so far; e.g. 1012 bytes in a
                        // 1012-byte buffer grown to 66548 gives next_out_index 1012 and avail_out
                        // 65536.
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - totalOutCurrent);
                        m_zstream.avail_out = ((uint)returnSize - (uint)(m_zstream.total_out - totalOutCurrent));
                        returnCode = XZLib.Deflate(m_zstream, FlushValue.Z_FINISH);
                    }

                    // Only Z_STREAM_END means the finish completed; any other code from the last
                    // pass is treated as an error.
                    if (returnCode == ReturnCode.Z_STREAM_END)
                    {
                        returnSize = (int)(m_zstream.total_out - totalOutCurrent);
                    }
                    else
                    {
                        throw new CompressionException("Expected end of stream not found");
                    }
                }
                else
                {
                    var flush = FlushValue.Z_NO_FLUSH;
                    // indicate that we need to call the finish 
                    // method on the next call since we are Z_SYNC_FLUSHing
                    m_flushCalled = false;
                    // An empty non-final call is a sync flush, which pushes out all pending
                    // compressed bytes so the output so far ends on a byte boundary.
                    if (count == 0)
                    {
                        m_flushCalled = true;
                        flush = FlushValue.Z_SYNC_FLUSH;
                    }

                    var returnCode = ReturnCode.Z_OK;
                    returnCode = XZLib.Deflate(m_zstream, flush);

                    // Growth repeats only while output room is used up and input is still left, so
                    // a pass that consumed all input ends the loop even with a full buffer.
                    while ((m_zstream.avail_out == 0) && (m_zstream.avail_in != 0))
                    {
                        returnSize += (0x10000);
                        // resize the output buffer
                        var savedBuffer = new byte[returnSize];
                        m_compressionBuffer.CopyTo(savedBuffer, 0);
                        m_compressionBuffer = savedBuffer;

                        m_zstream.next_out = m_compressionBuffer;
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - totalOutCurrent);
                        m_zstream.avail_out = ((uint)returnSize - (uint)(m_zstream.total_out - totalOutCurrent));
                        returnCode = XZLib.Deflate(m_zstream, flush);
                    }

                    // Z_OK is the only accepted result for a non-final call; any other code throws
                    // with the same message as the finish path.
                    if (returnCode == ReturnCode.Z_OK)
                    {
                        returnSize = (int)(m_zstream.total_out - totalOutCurrent);
                    }
                    else
                    {
                        throw new CompressionException("Expected end of stream not found");
                    }
                }



                // Hands back the shared buffer itself; only its first returnSize bytes belong to
                // this call.
                compressed = m_compressionBuffer;
                return returnSize;



            }
            catch (CompressionException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Same filtering as the constructor: public exceptions propagate unchanged, others
                // become CompressionInternalException.
                if (WelmeVio.Data.Utils.Exceptions.ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }
                else
                {
                    throw new CompressionInternalException(e);
                }
            }
        }


    }
}
