/*
 * Shared argument checks for Read and Write overloads that take a byte array, offset and count.
 */
using System;

namespace WelmeVio.BackupEncryption.StreamManagement
{
	public static class StreamUtils
	{
		public static void ValidateBufferArgs(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", string.Format("offset: {0}", offset));

			if (count < 0)
				throw new ArgumentOutOfRangeException("count", string.Format("count: {0}", count));

			// Subtracting avoids overflow in offset + count; e.g. Length 10, offset 8, count 3
			// fails because only 2 bytes remain.
			if ((buffer.Length - offset) < count)
				throw new ArgumentException(
					string.Format("The buffer length is not valid. Length: {0}, count: {1}, offset : {2}", buffer.Length, count, offset), "buffer");
		}
	}
}
