using System;
using System.IO;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils.Streams;

namespace WelmeVio.Data.Legacy.Compression.Formats
{
   /// <summary>
   /// Same layout as XceedCompressedStream, but it starts Adler-32 from 1. The two classes
   /// therefore reject each other's output at the footer check. The static helpers are redeclared
   /// so that they build this class.
   /// </summary>
   public class XceedCompressedStreamEx : XceedCompressedStream
   {
      /// <summary>
      /// Passes 1 as the Adler-32 starting value and does not read the header.
      /// </summary>
      public XceedCompressedStreamEx( Stream inner, CompressionMethod method, CompressionLevel level )
         : base( inner, method, level, false, 1 )
      {
      }

      public XceedCompressedStreamEx( Stream inner )
         : base( inner, CompressionMethod.Deflated, CompressionLevel.Highest, false, 1 )
      {
      }

      public XceedCompressedStreamEx( Stream inner, CompressionMethod method, CompressionLevel level, bool readHeader )
         : base( inner, method, level, readHeader, 1 )
      {
      }

      /// <summary>
      /// Compress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to compress.</param>
      /// <returns>A compressed copy of <paramref name="buffer"/>.</returns>
      public static new byte[] Compress( byte[] buffer )
      {
         if( buffer == null )
         {
            throw new ArgumentNullException( "buffer" );
         }

         // Binds to this class's Compress, not the base one, so the starting value 1 is used.
         return Compress( buffer, 0, buffer.Length, CompressionMethod.Deflated, CompressionLevel.Highest );
      }

      /// <summary>
      /// Compress the specified buffer.
      /// </summary>
      /// <param name="buffer">Buffer to compress.</param>
      /// <param name="method">The compression method to use.</param>
      /// <param name="level">The compression level to use.</param>
      /// <returns>A compressed copy of the buffer.</returns>
      public static new byte[] Compress( byte[] buffer, CompressionMethod method, CompressionLevel level )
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
      public static new byte[] Compress( byte[] buffer, int offset, int count, CompressionMethod method, CompressionLevel level )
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

         // The level is rejected by the constructor at the next step, not here.
         if( !Enum.IsDefined( typeof( CompressionMethod ), method ) )
         {
            ThrowException.ThrowArgumentOutOfRangeException( "method", method, "An attempt was made to use an unknown " +
               "compression method." );
         }

         MemoryStream output = new MemoryStream();

         // Must construct XceedCompressedStreamEx. The base class would write a footer computed
         // from 0.
         using( XceedCompressedStreamEx stream = new XceedCompressedStreamEx( output, method, level ) )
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
      public static new byte[] Decompress( byte[] buffer )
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
      public static new byte[] Decompress( byte[] buffer, int offset, int count )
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
               // Must match the class used to compress, or the footer check throws IOException.
               using( XceedCompressedStreamEx stream = new XceedCompressedStreamEx( input ) )
               {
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
   }
}
