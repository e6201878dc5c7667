/*
 * Reads and writes the Zip64 extra field of an item header, which carries 64-bit sizes, local
 * header offset and disk number when the regular header fields overflow. Read consumes values in a
 * fixed order (uncompressed size, compressed size, then, for central headers only, local header
 * offset and disk) and stores them into the header. Read decides which values are present from the
 * values already in the header, so those must hold the regular field values when it is called.
 * Write applies the same threshold tests to size and emit the block.
 */
using System;
using System.IO;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Zip
{
#pragma warning disable 1591
	internal class Zip64ExtraHeader : ExtraHeader
	{
		public const short Zip64Signature = 0x0001;

		/// <summary>
		/// A regular 32-bit field at or above this value means the real value is kept in this extra
		/// field.
		/// </summary>
		private const long UINT32_LARGEST_VALUE = 0xFFFFFFFFL;


		public Zip64ExtraHeader()
			: base( Zip64ExtraHeader.Zip64Signature )
		{
		}


		// properties
        public override bool Volatile
        {
            get
            {
                return true;
            }
        }


        // methods
        public override ExtraHeader CreateInstance( ItemHeader header )
        {
            // The same instance is shared by every header; it keeps no per-header state, because
            // all values go into the header passed in.
            return this;
        }
		
		public override bool Read( ItemHeader header, byte[] data, int offset, int size, bool fromCentralHeader )
		{
		    if ( header == null )
			{
				throw new ArgumentNullException( "header" );
			}

            if ( data == null )
			{
				throw new ArgumentNullException( "data" );
			}

			// An offset equal to data.Length is accepted, which allows a zero-size payload at the
			// end of the buffer.
			if ( offset < 0 || offset > data.Length )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "offset", offset, "The offset is out of range." );
			}

			if ( size < 0 || offset + size > data.Length )
			{
				ThrowException.ThrowArgumentOutOfRangeException( "size", size, "The size is out of range." );
			}

            // In local headers both sizes are present once either overflows. For example, a local
            // header with compressed size 0xFFFFFFFF and uncompressed size 100 reads two 8-byte
            // values, uncompressed first. A central header reads only the sizes that overflowed.
            bool uncompressedValueStoredIn64bitField = ( header.UncompressedSize >= UINT32_LARGEST_VALUE ) || ( header.CompressedSize >= UINT32_LARGEST_VALUE && !fromCentralHeader );
            bool compressedValueStoredIn64bitField = ( header.CompressedSize >= UINT32_LARGEST_VALUE || uncompressedValueStoredIn64bitField && !fromCentralHeader );

            if ( uncompressedValueStoredIn64bitField )
			{
				if ( size < 8 )
				{
                    throw new InvalidZipStructureException( "The Zip64 extra header's reported size is too small." );
				}

                header.UncompressedSize = (long)BitConverter.ToUInt64( data, offset );

				size -= 8;
                offset += 8;
			}

            if ( compressedValueStoredIn64bitField )
			{
				if ( size < 8 )
				{
                    throw new InvalidZipStructureException( "The Zip64 extra header's reported size is too small." );
				}

                header.CompressedSize = (long)BitConverter.ToUInt64( data, offset );

				size -= 8;
                offset += 8;
			}

			// The offset and disk number are only looked for in central header records.
			if ( fromCentralHeader )
			{
                if ( header.LocalHeaderOffset >= UINT32_LARGEST_VALUE )
				{
					if ( size < 8 )
					{
                        throw new InvalidZipStructureException( "The Zip64 extra header's reported size is too small." );
					}

                    header.LocalHeaderOffset = (long) BitConverter.ToUInt64( data, offset );

					size -= 8;
                    offset += 8;
				}

                // The disk field is 16-bit, so 0xFFFF is its overflow marker, and the extended
                // value takes 4 bytes.
                if ( header.LocalHeaderDisk >= UInt16.MaxValue )
				{
					if ( size < 4 )
					{
                        throw new InvalidZipStructureException( "The Zip64 extra header's reported size is too small." );
					}

                    header.LocalHeaderDisk = BitConverter.ToUInt32( data, offset );

					size -= 4;
                    offset += 4;
				}
			}

			// Bytes left after the expected values are ignored.
			return true;
		}

		public override short Write( ItemHeader header, BinaryWriter writer, bool forCentralHeader )
		{
			if ( header == null )
			{
				throw new ArgumentNullException( "header" );
			}

			if ( writer == null )
			{
				throw new ArgumentNullException( "writer" );
			}

            bool uncompressedValueStoredIn64bitField = header.UncompressedSize >= UINT32_LARGEST_VALUE;
            bool compressedValueStoredIn64bitField = header.CompressedSize >= UINT32_LARGEST_VALUE;

            // If this is NOT for the central header and the uncompressed or compressed size are stored in 64 field, then both of them must be stored in a 64 bit field.
            if ( !forCentralHeader && ( uncompressedValueStoredIn64bitField != compressedValueStoredIn64bitField ) )
            {
                // This keeps the local-header rule that Read expects, where both sizes appear
                // together.
                uncompressedValueStoredIn64bitField = compressedValueStoredIn64bitField = true;
            }

            bool localHeaderOffsetStoredIn64bitField = forCentralHeader && !( header.LocalHeaderOffset < UINT32_LARGEST_VALUE );
            bool localHeaderDiskStoredIn32bitField = forCentralHeader && !( header.LocalHeaderDisk < UInt16.MaxValue );

			// For example, a central header where only the local header offset overflows gives
			// dataSize 8, and the return value is 12.
			int dataSize =
                ( uncompressedValueStoredIn64bitField ? 8 : 0 ) +
                ( compressedValueStoredIn64bitField ? 8 : 0 ) +
                ( localHeaderOffsetStoredIn64bitField ? 8 : 0 ) +
                ( localHeaderDiskStoredIn32bitField ? 4 : 0 );

			// Nothing is written, so no empty Zip64 block is emitted.
			if ( dataSize == 0 )
			{
				return 0;
			}

			writer.Write( this.Signature );
            // The length counts only the payload; the return value adds 4 for the 2-byte signature
            // and this 2-byte length.
            writer.Write( (UInt16) dataSize );

            if ( uncompressedValueStoredIn64bitField )
			{
                writer.Write( (UInt64) header.UncompressedSize );
            }

            if ( compressedValueStoredIn64bitField )
			{
                writer.Write( (UInt64) header.CompressedSize );
            }

			if ( localHeaderOffsetStoredIn64bitField )
			{
                writer.Write( (UInt64) header.LocalHeaderOffset );
            }

			if ( localHeaderDiskStoredIn32bitField )
			{
                writer.Write( header.LocalHeaderDisk );
            }

            return (Int16)( dataSize + 4 );
		}
	}
#pragma warning restore 1591
}
