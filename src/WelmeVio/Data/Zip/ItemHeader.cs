using System;
using System.Windows.Forms;
using System.IO;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Utils.Dates;
using WelmeVio.Data.Utils.Strings;

// Defines some usefull classes when managing the ZIP format standard, see PKWARE APPNOTE files
// (ftp://ftp.pkware.com/APPNOTE/APPNOTE-6.3.3.TXT or newer)

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Stores informations about a file stored in a zip archive.
	/// </summary>
	internal class ItemHeader
	{
		#region Members
		/// <summary>Header magic bytes for <see cref="ItemHeader"/>inside a central archive.</summary>
		public const uint CentralSignature = 0x02014B50;
		/// <summary>Header magic bytes for <see cref="ItemHeader"/>when local of an archive.</summary>
		public const uint LocalSignature = 0x04034B50;
		/// <summary>Header magic bytes for <see cref="ItemHeader"/>when used as a descriptor.</summary>
		public const uint DescriptorSignature = 0x08074B50;

		// Central definitions
		private ZipVersionField m_versionMadeBy = ZipVersionField.VerZip64;
		private ZipVersionField m_versionNeeded = ZipVersionField.VerRecent;
		/// <summary>
		/// New entries start with the data-descriptor flag set, so the CRC and sizes are expected
		/// after the data rather than only in the local header.
		/// </summary>
		private ZipGeneralBitFlags m_generalBitFlags = ZipGeneralBitFlags.DescriptorHeader;
		private ZipCompressionMethod m_compressionMethod;
		private DateTime m_lastModifiedDateTime = DateTime.MinValue;
		private DateTime m_lastAccessedDateTime = DateTime.MinValue;
		private DateTime m_creationDateTime = DateTime.MinValue;
		private uint m_crc32;
		private long m_compressedSize;
		private long m_uncompressedSize;
		private uint m_diskNumberStart;
		private ZipInternalFlags m_internalFileAttribs;
		private ZipDOSAttributes	m_externalFileAttribs;
		private long m_localHeaderOffset;
		private string m_fileName = string.Empty;
		private string m_fileComment = string.Empty;

		private ushort m_originalLastModFileTime;

		// Extra fields definitions
		private ExtraHeaderList m_extraHeaders = new ExtraHeaderList();
		private bool m_canChangeDates = true;
		private EncryptionMethod	m_encryptionMethod = EncryptionMethod.Compatible;
		private int m_encryptionStrength = 256;
		#endregion

		#region Public methods, properties
		public ItemHeader()
		{
		}

		public ItemHeader(string filename)
		{
			m_fileName = filename;
			// An entry counts as a folder exactly when its name ends with the platform directory
			// separator; the Directory bit in the external attributes is set from that.
			IsFolder = (filename.EndsWith(Path.DirectorySeparatorChar.ToString()));

			// Each entry gets its own instance of every default extra header, created for this
			// entry, so entries never share extra-header state.
			foreach(ExtraHeader defaultHeader in ZipHandler.DefaultExtraHeaders)
				m_extraHeaders.Add(defaultHeader.CreateInstance(this));
		}

		/// <value>The version of PKZIP that created this file.</value>
		public ZipVersionField VersionMadeBy
		{
			get { return m_versionMadeBy; }
			set { m_versionMadeBy = value; }
		}

		/// <value>The minimum version of PKZIP needed to extract this file.</value>
		public ZipVersionField VersionNeeded
		{
			get { return m_versionNeeded; }
			set { m_versionNeeded = value; }
		}

		/// <value>The general file compression flags.</value>
		public ZipGeneralBitFlags GeneralBitFlags
		{
			get { return m_generalBitFlags; }
			set { m_generalBitFlags = value; }
		}

		/// <value>The compression method used.</value>
		public ZipCompressionMethod CompressionMethod
		{
			get { return m_compressionMethod; }
			set { m_compressionMethod = value; }
		}

		/// <value>Internal file flags contained in this header.</value>
		public ZipInternalFlags InternalFileAttribs
		{
			get { return m_internalFileAttribs; }
			set { m_internalFileAttribs = value; }
		}

		/// <value>DOS external attributes.</value>
		public ZipDOSAttributes ExternalFileAttribs
		{
			get { return m_externalFileAttribs; }
			set { m_externalFileAttribs = value; }
		}

		///<value> Time and date of last update to file.</value>
		public DateTime LastModifiedDateTime
		{
			get { return m_lastModifiedDateTime; }
			set { if (CanChangeDates) m_lastModifiedDateTime = value; }
		}
		///<value> Time and date of last access of file.</value>
		public DateTime LastAccessedDateTime
		{
			get { return m_lastAccessedDateTime; }
			set { if (CanChangeDates) m_lastAccessedDateTime = value; }
		}
		///<value> Time and date of creation of file.</value>
		public DateTime CreationDateTime
		{
			get { return m_creationDateTime; }
			set { if (CanChangeDates) m_creationDateTime = value; }
		}

		///<value>Indicates if we can change the file dates fields.</value>
		public bool CanChangeDates
		{
			get { return m_canChangeDates; }
			set { m_canChangeDates = value; }
		}

		///<value>The CRC-32 algorithm was used to generate the value.</value>
		public uint Crc32
		{
			get { return m_crc32; }
			set { m_crc32 = value; }
		}

		///<value>The compressed file size.</value>
		public long CompressedSize
		{
			get { return m_compressedSize; }
			set { m_compressedSize = value; }
		}

		///<value> The uncompressed file size.</value>
		public long UncompressedSize
		{
			get { return m_uncompressedSize; }
			set { m_uncompressedSize = value; }
		}

		///<value>The disk number where this file starts.</value>
		public uint LocalHeaderDisk
		{
			get { return m_diskNumberStart; }
			set { m_diskNumberStart = value; }
		}

		///<value>Relative offset of local header.</value>
		public long LocalHeaderOffset
		{
			get { return m_localHeaderOffset; }
			set { m_localHeaderOffset = value; }
		}

		///<value>Relative path and filename of the file.</value>
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		///<value>The list of extra headers for this file.</value>
		public ExtraHeaderList ExtraHeaders
		{
			get { return m_extraHeaders; }
		}

		///<value>The per file comment.</value>
		public string FileComment
		{
			get { return m_fileComment; }
			set { m_fileComment = value; }
		}


		///<value>The file is encrypted</value>
		public bool Encrypted
		{
			get { return ((m_generalBitFlags & ZipGeneralBitFlags.Encrypted) != 0); }
			set
			{
				if (value)
					m_generalBitFlags |= ZipGeneralBitFlags.Encrypted;
				else
					m_generalBitFlags = (m_generalBitFlags & ~ZipGeneralBitFlags.Encrypted);
			}
		}
		
		///<value>The file has a descriptor header.</value>
		public bool HasDescriptorHeader
		{
			get { return ((m_generalBitFlags & ZipGeneralBitFlags.DescriptorHeader) != 0);}
			set
			{
				if (value)
					m_generalBitFlags |= ZipGeneralBitFlags.DescriptorHeader;
				else
					m_generalBitFlags = (m_generalBitFlags & ~ZipGeneralBitFlags.DescriptorHeader);
			}
		}

		///<value>The compression level used in the file.</value>
		public CompressionLevel CompressionLevel
		{
			get
			{
				if (m_compressionMethod == ZipCompressionMethod.Stored)
					return CompressionLevel.None;

				// LowestCompLevel serves as the mask here because it covers both compression-level
				// bits of the general flags; the switch then picks out which bit pattern is
				// present.
				switch(m_generalBitFlags & ZipGeneralBitFlags.LowestCompLevel)
				{
					case ZipGeneralBitFlags.LowestCompLevel: return CompressionLevel.Lowest;
					case ZipGeneralBitFlags.LowCompLevel: return CompressionLevel.Lowest;
					case ZipGeneralBitFlags.MaxCompLevel: return CompressionLevel.Highest;
					default: return CompressionLevel.Normal;
				}
			}
			set
			{
				// Both level bits are cleared before one pattern is OR-ed in, so a previous level
				// never mixes with the new one. A level of None sets no bits and switches the
				// method to Stored instead.
				m_generalBitFlags = m_generalBitFlags & ~ZipGeneralBitFlags.LowestCompLevel;
				if (value == CompressionLevel.Highest)
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.MaxCompLevel;
				else if (value >= CompressionLevel.Normal && value < CompressionLevel.Highest)
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.NormalCompLevel;
				else if (value >= CompressionLevel.Lowest && value < CompressionLevel.Normal)
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.LowCompLevel;
				else if (value > CompressionLevel.None)
					m_generalBitFlags = m_generalBitFlags | ZipGeneralBitFlags.LowestCompLevel;
                else
                    m_compressionMethod = ZipCompressionMethod.Stored;
			}
		}

		///<value>The file is considered to be a text file.</value>
		public bool IsTextFile
		{
			get { return ((m_internalFileAttribs & ZipInternalFlags.TextFile) != 0);}
			set
			{
				if (value)
					m_internalFileAttribs |= ZipInternalFlags.TextFile;
				else
					m_internalFileAttribs = (m_internalFileAttribs & ~ZipInternalFlags.TextFile);
			}
		}

		///<value>The entry is a folder.</value>
		public bool IsFolder
		{
			get { return ((m_externalFileAttribs & ZipDOSAttributes.Directory) != 0);}
			set
			{
				if (value)
					m_externalFileAttribs |= ZipDOSAttributes.Directory;
				else
					m_externalFileAttribs = (m_externalFileAttribs & ~ZipDOSAttributes.Directory);
			}
		}

		///<value>The file attributes.</value>
		public FileAttributes FileAttributes
		{
			get
			{
				FileAttributes fileAttribs = (FileAttributes)0;

				if ((m_externalFileAttribs & ZipDOSAttributes.ReadOnly) != 0)
					fileAttribs |= FileAttributes.ReadOnly;
				if ((m_externalFileAttribs & ZipDOSAttributes.Hidden) != 0)
					fileAttribs |= FileAttributes.Hidden;
				if ((m_externalFileAttribs & ZipDOSAttributes.System) != 0)
					fileAttribs |= FileAttributes.System;
				if ((m_externalFileAttribs & ZipDOSAttributes.Directory) != 0)
					fileAttribs |= FileAttributes.Directory;
				if ((m_externalFileAttribs & ZipDOSAttributes.Archive) != 0)
					fileAttribs |= FileAttributes.Archive;
				if ((m_externalFileAttribs & ZipDOSAttributes.Compressed) != 0)
					fileAttribs |= FileAttributes.Compressed;

				// When no DOS bit maps across, Normal is returned, since FileAttributes.Normal is
				// only meaningful on its own.
				if (fileAttribs == 0)
					return FileAttributes.Normal;

				return fileAttribs;
			}
			set
			{
				ZipDOSAttributes fileAttribs = ZipDOSAttributes.Normal;

				if ((value & FileAttributes.ReadOnly) != 0)
					fileAttribs |= ZipDOSAttributes.ReadOnly;
				if ((value & FileAttributes.Hidden) != 0)
					fileAttribs |= ZipDOSAttributes.Hidden;
				if ((value & FileAttributes.System) != 0)
					fileAttribs |= ZipDOSAttributes.System;
				if ((value & FileAttributes.Directory) != 0)
					fileAttribs |= ZipDOSAttributes.Directory;
				if ((value & FileAttributes.Archive) != 0)
					fileAttribs |= ZipDOSAttributes.Archive;
				if ((value & FileAttributes.Compressed) != 0)
					fileAttribs |= ZipDOSAttributes.Compressed;

				// Only the low 16 DOS attribute bits are replaced. The upper 16 bits of the
				// external attributes are left as they were.
				m_externalFileAttribs &= (ZipDOSAttributes) 0xFFFF0000;
				m_externalFileAttribs |= fileAttribs;
			}
		}

		///<value>The encryption key, based on last modified time.</value>
		public ushort			EncryptionKey
		{
			get
			{
				ushort fileDate, fileTime;
				Dates.ToDosDateTime(m_lastModifiedDateTime, out fileDate, out fileTime);
					return fileTime;
			}
		}

		///<value>The original encryption key.</value>
		public ushort			OriginalEncryptionKey
		{
			get { return m_originalLastModFileTime; }
		}

		///<value>The encryption.</value>
		public EncryptionMethod EncryptionMethod
		{
			get { return m_encryptionMethod; }
			set { m_encryptionMethod = value; }
		}

		///<value>The encryption strength.</value>
		public int EncryptionStrength
		{
			get { return m_encryptionStrength; }
			set { m_encryptionStrength = value; }
		}

		///<summary>Translate filenames, according to ZIP standard.</summary>
		public static string FixFilename(string filename)
		{
			// Any relative path given in a Zip file must be 
			// understood as relative to the root folder of the archive
			// to avoid problems, any relative path will start from the 
			// root folder mark.
			filename = filename.Replace('/', Path.DirectorySeparatorChar);
			// Every name is made to start at the archive root mark. For example, "a/b" becomes
			// "\a\b", and "/a" becomes "\.\a", so that a leading separator in the stored name
			// stays distinguishable.
			if (filename.StartsWith(Path.DirectorySeparatorChar.ToString()))
				return Path.DirectorySeparatorChar + "." + filename;
			else
				return Path.DirectorySeparatorChar + filename;
		}


		///<summary>Translate filenames back to the ZIP standard way.</summary>
		public static string UnfixFilename(string filename)
		{
			// This reverses FixFilename for the usual case: "\a\b" becomes "a/b". A name with no
			// leading separator only has its separators turned into '/'.
			if (filename.StartsWith(Path.DirectorySeparatorChar.ToString()))
				return filename.Substring(1).Replace(Path.DirectorySeparatorChar, '/');
			else
				return filename.Replace(Path.DirectorySeparatorChar, '/');
		}

		///<summary>Converts the given value to an uint32.</summary>
		public static uint SafeUInt32(long value)
		{
			// Values that do not fit are clamped to 0xFFFFFFFF, the value ZIP uses to mean the
			// real size or offset lives in the zip64 extra field. For example, 5,000,000,000 is
			// written as 0xFFFFFFFF.
			if (value > 0xFFFFFFFF)
			{
				return uint.MaxValue;
			}
			else
			{
				return (uint)value;
			}
		}

		///<summary>Converts the given value to an uint32.</summary>
		public static uint SafeUInt32(ulong value)
		{
			if (value > 0xFFFFFFFF)
			{
				return uint.MaxValue;
			}
			else
			{
				return (uint)value;
			}
		}

		///<summary>Converts the given value to an uint16.</summary>
		public static ushort SafeUInt16(long value)
		{
			// This clamps the same way at 0xFFFF, the 16-bit marker value in ZIP headers.
			if (value > 0xFFFF)
			{
				return ushort.MaxValue;
			}
			else
			{
				return (ushort)value;
			}
		}

		///<summary>Converts the given value to an uint16.</summary>
		public static ushort SafeUInt16(ulong value)
		{
			if (value > 0xFFFF)
			{
				return ushort.MaxValue;
			}
			else
			{
				return (ushort)value;
			}
		}

		///<summary>Converts the given value to an uint16.</summary>
		public static ushort SafeUInt16(uint value)
		{
			if (value > 0xFFFF)
			{
				return ushort.MaxValue;
			}
			else
			{
				return (ushort)value;
			}
		}

		#region Load, Save methods
		///<summary>Reads a central header for an item.</summary>
		public void ReadCentralHeader(BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Central header
			// Read version(s)
			VersionMadeBy = (ZipVersionField)reader.ReadUInt16();
			VersionNeeded = (ZipVersionField)reader.ReadUInt16();
			GeneralBitFlags = (ZipGeneralBitFlags)reader.ReadUInt16();
			CompressionMethod = (ZipCompressionMethod)reader.ReadUInt16();
			// Loosing information here ! CreationDateTime == LastModifedDateTime
			ushort orgTime = reader.ReadUInt16();
			// Important !!! This is the dos time (=file date)
			ushort fileTime = reader.ReadUInt16();

			try
			{
				// An invalid DOS date or time is ignored, which leaves LastModifiedDateTime
				// unchanged instead of failing the whole read.
				LastModifiedDateTime = Dates.FromDosDateTime(fileTime, orgTime);
			}
			catch
			{
			}

			Crc32 = reader.ReadUInt32();

			// Read sizes
			CompressedSize = reader.ReadUInt32();
			UncompressedSize = reader.ReadUInt32();

			// Read extra fields length
			ushort fileNameLength = reader.ReadUInt16();
			ushort extraFieldLength = reader.ReadUInt16();
			ushort fileCommentLength = reader.ReadUInt16();
			LocalHeaderDisk = reader.ReadUInt16();
			InternalFileAttribs = (ZipInternalFlags)reader.ReadUInt16();
			ExternalFileAttribs = (ZipDOSAttributes)reader.ReadUInt32();
			LocalHeaderOffset = reader.ReadUInt32();

			// Read file name
			if(fileNameLength == 0)
				FileName = string.Empty;
			else
			{
				byte[] buffer = reader.ReadBytes(fileNameLength);

				if (buffer.Length != fileNameLength)
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");

				// File names are decoded with the OEM code page, while the comment further down
				// uses the system default encoding. Writing uses the same pair, so names and
				// comments round-trip.
				string strFile = Utils.Strings.Encoding.OEMEncoding.GetString(buffer, 0, buffer.Length).Replace('/', Path.DirectorySeparatorChar);
				// Names are stored internally in the FixFilename form, and the writers undo this
				// with UnfixFilename.
				strFile = ItemHeader.FixFilename(strFile);

				// Always check IsDirectory property after a FileName
				if (strFile.EndsWith(Path.DirectorySeparatorChar.ToString()))
					IsFolder = true;

				FileName = strFile;
			}

			// Read extra field
			ExtraHeaders.Clear();
			if (extraFieldLength > 0)
			{
				byte[] extraField = reader.ReadBytes(extraFieldLength);
				
				if (extraField.Length != extraFieldLength)
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");

				ReadExtraHeaders(ZipHandler.AvailableExtraHeaders, extraField, true);
			}

			// Read file comment
			if(fileCommentLength == 0)
				FileComment = string.Empty;
			else
			{
				byte[] buffer = reader.ReadBytes((int)fileCommentLength);

				if (buffer.Length != fileCommentLength)
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");

				FileComment = System.Text.Encoding.Default.GetString(buffer, 0, buffer.Length);
			}

			// Workaround to resolve problems with the original timestamp.
			m_originalLastModFileTime = orgTime;
		}

		///<summary>Writes the central header for the current item.</summary>
		public long WriteCentralHeader(ZipStream stream, out int size)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			string fixedFilename = ItemHeader.UnfixFilename(FileName);

			// Central header
			byte[] fileName = Utils.Strings.Encoding.OEMEncoding.GetBytes(fixedFilename);
			byte[] extraField = WriteExtraHeaders(ZipHandler.AvailableExtraHeaders, true);
			byte[] fileComment = System.Text.Encoding.Default.GetBytes(FileComment);

			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			try
			{
				// Write first to the mem stream
				writer.Write(CentralSignature);
				writer.Write((ushort)VersionMadeBy);
				writer.Write((ushort)VersionNeeded);
				writer.Write((ushort)GeneralBitFlags);
				
				// NOTE. for WinZip AES compatibility, the compression method is set to 99.
				if (this.Encrypted && this.EncryptionMethod==EncryptionMethod.WinZipAes)
					writer.Write((ushort)99);
				else
					writer.Write((ushort)CompressionMethod);
				// NOTE. From PKWare AppNote
				// 7.2.3 If an archive was created with a pre 6.3 PKZIP compatible program
				// it may not be possible to determine if the file was DOS or Unix based.
				// PKZIP will post process zip archive files to set their entries to a
				// consistent system number.
				ushort fileDate, fileTime;
				Dates.ToDosDateTime(LastModifiedDateTime, out fileTime, out fileDate);
				writer.Write(fileDate);
				writer.Write(fileTime);
				writer.Write(Crc32);
				writer.Write(SafeUInt32(CompressedSize));	// Compressed size
				writer.Write(SafeUInt32(UncompressedSize));	// Uncompressed size
				// The name, extra-field and comment lengths are written as 16-bit values, so each
				// must stay below 65536 bytes for the header to be consistent.
				writer.Write((ushort)fileName.Length);
				writer.Write((ushort)extraField.Length);
				writer.Write((ushort)fileComment.Length);
				writer.Write(SafeUInt16(LocalHeaderDisk));
				writer.Write((ushort)InternalFileAttribs);
				writer.Write((uint)ExternalFileAttribs);
				writer.Write(SafeUInt32(LocalHeaderOffset));

				if (fileName.Length > 0)
					writer.Write(fileName);
				if (extraField.Length > 0)
					writer.Write(extraField);
				if (fileComment.Length > 0)
					writer.Write(fileComment);
			}
			finally
			{
				writer.Close();
			}

			// Write in one pass the header, name, extrafield, comments...
			byte[] buffer = mem.ToArray();
			size  = buffer.Length;
					
			stream.WriteNoBreak(buffer, 0, size);

			// The return value is the stream offset where this record starts. For example, with
			// Position 1046 after writing a 46-byte header, it returns 1000.
			return stream.Position - size;
		}


		/// <summary>Reads the local header for the current item.</summary>
		/// <returns>Returns false if something is wrong, true if the header is correct.</returns>
		public bool ReadLocalHeader(BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Local values go into locals so the values already read from the central header are
			// not overwritten. Only the flags are replaced, and only on a mismatch.
			ZipVersionField cur_VersionNeeded = (ZipVersionField)reader.ReadUInt16();
			ZipGeneralBitFlags cur_GeneralBitFlags = (ZipGeneralBitFlags)reader.ReadUInt16();
			ZipCompressionMethod cur_CompressionMethod = (ZipCompressionMethod)reader.ReadUInt16();
			// Loosing information here ! CreationDateTime == LastModifedDateTime
			ushort orgTime	= reader.ReadUInt16();
			// Important !!! This is the dos time (=file date)
			ushort fileTime	= reader.ReadUInt16();
			DateTime cur_LastModifiedDateTime = DateTime.MinValue;
			try
			{
				cur_LastModifiedDateTime = Dates.FromDosDateTime(fileTime, orgTime);
			}
			catch {}

			uint cur_Crc32 = reader.ReadUInt32();

			// Read sizes
			long cur_CompressedSize = reader.ReadUInt32();	// Compressed size
			long cur_UncompressedSize = reader.ReadUInt32();// Uncompressed size
			// Read extra fields length
			ushort fileNameLength	= reader.ReadUInt16();
			ushort extraFieldLength = reader.ReadUInt16();

			if(fileNameLength > 0)
			{
				byte[] buffer = reader.ReadBytes(fileNameLength);

				if (buffer.Length != fileNameLength)
					throw new EndOfStreamException("Unexpected end of stream while reading a local header from a zip file.");

				string strFile = Utils.Strings.Encoding.OEMEncoding.GetString(buffer, 0, buffer.Length).Replace('/', Path.DirectorySeparatorChar);
			}

			if (extraFieldLength > 0)
			{
				byte[] extraField = reader.ReadBytes(extraFieldLength);
				
				if (extraField.Length != extraFieldLength)
					throw new EndOfStreamException("Unexpected end of stream while reading a local header from a zip file.");

				// From a local header, existing instances are updated and no new header is added
				// to the list (see ReadExtraHeaders).
				ReadExtraHeaders(ZipHandler.AvailableExtraHeaders, extraField, false);
			}

			// General purpose != with central
			if ((cur_GeneralBitFlags & (ZipGeneralBitFlags) 8191) != (GeneralBitFlags & (ZipGeneralBitFlags) 8191))
			{
				// Only the low 13 flag bits (8191 = 0x1FFF) are compared. On a mismatch the local
				// flags replace the central ones before false is returned.
				GeneralBitFlags = cur_GeneralBitFlags;
				return false;
			}

			// Do some more comparaisons (version, method, sizes, crc32)
			if (cur_VersionNeeded != VersionNeeded || 
				(cur_CompressionMethod != ZipCompressionMethod.Unknown && cur_CompressionMethod != CompressionMethod))
				return false;

			// if there is no descriptor, checks for equality
			if (!HasDescriptorHeader)
			{
				// Without a descriptor the local header must carry the final values. A size of
				// 0xFFFFFFFF means the size is in the zip64 extra field, so it is not compared.
				if ((cur_Crc32 != Crc32) ||
					((cur_CompressedSize != 0xFFFFFFFF && cur_CompressedSize != CompressedSize) ||
					(cur_UncompressedSize != 0xFFFFFFFF && cur_UncompressedSize != UncompressedSize)))
					return false;
			}
			
			return true;
		}

		/// <summary>Writes a local header for the current item.</summary>
		public long WriteLocalHeader(ZipStream stream, out int size)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			string fixedFilename = ItemHeader.UnfixFilename(FileName);

			// Local header
			byte[] fileName = Utils.Strings.Encoding.OEMEncoding.GetBytes(fixedFilename);
			byte[] extraField = WriteExtraHeaders(ZipHandler.AvailableExtraHeaders, false);

			// Check needed version
			if (CompressedSize >= 0xFFFFFFFF || UncompressedSize >= 0xFFFFFFFF)
				VersionNeeded = ZipVersionField.VerZip64;
			else if (CompressionMethod==ZipCompressionMethod.Deflated64)
				VersionNeeded = ZipVersionField.VerDeflate64;
			else if (CompressionMethod==ZipCompressionMethod.BZip2)
			{
				// BZip2 also sets VersionMadeBy, unlike Deflate64 or the default case.
				VersionNeeded = ZipVersionField.VerBZip2;
				VersionMadeBy = ZipVersionField.VerBZip2;
			}
			else if (CompressionMethod==ZipCompressionMethod.BWT)
			{
				VersionNeeded = ZipVersionField.VerRecent;
				VersionMadeBy = ZipVersionField.VerDeflate64;
			}
			else
				VersionNeeded = ZipVersionField.VerRecent;

			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			try
			{
				// Write first to the mem stream
				writer.Write(LocalSignature);
				writer.Write((ushort)VersionNeeded);
				writer.Write((ushort)GeneralBitFlags);

				// NOTE. for WinZip AES compatibility, the compression method is set to 99.
				if (this.Encrypted && this.EncryptionMethod==EncryptionMethod.WinZipAes)
					writer.Write((ushort)99);
				else
					writer.Write((ushort)CompressionMethod);
				
				ushort fileDate = 0, fileTime = 0;
				// A never-set modified time (DateTime.MinValue) is written as a zero date and
				// time.
				if (LastModifiedDateTime != DateTime.MinValue)
					Dates.ToDosDateTime(LastModifiedDateTime, out fileTime, out fileDate);
				
				writer.Write(fileDate);
				writer.Write(fileTime);
				writer.Write(Crc32);
				
				// NOTE. From PkWare AppNote
				// 7.4.5 Certain older zip tools will not accept an 
				// archive containing the zip64 extra header data
				// unless the compressed and uncompressed size fields
				// are set to 0xFFFFFFFF
				writer.Write(SafeUInt32(CompressedSize));
				writer.Write(SafeUInt32(UncompressedSize));
				writer.Write((ushort)fileName.Length);
				writer.Write((ushort)extraField.Length);	
				if (fileName.Length > 0)
					writer.Write(fileName);
				if (extraField.Length > 0)
					writer.Write(extraField);
			}
			finally
			{
				writer.Close();
			}

			// Write in one pass the header, name, extrafield...
			byte[] buffer = mem.ToArray();
			size  = buffer.Length;
			stream.WriteNoBreak(buffer, 0, buffer.Length);

			return stream.Position - size;
		}

		/// <summary>Reads a ZipDataDescriptor struct.</summary>
		/// <returns>Returns false if something is wrong, true if the structure is correct.</returns>
		public bool ReadDescriptorHeader(BinaryReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Do not read the signature, it is optionnal.
			// Read the data
			uint cur_Crc32 = reader.ReadUInt32();
			long cur_CompressedSize, cur_UncompressedSize;
			// The descriptor carries 8-byte sizes whenever either size has reached 0xFFFFFFFF.
			// This must match the rule in WriteDescriptorHeader, or the reader and writer disagree
			// on the record length.
			if (CompressedSize < 0xFFFFFFFF && UncompressedSize < 0xFFFFFFFF)
			{
				cur_CompressedSize = reader.ReadUInt32();
				cur_UncompressedSize = reader.ReadUInt32();
			}
			else
			{
				cur_CompressedSize = (long)reader.ReadUInt64();
				cur_UncompressedSize = (long)reader.ReadUInt64();
			}

			// Compare
			if (cur_Crc32 != Crc32 ||
				cur_CompressedSize != CompressedSize || 
				cur_UncompressedSize != UncompressedSize)
			{
				// On a mismatch, the descriptor values replace the header values before false is
				// returned, because the descriptor is written after the data.
				Crc32 = cur_Crc32;
				CompressedSize = cur_CompressedSize;
				UncompressedSize = cur_UncompressedSize;
				return false;
			}

			return true;
		}

		/// <summary>Writes a  ZipDataDescriptor struct.</summary>
		public long WriteDescriptorHeader(ZipStream stream, out int size)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			MemoryStream mem = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(mem);
			try
			{
				// Write first to the mem stream
				writer.Write(DescriptorSignature);

				// NOTE. From PkWare AppNote
				// 7.4.5 Certain older zip tools will not accept an 
				// archive containing the zip64 extra header data
				// unless the compressed and uncompressed size fields
				// are set to 0xFFFFFFFF

				writer.Write(Crc32);
				// This uses the same threshold as ReadDescriptorHeader: at 0xFFFFFFFF or above,
				// both sizes are written as 64-bit values.
				if (CompressedSize >= 0xFFFFFFFF || UncompressedSize >= 0xFFFFFFFF)
				{
					writer.Write((ulong)CompressedSize);
					writer.Write((ulong)UncompressedSize);
				}
				else
				{
					writer.Write((uint)CompressedSize);
					writer.Write((uint)UncompressedSize);
				}
			}
			finally
			{
				writer.Close();
			}

			// Write in one pass the descriptor
			byte[] buffer = mem.ToArray();
			size  = buffer.Length;
			stream.WriteNoBreak(buffer, 0, buffer.Length);

			return stream.Position - size;
		}
		#endregion

		#region Extra fields
		// Reads the extrafield from the header
		private void ReadExtraHeaders(ExtraHeaderList availableExtraHeaders, byte[] extraField, bool fromCentralHeader)
		{
			if (extraField == null)
				throw new ArgumentNullException("extraField");

			// Section 4.4.28 : vs header ID + len
			int index = 0;
			// Each extra field is a 2-byte ID, then a 2-byte data length, then the data. Parsing
			// stops quietly when fewer than 4 bytes remain or the declared length runs past the
			// buffer.
			int remaining = extraField.Length;

			try
			{
				CanChangeDates = true;

				// Go through all the chained headers
				while (index < remaining)
				{
					// Do we have enough bytes here
					if (remaining - index < 4)
						return;

					short headerID = BitConverter.ToInt16(extraField, index);
					ushort dataLen = BitConverter.ToUInt16(extraField, index + 2);
					index += 4;

					if (remaining - index < dataLen)
						return;

					// Check if an instance already exists
					bool addHeader = false;
					ExtraHeader newHeader = null;
					// When reading a local header, an instance already loaded from the central
					// header is reused, so the local data is merged into it.
					if (fromCentralHeader == false) 
						newHeader = ExtraHeaders.Find(headerID);
					if (newHeader == null)
					{
						newHeader = availableExtraHeaders.Find(headerID);
						if (newHeader != null)
						{
							newHeader = newHeader.CreateInstance(this);
							// Volatile headers are parsed but not kept. WriteExtraHeaders
							// regenerates them on every write.
							addHeader = (newHeader.Volatile == false);
						}
					}
					if (newHeader == null)
					{
						// Unrecognised IDs are kept as UnknownExtraHeader so their bytes are
						// written back unchanged.
						newHeader = new UnknownExtraHeader(headerID);
						addHeader = true;
					}

					// Read it
					try
					{
						newHeader.Read(this, extraField, index, dataLen, fromCentralHeader);
					}
					catch(InvalidZipStructureException)
					{
						// A malformed field ends parsing there. Headers read before it stay in the
						// list, and the rest of the extra field is skipped.
						return;
					}
					index += dataLen;

					// Add it to the list
					if (addHeader && fromCentralHeader)
						ExtraHeaders.Add(newHeader);
				}
			}
			finally
			{
				CanChangeDates = true;
			}
		}

		// Write the extrafields to a single buffer, and returns it
		private byte[] WriteExtraHeaders(ExtraHeaderList availableExtraHeaders, bool forCentralHeader)
		{
			// All clear for if an exception is thrown
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(stream);
				try
				{
					// Write all extra headers
					foreach(ExtraHeader header in ExtraHeaders)
						header.Write(this, writer, forCentralHeader);
					// Then write all volatile extra headers (WindowsNT...)
					foreach (ExtraHeader header in availableExtraHeaders)
						if (header.Volatile)
						{
							// A fresh instance is created for each volatile header on every write,
							// so its content reflects the entry's current state rather than
							// anything read earlier.
							ExtraHeader newHeader = header.CreateInstance(this);
							newHeader.Write(this, writer, forCentralHeader);
						}
				}
				finally
				{
					writer.Close();
				}

				// Save all
				return stream.ToArray();
			}
		}
		#endregion
		#endregion // #region Public methods, properties

		#region Private fields, Methods
		#endregion // #region Private fields, Methods
	} // class ItemHeader
}    // namespace WelmeVio.Data.Zip
