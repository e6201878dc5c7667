using System;
using WelmeVio.Data.Utils.Dates;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	/// <summary>
	/// Used internally to store raw zip data. 
	/// This object is used by both the reader and writer.
	/// </summary>
	/// <remarks>For more information see <a href="http://www.pkware.com/appnote.html">the official ZIP file specification.</a> </remarks>
	internal class ReaderWriterItemInfo
	{
		/// <summary>
		/// Defaults describe a new item for writing: the descriptor flag is set because sizes and
		/// CRC are only known after the data is written.
		/// </summary>
		private ZipVersionField m_versionMadeBy = ZipVersionField.VerZip64;
		private ZipVersionField m_versionNeeded = ZipVersionField.VerRecent;		
		private ZipGeneralBitFlags m_generalBitFlags = ZipGeneralBitFlags.DescriptorHeader;

		private ZipCompressionMethod m_compressionMethod;
		private uint m_crc32;
		
		private long m_compressedSize = 0L;
		private long m_uncompressedSize = 0L;

		private ZipInternalFlags m_internalFileAttribs;
		private ZipDOSAttributes m_externalFileAttribs;
		
		private DateTime m_lastModifiedDateTime = DateTime.MinValue;
		private DateTime m_lastAccessedDateTime = DateTime.MinValue;
		private DateTime m_creationDateTime = DateTime.MinValue;
		private UInt32 m_diskNumberStart = 0;
		private long m_localHeaderOffset = 0L;

		private string m_fileName = String.Empty;
		private string m_fileComment = String.Empty;
		private ExtraHeaderList m_extraHeaders = new ExtraHeaderList();

		private bool m_canChangeDates = true;

		private EncryptionMethod m_encryptionMethod = WelmeVio.Data.Zip.EncryptionMethod.Compatible;
		/// <summary>
		/// Strength defaults to 256 and stays independent of EncryptionMethod; nothing here checks
		/// that the pair matches.
		/// </summary>
		private int m_encryptionStrength = 256;

		private ushort m_originalLastModFileTime = 0;
		private int m_localHeaderSize = 0;
		
		/// <summary>
		/// Creates a new ReaderWriterItemInfo object with no file name.
		/// </summary>
		public ReaderWriterItemInfo() 
		{}

		/// <summary>
		/// Creates a new ReaderWriterItemInfo object with the file name of the specified header.
		/// </summary>
		/// <param name="zipItemlocalHeader">The header whose file name is used.</param>
		public ReaderWriterItemInfo(ZipItemLocalHeader zipItemlocalHeader)
		{
			m_fileName = zipItemlocalHeader.FileName;
		}
				
		/// <summary>
		/// The application version that compressed this item.
		/// </summary>
		public ZipVersionField VersionMadeBy
		{
			get
			{
				return m_versionMadeBy;
			}
			set
			{
				m_versionMadeBy = value;
			}
		}
	
		/// <summary>
		/// The reader needs to support at least this version to decompress this file.
		/// </summary>
		public ZipVersionField VersionNeeded
		{
			get
			{
				return m_versionNeeded;
			}
			set
			{
				m_versionNeeded = value;
			}
		}

		/// <summary>
		/// Flags that indicate compression methods, encryption etc.
		/// </summary>
		public ZipGeneralBitFlags GeneralBitFlags
		{
			get
			{
				return m_generalBitFlags;
			}
			set
			{
				m_generalBitFlags = value;
			}
		}

		/// <summary>
		/// The zip compression method as listed on the zip spec.
		/// </summary>
		public  ZipCompressionMethod CompressionMethod
		{
			get
			{
				return m_compressionMethod;
			}
			set
			{
				m_compressionMethod = value;
			}
		}

		/// <summary>
		/// Flags that indicate whether this file is in text format.
		/// </summary>
		public ZipInternalFlags InternalFileAttribs
		{
			get
			{
				return m_internalFileAttribs;
			}
			set
			{
				m_internalFileAttribs = value;
			}
		}

		/// <summary>
		/// Ms-Dos external attributes of this file.
		/// </summary>
		public ZipDOSAttributes ExternalFileAttribs
		{
			get
			{
				return m_externalFileAttribs;
			}
			set
			{
				m_externalFileAttribs = value;
			}
		}

		/// <summary>
		/// Modified datetime.
		/// </summary>
		public DateTime LastModifiedDateTime
		{
			get
			{
				return m_lastModifiedDateTime;
			}
			set
			{
				// While CanChangeDates is false, assignments to the three date properties are
				// silently ignored rather than rejected.
				if(this.CanChangeDates)
				{
					m_lastModifiedDateTime = value;
				}
			}
		}

		/// <summary>
		/// Last accessed datetime.
		/// </summary>
		public DateTime LastAccessedDateTime
		{
			get
			{
				return m_lastAccessedDateTime;
			}
			set
			{
				if(this.CanChangeDates)
				{
					m_lastAccessedDateTime = value;
				}
			}
		}

		/// <summary>
		/// Creation datetime.
		/// </summary>
		public DateTime CreationDateTime
		{
			get
			{
				return m_creationDateTime;
			}
			set
			{
				if(this.CanChangeDates)
				{
					m_creationDateTime = value;
				}
			}
		}

		/// <summary>
		/// True if this item can set Created, Accessed or Written dates.
		/// </summary>
		public bool CanChangeDates
		{
			get
			{
				return m_canChangeDates;
			}
			set
			{
				m_canChangeDates = value;
			}
		}

		/// <summary>
		/// CRC32 of uncompressed data.
		/// </summary>
		public UInt32 Crc32
		{
			get
			{
				return m_crc32;
			}
			set
			{
				m_crc32 = value;
			}
		}
	
		/// <summary>
		/// Compressed size of this item.
		/// </summary>
		public long CompressedSize
		{
			get
			{
				return m_compressedSize;
			}
			set
			{
				m_compressedSize = value;
			}
		}

		/// <summary>
		/// Uncompressed size of this item.
		/// </summary>
		public long UncompressedSize
		{
			get
			{
				return m_uncompressedSize;
			}
			set
			{
				m_uncompressedSize = value;
			}
		}

		/// <summary>
		/// Disk number where local header starts in a multi part set.
		/// </summary>
		public uint LocalHeaderDisk
		{
			get
			{
				return m_diskNumberStart;
			}
			set
			{
				m_diskNumberStart = value;
			}
		}

		/// <summary>
		/// The local header offset.
		/// </summary>
		public long LocalHeaderOffset
		{
			get
			{
				return m_localHeaderOffset;
			}
			set
			{
				m_localHeaderOffset = value;
			}
		}

		/// <summary>
		/// Gets/Sets the filename.
		/// </summary>
		public string FileName
		{
			get
			{
				return m_fileName;
			}
			set
			{
				m_fileName = value;
			}
		}

		/// <summary>
		/// Gets the extra headers.
		/// </summary>
		public ExtraHeaderList ExtraHeaders
		{
			get	
			{
				return m_extraHeaders;
			}
		}

		/// <summary>
		/// Gets/Sets the file comment.
		/// </summary>
		public string FileComment
		{
			get
			{
				return m_fileComment;
			}
			set
			{
				m_fileComment = value;
			}
		}	
		
		#region Helper properties
		/// <summary>
		/// True if this zip item is encrypted.
		/// </summary>
		public bool Encrypted
		{
			get {return (m_generalBitFlags & ZipGeneralBitFlags.Encrypted) != 0;}
			set 
			{
				if(value)
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.Encrypted;
				}
				else
				{
					// The mask keeps only the low 16 bits, clearing bit 0 and any higher flag bits
					// along with it.
					m_generalBitFlags = m_generalBitFlags & (ZipGeneralBitFlags)0xFFFE;
				}
			}
		}

		/// <summary>
		/// True if this item has a descripter header.
		/// </summary>
		/// <remarks>A zip writer will write this out.</remarks>
		public bool HasDescriptorHeader
		{
			get {return (m_generalBitFlags & ZipGeneralBitFlags.DescriptorHeader) != 0;}
			set 
			{
				if(value)
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.DescriptorHeader;
				}
				else
				{
					// Clears bit 3 (0x0008) and, as with the other masks, anything above the low
					// 16 bits.
					m_generalBitFlags = m_generalBitFlags & (ZipGeneralBitFlags)0xFFF7;
				}
			}
		}

		/// <summary>
		/// Changes the compression level. Zip CompressionLevel only supports Max, Default
		/// Low and Extra Low.
		/// </summary>
		public Data.Compression.CompressionLevel CompressionLevel
		{
			get
			{
				// Stored entries always report None, whatever the level bits in the flags say.
				if(m_compressionMethod == ZipCompressionMethod.Stored) return Data.Compression.CompressionLevel.None;
				// The level lives in bits 1 and 2; masking with LowestCompLevel, the value with
				// both bits set, isolates them.
				switch(m_generalBitFlags & ZipGeneralBitFlags.LowestCompLevel)
				{
					case ZipGeneralBitFlags.LowestCompLevel:
						return Data.Compression.CompressionLevel.Lowest;
					// Low and Lowest both read back as Lowest, so a level set as Lowest does not
					// round-trip to a distinct value.
					case ZipGeneralBitFlags.LowCompLevel:
						return  Data.Compression.CompressionLevel.Lowest;
					case ZipGeneralBitFlags.MaxCompLevel:
						return Data.Compression.CompressionLevel.Highest;
					default:
						return Data.Compression.CompressionLevel.Normal;
				}
			}
			set
			{
				// 0xFFF9 clears bits 1 and 2 before the new level is OR-ed in, so levels never
				// combine.
				m_generalBitFlags = m_generalBitFlags & (ZipGeneralBitFlags)0xFFF9; // clears compression level
				if(value == Data.Compression.CompressionLevel.Highest)
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.MaxCompLevel;
				}
				else if(value < Data.Compression.CompressionLevel.Highest && value >= Data.Compression.CompressionLevel.Normal)
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.NormalCompLevel;
				}
				else if(value < Data.Compression.CompressionLevel.Normal && value >= Data.Compression.CompressionLevel.Lowest)
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.LowCompLevel;
				}
				else if(value > Data.Compression.CompressionLevel.None) 
				{
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.LowestCompLevel;
				}
				else
				{	
					// None switches the item to Stored and leaves the level bits cleared; it does
					// not restore a previous method when a higher level is set later.
					m_compressionMethod = ZipCompressionMethod.Stored;
				}
			}
		}
		
		/// <summary>
		/// True if this ZipItem is a text file.
		/// </summary>
		public bool IsTextFile
		{
			get {return (m_internalFileAttribs & ZipInternalFlags.TextFile) != 0;}
			set 
			{
				if(value)
				{
					m_internalFileAttribs = m_internalFileAttribs | ZipInternalFlags.TextFile;
				}
				else
				{
					m_internalFileAttribs = m_internalFileAttribs & (ZipInternalFlags)0xFFFE;
				}
			}
		}

		/// <summary>
		/// True if this item is a folder.
		/// </summary>
		public bool IsFolder
		{
			get {return (m_externalFileAttribs & ZipDOSAttributes.Directory) != 0;}
			set 
			{
				if(value)
				{
					m_externalFileAttribs = m_externalFileAttribs | ZipDOSAttributes.Directory;
				}
				else
				{
					m_externalFileAttribs = m_externalFileAttribs & (ZipDOSAttributes)0xFFFFFFEF;
				}
			}
		}

		/// <summary>
		/// Gets/Sets the zip attributes as a .NET FileAttributes object.
		/// </summary>
		public System.IO.FileAttributes FileAttributes
		{
			get
			{
				System.IO.FileAttributes fileAttributes = new System.IO.FileAttributes();
				if((m_externalFileAttribs & ZipDOSAttributes.ReadOnly) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.ReadOnly;
				}
				if((m_externalFileAttribs & ZipDOSAttributes.Hidden) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.Hidden;
				}
				if((m_externalFileAttribs & ZipDOSAttributes.System) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.System;
				}
				if((m_externalFileAttribs & ZipDOSAttributes.Directory) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.Directory;
				}
				if((m_externalFileAttribs & ZipDOSAttributes.Archive) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.Archive;
				}
				if((m_externalFileAttribs & ZipDOSAttributes.Compressed) != 0)
				{	
					fileAttributes = fileAttributes | System.IO.FileAttributes.Compressed;
				}
				// An empty result maps to Normal, because .NET uses Normal alone to mean no other
				// attributes.
				if(fileAttributes == (System.IO.FileAttributes)0)
				{
					return System.IO.FileAttributes.Normal;
				}
				else
				{
					return fileAttributes;
				}
			}
			set
			{
				ZipDOSAttributes newFileAttributes = new ZipDOSAttributes();
				// Starting from Normal means a value with none of the mapped bits still produces
				// the zip Normal attribute.
				newFileAttributes = ZipDOSAttributes.Normal; // Reset everything
				if((value & System.IO.FileAttributes.ReadOnly) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.ReadOnly;
				}
				if((value & System.IO.FileAttributes.Hidden) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.Hidden;
				}
				if((value & System.IO.FileAttributes.System) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.System;
				}
				if((value & System.IO.FileAttributes.Directory) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.Directory;
				}
				if((value & System.IO.FileAttributes.Archive) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.Archive;
				}
				if((value & System.IO.FileAttributes.Compressed) != 0)
				{	
					newFileAttributes = newFileAttributes | ZipDOSAttributes.Compressed;
				}
				// Only the low 16 DOS attribute bits are replaced; the high 16 bits, which hold
				// host-specific attributes, are kept.
				m_externalFileAttribs = m_externalFileAttribs & (ZipDOSAttributes)0xFFFF0000; // Clear the low end
				m_externalFileAttribs = m_externalFileAttribs | newFileAttributes;
			}
		}

		/// <summary>
		/// The zip encryption key.
		/// </summary>
		public ushort EncryptionKey
		{
			get
			{
				ushort datetime = 0;
				ushort zipOnlyTime = 0;
				// Only the time half of the DOS date/time is returned, so the key changes whenever
				// LastModifiedDateTime does.
				Dates.ToDosDateTime(m_lastModifiedDateTime, out datetime, out zipOnlyTime);
				return zipOnlyTime;
			}
		}


		/// <summary>
		/// The original Last modified File Time needed for encryption keys.
		/// </summary>
		public ushort OriginalEncryptionKey
		{
			get
			{
				return m_originalLastModFileTime;
			}
		}
		#endregion
	
		/// <summary>
		/// The encryption method to use.
		/// </summary>
		public EncryptionMethod EncryptionMethod
		{
			get
			{
				return m_encryptionMethod;
			}
			set
			{
				m_encryptionMethod = value;
			}
		}

		/// <summary>
		/// The encryption strength of this file.
		/// </summary>
		public int EncryptionStrength
		{
			get
			{
				return m_encryptionStrength;
			}
			set
			{
				m_encryptionStrength = value;
			}
		}

		/// <summary>
		/// The total number of bytes this header is.
		/// Only relevant after this header is read/written.
		/// </summary>
		public int LocalHeaderSize
		{
			get
			{
				return m_localHeaderSize;
			}
			set
			{
				m_localHeaderSize = value;
			}
		}
	}
}
