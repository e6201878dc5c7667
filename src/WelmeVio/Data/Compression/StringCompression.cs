using System;
using System.IO;

using System.Collections;
using System.IO.Compression;


namespace WelmeVio.Data.Compression
{

	/// <summary>
	/// This class provides static methods for compressing and decompressing
	/// strings using the .NET's DeflateStream class.
	/// </summary>
	public class StringCompression
	{

		/// <summary>
		/// Compress a string into byte
		/// </summary>
		/// <param name="xml">String to be compressed</param>
		/// <returns>A compressed byte array</returns>
		public static byte[] Compress(String xml)
		{
			// UTF-8 bytes are compressed as raw deflate with no header, so only a raw deflate
			// reader can read them.
			byte[] buf = System.Text.Encoding.UTF8.GetBytes(xml);

			using ( MemoryStream ms = new MemoryStream() )
			{
				using( DeflateStream st = new DeflateStream(ms, CompressionMode.Compress) )
				{
					st.Write(buf, 0, buf.Length);
					// The stream is disposed before ToArray so the final deflate block is written
					// to the memory stream.
					st.Flush();
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Compress into a Base64 string
		/// </summary>
		/// <param name="stringToBeCompressed">String to be compressed into a Base64 String</param>
		/// <returns>Base64 string</returns>
		public static String CompressToString(String stringToBeCompressed)
		{
			return System.Convert.ToBase64String(Compress(stringToBeCompressed));
		}


		/// <summary>
		/// Decompress a compressed Base64 string to a string
		/// </summary>
		/// <param name="compressedString">Compressed base 64 string to be decompressed</param>
		/// <returns>A decompressed string</returns>
		public static String Decompress(String compressedString)
		{
			// Throws a FormatException if the text is not valid Base64.
			byte[] baSource = System.Convert.FromBase64String( compressedString );

			return Decompress(baSource);
		}


		/// <summary>
		/// Decompress a compressed byte array
		/// </summary>
		/// <param name="data">Compressed Byte Array</param>
		/// <returns>A decompressed string</returns>
		public static string Decompress(byte[] data)
		{
			// Read the stream in chunks and decompress them
			byte[] baDest = new byte[10];  // Read stream in 10 byte blocks
			ArrayList subchunks = new ArrayList();
			
			int count = 0;
			int total = 0;
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (DeflateStream gzipSource = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    // Reads in 10-byte pieces and keeps each full piece as its own array, since
                    // baDest is replaced after every full read.
                    while ((count = gzipSource.Read(baDest, 0, 10)) > 0)
                    {
                        if (count == 10)
                        {
                            subchunks.Add(baDest);
                            baDest = new byte[10];
                        }
                        else
                        {
                            // must copy baDest to a smaller array
                            byte[] newchunk = new byte[count];
                            Array.Copy(baDest, 0, newchunk, 0, count);
                            subchunks.Add(newchunk);
                        }
                        total += count;
                    }
                }
            }

			// The total is known only after reading, so the pieces are joined into one array
			// afterward.
			byte[] baDecompressed = new byte[total];
			
			count = 0;
			foreach(byte[] subchunk in subchunks)
			{
				Array.Copy(subchunk, 0, baDecompressed, count, subchunk.Length);
				count +=subchunk.Length;
			}

			return System.Text.Encoding.UTF8.GetString(baDecompressed);
		}

	}


}
