/*
 * Derives key bytes from a password and salt with PBKDF2 over HMAC-SHA1 (RFC 2898). Each 20-byte
 * block is computed on demand into a buffer, and GetBytes hands out bytes from that buffer in
 * order, refilling it block after block. Later calls continue the same output instead of
 * restarting it, so two calls of 16 bytes return the same bytes as one call of 32.
 */
using System;
using System.Text;
using System.Security.Cryptography;


namespace WelmeVio.Data.Legacy.Utils.Encryption
{
	internal class DeriveBytesRfc2898
	{
		// Fields
		private const int BlockSize = 20;									// Block size of the implementation (20 for SHA-1)
		private HMACSHA1 m_hmacSha1;										// HMAC calculator
		private byte[] m_salt;												// Salt used
		private int m_iterations;											// Number of iterations for key generation
		
		/// <summary>
		/// Block numbers start at 1, as PBKDF2 requires, and UpdateBuffer increments this after
		/// each use.
		/// </summary>
		private int m_block = 1;											// Current block
		
		private byte[] m_buffer;											// Extraction buffer
		private int m_endIndex;												// End index of valid data
		private int m_startIndex;											// Index of data not yet used

		// Helpers
		internal static byte[] IntToBigEndianArray(int value)
		{
			// The block index is appended to the salt in big-endian order, so 1 becomes 00 00 00
			// 01 on any platform.
			byte[] d = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				byte swap;

				swap = d[3];
				d[3] = d[0];
				d[0] = swap;

				swap = d[2];
				d[2] = d[1];
				d[1] = swap;
			}

			return d;
		}

		// Ctor
		public DeriveBytesRfc2898(string password, byte[] salt) : this(password, salt, 1000) { }

		public DeriveBytesRfc2898(string password, byte[] salt, int iterations)
		{
			if (password == null) throw new ArgumentNullException("password");
			if (password.Length == 0) throw new ArgumentException("The password cannot be empty.");
			if (salt == null) throw new ArgumentNullException("salt");
			if (salt.Length == 0) throw new ArgumentException("The salt cannot be empty.");
			if (iterations < 10) throw new ArgumentOutOfRangeException("Iterations must be greater than 9.");

			m_hmacSha1 = new HMACSHA1(Encoding.UTF8.GetBytes(password));

			m_salt = salt.Clone() as byte[];
			m_iterations = iterations;

			m_startIndex = m_endIndex = 0;
		}

		// Extract key
		public byte[] GetBytes(int count)
		{
			if (count <= 0) throw new ArgumentOutOfRangeException("count");

			byte[] bret = new byte[count];

			int n = 0;

			while (n < count)
			{
				int count2 = count - n;
				// Takes the smaller of the bytes still needed and the bytes left in the buffer.
				// When the buffer is empty, it derives the next block and checks again. For count
				// 32 on a fresh instance, block 1 gives 20 bytes and block 2 supplies 12, leaving
				// 8 for the next call.
				while (count2 > m_endIndex - m_startIndex)
				{
					count2 = m_endIndex - m_startIndex;
					if (count2 == 0)
					{
						UpdateBuffer();
						count2 = count - n;
					}
				}

				Buffer.BlockCopy(m_buffer, m_startIndex, bret, n, count2);
				m_startIndex += count2;
				n += count2;
			}

			return bret;
		}

		// Auxilliary functions
		private void UpdateBuffer()
		{
			// Extend salt with current block number
			byte[] blockNo = IntToBigEndianArray(m_block++);
			// HMAC over the salt followed by the big-endian block number gives the first iterate
			// U1.
			m_hmacSha1.TransformBlock(m_salt, 0, m_salt.Length, m_salt, 0);
			m_hmacSha1.TransformFinalBlock(blockNo, 0, blockNo.Length);
			
			// Get key from salt
			byte[] key = m_hmacSha1.Hash;
			// Resets the HMAC so the ComputeHash calls below start from a clean state.
			m_hmacSha1.Initialize();
    
			// Assign buffer
			m_buffer = key.Clone() as byte[];
			m_startIndex = 0;
			m_endIndex = BlockSize;

			// Iterate
			for(int i = 2; i <= m_iterations; i++)
			{
				// Each round hashes the previous iterate and XORs it into the buffer, so the
				// buffer ends as U1 xor U2 ... xor Un for n iterations.
				key = m_hmacSha1.ComputeHash(key);
				for(int j = 0; j < BlockSize; j++)
				{
					m_buffer[j] = (byte)(m_buffer[j] ^ key[j]);
				}
			}
		}
	}
}
