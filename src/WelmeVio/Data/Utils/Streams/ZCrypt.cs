using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using WelmeVio.Data.Zip;



namespace WelmeVio.Data.Utils.Streams

{
	/// <summary>
	/// Traditional zip password encryption. Three 32-bit keys evolve with each plaintext byte, and
	/// one keystream byte is XORed per data byte. Each entry begins with a 12-byte encrypted
	/// header.
	/// </summary>
	internal class ZCrypt
	{
		private struct zcryptStructure
		{
			public uint	[]	Keys;
			public byte	[]	Header;
			public string		Password;
			public long			UserSeed;
		}

		private zcryptStructure 
			m_zcrypt;

		/// <summary>
		/// The format fixes the header at 12 bytes: 10 random bytes followed by 2 check bytes.
		/// </summary>
		private const ushort
			HeaderLength = 12;




		// ASSUMPTION: Stream position is at the crypt header.
		public ZCrypt( Stream stream, string password, long userSeed )
		{
			// Reads and checks the header at once. A wrong password throws here, before any entry
			// data is read.
			m_zcrypt.Password = password;
			m_zcrypt.UserSeed = userSeed;
			m_zcrypt.Header = new byte[HeaderLength];
			ReadHeader( stream );
		}

		/// <summary>
		/// Builds a fresh encrypted header that the caller must write in front of the entry data.
		/// Keys are left ready to encrypt that data.
		/// </summary>
		public ZCrypt( string password, long userSeed, out byte[] header )
		{
			m_zcrypt.Password = password;
			m_zcrypt.UserSeed = userSeed;
			m_zcrypt.Header = new byte[HeaderLength];
			WriteHeader();
			header = m_zcrypt.Header;
		}

		public void Crypt( byte[] buffer, int offset, int count )
		{
			byte
				encryptionByte;

			// The keystream byte is taken before the keys are updated, and the update uses the
			// plaintext byte. Reversing either step breaks compatibility with Decrypt.
			for( int bufferIndex = offset; bufferIndex < count + offset ; bufferIndex++ )
			{
				encryptionByte = DecryptByte();
				UpdateKeys( buffer[bufferIndex] );
				buffer[bufferIndex] = (byte)(encryptionByte ^ buffer[bufferIndex]);
			}
		}

		public void Decrypt( byte[] buffer, int offset, int count )
		{
			for( int bufferIndex = offset; bufferIndex < count + offset ; bufferIndex++ )
			{
				// The keys must be updated with the decrypted byte, so the XOR has to come before
				// UpdateKeys.
				buffer[bufferIndex] = (byte) (buffer[bufferIndex] ^ DecryptByte() );
				UpdateKeys( buffer[bufferIndex] );
			}
		}

		private void ReadHeader( Stream stream )
		{
			// The return value of Read is not checked. A short read leaves part of the header
			// unfilled.
			stream.Read( m_zcrypt.Header, 0, HeaderLength );
			InitializeKeys();
			Decrypt( m_zcrypt.Header, 0, HeaderLength );

			// Only the last header byte is checked against the high byte of UserSeed. For a seed
			// of 0x1234 that byte must decrypt to 0x12. A wrong password can still pass this
			// one-byte check.
			if( (long)m_zcrypt.Header[11] != ((m_zcrypt.UserSeed >> 8) & 0xFF))
				throw new InvalidDecryptionPasswordException();
		}

		private void WriteHeader()
		{
			// Keys are reset after the random header is built, so the header is encrypted from the
			// state derived from the password alone.
			RandomizeHeader();
			InitializeKeys();
			Crypt( m_zcrypt.Header, 0, HeaderLength );
		}

		private byte DecryptByte()
		{
			ushort 
				unsignedKeyValue = (ushort)(m_zcrypt.Keys[2] | 2);
			// The key is cut to 16 bits before the multiply, and bits 8 to 15 of the product form
			// the keystream byte.
			return( (byte)((unsignedKeyValue * (unsignedKeyValue ^ 1)) >> 8 & 0xFF) );
		}

