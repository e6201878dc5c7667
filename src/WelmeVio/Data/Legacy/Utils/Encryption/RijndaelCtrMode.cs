using System;
using System.Security.Cryptography;


namespace WelmeVio.Data.Legacy.Utils.Encryption
{
	// CTR mode for rijndael
	internal class RijndaelCtrMode : IDisposable
	{
		// Fields
		private int m_blockSize = 16;								// Block size
		/// <summary>
		/// Counter block; only its first 8 bytes change, and they are incremented little-endian.
		/// </summary>
		private byte[] m_nonce;										// Current nonce
		private byte[] m_encryptionBlock;							// Encryption block
		/// <summary>
		/// Starting at m_blockSize makes the first Encrypt call create a keystream block before it
		/// uses any bytes.
		/// </summary>
		private int m_position;										// Current pos in block
		private ICryptoTransform m_rijndaelTransform;				// ICryptoTransform

		// Ctor
		public RijndaelCtrMode(byte[] key, int blockSize)
		{
			if (key == null) throw new ArgumentNullException("key");

			// !!THIS MODE ASSUMES AN IV OF ZERO!!

			RijndaelManaged rijndael = new RijndaelManaged();
			// blockSize is given in bytes; Rijndael wants bits, so 16 becomes 128.
			rijndael.BlockSize = blockSize * 8;
			rijndael.Mode = CipherMode.ECB;

			// ECB on the counter alone yields the CTR keystream; with no IV, the counter always
			// starts from zero.
			m_rijndaelTransform = rijndael.CreateEncryptor(key, null);
			
			m_blockSize = blockSize;
			m_encryptionBlock = new byte[m_blockSize];
			m_nonce = new byte[m_blockSize];
			m_position = blockSize;
		}

		// Encrypt a block
		public void Encrypt(byte[] data, int offset, int count)
		{
			for (int n = 0; n < count; n++)
			{
				if (m_position == m_blockSize)
				{
					UpdateNonce();
					m_position = 0;
				}

				// XOR with the keystream, so calling Encrypt again with a fresh instance on the
				// same key decrypts the data. The position carries on between calls, so splitting
				// the data into several calls gives the same result.
				data[offset + n] ^= m_encryptionBlock[m_position++];
			}
		}

		// Update the nonce or go around
		private void UpdateNonce()
		{
			for (int n = 0; n < 8; n++)
			{
				// Increments byte 0 first and carries into later bytes; once all 8 bytes reach 255
				// they wrap to zero and the keystream repeats.
				if (m_nonce[n] < 255)
				{
					m_nonce[n]++;
					break;
				}
				else
				{
					m_nonce[n] = 0;
				}
			}

			m_rijndaelTransform.TransformBlock(m_nonce, 0, m_nonce.Length, m_encryptionBlock, 0);
		}

		// IDisposable
		public void Dispose()
		{
			if (m_rijndaelTransform != null)
			{
				m_rijndaelTransform.Dispose();
			}
		}
	}
}
