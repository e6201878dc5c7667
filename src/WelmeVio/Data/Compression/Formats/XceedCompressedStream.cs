using System;
using System.IO;

using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Compression.Formats
{
	/// <summary>
	/// Creates a compressed stream in the XceedCompressedStream file format.
	/// </summary>
	public class XceedCompressedStream: FormattedCompressedStream
	{
		private	const int USER_SEED = 0;	
		
		#region Private Variables
		
		private	CompressionMethod	m_method = CompressionMethod.Deflated;
		private	CompressionLevel	m_level = CompressionLevel.Highest;
		/// <summary>
		/// Null or empty means no encryption. WriteHeader tests this with string.IsNullOrEmpty, and
		/// ReadHeader demands a value only when the flags byte marks the data as encrypted.
		/// </summary>
		private	string				m_encryptionPassword = string.Empty;

		/// <summary>
		/// The starting value handed to the Adler32 ChecksumStream on both paths. It stays 0 unless
		/// an internal constructor sets it.
		/// </summary>
		private	int					m_initialAdler32;
		
		#endregion

		#region Constructors

		/// <summary>
		/// Creates an XceedCompressedStream.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		public XceedCompressedStream( Stream inner ): this( inner, string.Empty )
		{
		}

		/// <summary>
		/// Creates an XceedCompressedStream with an encryption password.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="encryptionPassword">The password to use while encrypting data (null if not encrypted).</param>
		public XceedCompressedStream( Stream inner, string encryptionPassword ): this( inner, CompressionMethod.Deflated, CompressionLevel.Highest, false, encryptionPassword ) 
		{
		}

		/// <summary>
		/// Creates an XceedCompressedStream with a provided compression method and compression level.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="method">The method used to compress the stream.</param>
		/// <param name="level">The compression level used to compress the stream.</param>
		public XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level ): this( inner, method, level, false, string.Empty )
		{
		}

		/// <summary>
		/// Creates an XceedCompressedstream, optionally reading the XceedCompressedStream header.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="method">The method used to compress the stream.</param>
		/// <param name="level">The compression level used to compress the stream.</param>
		/// <param name="readHeader">If true, read the header during construction. Otherwise, read the header on the first read or write the header on the first write.</param>
		public XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader ): this( inner, method, level, readHeader, string.Empty )
		{
		}

		/// <summary>
		/// Creates an XceedCompressedStream, a method to optionally read the XceedCompressedStream header, and a password with which to encrypt/decrypt the stream.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="method">The method used to compress the stream.</param>
		/// <param name="level">The compression level used to compress the stream.</param>
		/// <param name="readHeader">If true, read the header during construction. Otherwise, read the header on the first read or write the header on the first write.</param>
		/// <param name="encryptionPassword">A password to use to encrypt/decrypt the stream.</param>
		public XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader, string encryptionPassword ): base( inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}

			if( Enum.IsDefined( typeof( CompressionMethod ), method ) == false )
			{
				throw new ArgumentException( "An attempt was made to use an unknown compression method.", "method" );
			}

			if( Enum.IsDefined( typeof( CompressionLevel ), level ) == false )
			{
				throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
			}

			if( readHeader == true && inner.CanRead == false )
			{
				throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
			}

			this.m_method = method;
			this.m_level = level;
			this.m_encryptionPassword = encryptionPassword;

			// With readHeader false, the header is handled on the first Read or Write, or by the
			// base constructor for a read-only stream.
			if( readHeader == true )
			{
				this.CheckReadHeader();
			}
		}

		/// <summary>
		/// Creates a XceedCompressedStream with an initial value for the Adler32 checksum.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="method">The method used to compress the stream.</param>
		/// <param name="level">The compression level used to compress the stream.</param>
		/// <param name="readHeader">If true, read the header during construction. Otherwise, read the header on the first read or write the header on the first write.</param>
		/// <param name="initialAdler32">The initial value for the Adler32 checksum.</param>
		internal XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader, int initialAdler32 ): this( inner, method, level, readHeader, initialAdler32, string.Empty )
		{
		}

		/// <summary>
		/// Creates a XceedCompressedStream with an initial value for the Adler32 checksum and a provided encryption password.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="method">The method used to compress the stream.</param>
		/// <param name="level">The compression level used to compress the stream.</param>
		/// <param name="readHeader">If true, read the header during construction. Otherwise, read the header on the first read or write the header on the first write.</param>
		/// <param name="initialAdler32">The initial value for the Adler32 checksum.</param>
		/// <param name="encryptionPassword">A password to use to encrypt/decrypt the stream.</param>
		internal XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader, int initialAdler32, string encryptionPassword ): this( inner, method, level, false, encryptionPassword )
		{
			if( readHeader == true && inner.CanRead == false )
			{
				throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
			}

			this.m_initialAdler32 = initialAdler32;

			if( readHeader == true )
			{
				this.CheckReadHeader();
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the password to use to encrypt the stream.
		/// </summary>
		public string EncryptionPassword
		{
			get
			{
				return this.m_encryptionPassword;
			}
			// There is no lock check here. The value is used only when the header is read or
			// written, so changing it afterwards has no effect.
			set
			{
				this.m_encryptionPassword = value;
			}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Compresses a buffer using the highest compression level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer )
		{
			return Compress( buffer, string.Empty );
		}

		/// <summary>
		/// Compresses a buffer using the highest compression level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="encryptionPassword">The password to use while compressing the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer, string encryptionPassword )
		{
			return Compress( buffer, 0, buffer.Length, CompressionMethod.Deflated, CompressionLevel.Highest, encryptionPassword );
		}

		/// <summary>
		/// Compresses a buffer using the provided compression method and level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="method">The compression method to use while compressing the buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer, CompressionMethod method, CompressionLevel level )
		{
			return Compress( buffer, method, level, string.Empty );
		}

		/// <summary>
		/// Compresses a buffer using the provided compression method and level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="method">The compression method to use while compressing the buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <param name="encryptionPassword">A password to use to encrypt the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer, CompressionMethod method, CompressionLevel level, string encryptionPassword )
		{
			return Compress( buffer, 0, buffer.Length, method, level, encryptionPassword );
		}

		/// <summary>
		/// Compresses part of a buffer using the provided compression method and level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="offset">The offset in the buffer where reading for compression should begin.</param>
		/// <param name="count">The number of bytes to compress from the buffer.</param>
		/// <param name="method">The compression method to use while compressing the buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer, int offset, int count, CompressionMethod method, CompressionLevel level )
		{
			return Compress( buffer, offset, count, method, level, string.Empty );
		}

		/// <summary>
		/// Compresses part of a buffer using the provided compression method and level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="offset">The offset in the buffer where reading for compression should begin.</param>
		/// <param name="count">The number of bytes to compress from the buffer.</param>
		/// <param name="method">The compression method to use while compressing the buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <param name="encryptionPassword">A password to use to encrypt the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte [] Compress( byte [] buffer, int offset, int count, CompressionMethod method, CompressionLevel level, string encryptionPassword )
		{
			if( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}

			if( offset < 0 )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset parameter cannot be less than zero." );
			}

			if( count < 0 )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter cannot be less than zero." );
			}

			if( count > ( buffer.Length - offset ) )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's remaining length after offset." );
			}

			if( Enum.IsDefined( typeof( CompressionMethod ), method ) == false )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "method", method, "An attempt was made to use an unknown compression method." );
			}

			MemoryStream ms = new MemoryStream();
			
			// Disposing writes the 4-byte footer.
			using( XceedCompressedStream cs = new XceedCompressedStream( ms, method, level, false, encryptionPassword ) )
			{
				cs.Write( buffer, offset, count );
			}

			// MemoryStream.ToArray works even after ms has been closed.
			return ms.ToArray();
		}

		/// <summary>
		/// Decompresses a buffer which was compressed using the XceedCompressedStream format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte [] Decompress( byte [] buffer )
		{
			return Decompress( buffer, string.Empty );
		}

		/// <summary>
		/// Decompresses a buffer which was compressed using the XceedCompressedStream format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <param name="encryptionPassword">A password to use to decrypt the buffer.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte [] Decompress( byte [] buffer, string encryptionPassword )
		{
			return Decompress( buffer, 0, buffer.Length, encryptionPassword );
		}

		/// <summary>
		/// Decompresses part of a buffer which was compressed using the XceedCompressedStream format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <param name="offset">The offset in the buffer to begin reading the buffer for decompression.</param>
		/// <param name="count">The length to read from the compressed buffer during decompression.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte [] Decompress( byte [] buffer, int offset, int count )
		{
			return Decompress( buffer, offset, count, string.Empty );
		}

		/// <summary>
		/// Decompresses part of a buffer which was compressed using the XceedCompressedStream format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <param name="offset">The offset in the buffer to begin reading the buffer for decompression.</param>
		/// <param name="count">The length to read from the compressed buffer during decompression.</param>
		/// <param name="encryptionPassword">A password to use to decrypt the buffer.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte [] Decompress( byte [] buffer, int offset, int count, string encryptionPassword )
		{
			if( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}

			if( offset < 0 )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset parameter cannot be less than zero." );
			}

			if( count < 0 )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter cannot be less than zero." );
			}

			if( count > ( buffer.Length - offset ) )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's remaining length after offset." );
			}

			byte[] returnValue = new byte[0];

			using( MemoryStream compressedStream = new MemoryStream( buffer, offset, count ) )
			{
				using( MemoryStream decompressedStream = new MemoryStream() )
				{
					// The compression method is taken from the flags byte, not from this
					// constructor, so data written with any supported method decompresses here.
					using( XceedCompressedStream cs = new XceedCompressedStream ( compressedStream, encryptionPassword ) )
					{
						byte[] localBuffer = new byte[32 * 1024];

						int bytesRead = 0;

						// Reading to the end runs the Adler32 footer check, so corrupt data can
						// throw IOException from this loop.
						while( ( bytesRead = cs.Read( localBuffer, 0, localBuffer.Length ) ) > 0 )
						{
							decompressedStream.Write( localBuffer, 0, bytesRead );
						}
					}

					returnValue = decompressedStream.ToArray();
				}
			}

			return returnValue;
		}
		#endregion

		#region Overrides of FormattedCompressedStream

		/// <summary>
		/// Reads a header in a format-specific way.
		/// </summary>
		/// <param name="stream">The stream from which to read the header.</param>
		/// <returns>A newly created Stream that transforms the actual compressed data of the stream.</returns>
		protected override Stream ReadHeader( Stream stream )
		{
			int flags = -1;
			Stream readStream;

			try
			{
				// The flags byte is read straight from the header stream, before any decryption,
				// because the byte itself says whether decryption is needed.
				flags = stream.ReadByte();
			}
			catch { }

			// A failure while reading the flags byte is treated like an empty stream. The caller
			// gets an empty result and no footer is checked.
			if( flags == -1 )
			{
				//The stream doesn't have anything in it to read.
				return new TransientStream( stream );
			}

			// Flags layout: bit 0 marks encryption, bits 1 to 3 (0x0E) are reserved and must be 0,
			// and bits 4 to 7 hold the method. Example: encrypted Deflate64 is 0x31, and plain
			// Stored is 0x10.
			if( ( flags & 0x01 ) != 0 )
			{
				//Crypt flag
				//If the password is not set, then throw an exception.

				if( string.IsNullOrEmpty( this.m_encryptionPassword ) )
				{
					// An encrypted stream with no password fails here, before any data is read.
					throw new ZCryptException( "Password was not provided for crypted data" );
				}

				//Initialize the encryption/decryption stream.
				readStream = new ZCryptStream( stream, this.m_encryptionPassword, 0, false );
				( readStream as ZCryptStream ).Transient = true;
			}
			else
			{
				readStream = stream;
			}
			
			// The footer is the 4-byte Adler32 of the uncompressed data. It is taken from the
			// header stream, not through decryption.
			this.SetReservedFooter( 4 );
						
			if ( ( flags & 0xE ) != 0 )
			{
				//Reserved bits must be zero.
				throw new NotSupportedException( "The XceedCompressedStream does not support having data written in its reserved bits." );
			}

			CompressedStream cs = null;

			// flags is 0 to 255 here, so flags >> 4 is 0 to 15, and values 4 to 15 are rejected.
			switch( flags >> 4 )
			{
				case 0: // 0b0000, DEFLATED
				{
					// The level from the constructor is passed on when reading too; only the
					// method comes from the flags.
					cs = new CompressedStream( readStream, CompressionMethod.Deflated, this.m_level );
					break;
				}
				case 1: // 0b0001, STORED
				{
					cs = new CompressedStream( readStream, CompressionMethod.Stored, this.m_level );
					break;
				}
				case 2: // 0b0010, BURROWS_WHEELER_COMPRESS
				{
					throw new NotSupportedException( "An attempt was made to use an unsupported compression method. XceedCompressedStream does not support the BurrowsWheeler compression method." );
				}
				case 3: // 0b0011, DEFLATE64
				{
					cs = new CompressedStream( readStream, CompressionMethod.Deflated64, this.m_level );
					break;
				}
				default:
				{
					throw new NotSupportedException( "An attempt was made to use an unknown compression method." );
				}
			}

			// Transient keeps the header stream open when the chain is closed, so the footer can
			// still be read or written after it.
			cs.Transient = true;
			return new ChecksumStream( cs, ChecksumType.Adler32, USER_SEED , this.m_initialAdler32 );
		}

		/// <summary>
		/// Writes a header based on the FormattedCompressedStream's configuration in a format-specific way.
		/// </summary>
		/// <param name="stream">The stream to which the header will be written.</param>
		/// <returns>A newly created Stream that will transform the actual compressed data for the stream.</returns>
		protected override Stream WriteHeader( Stream stream )
		{
			int	flags = 0;
			int compressionMethod = 0;
			Stream writeStream = null;
			
			// These codes must match the cases in ReadHeader: 0 is Deflated, 1 is Stored and 3 is
			// Deflated64. Code 2 is rejected on reading and never written.
			switch( this.m_method )
			{
				case CompressionMethod.Deflated:
				{
					compressionMethod = 0;
					break;
				}
				case CompressionMethod.Stored:
				{
					compressionMethod = 1;
					break;
				}
				case CompressionMethod.Deflated64:
				{
					compressionMethod = 3;
					break;
				}
				default:
				{
					throw new NotSupportedException ( "An attempt was made to use an unsupported compression method. The XceedCompressedStream only supports the Deflate, Deflate64 and Stored compression methods." );
				}
			}

			if( !string.IsNullOrEmpty( this.m_encryptionPassword) )
			{
				flags |= 0x01;	//Crypt flag

				writeStream = new ZCryptStream( stream, this.m_encryptionPassword, 0, true );
				( writeStream as ZCryptStream ).Transient = true;
			}
			else
			{
				writeStream = stream;
			}

			// The chain from the top is ChecksumStream, CompressedStream, the optional
			// ZCryptStream, then the header stream. Data is checksummed, then compressed, then
			// encrypted, and ReadHeader builds the same order.
			writeStream = new CompressedStream( writeStream, this.m_method, this.m_level );
			( writeStream as CompressedStream ).Transient = true;
			
			flags |= ( compressionMethod << 4 );

			// The flags byte goes straight to the header stream, so it is never encrypted and
			// ReadHeader can read it before choosing decryption.
			stream.WriteByte( (byte)( flags & 0xff ) );

			return new ChecksumStream( writeStream, ChecksumType.Adler32, USER_SEED, this.m_initialAdler32 );
		}

		/// <summary>
		/// Reads a footer and does any processing necessary based on the data in the footer.
		/// </summary>
		/// <param name="stream">The stream to read footer data from.</param>
		protected override void ReadFooter( Stream stream )
		{
			if( this.FooterSize > 0 )
			{
				byte[] footerBytes = new byte[ 4 ];

				this.GetFooter( footerBytes, 0 );

				uint checksumExpected = BitConverter.ToUInt32( footerBytes, 0 );

				ChecksumStream cs = this.InnerStream as ChecksumStream;

				// The checksum covers all data returned through the chain, so it is compared only
				// once the end has been reached.
				if( checksumExpected != (uint)cs.Checksum )
				{
					throw new IOException( "The calculated checksum differs from the stored checksum." );
				}
			}
		}

		/// <summary>
		/// Writes any format-specific footer information to the stream, and does any other processing final processing.
		/// </summary>
		/// <param name="stream">The stream to write footer data to.</param>
		protected override void WriteFooter( Stream stream )
		{
			ChecksumStream cs = this.InnerStream as ChecksumStream;
			// Like the flags byte, the footer bypasses encryption and compression and goes
			// straight to the header stream.
			stream.Write( BitConverter.GetBytes( (uint)cs.Checksum ), 0, 4 );
		}

		#endregion
	}
}
