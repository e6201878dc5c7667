using System;
using System.Collections.Generic;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.Compression.CompressionEngine.Managed;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// Streaming inflate decompressor; like the compressor it reuses one output buffer and returns
    /// the valid byte count.
    /// </summary>
    internal class ManagedDeflateDecompressor : Decompressor
    {

    
        private z_stream_s m_zstream;
        private byte[] m_decompressionBuffer;
        

        public ManagedDeflateDecompressor():
            this(false)
        {
        }


        public ManagedDeflateDecompressor(bool useZlibHeaders)
        {
            try
            {
                m_zstream = new z_stream_s();
                int windowBits = useZlibHeaders ? MaxWindowBits : -MaxWindowBits;

                // Raw deflate by default; a failed init leaves the object unusable.
                if (XZLib.InflateInit2(ref m_zstream, Method, windowBits) != 0)
                {
                    throw new CompressionException("Unable to initialize the managed deflate decompression engine.");
                }

            }
            catch (CompressionException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (WelmeVio.Data.Legacy.Utils.Exceptions.ExceptionFilter.IsPublicException(e))
                {
                    throw;
                }
                else
                {
                    throw new CompressionInternalException(e);
                }
            }
        }



        public virtual int Method
        {
            get
            {                
                return 8;
            }
        }

        public virtual int MaxWindowBits
        {
            get
            {
                return 15;               
            }
        }




        /// <summary>
        /// remaining reports how many input bytes were not consumed; endOfData is set true when the
        /// stream end is reached.
        /// </summary>
        public override int Decompress(byte[] buffer, int offset, int count, ref bool endOfData, out byte[] decompressed, out int remaining)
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

            // An empty call before any input has been seen ends the stream at once with no output.
            if (count == 0 && m_zstream.total_in == 0)
            {
                // unexpected call
                endOfData = true;
                decompressed = new byte[0];
                remaining = 0;
                return 0;
            }

            try
            {
                // The first output estimate assumes a 2:1 ratio, e.g. 5000 input bytes start with
                // a 10000-byte buffer.
                int returnSize = (count * 2);

                m_zstream.next_in = buffer;
                m_zstream.next_in_index = (uint)offset;
                m_zstream.avail_in = (uint)count;

                if (count == 0)
                {
                    returnSize = 0x10000;
                }

                if ((m_decompressionBuffer == null) || (m_decompressionBuffer.Length < returnSize))
                {
                    m_decompressionBuffer = new byte[returnSize];


                }
                else
                {
                    returnSize = m_decompressionBuffer.Length;
                }
               
                    m_zstream.next_out = m_decompressionBuffer;
                    m_zstream.next_out_index = 0;
                    m_zstream.avail_out = (uint)returnSize;

                ulong totalOutCurrent = m_zstream.total_out;


                if (endOfData == true)
                {
                    // the uncompressed version of Deflate64 has a slight bug
                    // where if the last decompression call is exactly the
                    // size of the data to be decompressed the uncompressed deflate64
                    // code will throw an exception about data corruption
                    // the work around is to pad the compressed buffer with one byte
                    // of data which will be unused after decompression has completed
                    byte[] tempBuffer = new byte[count + 1];
                    if (count > 0)
                    {
                        Array.Copy(buffer, offset, tempBuffer, 0, count);
                    }

                    


                    m_zstream.next_in = tempBuffer;
                    m_zstream.next_in_index = 0;
                    m_zstream.avail_in = (uint)(count + 1);
                    var returnCode = XZLib.Inflate(ref m_zstream, FlushValue.Z_FINISH);

                    // DeflateCloseStream                    
                    while ((returnCode == ReturnCode.Z_OK) ||
                        (returnCode == ReturnCode.Z_BUF_ERROR))
                    {
                        // Growth doubles the buffer until 256 MB, then adds 128 MB per step to
                        // keep int sizes from overflowing.
                        returnSize += (returnSize < 0x10000000 ? returnSize : 0x8000000);

                        // resize the output buffer
                        byte[] savedBuffer = new byte[returnSize];
                        m_decompressionBuffer.CopyTo(savedBuffer, 0);
                        m_decompressionBuffer = savedBuffer;

                        m_zstream.next_out = m_decompressionBuffer;
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - totalOutCurrent);
                        m_zstream.avail_out = ((uint)returnSize - (uint)(m_zstream.total_out - totalOutCurrent));

                        ulong tempSavedTotalOut = m_zstream.total_out;

                        returnCode = XZLib.Inflate(ref m_zstream, FlushValue.Z_FINISH);

                        // If a pass produces no output the loop would never end, so this forces
                        // the error path and the exception below.
                        if (tempSavedTotalOut == m_zstream.total_out)
                        {
                            // high probability that it didn't work because of a corrupt file
                            // at the time this was written, the bug fix for
                            // the Deflate64 uncompressed library hadn't been fixed
                            returnCode = ReturnCode.Z_DATA_ERROR;
                        }
                    }

                    // Takes back the pad byte so the unconsumed count covers only caller input.
                    m_zstream.avail_in--;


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
                    FlushValue flush = FlushValue.Z_NO_FLUSH;

                    if (count == 0)
                    {
                        flush = FlushValue.Z_SYNC_FLUSH;
                    }

                    var returnCode = XZLib.Inflate(ref m_zstream, flush);

                    while ((m_zstream.avail_out == 0) && (m_zstream.avail_in != 0))
                    {
                        // Same growth rule as the final path: double below 256 MB, then add 128
                        // MB.
                        returnSize += (returnSize < 0x10000000 ? returnSize : 0x8000000);

                        // resize the output buffer
                        byte[] savedBuffer = new byte[returnSize];
                        m_decompressionBuffer.CopyTo(savedBuffer, 0);
                        m_decompressionBuffer = savedBuffer;

                        m_zstream.next_out = m_decompressionBuffer;
                        m_zstream.next_out_index = (uint)(m_zstream.total_out - totalOutCurrent);
                        m_zstream.avail_out = ((uint)returnSize - (uint)(m_zstream.total_out - totalOutCurrent));
                        returnCode = XZLib.Inflate(ref m_zstream, flush);
                    }

                    if ((returnCode == ReturnCode.Z_OK) ||
                        ((returnCode == ReturnCode.Z_BUF_ERROR) && (count == 0)))
                    {
                        returnSize = (int)(m_zstream.total_out - totalOutCurrent);
                    }
                    else if (returnCode == ReturnCode.Z_STREAM_END)
                    {
                        returnSize = (int)(m_zstream.total_out - totalOutCurrent);
                        endOfData = true;
                    }
                    else
                    {
                        throw new CompressionException("Expected end of stream not found");
                    }
                }


                decompressed = m_decompressionBuffer;
                remaining = (int)(m_zstream.avail_in);


                return returnSize;
            }
            catch (CompressionException)
            {
                throw;
            }
            catch (Exception e)
            {
                if (WelmeVio.Data.Legacy.Utils.Exceptions.ExceptionFilter.IsPublicException(e))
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
