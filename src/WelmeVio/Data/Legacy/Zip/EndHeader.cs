using System;
using System.IO;
using System.Text;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// Represents the end header of a Zip file.
	/// </summary>
	internal sealed class EndHeader
	{
		#region Data
		// Signature of the Zip64 header.
		public const uint Zip64Signature = 0x06064b50;

		// Signature of the Zip64 header locator.
		public const uint Zip64LocatorSignature = 0x07064b50;

		// Signature of the header.
		public const uint Signature = 0x06054b50;

		// The offset of the header.
		private long m_currentOffset;

		// The number of the disk on which the header is located.
		private uint m_currentDiskNumber = uint.MaxValue;

		// The number of the disk on which the directory is located.
		private uint m_centralDiskNumber;

		// The number of the file headers on the current disk.
		private ulong m_nbCentralOnCurrDisk;

		// The total number of file headers (on all disks).
		private ulong m_nbCentralHeaders;

		// The size in bytes of the directory.
		private ulong m_centralDirSize;

		// The offset of the beginning of the central directory
		// from the beginning of the first disk.
		private long m_centralDirOffset;

		// The length of the comment, or 0 for no comment.
		private ushort m_zipCommentLength;

		// The zip comment
		private string m_zipComment = string.Empty;

		// 
		// Zip64 members
		//

		// The number of the disk on which the zip64 end header is located.
		private uint m_zip64EndHeaderDisk;

		// The offset of the beginning of the zip64 end header from the beginning of the first disk
		private long m_zip64EndHeaderOffset;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes an instance of the <see cref="EndHeader"/> class.
		/// </summary>
		public EndHeader()
		{
		}

		/// <summary>
		/// Initializes an instance of the EndHeader class from
		/// an existing EndHeader instance.
		/// </summary>
		/// <param name="original">The EndHeader instance to copy.</param>
		public EndHeader(EndHeader original)
		{
			// Only the comment is copied; offsets, disk numbers, counts and sizes stay at their
			// defaults, so DiskNumber starts at uint.MaxValue rather than the original's value.
			this.ZipComment = original.ZipComment;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="EndHeader"/> class and 
		/// reads its contents from a <see cref="System.IO.BinaryReader"/>.
		/// </summary>
		public EndHeader(BinaryReader reader)
		{
			// The reader must already be past the 4-byte signature, because ReadFromStream begins
			// at the disk-number field.
			this.ReadFromStream(reader);
		}
		#endregion


		#region Public properties
		/// <summary>
		/// Gets or sets the number of the disk on which the header is located.
		/// </summary>
		public uint DiskNumber
		{
			get
			{
				return m_currentDiskNumber;
			}
			set
			{
				m_currentDiskNumber = value;
			}
		}


		/// <summary>
		/// Gets or sets the relative offset of the header in the zip file.
		/// </summary>
		public long Offset
		{
			get
			{
				return m_currentOffset;
			}
			set
			{
				m_currentOffset = value;
			}
		}


		/// <summary>
		/// Gets or sets the number of the disk on which the central directory is located.
		/// </summary>
		public uint CentralDiskNumber
		{
			get
			{
				return m_centralDiskNumber;
			}
			set
			{
				m_centralDiskNumber = value;
			}
		}


		/// <summary>
		/// Gets or sets the number of central headers on the current disk.
		/// </summary>
		public ulong CentralHeadersCurrentDisk
		{
			get
			{
				return m_nbCentralOnCurrDisk;
			}
			set
			{
				m_nbCentralOnCurrDisk = value;
			}
		}


		/// <summary>
		/// Gets or sets the total number of cetral headers.
		/// </summary>
		public ulong CentralHeadersTotal
		{
			get
			{
				return m_nbCentralHeaders;
			}
			set
			{
				m_nbCentralHeaders = value;
			}
		}


		/// <summary>
		/// Gets or sets the size of the central directory in bytes.
		/// </summary>
		public ulong CentralDirectorySize
		{
			get
			{
				return m_centralDirSize;
			}
			set
			{
				m_centralDirSize = value;
			}
		}


		/// <summary>
		/// Gets or sets the offset of start of central directory with respect
		/// to the starting disk number.
		/// </summary>
		public long CentralDirectoryOffset
		{
			get
			{
				return m_centralDirOffset;
			}
			set
			{
				m_centralDirOffset = value;
			}
		}


		/// <summary>
		/// Gets or sets the zip file comment.
		/// </summary>
		/// <exception cref="System.ArgumentException">
		/// The length of the comment exceeded 65535 characters.
		/// </exception>
		public string ZipComment
		{
			get
			{
				return m_zipComment;
			}
			set
			{
				int byteCount = Encoding.Default.GetByteCount(value);
				if (byteCount > ushort.MaxValue)
				{
					throw new ArgumentException(
						"The zip comment can not exceed 65535 bytes.");
				}

				// The stored length counts the Encoding.Default bytes that WriteToStream writes.
				m_zipCommentLength = (ushort)byteCount;
				m_zipComment = value;
			}
		}

		/// <summary>
		/// Gets whether the header has to be written as Zip64 format
		/// </summary>
		public bool Zip64Format
		{
			get
			{
				// Any field at or above the 16-bit or 32-bit maximum makes the header Zip64; e.g.
				// 65535 entries or a 4 GB directory offset switches to the Zip64 layout.
				return ( DiskNumber >= ushort.MaxValue ||
						 CentralDiskNumber >= ushort.MaxValue ||
						 CentralHeadersCurrentDisk >= ushort.MaxValue ||
						 CentralHeadersTotal >= ushort.MaxValue ||
						 CentralDirectorySize >= uint.MaxValue ||
						 CentralDirectoryOffset >= uint.MaxValue );
			}
		}
		#endregion

		#region Zip64 public properties
		/// <summary>
		/// Gets or sets the number of the disk on which the zip64 end header is located.
		/// </summary>
		public uint Zip64EndHeaderDiskNumber
		{
			get
			{
				return m_zip64EndHeaderDisk;
			}
			set
			{
				m_zip64EndHeaderDisk = value;
			}
		}

		/// <summary>
		/// Gets or set the relative offset of the zip64 end header from the beginning of the first disk.
		/// </summary>
		public long Zip64EndHeaderOffset
		{
			get
			{
				return m_zip64EndHeaderOffset;
			}
			set
			{
				m_zip64EndHeaderOffset = value;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Reads the contents of a <see cref="EndHeader"/> from a stream.
		/// </summary>
		/// <param name="reader">
		/// A <see cref="System.IO.BinaryReader"/> that is connected to the stream.
		/// </param>
		public void ReadFromStream(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Offset records where the fields start, which is just after the signature the caller
			// has already consumed.
			m_currentOffset = reader.BaseStream.Position;

			m_currentDiskNumber = reader.ReadUInt16();
			m_centralDiskNumber = reader.ReadUInt16();
			m_nbCentralOnCurrDisk = reader.ReadUInt16();
			m_nbCentralHeaders = reader.ReadUInt16();
			m_centralDirSize = reader.ReadUInt32();
			// The 32-bit offset is read unsigned, so values up to 4 GB stay positive in the long
			// field.
			m_centralDirOffset = reader.ReadUInt32();

			m_zipCommentLength = reader.ReadUInt16();
			if (m_zipCommentLength > 0)
			{
				byte[] buffer = reader.ReadBytes(m_zipCommentLength);

				// ReadBytes returns fewer bytes at end of stream instead of throwing, so a short
				// read is turned into an explicit EndOfStreamException here.
				if (buffer.Length != m_zipCommentLength)
				{
					throw new EndOfStreamException(
						"Unexpected end of stream while reading an " +
						"ending header from a zip file.");
				}

				// Encoding.Default depends on the system code page, so a comment read on one
				// machine can decode differently on another.
				m_zipComment = Encoding.Default.GetString(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Reads the Zip64 end header from a stream.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadZip64EndHeader( BinaryReader reader )
		{
			if ( reader == null )
			{
				throw new ArgumentNullException( "reader" );
			}

			m_currentOffset = reader.BaseStream.Position;

			// Header size and both version fields are read only to advance the reader; they are
			// never checked.
			ulong headerSize = reader.ReadUInt64();
			ushort versionMadeBy = reader.ReadUInt16();
			ushort versionNeeded = reader.ReadUInt16();
			m_currentDiskNumber = reader.ReadUInt32();
			m_centralDiskNumber = reader.ReadUInt32();
			m_nbCentralOnCurrDisk = reader.ReadUInt64();
			m_nbCentralHeaders = reader.ReadUInt64();
			m_centralDirSize = reader.ReadUInt64();
			// A stored offset above long.MaxValue becomes negative after this cast.
			m_centralDirOffset = (long)reader.ReadUInt64();
		}

		/// <summary>
		/// Reads the Zip64 end central directory locator from a stream.
		/// </summary>
		/// <param name="reader"></param>
		public void ReadZip64EndLocator( BinaryReader reader )
		{
			if ( reader == null )
			{
				throw new ArgumentNullException( "reader" );
			}

			m_zip64EndHeaderDisk = reader.ReadUInt32();
			m_zip64EndHeaderOffset = (long)reader.ReadUInt64();
			// This field holds the total number of disks, so it is one more than the last disk's
			// zero-based number.
			m_currentDiskNumber = reader.ReadUInt32();
			
			// Apparently, DiskNumber is set to 1 in the current disk.
			// Set it to 0, because that is the value expected by unzip.exe
			// and other applications, and because if set to 1, it causes
			// invalid structure errors when the zip file is loaded into Quick Zip.
			if ( m_currentDiskNumber > 0 )
				m_currentDiskNumber--;
		}

		/// <summary>
		/// Writes the contents of the <see cref="EndHeader"/> in a stream.
		/// </summary>
		/// <param name="stream">The <see cref="ZipStream"/> to write it to.</param>
		public void WriteToStream(ZipStream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// The record is built in memory first so it can be passed to WriteNoBreak as a single
			// block.
			MemoryStream temp = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(temp);
			try
			{
				if ( this.Zip64Format )
				{
					// In zip64 mode, we need to write the 
					// Zip64EndLocator signature, the zip64 end header
					// disk number, the zip64 end header offset,
					// and the total number of disks (DiskNumber + 1).
					writer.Write( EndHeader.Zip64LocatorSignature );
					writer.Write( this.Zip64EndHeaderDiskNumber );
					writer.Write( (ulong)this.Zip64EndHeaderOffset );
					// This writes the disk count, the inverse of the decrement in
					// ReadZip64EndLocator; DiskNumber 0 is written as 1.
					writer.Write( this.DiskNumber + 1 );
				}

				writer.Write(EndHeader.Signature);
				// Write values truncated to 16 bits - 64k
				writer.Write(ItemHeader.SafeUInt16(m_currentDiskNumber));
				writer.Write(ItemHeader.SafeUInt16(m_centralDiskNumber));
				writer.Write(ItemHeader.SafeUInt16(m_nbCentralOnCurrDisk));
				writer.Write(ItemHeader.SafeUInt16(m_nbCentralHeaders));
				// Write values truncated to 32 bit - 4Gb
				writer.Write(ItemHeader.SafeUInt32(m_centralDirSize));
				writer.Write(ItemHeader.SafeUInt32(m_centralDirOffset));

				writer.Write(m_zipCommentLength);
				if (m_zipCommentLength > 0)
				{
					// The bytes written here must match m_zipCommentLength, or the record's
					// declared length and its contents will disagree.
					writer.Write(Encoding.Default.GetBytes(m_zipComment));
				}
			}
			finally
			{
				writer.Close();
			}

			byte[] data = temp.ToArray();
			// The temp stream is still readable through ToArray after the writer is closed,
			// because MemoryStream.ToArray works on a closed stream.
			stream.WriteNoBreak(data, 0, data.Length);
		}

		/// <summary>
		/// Writes the zip64 end header to the stream.
		/// </summary>
		/// <param name="stream"></param>
		public void WriteZip64EndHeader( ZipStream stream )
		{
			if ( stream == null )
			{
				throw new ArgumentNullException( "stream" );
			}

			MemoryStream buffer = new MemoryStream();
			BinaryWriter writer = new BinaryWriter( buffer );
			try
			{
				writer.Write( EndHeader.Zip64Signature );

				// Size of the remaining header record (44 bytes at this time)
				writer.Write( (ulong)44 );

				// The data version written by this library
				writer.Write( (ushort)45 ); // The data? version this library was compiled at
				writer.Write( (ushort)45 ); // The data? version need to extract

				writer.Write( this.DiskNumber );
				writer.Write( this.CentralDiskNumber );
				writer.Write( this.CentralHeadersCurrentDisk );
				writer.Write( this.CentralHeadersTotal );
				writer.Write( this.CentralDirectorySize );
				// A negative offset would become a very large unsigned value here.
				writer.Write( (ulong)this.CentralDirectoryOffset );
			}
			finally
			{
				writer.Close();
			}

			byte[] data = buffer.ToArray();
			stream.WriteNoBreak( data, 0, data.Length );
		}
		#endregion
	}
}
