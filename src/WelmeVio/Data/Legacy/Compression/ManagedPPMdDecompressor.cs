using System;
using System.Collections.Generic;
using System.Reflection;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Legacy.Compression
{
    /// <summary>
    /// PPMd decompressor that calls the decoder by reflection; the decoder type is cached
    /// statically like the encoder type.
    /// </summary>
    internal class ManagedPPMdDecompressor : Decompressor
    {
        
        private byte[] m_decompressionBuffer;
        private object m_ppmdDecoder;

        private static Type m_ppmdDecoderType;

        public ManagedPPMdDecompressor(System.Reflection.Assembly ppmdAssembly)
        {
            try
            {
                if (m_ppmdDecoderType == null)
                {
                    m_ppmdDecoderType = ppmdAssembly.GetType("WelmeVio.Data.Legacy.Compression.PPMd.PPMdDecoder");

                }
                
                m_ppmdDecoder = Activator.CreateInstance(m_ppmdDecoderType);
            }
            catch (Exception e)
            {
                throw new TargetInvocationException("WelmeVio.Data.Legacy.Compression.PPMd.dll must be referenced as Copy Local in order to use PPMd CompressionMethod", e);
            }
        }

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

            // An empty call is the end signal: it uninitializes the decoder and returns no output,
            // so no data call may follow.
            if (count == 0)
            {
                endOfData = true;
                decompressed = new byte[0];
                remaining = 0;


                try
                {
                    m_ppmdDecoderType.InvokeMember("UnInitializeDecoder", BindingFlags.InvokeMethod, null, m_ppmdDecoder, new object[] { });
                }
                catch (Exception e)
                {
                    throw new TargetInvocationException("Error while calling UnInitializeDecoder method", e);
                }
                return 0;
            }

            int result;

            try
            {
                // calculate the minimum size of the buffer needed for Deflate64 compressor
                if (count == 0)
                {
                    result = 0x10000;
                }
                else
                {
                    // Initial output estimate is twice the input size.
                    result = count * 2;
                }

                // the buffer hasn't been created yet, create at minimum the size of the 
                // calculated buffer size
                if ((m_decompressionBuffer == null) || (m_decompressionBuffer.Length < result))
                {
                    m_decompressionBuffer = new byte[result];
                }
                else
                {
                    result = m_decompressionBuffer.Length;
                }

                uint inLength = (uint)count;
                uint outAvailable = (uint)m_decompressionBuffer.Length;
                uint inOffset = (uint)offset;
                uint beforeDecompressionCount = 0;

                do
                {
                    if (outAvailable == 0)
                    {
                        // When output space is gone the buffer doubles, and only the new upper
                        // half is offered as free space.
                        byte[] newDecompressionBuffer = new byte[(m_decompressionBuffer.Length * 2)];
                        m_decompressionBuffer.CopyTo(newDecompressionBuffer, 0);
                        
                        outAvailable = (uint)(newDecompressionBuffer.Length - m_decompressionBuffer.Length);
                        m_decompressionBuffer = newDecompressionBuffer;
                    }

                    uint results = 0;

                    try
                    {
                        object[] args = { buffer, inLength, inOffset, m_decompressionBuffer, outAvailable, beforeDecompressionCount, endOfData };

                        ParameterModifier[] modifiers = new ParameterModifier[args.Length];

                        ParameterModifier modifier = new ParameterModifier(1);
                        modifier[0] = true;

                        modifiers[1] = modifier;
                        modifiers[4] = modifier;
                        // Input length, free output and end flag are by-ref and read back after
                        // each decode pass.
                        modifiers[6] = modifier;

                        object ab = m_ppmdDecoderType.InvokeMember("DecodeStream", BindingFlags.InvokeMethod, null, m_ppmdDecoder, args, modifiers, null, null);

                        inLength = (uint)args[1];
                        outAvailable = (uint)args[4];
                        endOfData = (bool)args[6];
                        results = (uint)ab;
                    }
                    catch (Exception e)
                    {
                        throw new TargetInvocationException("Error while calling DecodeStream method", e);
                    }

                    //saving new offset 
                    inOffset = (uint)(offset + (count - inLength));
                    beforeDecompressionCount = results;

                } while (inLength > 0 && !endOfData);


                decompressed = m_decompressionBuffer;
                // Always reports zero unconsumed input.
                remaining = 0;
                // Output length is the buffer size less the remaining free space.
                result = (int)(m_decompressionBuffer.Length - outAvailable);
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




            
            return result;
        }
    }
}
