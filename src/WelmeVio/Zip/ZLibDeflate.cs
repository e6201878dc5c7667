/*
 * Compresses data block by block through ZLibWin32, using the native state selected by
 * threadNumber, or copies it unchanged at level 0. Construct once, call Deflate for each block,
 * then call CloseDeflate once to flush and end the state. Every call overwrites the shared
 * CompressedBuffer, so OutputLength bytes must be consumed before the next call. The length field
 * totals the bytes produced.
 */
using System;

namespace WelmeVio.Zip
{
	public class ZLibDeflate
	{		
		/// <summary>
		/// Shared buffer size; at level 0 a block longer than this makes Array.Copy throw.
		/// </summary>
		private static int	  compressedBufSize= DefaultConstants.DeflateDestBlockSize; // use this for blocks and also for Zip64 Local headers
			

		private int			compressionLevel;
		private long		length;
		private byte[]		compressedBuf;
		private int			threadNumber;		
		private uint		outputLength;


		public byte[] CompressedBuffer
		{
			get { return compressedBuf; }
		}
		
		public int OutputLength
		{
			get { return (int)outputLength; }
		}

		public ZLibDeflate(int threadNumber, int compressionLevel)
		{			
			this.threadNumber= threadNumber;
			this.compressionLevel= compressionLevel;
			this.length= 0;

			// With level 0 no native state is created, and CloseDeflate makes no native call.
			if (compressionLevel != 0)
				ZLibWin32.InitDeflateState(this.threadNumber, this.compressionLevel);

			compressedBuf= new byte[compressedBufSize];
		}

		private bool firstRun= true;
		private byte[] dummyBuffer= new byte[0];
		public int Deflate(byte[] source, int sourceLen)
		{			
			if (compressionLevel == 0)
			{
				Array.Copy(source, compressedBuf, sourceLen);
				length += sourceLen;
				outputLength= (uint)sourceLen;
			}
			else
			{
				outputLength= (uint)compressedBufSize;				
				ZLibWin32.DeflateBlock(compressedBuf, ref outputLength, source, (uint)sourceLen, 0, threadNumber );			
				
				length += outputLength;
			}		
			
			// Example: if the first block yields 100 bytes, 98 remain, shifted to offset 0, and
			// length grows by 98.
			if (firstRun == true && compressionLevel != 0)
			{
				// removing the 15 possible 2 bytes of 32KB window.							
				outputLength -= 2;
				Array.Copy(compressedBuf, 2, compressedBuf, 0, (int)outputLength);
				length -= 2;
			}
			firstRun= false;
			
			return OutputLength;
		}

		public int CloseDeflate()
		{
			if (compressionLevel == 0)
			{
				outputLength= 0;
				return OutputLength;
			}
			outputLength= (uint)compressedBufSize;
			// Flushes with empty input; the four trailing bytes it reports are then left out of
			// OutputLength and length.
			ZLibWin32.DeflateBlock(compressedBuf, ref outputLength, dummyBuffer, 0 , 4, threadNumber );			
			
			// removing the additional 4bytes without which won't work
			outputLength -= 4;

			ZLibWin32.DeflateEnd(threadNumber);
		
			length += outputLength;
			return OutputLength;
		}
	}
}
