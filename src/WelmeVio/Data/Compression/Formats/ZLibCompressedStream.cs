using System;
using System.IO;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Compression.Formats
{
   /// <summary>
   /// zlib format. The header and footer hooks here write and check nothing themselves. The framing
   /// is requested from CompressedStream by adding c_zlibFormat to the method value.
   /// </summary>
   public class ZLibCompressedStream : FormattedCompressedStream
   {
      public ZLibCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level )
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

      public ZLibCompressedStream( Stream inner )
         : this( inner, CompressionMethod.Deflated, CompressionLevel.Highest )
      {
      }

      /// <summary>
      /// With readHeader true, CheckReadHeader runs during construction, so the inner stream must
      /// already be readable.
      /// </summary>
      public ZLibCompressedStream( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader )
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

         if( readHeader && !inner.CanRead )
         {
            throw new ArgumentException( "An attempt was made to read the header while the inner stream was not readable.", "inner" );
         }

         m_method = method;
         m_level = level;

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

         // Written as a subtraction so offset + count cannot overflow. For example, Length 10,
         // offset 4, count 7 fails because 7 > 6.
         if( count > buffer.Length - offset )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "count", count, "The count parameter exceeds the buffer's" +
               " remaining length after offset." );
         }

         // Throws ArgumentException directly, unlike the Xceed helpers. The level is rejected by
         // the constructor.
         if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
         {
            throw new ArgumentException( "An attempt was made to use an unknown compression method.", "method" );
         }

         MemoryStream output = new MemoryStream();

         // ToArray works on the closed MemoryStream, so it is read after disposal flushes
         // everything.
         using( ZLibCompressedStream stream = new ZLibCompressedStream( output, method, level ) )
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

         // Only the slice offset to offset + count is exposed to the decompressor.
         using( MemoryStream input = new MemoryStream( buffer, offset, count ) )
         {
            using( MemoryStream decompressedMemory = new MemoryStream() )
            {
               using( ZLibCompressedStream stream = new ZLibCompressedStream( input ) )
               {
                  // Reads in 32 KB chunks until Read returns 0.
                  byte[] tempBuffer = new byte[ 32768 ];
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
         // Reading selects the method held in m_method. For example, 8 | 128 = 136.
         CompressedStream compressed = new CompressedStream( stream,
            ( CompressionMethod ) ( ( int ) m_method | c_zlibFormat ), m_level );

         compressed.Transient = true;

         return compressed;
      }

      /// <inheritdoc/>
      protected override Stream WriteHeader( Stream stream )
      {
         // Adds where ReadHeader ORs. The results agree because every method value is below 128.
         // For example, Deflated64 gives 9 + 128 = 137.
         CompressedStream compressed = new CompressedStream( stream,
            ( CompressionMethod ) ( ( int ) m_method + c_zlibFormat ), m_level );

         compressed.Transient = true;

         return compressed;
      }

      /// <inheritdoc/>
      protected override void ReadFooter( Stream stream )
      {
      }

      /// <inheritdoc/>
      protected override void WriteFooter( Stream stream )
      {
      }

      /// <summary>
      /// Bit 7 lies above every CompressionMethod value (0, 8, 9), so it never collides with a
      /// method code.
      /// </summary>
      private const int c_zlibFormat = 128;

      private CompressionMethod m_method = CompressionMethod.Deflated;
      private CompressionLevel m_level = CompressionLevel.Highest;
   }
}
