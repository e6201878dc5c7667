/*
 * Compresses or decompresses a byte range in one call and returns an array of exactly the result
 * length. Each short overload checks for null, fills in the whole buffer, and forwards to the full
 * overload. The full overload checks the range and the method, then picks Deflated, Deflated64 or
 * Stored. The two deflate cases run a managed compressor or decompressor and copy its output into
 * a smaller array when it is longer than the reported size.
 */
using System;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Compression;

namespace WelmeVio.Data.Compression
{
	/// <summary>
	/// One-shot helpers that compress or decompress a whole buffer and return an array trimmed to
	/// the exact size.
	/// </summary>
	public class QuickCompression
	{
		public static byte[] Compress(byte[] buffer)
		{
			// This check must come before the forward, because the next line reads buffer.Length.
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			// The defaults are the Deflated method at Normal level, so the one-argument
			// Decompress, which also uses Deflated, matches this overload's method.
			return Compress(buffer, 0, buffer.Length, CompressionMethod.Deflated, CompressionLevel.Normal);
		}
		
		public static byte[] Compress(byte[] buffer, CompressionMethod method, CompressionLevel level)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			return Compress(buffer, 0, buffer.Length, method, level);
		}
		
		public static byte[] Compress(byte[] buffer, int offset, int count, CompressionMethod method, CompressionLevel level)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			
			if (offset < 0)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter cannot be less than zero.");
			}
			
			if (count < 0)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
			}
			
			// This also catches an offset past the end: with a length of 10, an offset of 12 and a
			// count of 0, the right side is -2, so 0 > -2 is true and the range is rejected.
			if (count > (buffer.Length - offset))
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
			}
			
			// An integer cast to the enum that matches no named member fails here, before the
			// switch runs.
			if (Enum.IsDefined(typeof(CompressionMethod), method) == false)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("method", method, "The compression method is not a valid CompressionMethod member.");
			}

			switch(method)
			{
				case CompressionMethod.Deflated:
					byte[] compressed;
					// The level enum value is passed straight through as the deflate level.
					Compressor zipOut = new ManagedDeflateCompressor((int)level);
					int resultSize = zipOut.Compress(buffer, offset, count, true, out compressed);
					// The compressor returns its internal buffer, so it is trimmed to the exact
					// length before being returned.
					if (resultSize < compressed.Length)
					{
						byte[] savedCompressed = new byte[resultSize];
						Buffer.BlockCopy(compressed, 0, savedCompressed, 0, resultSize);
						compressed = savedCompressed;
					}
					return compressed;

				case CompressionMethod.Deflated64:
					byte[] compressed64;
					Compressor zipOut64 = new ManagedDeflate64Compressor((int)level);
					// Switch sections share one scope, so resultSize, declared in the Deflated
					// section, is reused here and assigned again before it is read.
					resultSize = zipOut64.Compress(buffer, offset, count, true, out compressed64);
					if (resultSize < compressed64.Length)
					{
						byte[] savedCompressed = new byte[resultSize];
						Buffer.BlockCopy(compressed64, 0, savedCompressed, 0, resultSize);
						compressed64 = savedCompressed;
					}
					return compressed64;

				// Stored returns a copy of the requested range, never the caller's array.
				case CompressionMethod.Stored:
					// A count of zero gives an empty array.
					byte[] stored = new byte[count];
					Array.Copy(buffer, offset, stored, 0, count);
					return stored;

				default:
					// This is reached only by a defined member that has no case above, because
					// undefined values are rejected earlier.
					throw new CompressionInternalException();
			}
		}
		
		public static byte[] Decompress(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
            // The default is Deflated, the same as the default method of the one-argument
            // Compress.
            return Decompress(buffer, 0, buffer.Length, CompressionMethod.Deflated);
		}
		
		public static byte[] Decompress(byte[] buffer, CompressionMethod method)
		{
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            return Decompress(buffer, 0, buffer.Length, method);
		}
		
		public static byte[] Decompress(byte[] buffer, int offset, int count, CompressionMethod method)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			
			if (offset < 0)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("offset", offset, "The offset parameter cannot be less than zero.");
			}
			
			if (count < 0)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter cannot be less than zero.");
			}
			
			// These checks match Compress, so an offset past the end of the buffer is rejected
			// here in the same way.
			if (count > (buffer.Length - offset))
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("count", count, "The count parameter exceeds the buffer's remaining length after offset.");
			}						
			
			if (Enum.IsDefined(typeof(CompressionMethod), method) == false)
			{
                Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("method", method, "The compression method is not a valid DecompressionMethod member.");
			}

			switch(method)
			{
				case CompressionMethod.Deflated:
					byte[] decompressed;
					Decompressor zipOut = new ManagedDeflateDecompressor();
					// The whole input is passed as the final chunk, so it must hold a complete
					// stream or the call throws.
					bool enofdata = true;
					int remaining = 0;
					int resultSize = zipOut.Decompress(buffer, offset, count, ref enofdata, out decompressed, out remaining);
					// The decompressed output is trimmed to resultSize in the same way as the
					// compressed output in Compress.
					if (resultSize < decompressed.Length)
					{
						byte[] savedCompressed = new byte[resultSize];
						Buffer.BlockCopy(decompressed, 0, savedCompressed, 0, resultSize);
						decompressed = savedCompressed;
					}
					return decompressed;

				case CompressionMethod.Deflated64:
					byte[] decompressed64;
					Decompressor zipOut64 = new ManagedDeflate64Decompressor();
					bool enofdata64 = true;
					int remaining64 = 0;
					// The Deflate64 path follows the same steps as Deflated and only swaps in the
					// Deflate64 decompressor.
					int resultSize64 = zipOut64.Decompress(buffer, offset, count, ref enofdata64, out decompressed64, out remaining64);
					if (resultSize64 < decompressed64.Length)
					{
						byte[] savedCompressed = new byte[resultSize64];
						Buffer.BlockCopy(decompressed64, 0, savedCompressed, 0, resultSize64);
						decompressed64 = savedCompressed;
					}
					return decompressed64;

				case CompressionMethod.Stored:
					// Stored only copies the range, so Stored data passes through both methods
					// unchanged.
					byte[] stored = new byte[count];
					Array.Copy(buffer, offset, stored, 0, count);
					return stored;

				default:
					throw new CompressionInternalException();
			}
		}

		/// <summary>
		/// The constructor is private, so code outside the class cannot create an instance, and
		/// every member is reached statically.
		/// </summary>
		private QuickCompression()
		{
		}
	}
}
