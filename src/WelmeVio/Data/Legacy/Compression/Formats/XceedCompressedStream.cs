/*
 * Reads and writes a format made of a one-byte header, a CompressedStream body and a 4-byte
 * Adler-32 footer. WriteHeader stores the chosen method in the upper four bits of the header byte.
 * ReadHeader decodes the method from those bits and rejects any set lower bit. Both header methods
 * wrap the CompressedStream in a ChecksumStream seeded with m_initialAdler32 and return it as the
 * stream the body passes through. WriteFooter stores that stream's checksum, and ReadFooter
 * compares it with the 4 stored bytes. The static Compress and Decompress helpers run a whole
 * buffer through an instance over a MemoryStream.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Streams;
using TransientStream = WelmeVio.Data.Utils.Streams.TransientStream;

namespace WelmeVio.Data.Legacy.Compression.Formats
{
   public class XceedCompressedStream : FormattedCompressedStream
   {
      /// <summary>
      /// Does not read a header. A method that is defined but unsupported, such as BZip2, passes
      /// these checks and is only rejected when WriteHeader runs.
      /// </summary>
      public XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level )
         : base( inner )
      {
         if( inner == null )
         {
            throw new ArgumentNullException( "inner" );
         }

         if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
         {
            throw new ArgumentException( "An attempt was made to use an unknown compression method.", "method" );
         }

         if( !Enum.IsDefined( typeof( CompressionLevel ), level ) )
         {
            throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
         }

         m_method = method;
         m_level = level;
      }

      /// <summary>
      /// Defaults to Deflated at Highest. When reading, the method given here is ignored because
      /// ReadHeader takes it from the header byte.
      /// </summary>
      public XceedCompressedStream( Stream inner )
         : this( inner, CompressionMethod.Deflated, CompressionLevel.Highest )
      {
      }

      public XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader )
         : base( inner )
      {
         if( inner == null )
         {
            throw new ArgumentNullException( "inner" );
         }

         if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
         {
            throw new ArgumentException( "An attempt was made to use an unknown compression method.", "method" );
         }

         if( !Enum.IsDefined( typeof( CompressionLevel ), level ) )
         {
            throw new ArgumentException( "An attempt was made to use an unknown compression level.", "level" );
         }

         // Checked before anything is stored, because a true readHeader makes the constructor read
         // from inner straight away.
         if( readHeader && !inner.CanRead )
         {
            throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
         }

         m_method = method;
         m_level = level;

         // Runs after m_method and m_level are stored, because ReadHeader builds its
         // CompressedStream with m_level.
         if( readHeader )
         {
            CheckReadHeader();
         }
      }

      /// <summary>
      /// Compress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to compress.</param>
      /// <returns>A compressed copy of <paramref name="buffer"/>.</returns>
      public static byte[] Compress( byte[] buffer )
      {
         if( buffer == null )
         {
            throw new ArgumentNullException( "buffer" );
         }

         return Compress( buffer, 0, buffer.Length, CompressionMethod.Deflated, CompressionLevel.Highest );
      }

      /// <summary>
      /// Compress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to compress.</param>
      /// <param name="method">The compression method to use.</param>
      /// <param name="level">The compression level to use.</param>
      /// <returns>A compressed copy of the buffer.</returns>
      public static byte[] Compress( byte[] buffer, CompressionMethod method, CompressionLevel level )
      {
         if( buffer == null )
         {
            throw new ArgumentNullException( "buffer" );
         }

         return Compress( buffer, 0, buffer.Length, method, level );
      }

      /// <summary>
      /// Compress the specified buffer.  
      /// </summary>
      /// <param name="buffer">Buffer to compress.</param>
      /// <param name="offset">The first byte of the buffer to compress.</param>
      /// <param name="count">The number of bytes to compress.</param>
      /// <param name="method">The compression method to use.</param>
      /// <param name="level">The compression level to use.</param>
      /// <returns>A compressed copy of the buffer.</returns>
      public static byte[] Compress( byte[] buffer, int offset, int count, CompressionMethod method, CompressionLevel level )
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

         // Written as a subtraction so that offset plus count cannot overflow. For example, with
         // length 10, offset 4 and count 7, the check fails because 7 > 6.
         if( count > buffer.Length - offset )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's" +
               " remaining length after offset." );
         }

         // Only the method is checked here. An undefined level is rejected by the constructor
         // instead, with ArgumentException.
         if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "method", method, "An attempt was made to use an unknown " +
               "compression method." );
         }

         MemoryStream output = new MemoryStream();

         // The stream is disposed before ToArray so that anything it writes on close reaches
         // output. MemoryStream.ToArray still works even if disposal closed output.
         using( XceedCompressedStream stream = new XceedCompressedStream( output, method, level ) )
         {
            stream.Write( buffer, offset, count );
         }

         return output.ToArray();
      }

      /// <summary>
      /// Decompress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to decompress.</param>
      /// <returns>A decompressed copy of the buffer.</returns>
      public static byte[] Decompress( byte[] buffer )
      {
         if( buffer == null )
         {
            throw new ArgumentNullException( "buffer" );
         }

         return Decompress( buffer, 0, buffer.Length );
      }

      /// <summary>
      /// Decompress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to decompress.</param>
      /// <param name="offset">The first byte of the buffer to decompress.</param>
      /// <param name="count">The number of bytes to decompress.</param>
      /// <returns>A decompressed copy of the buffer.</returns>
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

         if( count > buffer.Length - offset )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's" +
               " remaining length after offset." );
         }

         byte[] decompressed = new byte[ 0 ];

         using( MemoryStream input = new MemoryStream( buffer, offset, count ) )
         {
            using( MemoryStream decompressedMemory = new MemoryStream() )
            {
               using( XceedCompressedStream stream = new XceedCompressedStream( input ) )
               {
                  // Chunks are copied until Read returns 0. The chunk size only changes how many
                  // passes the loop takes.
                  byte[] tempBuffer = new byte[ 32786 ];
                  int bytesRead = 0;

                  while( ( bytesRead = stream.Read( tempBuffer, 0, tempBuffer.Length ) ) > 0 )
                  {
                     decompressedMemory.Write( tempBuffer, 0, bytesRead );
                  }
               }

               decompressed = decompressedMemory.ToArray();
            }
         }

         return decompressed;
      }

      /// <inheritdoc/>
      protected override Stream ReadHeader( Stream stream )
      {
         // Stays -1 if the stream is empty or if ReadByte throws, because the exception is
         // swallowed.
         int headerByte = -1;

         try
         {
            headerByte = stream.ReadByte();
         }
         catch
         {
         }

         // With no header byte there is nothing to decode, so the raw stream comes back wrapped in
         // a TransientStream and no footer is requested.
         if( headerByte == -1 )
         {
            return new TransientStream( stream );
         }

         // Requested only once a header byte exists. These 4 bytes are the ones ReadFooter later
         // fetches with GetFooter and checks against the Adler-32.
         SetReservedFooter( 4 );

         // Bit 0 marks encryption, which is refused.
         if( ( headerByte & 0x01 ) != 0 )
         {
            throw new NotSupportedException( "An attempt was made to decompress an encrypted stream." );
         }

         // Bits 1 to 3 must be zero, and WriteHeader never sets them.
         if( ( headerByte & 0x0E ) != 0 )
         {
            throw new NotSupportedException( "The XceedCompressedStream does not support having data written in its" +
               " reserved bits." );
         }

         CompressedStream compressed = null;

         // The upper four bits pick the method. For example, header 0x30 gives 3 and Deflate64,
         // 0x10 gives Stored, and 0x00 gives Deflated; the values 2 and 4 to 15 throw.
         switch( ( headerByte >> 4 ) & 0x0F )
         {
            case 0: // Deflated (deflate32).
               compressed = new CompressedStream( stream, CompressionMethod.Deflated, m_level );
               break; 

            case 1: // Stored.
               compressed = new CompressedStream( stream, CompressionMethod.Stored, m_level );
               break;

            case 2: // BurrowsWheeler.
               throw new NotSupportedException( "An attempt was made to use an unsupported compression method." +
                  " XceedCompressedStream does not support the BurrowsWheeler compression method." );

            case 3: // Deflate64(deflate64).
               compressed = new CompressedStream( stream, CompressionMethod.Deflated64, m_level );
               break;

            default:
               throw new NotSupportedException( "An attempt was made to use an unknown compression method." );
         }

         compressed.Transient = true;

         // The returned ChecksumStream, seeded with m_initialAdler32, is the one whose Checksum
         // ReadFooter compares with the footer.
         return new ChecksumStream( compressed, ChecksumType.Adler32, 0, m_initialAdler32 );
      }

      /// <inheritdoc/>
      protected override Stream WriteHeader( Stream stream )
      {
         const int c_compressionMethodMask = 0xF;

         int header = 0;
         int compressionMethodBits = 0;
         CompressedStream compressed = null;

         // Maps the method to its 4-bit header code, the reverse of the switch in ReadHeader. Any
         // other method, BZip2 included, throws before anything is written.
         switch( m_method )
         {
            case CompressionMethod.Deflated:
               compressionMethodBits = 0;
               break;

            case CompressionMethod.Stored:
               compressionMethodBits = 1;
               break;

            case CompressionMethod.Deflated64:
               compressionMethodBits = 3;
               break;

            default:
               throw new NotSupportedException( "An attempt was made to use an unsupported compression method. The" +
                  " XceedCompressedStream only supports the Deflate, Deflate64 and Stored compression methods." );
         }

         compressed = new CompressedStream( stream, m_method, m_level );
         // Only the upper nibble is set, so bits 0 to 3 stay zero as ReadHeader requires. For
         // example, Deflate64 gives 3 << 4 = 0x30.
         header |= ( compressionMethodBits & c_compressionMethodMask ) << 4;

         stream.WriteByte( (byte)( header & 0xFF ) );

         compressed.Transient = true;

         // Mirrors ReadHeader, so writing and reading compute Adler-32 from the same seed.
         return new ChecksumStream( compressed, ChecksumType.Adler32, 0, m_initialAdler32 );
      }

      /// <inheritdoc/>
      protected override void ReadFooter( Stream stream )
      {
         // Skips verification when no footer was reserved, as happens when ReadHeader finds an
         // empty stream.
         if( FooterSize > 0 )
         {
            byte[] checksumBytes = new byte[ 4 ];
            GetFooter( checksumBytes, 0 );

            // BitConverter uses the machine's byte order, the same order that GetBytes in
            // WriteFooter uses.
            uint storedChecksum = BitConverter.ToUInt32( checksumBytes, 0 );
            ChecksumStream checksumStream = InnerStream as ChecksumStream;

            // Both values are compared as 32-bit unsigned numbers, and any mismatch throws
            // IOException.
            if( (uint)checksumStream.Checksum != storedChecksum )
            {
               throw new IOException( "The calculated checksum differs from the stored checksum." );
            }
         }
      }

      /// <inheritdoc/>
      protected override void WriteFooter( Stream stream )
      {
         ChecksumStream checksumStream = InnerStream as ChecksumStream;
         // Always writes exactly 4 bytes, the footer size that ReadHeader reserves.
         stream.Write( BitConverter.GetBytes( (uint)checksumStream.Checksum ), 0, 4 );
      }

      /// <summary>
      /// Chains with readHeader set to false so that m_initialAdler32 is stored before
      /// CheckReadHeader runs, because ReadHeader seeds the ChecksumStream with it.
      /// XceedCompressedStreamEx passes 1 as the seed.
      /// </summary>
      internal XceedCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader, int initialAdler32 )
         : this( inner, method, level, false )
      {
         m_initialAdler32 = initialAdler32;

         if( readHeader )
         {
            // Repeated here because the chained constructor skipped this check when it was given
            // false.
            if( !inner.CanRead )
            {
               throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
            }

            CheckReadHeader();
         }
      }

      /// <summary>
      /// Adler-32 seed, which stays 0 unless the internal constructor sets it.
      /// </summary>
      private int m_initialAdler32;
      /// <summary>
      /// Used by WriteHeader. ReadHeader ignores it and decodes the method from the header byte.
      /// </summary>
      private CompressionMethod m_method = CompressionMethod.Deflated;
      /// <summary>
      /// Passed to every CompressedStream, whether reading or writing.
      /// </summary>
      private CompressionLevel m_level = CompressionLevel.Highest;
   }
}
