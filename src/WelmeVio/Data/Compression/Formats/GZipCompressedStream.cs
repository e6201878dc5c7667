using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Compression.Formats
{
	/// <summary>
	/// Creates a compressed stream in the GZip file format.
	/// </summary>
	public class GZipCompressedStream: FormattedCompressedStream
	{
		#region Constant Variables
		//GZip flags
		private	const	byte	IsTextFileBit = 0x01;
		/// <summary>
		/// These are bits of the header's flags byte. The three bits above 0x10 are never set when
		/// writing and are not checked when reading.
		/// </summary>
		private	const	byte	HasHeaderChecksumBit = 0x02;
		private	const	byte	HasExtraHeaderBit = 0x04;
		private const	byte	HasFilenameBit = 0x08;
		private const	byte	HasCommentBit = 0x10;

		/// <summary>
		/// This is added to the chosen level before the level is handed to CompressedStream, on
		/// both the read and the write path. Both paths must add it the same way.
		/// </summary>
		private const	int		RawLevelFlag = 0x80;
		#endregion

		#region Private Variables
		/// <summary>
		/// Counts the uncompressed bytes passing through Read or Write, and the footer keeps only
		/// the low 32 bits. Example: 5,368,709,120 bytes (5 GiB) are stored as 1,073,741,824.
		/// </summary>
		private	long				m_uncompressedSize;
		private	GZipHeader			m_gzipHeader = new GZipHeader();
		private	CompressionLevel	m_level = CompressionLevel.Highest;
		#endregion

		#region Constructors

		/// <summary>
		/// Creates a GZipCompressedStream with default header parameters and default compression level.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		public GZipCompressedStream( Stream inner ): base( inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}
		}

		/// <summary>
		/// Creates a GZipCompressedStream with default header parameters given a specific compression level.
		/// </summary>
		/// <param name="inner">The inner stream.</param>
		/// <param name="level">The compression level.</param>
		public GZipCompressedStream( Stream inner, CompressionLevel level ): base( inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}

			if( Enum.IsDefined( typeof( CompressionLevel ), level ) == false )
			{
				throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
			}

			this.m_level = level;
		}

		/// <summary>
		/// Creates a GZipCompressedStream with custom header parameters and a given compression level.
		/// </summary>
		/// <param name="inner">The inner stream which will receive the bytes from this stream.</param>
		/// <param name="header">The GZipHeader object containing header parameters for this stream.</param>
		/// <param name="level">The compression level to use while writing the compressed stream.</param>
		/// <remarks>Custom header parameters are modifiable as long as no data has been written to the stream.</remarks>
		public GZipCompressedStream( Stream inner, GZipHeader header, CompressionLevel level ): base( inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}

			if( inner.CanWrite == false )
			{
				throw new ArgumentException( "The inner stream must be writable when using this constructor.", "inner" );
			}

			if( header == null )
			{
				throw new ArgumentNullException( "header" );
			}

			if( Enum.IsDefined( typeof( CompressionLevel ), level ) == false )
			{
				throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
			}

			this.m_gzipHeader = header;
			this.m_level = level;

			// The header is written and locked here. After this the supplied header can no longer
			// be changed, and the stream can only be written.
			base.CheckWriteHeader();
		}

		/// <summary>
		/// Creates a GZipCompressedStream and reads a GZip header from the inner stream if requested,
		/// or writes a header to the inner stream if a header has not been read.
		/// </summary>
		/// <param name="inner">The inner stream which will read the compressed bytes or receive them.</param>
		/// <param name="level">The compression level to use while writing the compressed stream.</param>
		/// <param name="readHeader">Whether to attempt to read a GZip header from the inner stream.</param>
		public GZipCompressedStream( Stream inner, CompressionLevel level, bool readHeader ): base( inner )
		{
			if( inner == null )
			{
				throw new ArgumentNullException( "inner" );
			}

			if( Enum.IsDefined( typeof( CompressionLevel ), level ) == false )
			{
				throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
			}

			if( readHeader == true && inner.CanRead == false )
			{
				throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
			}

			this.m_level = level;

			// When readHeader is false, nothing is read or written until the first Read or Write.
			// The exception is a read-only stream, whose header the base constructor has already
			// read.
			if( readHeader == true )
			{
				base.CheckReadHeader();
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Returns the GZipHeader object containing header information for this stream.
		/// </summary>
		public GZipHeader Header
		{
			// This is the live header object. It is filled in from the stream once the header is
			// read, and locked once the header is read or written.
			get { return this.m_gzipHeader; }
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Compresses a buffer using the highest compression level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte[] Compress( byte[] buffer )
		{
			if( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}

			return Compress( buffer, 0, buffer.Length, CompressionLevel.Highest );
		}

		/// <summary>
		/// Compresses a buffer using the provided compression level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte[] Compress( byte[] buffer, CompressionLevel level )
		{
			if( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}

			return Compress( buffer, 0, buffer.Length, level );
		}

		/// <summary>
		/// Compresses part of a buffer using the provided compression level.
		/// </summary>
		/// <param name="buffer">The uncompressed buffer.</param>
		/// <param name="offset">The offset where the buffer should begin being read for compression.</param>
		/// <param name="count">The number of bytes which will be read from the buffer.</param>
		/// <param name="level">The compression level to use while compressing the buffer.</param>
		/// <returns>A compressed buffer.</returns>
		public static byte[] Compress( byte[] buffer, int offset, int count, CompressionLevel level )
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

			MemoryStream ms = new MemoryStream();

			// Unknown levels are rejected by this constructor with ArgumentException.
			using( GZipCompressedStream gzcs = new GZipCompressedStream( ms, level ) )
			{
				gzcs.Write( buffer, offset, count );
				// Set before the using block disposes the stream, so disposing writes the footer
				// but leaves ms open.
				gzcs.Transient = true;
			}

			// ms now holds the header, the compressed data and the 8-byte footer.
			return ms.ToArray();
		}

		/// <summary>
		/// Decompresses a buffer which was compressed using the GZip format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte[] Decompress( byte[] buffer )
		{
			if( buffer == null )
			{
				throw new ArgumentNullException( "buffer" );
			}
			return Decompress( buffer, 0, buffer.Length );
		}

		/// <summary>
		/// Decompresses part of a buffer which was compressed using the GZip format.
		/// </summary>
		/// <param name="buffer">The compressed buffer.</param>
		/// <param name="offset">The offset to begin reading the buffer.</param>
		/// <param name="count">The number of bytes to read from the buffer.</param>
		/// <returns>A decompressed buffer.</returns>
		public static byte[] Decompress( byte[] buffer, int offset, int count )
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

			// This MemoryStream constructor gives a writable stream, so the base constructor does
			// not read the header early. It is read on the first Read instead.
			using( MemoryStream compressedStream = new MemoryStream( buffer, offset, count ) )
			{
				using( MemoryStream decompressedStream = new MemoryStream() )
				{
					using( GZipCompressedStream gzcs = new GZipCompressedStream( compressedStream ) )
					{
						byte[] localBuffer = new byte[32 * 1024];
						int bytesRead = 0;

						// Reading until Read returns 0 also runs the footer check, so a CRC or
						// size mismatch throws IOException from this loop.
						while( ( bytesRead = gzcs.Read( localBuffer, 0, localBuffer.Length ) ) > 0 )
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

		#region Public Methods
		
		/// <summary>
		/// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
		/// </summary>
		/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
		/// <param name="count">The maximum number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
		public override int Read( byte[] buffer, int offset, int count )
		{
			int bytesRead = base.Read ( buffer, offset, count );
			// The footer check runs inside base.Read on the zero-byte read. By then this total
			// already covers every byte returned.
			m_uncompressedSize += bytesRead;
			return bytesRead;
		}

		/// <summary>
		/// Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
		/// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
		/// <param name="count">The number of bytes to be written to the current stream.</param>
		public override void Write( byte[] buffer, int offset, int count )
		{
			base.Write ( buffer, offset, count );
			// Counted only after base.Write returns, so a write that throws is not included in the
			// size.
			m_uncompressedSize += count;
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
			byte[]	basicHeader = null;

			bool	hasExtraHeader = false;
			bool	hasFileName = false;
			bool	hasComment = false;

			int		headerChecksum = 0;

			// Closing a BinaryReader closes the stream it wraps. The reader therefore gets a
			// TransientStream wrapper, and the header stream itself is handed on to the data chain
			// below.
			BinaryReader reader = new BinaryReader( new TransientStream( stream ) );

			try
			{
				//GZip headers: 10 byte standardized header (2 byte signature, 1 byte compression method, 1 byte flags, 4 byte timestamp, 1 byte compression flags, 1 byte OS flags)

				//Optionally beyond these, depending on the flags:

				// 2 bytes extraHeaderLength specifies how many bytes of additional header data follow
				// X bytes extraHeaderData additional header data
				// X bytes fileName (null-terminated byte array)
				// X bytes comment (null-terminated byte array)
				// 2 bytes header checksum (lower 16 bits of the CRC32 of the header)

				basicHeader = reader.ReadBytes( 10 );

				// Empty input gives an empty result. No footer is reserved and the header stays
				// unlocked, so decompressing zero bytes returns zero bytes.
				if( basicHeader == null || basicHeader.Length == 0 )
				{
					//The stream doesn't have anything in it to read.
					return new TransientStream( stream );
				}
				else if( basicHeader.Length != 10 )
				{
					// 1 to 9 bytes means the header is cut short.
					throw new IOException( "There is not enough data in the stream." );
				}

				// The footer is 4 bytes of CRC32 followed by 4 bytes of uncompressed size, in the
				// order ReadFooter reads them.
				this.SetReservedFooter( 8 );

				if( basicHeader[0] != 0x1f || basicHeader[1] != 0x8b )
				{
					throw new IOException( "The compressed data contains an invalid header signature." );
				}

				if( basicHeader[2] != 8 )
				{
					throw new NotSupportedException ( "An attempt was made to use an unsupported compression method. Only Deflate is supported by the GZipCompressedStream." );
				}

				this.m_gzipHeader.IsTextFile		= ( ( basicHeader[3] & IsTextFileBit ) != 0 );
				this.m_gzipHeader.HasHeaderChecksum	= ( ( basicHeader[3] & HasHeaderChecksumBit ) != 0 );

				hasExtraHeader	= ( ( basicHeader[3] & HasExtraHeaderBit ) != 0 );
				hasFileName		= ( ( basicHeader[3] & HasFilenameBit ) != 0 );
				hasComment		= ( ( basicHeader[3] & HasCommentBit ) != 0 );

				// Example: a stored value of 0 gives 116444736000000000, and each further second
				// adds 10,000,000. The multiplication is done in long, so even the largest uint
				// value does not overflow.
				uint unixDateTime = BitConverter.ToUInt32( basicHeader, 4 );

				//This math coverts unix epoch time to a decimal number in the Windows FILETIME format. Then DateTime.FromFileTime can be used to convert it to a DateTime object.
				long windowsFileTime = ( unixDateTime * 10000000L ) + 116444736000000000;
				this.m_gzipHeader.LastWriteDateTime = DateTime.FromFileTime( windowsFileTime ).ToLocalTime();
					
				if( this.m_gzipHeader.HasHeaderChecksum == true )
				{
					// The header CRC32 runs over the header bytes in the order they appear in the
					// stream, starting with these ten.
					headerChecksum = ChecksumStream.CalculateCrc32( basicHeader, 0, basicHeader.Length, headerChecksum );
				}

				// The setter replaces null with an empty array, so ExtraHeader is never null after
				// this. The header is still unlocked at this point; Lock runs only after every
				// field is filled in.
				this.m_gzipHeader.ExtraHeader = null;

				if( hasExtraHeader == true )
				{
					//Read extra header.
					ushort extraHeaderLength = reader.ReadUInt16();

					if( extraHeaderLength > 0 )
					{
						this.m_gzipHeader.ExtraHeader = reader.ReadBytes( extraHeaderLength );
					}
					
					if( this.m_gzipHeader.HasHeaderChecksum == true )
					{
						// The two length bytes belong to the checksummed header even though
						// ExtraHeader does not keep them.
						byte[] tempBytes = BitConverter.GetBytes( extraHeaderLength );
						headerChecksum = ChecksumStream.CalculateCrc32( tempBytes, 0, tempBytes.Length, headerChecksum );

						if( extraHeaderLength > 0 )
						{
							headerChecksum = ChecksumStream.CalculateCrc32( this.m_gzipHeader.ExtraHeader, 0, extraHeaderLength, headerChecksum );
						}
					}
				}

				this.m_gzipHeader.FileName = string.Empty;
				
				if( hasFileName == true )
				{
					//Read file name.
					
					using( MemoryStream ms = new MemoryStream() )
					{
						byte tempByte = 0;

						// BinaryReader.ReadByte throws EndOfStreamException if the zero terminator
						// never arrives.
						while( ( tempByte = reader.ReadByte() ) != 0 )
						{
							ms.WriteByte( tempByte );
						}

						byte[] tempBytes = ms.ToArray();
						// The terminating zero is part of the header bytes. It is included in the
						// checksum but left out of the decoded string.
						byte[] tempBytesWithNull = new byte[ tempBytes.Length + 1 ];
						tempBytes.CopyTo( tempBytesWithNull, 0 );

						if( this.m_gzipHeader.HasHeaderChecksum == true )
						{
							headerChecksum = ChecksumStream.CalculateCrc32( tempBytesWithNull, 0, tempBytesWithNull.Length, headerChecksum );
						}

						// Encoding.Default is the system code page on .NET Framework, and
						// WriteHeader uses the same encoding. Characters outside that code page do
						// not round-trip.
						this.m_gzipHeader.FileName = Encoding.Default.GetString( tempBytes, 0, tempBytes.Length );
					}
				}

				this.m_gzipHeader.Comment = string.Empty;

				if( hasComment == true )
				{
					//Read comment.
					
					using( MemoryStream ms = new MemoryStream() )
					{
						byte tempByte = 0;

						while( ( tempByte = reader.ReadByte() ) != 0 )
						{
							ms.WriteByte( tempByte );
						}

						byte[] tempBytes = ms.ToArray();
						// As with the file name, the terminator is checksummed but not decoded.
						byte[] tempBytesWithNull = new byte[ tempBytes.Length + 1 ];
						tempBytes.CopyTo( tempBytesWithNull, 0 );

						if( this.m_gzipHeader.HasHeaderChecksum == true )
						{
							headerChecksum = ChecksumStream.CalculateCrc32( tempBytesWithNull, 0, tempBytesWithNull.Length, headerChecksum );
						}

						this.m_gzipHeader.Comment = Encoding.Default.GetString( tempBytes, 0, tempBytes.Length );
					}
				}

				if( this.m_gzipHeader.HasHeaderChecksum == true )
				{
					// The stored field holds the low 16 bits of the CRC32 over every header byte
					// before it. Example: a CRC of 0x1234ABCD must be stored as 0xABCD.
					ushort expectedChecksum =  (ushort)( headerChecksum & 0xffff );
					ushort actualChecksum = reader.ReadUInt16();

					if( actualChecksum != expectedChecksum )
					{
						//Test the old header checksum algorithm ( Deflater had a bug which caused the checksum to be incorrectly calculated ).
						ushort oldHeaderChecksum = (ushort)( ( ( headerChecksum >> 16 ) ^ headerChecksum ) & 0xffff );

						if( actualChecksum != oldHeaderChecksum )
						{
							throw new IOException( "The compressed data contains an invalid header checksum." );
						}
					}
				}
			}
			finally
			{
				reader.Close();
			}

			// Locking after a successful read keeps Header showing exactly what was in the stream.
			this.m_gzipHeader.Lock();

			// Reading and writing build the same chain: ChecksumStream over CompressedStream over
			// the header stream, so the CRC32 covers uncompressed data. Transient keeps the header
			// stream open after the chain closes, so the footer can still be reached.
			CompressedStream cs = new CompressedStream( stream, CompressionMethod.Deflated, (CompressionLevel)( (int)this.m_level + RawLevelFlag ) );
			cs.Transient = true;
			return new ChecksumStream( cs, ChecksumType.CRC32 );
		}

		/// <summary>
		/// Writes a header based on the FormattedCompressedStream's configuration in a format-specific way.
		/// </summary>
		/// <param name="stream">The stream to which the header will be written.</param>
		/// <returns>A newly created Stream that will transform the actual compressed data for the stream.</returns>
		protected override Stream WriteHeader( Stream stream )
		{
			byte[] basicHeader = new byte[ 10 ];

			bool hasExtraHeader = false;
			bool hasFileName = false;
			bool hasComment = false;

			int headerChecksum = 0;

			BinaryWriter writer = new BinaryWriter( new TransientStream( stream ) );

			try
			{
				//Construct header. If hasHeaderCRC then calculate a CRC.

				//2 byte magic id
				//1 byte compression method.
				
				//1 byte flags { text flag, checksum, extraHeader avail, filename avail, comment avail, 3 bits - reserved.
				//4 bytes timestamp
				
				//1 byte CompressionFlags
				//1 byte OS

				basicHeader[ 0 ] = 0x1f;
				basicHeader[ 1 ] = 0x8b;

				//Compression Method
				basicHeader[ 2 ] = 8;

				// An optional field gets its flag bit only when it is non-empty. An empty file
				// name, comment or extra header is simply left out.
				basicHeader[ 3 ] = 0;
				
				if( this.m_gzipHeader.IsTextFile == true )
				{
					basicHeader [ 3 ] |= IsTextFileBit;
				}

				if( this.m_gzipHeader.HasHeaderChecksum == true )
				{
					basicHeader [ 3 ] |= HasHeaderChecksumBit;
				}

				// ExtraHeader is never null, because both the constructors and the setter turn
				// null into an empty array.
				if( this.m_gzipHeader.ExtraHeader.Length != 0 )
				{
					hasExtraHeader = true;
					basicHeader[ 3 ] |= HasExtraHeaderBit;
				}
				
				if( this.m_gzipHeader.FileName.Length > 0 )
				{
					hasFileName = true;
					basicHeader[ 3 ] |= HasFilenameBit;
				}

				if( this.m_gzipHeader.Comment.Length > 0 )
				{
					hasComment = true;
					basicHeader[ 3 ] |= HasCommentBit;
				}

				// Example: 00:00:10 UTC on 1 January 1970 gives a FILETIME of 116444736100000000
				// and a stored value of 10. Integer division drops fractions of a second.
				DateTime dt = this.m_gzipHeader.LastWriteDateTime.ToUniversalTime();
				long windowsFileTime = dt.ToFileTime();
				uint unixDateTime =  (uint)( ( windowsFileTime - 116444736000000000 ) / 10000000 );
				
				byte[] temp = BitConverter.GetBytes( unixDateTime );
				temp.CopyTo( basicHeader, 4 );

				//Operating system
				basicHeader[ 9 ] = 0xff;
				
				writer.Write( basicHeader );

				// Checksum parts must be added in the same order ReadHeader adds them, or the
				// stored 16 bits will not match.
				if( this.m_gzipHeader.HasHeaderChecksum == true )
				{
					headerChecksum = ChecksumStream.CalculateCrc32( basicHeader, 0, basicHeader.Length, headerChecksum );
				}

				if( hasExtraHeader == true )
				{
					ushort extraHeaderLength = (ushort)this.m_gzipHeader.ExtraHeader.Length;

					if( this.m_gzipHeader.HasHeaderChecksum == true )
					{
						byte[] tempBytes = BitConverter.GetBytes( extraHeaderLength );
						headerChecksum = ChecksumStream.CalculateCrc32( tempBytes, 0, tempBytes.Length, headerChecksum );
						headerChecksum = ChecksumStream.CalculateCrc32( this.m_gzipHeader.ExtraHeader, 0, extraHeaderLength, headerChecksum );
					}

					writer.Write( extraHeaderLength );
					writer.Write( this.m_gzipHeader.ExtraHeader );
				}

				if( hasFileName == true )
				{
					//file name
					byte[] tempBytes = Encoding.Default.GetBytes( this.m_gzipHeader.FileName );
					// The zero terminator is written and checksummed together with the name.
					byte[] tempBytesWithNull = new byte[ tempBytes.Length + 1 ];

					tempBytes.CopyTo( tempBytesWithNull, 0 );

					if( this.m_gzipHeader.HasHeaderChecksum == true )
					{
						headerChecksum = ChecksumStream.CalculateCrc32( tempBytesWithNull, 0, tempBytesWithNull.Length, headerChecksum );
					}
					
					writer.Write( tempBytesWithNull );
				}

				if( hasComment == true )
				{
					byte[] tempBytes = Encoding.Default.GetBytes( this.m_gzipHeader.Comment );
					byte[] tempBytesWithNull = new byte[ tempBytes.Length + 1 ];

					tempBytes.CopyTo( tempBytesWithNull, 0 );
					
					if ( this.m_gzipHeader.HasHeaderChecksum == true )
					{
						headerChecksum = ChecksumStream.CalculateCrc32( tempBytesWithNull, 0, tempBytesWithNull.Length, headerChecksum );
					}

					writer.Write( tempBytesWithNull );
				}

				if( this.m_gzipHeader.HasHeaderChecksum == true )
				{
					ushort actualHeaderChecksum = (ushort)( headerChecksum & 0xffff );
					writer.Write( actualHeaderChecksum );
				}
			}
			finally
			{
				writer.Close();
			}

			// From here on the header cannot change, so Header shows what was written.
			this.m_gzipHeader.Lock();
			
			CompressedStream cs = new CompressedStream( stream, CompressionMethod.Deflated, (CompressionLevel)( (int)this.m_level + RawLevelFlag ) );
			cs.Transient = true;
			return new ChecksumStream( cs, ChecksumType.CRC32 );
		}

		#endregion

		#region Abstract Implementations of FormattedCompressedStream

		/// <summary>
		/// Reads a footer and does any processing necessary based on the data in the footer.
		/// </summary>
		/// <param name="stream"></param>
		protected override void ReadFooter( Stream stream )
		{
			// ReadHeader sets the footer size to 8 only for non-empty input. For an empty stream
			// no check is made.
			if( this.FooterSize > 0 )
			{
				byte[] footerBytes = new byte[ 8 ];
				this.GetFooter( footerBytes, 0 );

				// The first 4 bytes hold the CRC32 of the uncompressed data, and the next 4 hold
				// its size modulo 2^32. This matches the order WriteFooter writes them.
				uint crcExpected = BitConverter.ToUInt32( footerBytes, 0 );

				uint sizeExpected = BitConverter.ToUInt32( footerBytes, 4 );

				ChecksumStream cs = this.InnerStream as ChecksumStream;

				if( crcExpected != (uint)cs.Checksum )
				{
					throw new IOException( "The calculated checksum differs from the stored checksum." );
				}

				if( ( (uint)( this.m_uncompressedSize & 0xffffffff ) ) != sizeExpected )
				{
					throw new IOException( "The calculated uncompressed size differs from the stored uncompressed size." );
				}
			}
		}

		/// <summary>
		/// Writes any format-specific footer information to the stream, and does any other processing final processing.
		/// </summary>
		/// <param name="stream">The stream to which the footer will be written.</param>
		protected override void WriteFooter( Stream stream )
		{
			ChecksumStream cs = this.InnerStream as ChecksumStream;
			// Written straight to the header stream after Dispose has closed the data chain, CRC32
			// first and size second.
			stream.Write( BitConverter.GetBytes( (uint)cs.Checksum ), 0, 4 );
			stream.Write( BitConverter.GetBytes( (uint)( this.m_uncompressedSize & 0xffffffff ) ), 0, 4 );
		}

		#endregion
	}
}
