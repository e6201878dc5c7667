using System;
using System.Collections.Generic;
using System.Reflection;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// PPMd compressor that loads and calls the encoder through reflection, so the PPMd assembly is
    /// only needed when this method is used.
    /// </summary>
    internal class ManagedPPMdCompressor : Compressor
    {
        public const byte DEFAULT_MAX_ORDER = 16;
        public const byte DEFAULT_SUB_ALLOCATOR_SIZE = 64;
        public const int DEFAULT_MR_METHOD = 0;

        private byte [] m_compressionBuffer;
        private bool m_flushCalled;

        private object m_ppmdEncoder;

        /// <summary>
        /// Static cache: the type from the first assembly passed is reused by every later instance.
        /// </summary>
        private static Type m_ppmdEncoderType;





        public ManagedPPMdCompressor(System.Reflection.Assembly ppmdAssembly):
            this(DEFAULT_MAX_ORDER, DEFAULT_SUB_ALLOCATOR_SIZE, DEFAULT_MR_METHOD, ppmdAssembly)
        {

        }

        public ManagedPPMdCompressor(int maxOrder, int subAllocatorSize, int method, System.Reflection.Assembly ppmdAssembly)
        {
            try
            {
                if (m_ppmdEncoderType == null)
                {
                    m_ppmdEncoderType = ppmdAssembly.GetType("WelmeVio.Data.Legacy.Compression.PPMd.PPMdEncoder");

                }

                m_ppmdEncoder = Activator.CreateInstance(m_ppmdEncoderType);
            }
            catch (Exception e)
            {
                // Any failure to find or create the encoder, including a null assembly, is
                // reported as a missing assembly reference.
                throw new TargetInvocationException("WelmeVio.Data.Legacy.Compression.PPMd.dll must be referenced as Copy Local in order to use PPMd CompressionMethod", e);
            }

            // Ranges are checked after the encoder is created, so an invalid argument still
            // creates one first.
            if (method < 0 || method > 2)
            {
                throw new ArgumentOutOfRangeException("method", "Method of model restoration must be between 0 and 2 inclusively");
            }

            if (maxOrder < 2 || maxOrder > 16)
            {
                throw new ArgumentException("maxOrder", "Maximum model order must be between 2 and 16 inclusively");
            }

            if (subAllocatorSize < 2 || subAllocatorSize > 256)
            {
                throw new ArgumentException("subAllocatorSize", "SubAllocator size must be between 2 and 256 inclusively");
            }

            this.Initialize(maxOrder, subAllocatorSize, method);
        }

        /// <summary>
        /// Initializes the compressor with the given parameters
        /// </summary>
        /// <param name="maxOrder">Order of context and must be &gt;= 2 and &lt;= 16</param>
        /// <param name="subAllocatorSize">Size of sub allocator and must be &gt;= 2 and &lt;= 256</param>
        /// <param name="method">Method for restoration from memory and must be &gt;= 0 and &lt;= 2</param>
        public void Initialize(int maxOrder, int subAllocatorSize, int method)
        {
            try
            {
                // Argument order is order, method, then allocator size, which differs from this
                // method's parameter order.
                object[] args = { (uint)maxOrder, (uint)method, (uint)subAllocatorSize };
                m_ppmdEncoderType.InvokeMember("InitializeEncoder", BindingFlags.InvokeMethod, null, m_ppmdEncoder, args);
            }
            catch (Exception e)
            {
                throw new TargetInvocationException("Error while calling InitializeEncoder method", e);
            }
        }

        /// <summary>
        /// Returns the valid byte count at the end of compressed; output is written backward from
        /// the end of the buffer.
        /// </summary>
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


                // A repeated empty non-final call after a flush returns nothing.
                if (count == 0 && m_flushCalled == true && endOfData == false)
                {
                    compressed = new byte[0];
                    return 0;
                }


                byte[] inData;
                uint inLength, inOffset;
                byte[] outData;
                uint beforeCompressionCount, outOffset;
                uint outAvailable = 0;

                if (count > 0)
                {
                    // calculate the minimum size of the buffer needed
                    // for Deflate64 compressor
                    returnSize = count + (count / 9) + 12;
                    inData = buffer;
                    inLength = (uint)count;
                }
                else
                {
                    returnSize = 0x10000;
                    inData = new byte[0];
                    inLength = 0;
                }

                inOffset = (uint)offset;

                if ((m_compressionBuffer == null) || (m_compressionBuffer.Length < returnSize))
                {
                    m_compressionBuffer = new byte[returnSize];
                }
                else
                {
                    returnSize = m_compressionBuffer.Length;
                }

                // indicate that we need to call the finish 
                // method on the next call since we are Z_SYNC_FLUSHing
                m_flushCalled = false;

                if (count == 0)
                {
                    m_flushCalled = true;
                }

                inOffset = (uint)offset;

                do
                {
                    //save current data
                    outData = m_compressionBuffer;
                    beforeCompressionCount = outAvailable;
                    // Output offset starts at buffer length minus bytes already written, e.g. 1012
                    // - 0 = 1012, and the encoder moves it toward zero.
                    outOffset = (uint)(returnSize - outAvailable);

                    // compress the buffer
                    try
                    {
                        object[] args = { buffer, inLength, inOffset, outData, outOffset, beforeCompressionCount, (endOfData ? 1 : 0) };

                        ParameterModifier[] modifiers = new ParameterModifier[args.Length];

                        ParameterModifier modifier = new ParameterModifier(1);

                        modifier[0] = true;

                        // Marks the input length and output offset as by-ref so their updated
                        // values come back in args.
                        modifiers[1] = modifier;
                        modifiers[4] = modifier;

                        m_ppmdEncoderType.InvokeMember("EncodeStream", BindingFlags.InvokeMethod, null, m_ppmdEncoder, args, modifiers, null, null);

                        inLength = (uint)args[1];
                        outOffset = (uint)args[4];
                    }
                    catch (Exception e)
                    {
                        throw new TargetInvocationException("Error while calling EncodeStream method", e);
                    }

                    // A final call uninitializes the encoder after its last encode pass, so no call
                    // may follow one with endOfData true.
                    if (endOfData && inLength == 0)
                    {
                        try
                        {
                            m_ppmdEncoderType.InvokeMember("UnInitializeEncoder", BindingFlags.InvokeMethod, null, m_ppmdEncoder, new object[] { });
                        }
                        catch (Exception e)
                        {
                            throw new TargetInvocationException("Error while calling UnInitializeEncoder method", e);
                        }

                    }

                    //saving new data                        
                    outAvailable = (uint)(outData.Length - outOffset);

                    // An offset of zero while input remains means the buffer filled up, so it
                    // grows by 64 KB before retrying.
                    if (outOffset == 0 && inLength != 0)
                    {
                        //outBuffer INSUFFICIENT
                        //outBuffer could not hold all data sent. this is very common when extending a file data, 
                        //for example to add a new item to an already saved archive
                        returnSize += 65536;
                        if (m_compressionBuffer.Length < returnSize)
                        {
                            byte[] savedBuffer = new byte[returnSize];
                            Array.Copy(m_compressionBuffer, 0, savedBuffer, savedBuffer.Length - m_compressionBuffer.Length, m_compressionBuffer.Length);
                            m_compressionBuffer = savedBuffer;
                            savedBuffer = null;
                        }

                    }

                    // Advances past consumed input, e.g. count 100 with 40 left puts inOffset
                    // 60 past offset.
                    inOffset = (uint)(offset + count - inLength);

                } while (inLength != 0);


                compressed = outData;
                // Bytes written equal buffer length minus the final offset.
                return (int)(outData.Length - outOffset);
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