		/// <summary>
		/// A new random header for each entry means the same file and password encrypt to different
		/// bytes.
		/// </summary>
		private void RandomizeHeader()
		{
			// The first 10 bytes of the crypt header are random.
			byte[]
				randomBytes = new byte[10];

			using( RandomNumberGenerator generator = RandomNumberGenerator.Create() )
				generator.GetBytes( randomBytes );

			for( int keyIndex = 0 ; keyIndex < 10 ; keyIndex++ )
			{
				m_zcrypt.Header[keyIndex] = randomBytes[keyIndex];
			}

			// The last two bytes will be the user seed

			// WARNING : Do not change the following, the computation
			// scheme is the same in PKZip 2.0 ...
			// 1) Store the lowest 8 bits of userSeed
			// 2) Store the remaining 8 bits of userSeed
			m_zcrypt.Header[10] = (byte) (m_zcrypt.UserSeed & 255);
			m_zcrypt.Header[11] = (byte) ((m_zcrypt.UserSeed >> 8) & 255);
		}

		private void InitializeKeys()
		{
			// Convert to bytes for the following computation
			byte[]
				passwordByte = Encoding.ASCII.GetBytes( m_zcrypt.Password );

			// Initialize keys
			m_zcrypt.Keys = new uint[3];
			// These fixed starting keys are part of the format. Encryptor and decryptor must begin
			// from the same state.
			m_zcrypt.Keys[0] = 305419896;
			m_zcrypt.Keys[1] = 591751049;
			m_zcrypt.Keys[2] = 878082192;

			ushort
				unsignedKeyValue = (ushort)(m_zcrypt.Keys[1] % 16);
			if( m_zcryptFast[unsignedKeyValue] == 0 )
			{
				throw new ZipException( "Cannot initialize random encryption header" );
			}

			// For each password byte, update our keys.
			for( int passwordIndex = 0 ; passwordIndex < passwordByte.Length ; passwordIndex++ )
				UpdateKeys( passwordByte[passwordIndex] );
		}

		// WARNING :
		// The right shift of "public const uint keys[3]", must be
		// an unsigned right shift !! no sign extension !
		private void UpdateKeys( byte b )
		{
			m_zcrypt.Keys[0] = WelmeVio.Data.Utils.Streams.ChecksumStream.UniqueCrc32( m_zcrypt.Keys[0], b );
			// uint arithmetic wraps modulo 2^32 here, which the key schedule depends on.
			m_zcrypt.Keys[1] += (m_zcrypt.Keys[0] & 0xFF);
			m_zcrypt.Keys[1] = m_zcrypt.Keys[1] * 134775813 + 1;
			// Equals a 'RightShift unsigned' of 24 bits, 0x00000000x
			m_zcrypt.Keys[2] = WelmeVio.Data.Utils.Streams.ChecksumStream.UniqueCrc32( m_zcrypt.Keys[2], (m_zcrypt.Keys[1] >> 24) );

		}

		private static byte[] m_zcryptFast = new byte[]
			{
				201,247,24,143,138,30,93,42,
				246,12,105,25,62,11,47,219,
				218,143,42,248,141,29,106,41,
				225,11,96,32,71,78,42,231,
				230,250,95,230,188,27,92,44,
				224,12,105,35,62,53,43,159,
				237,204,45,251,255,30,93,94,
				235,55,92,94,118,11,25,216,
				217,143,21,244,143,111,101,29,
				224,8,110,46,125,11,25,161,
				157,212,43,143,132,26,27,123,
				238,63,112,44,69,55,38,235,
				157,183,26,180,255,93,43,110,
				172,79,36,94,118,11,25,216,
				217,143,10,254,185,27,114,29,
				237,8,27,5,64,11,96
			};
	}
}
