using System;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Calculates checksums of different algorithms e.g. Adler 32.
	/// </summary>
	class Checksums
	{

		/// <summary>
		/// Computes an adler32 checksum for a portion of an array.
		/// </summary>
		/// <param name="adler"> The adler parameter stores the previous value of the checksum, if the checksum is to be computed progressively.
		/// Else let it be initialized to 1. </param>
		/// <param name="buf"> Byte array over which checksum is to be computed. </param>
		/// <param name="count"> The number of bytes in the buffer over which checksum is to be computed. </param>
		/// <param name="startindex"> Index in buffer where we want to start the checksum. </param>
		/// <returns> The new checksum. </returns>
		public static uint CalculateAdler32Checksum(uint adler, byte[] buf, int startindex, int count) {
			// The low 16 bits carry the running byte sum and the high 16 bits the sum of sums; a
			// fresh checksum starts from 1.
			uint s1 = adler & 0xffff;
			uint s2 = (adler >> 16) & 0xffff;
			if (buf == null) {
				// A null buffer resets to the initial value 1 and ignores the adler value passed
				// in.
				return 1;
			}

			uint blockLength;
			uint len = (uint)count;
			while (len > 0) {
				// 5552 is the most bytes that can be added before s2 could overflow 32 bits, so
				// the modulo is applied at least that often.
				blockLength = len < 5552 ? len : 5552;
				len -= blockLength;

				while (blockLength >= 16) {
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;
					s1 += buf[startindex++];
					s2 += s1;

					blockLength -= 16;

				}

				if (blockLength != 0) {
					do {
						s1 += buf[startindex++];
						s2 += s1;
					} while (--blockLength != 0);
				}


				// 65521 is the largest prime below 65536.
				s1 %= 65521;
				s2 %= 65521;
			}

			return ((s2 << 16) | s1);
		}

	}
}
