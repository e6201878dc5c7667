/*
 * Holds the metadata of one ZIP entry and converts it to and from the three on-disk records: the
 * central directory header, the local file header and the data descriptor. Reading normally starts
 * with ReadCentralHeader, which fills every field. ReadLocalHeader and ReadDescriptorHeader then
 * check their records against those values and return false on a mismatch, adopting some of the
 * newer values. Each Write method builds its record in a MemoryStream, pushes it to a ZipStream in
 * one call and returns the record's start offset. Extra fields go through ReadExtraHeaders and
 * WriteExtraHeaders, which resolve tags against ZipHandler's registries and bind each ExtraHeader
 * instance to this header.
 */
using System;
using System.IO;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.Utils.Dates;
using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
	internal class ItemHeader
	{
		/// <summary>
		/// Each Write method emits its signature first, while each Read method starts just after
		/// it, so the caller must consume and check the signature before calling a reader.
		/// </summary>
		public const uint CentralSignature = 0x02014b50;

		public const uint LocalSignature = 0x04034b50;

		public const uint DescriptorSignature = 0x08074b50;

		private ZipVersionField m_versionMadeBy = ZipVersionField.VerZip64;

		private ZipVersionField m_versionNeeded = ZipVersionField.VerRecent;

		/// <summary>
		/// New headers start with the data descriptor flag set, so ReadLocalHeader skips its CRC
		/// and size checks until the flags are replaced.
		/// </summary>
		private ZipGeneralBitFlags m_generalBitFlags = ZipGeneralBitFlags.DescriptorHeader;

		private ZipCompressionMethod m_compressionMethod;

		private DateTime m_lastModifiedDateTime = DateTime.MinValue;

		private DateTime m_lastAccessedDateTime = DateTime.MinValue;

		private DateTime m_creationDateTime = DateTime.MinValue;

		private uint m_crc32;

		private long m_compressedSize;

		private long m_uncompressedSize;

		private ZipInternalFlags m_internalFileAttribs;

		private ZipDOSAttributes m_externalFileAttribs;

		private uint m_diskNumberStart;

		private long m_localHeaderOffset;

		/// <summary>
		/// Kept in the internal form produced by FixFilename, with a leading platform separator.
		/// </summary>
		private string m_fileName = string.Empty;

		private string m_fileComment = string.Empty;

		private ExtraHeaderList m_extraHeaders = new ExtraHeaderList();

		/// <summary>
		/// While false, the three date setters ignore assignments; ReadExtraHeaders sets it back to
		/// true before and after parsing.
		/// </summary>
		private bool m_canChangeDates = true;

		/// <summary>
		/// Raw DOS time word from the last central header read, kept separately from
		/// LastModifiedDateTime and set even when the date conversion failed.
		/// </summary>
		private ushort m_originalLastModFileTime;

		private EncryptionMethod m_encryptionMethod = EncryptionMethod.Compatible;

		private int m_encryptionStrength = 256;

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

		public ZipCompressionMethod CompressionMethod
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

		public DateTime LastModifiedDateTime
		{
			get
			{
				return m_lastModifiedDateTime;
			}
			set
			{
				// Assignments are dropped rather than rejected while CanChangeDates is false, so
				// the caller gets no error when a date does not stick.
				if (CanChangeDates)
				{
					m_lastModifiedDateTime = value;
				}
			}
		}

		public DateTime LastAccessedDateTime
		{
			get
			{
				return m_lastAccessedDateTime;
			}
			set
			{
				if (CanChangeDates)
				{
					m_lastAccessedDateTime = value;
				}
			}
		}

		public DateTime CreationDateTime
		{
			get
			{
				return m_creationDateTime;
			}
			set
			{
				if (CanChangeDates)
				{
					m_creationDateTime = value;
				}
			}
		}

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

		public uint Crc32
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
		/// The list belongs to this header; ReadCentralHeader clears and refills it.
		/// </summary>
		public ExtraHeaderList ExtraHeaders => m_extraHeaders;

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

		public bool Encrypted
		{
			get
			{
				return (m_generalBitFlags & ZipGeneralBitFlags.Encrypted) != 0;
			}
			set
			{
				if (value)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.Encrypted;
				}
				else
				{
					// Clears bit 0 only and keeps the other 15 bits of the 16-bit flag word.
					m_generalBitFlags &= (ZipGeneralBitFlags)65534;
				}
			}
		}

		public bool HasDescriptorHeader
		{
			get
			{
				return (m_generalBitFlags & ZipGeneralBitFlags.DescriptorHeader) != 0;
			}
			set
			{
				if (value)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.DescriptorHeader;
				}
				else
				{
					// Clears bit 3 (value 8) and keeps every other flag bit.
					m_generalBitFlags &= (ZipGeneralBitFlags)65527;
				}
			}
		}

		public CompressionLevel CompressionLevel
		{
			get
			{
				// Method value 0 reports None whatever the level bits hold.
				if (m_compressionMethod == (ZipCompressionMethod)0)
				{
					return CompressionLevel.None;
				}
				// Only the level bits are examined; both the lowest and the low patterns report
				// Lowest.
				switch (m_generalBitFlags & ZipGeneralBitFlags.LowestCompLevel)
				{
				case ZipGeneralBitFlags.LowestCompLevel:
				case ZipGeneralBitFlags.LowCompLevel:
					return CompressionLevel.Lowest;
				case ZipGeneralBitFlags.MaxCompLevel:
					return CompressionLevel.Highest;
				default:
					return CompressionLevel.Normal;
				}
			}
			set
			{
				// Clears bits 1 and 2 first, so level bits never pile up across assignments.
				m_generalBitFlags &= (ZipGeneralBitFlags)65529;
				// Levels map by range: Highest sets MaxCompLevel, 6 to 8 set NormalCompLevel, 1 to
				// 5 set LowCompLevel, any other positive value sets LowestCompLevel, and zero or
				// below leaves the bits clear and switches the method to Stored. For example,
				// assigning 4 sets LowCompLevel and leaves the method unchanged.
				if (value == CompressionLevel.Highest)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.MaxCompLevel;
				}
				else if ((int)value < 9 && (int)value >= 6)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.NormalCompLevel;
				}
				else if ((int)value < 6 && (int)value >= 1)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.LowCompLevel;
				}
				else if ((int)value > 0)
				{
					m_generalBitFlags |= ZipGeneralBitFlags.LowestCompLevel;
				}
				else
				{
					m_compressionMethod = ZipCompressionMethod.Stored;
				}
			}
		}

		public bool IsTextFile
		{
			get
			{
				return (m_internalFileAttribs & ZipInternalFlags.TextFile) != 0;
			}
			set
			{
				if (value)
				{
					m_internalFileAttribs |= ZipInternalFlags.TextFile;
				}
				else
				{
					// Clears bit 0 of the internal attributes only.
					m_internalFileAttribs &= (ZipInternalFlags)65534;
				}
			}
		}

		public bool IsFolder
		{
			get
			{
				return (m_externalFileAttribs & ZipDOSAttributes.Directory) != 0;
			}
			set
			{
				if (value)
				{
					m_externalFileAttribs |= ZipDOSAttributes.Directory;
				}
				else
				{
					// Clears bit 4 (value 16) and keeps the other 31 bits.
					m_externalFileAttribs &= (ZipDOSAttributes)4294967279u;
				}
			}
		}

		public FileAttributes FileAttributes
		{
			get
			{
				// Only six DOS bits are mapped; if none is set, the result is
				// FileAttributes.Normal rather than zero.
				FileAttributes fileAttributes = (FileAttributes)0;
				if ((m_externalFileAttribs & ZipDOSAttributes.ReadOnly) != 0)
				{
					fileAttributes |= FileAttributes.ReadOnly;
				}
				if ((m_externalFileAttribs & ZipDOSAttributes.Hidden) != 0)
				{
					fileAttributes |= FileAttributes.Hidden;
				}
				if ((m_externalFileAttribs & ZipDOSAttributes.System) != 0)
				{
					fileAttributes |= FileAttributes.System;
				}
				if ((m_externalFileAttribs & ZipDOSAttributes.Directory) != 0)
				{
					fileAttributes |= FileAttributes.Directory;
				}
				if ((m_externalFileAttribs & ZipDOSAttributes.Archive) != 0)
				{
					fileAttributes |= FileAttributes.Archive;
				}
				if ((m_externalFileAttribs & ZipDOSAttributes.Compressed) != 0)
				{
					fileAttributes |= FileAttributes.Compressed;
				}
				if ((int)fileAttributes == 0)
				{
					return FileAttributes.Normal;
				}
				return fileAttributes;
			}
			set
			{
				// Rebuilds the low attribute bits from the six mapped flags, starting from
				// ZipDOSAttributes.Normal.
				ZipDOSAttributes zipDOSAttributes = ZipDOSAttributes.Normal;
				if ((value & FileAttributes.ReadOnly) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.ReadOnly;
				}
				if ((value & FileAttributes.Hidden) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.Hidden;
				}
				if ((value & FileAttributes.System) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.System;
				}
				if ((value & FileAttributes.Directory) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.Directory;
				}
				if ((value & FileAttributes.Archive) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.Archive;
				}
				if ((value & FileAttributes.Compressed) != 0)
				{
					zipDOSAttributes |= ZipDOSAttributes.Compressed;
				}
				// Keeps the upper 16 bits of the external attributes and replaces the lower 16
				// with the rebuilt value.
				m_externalFileAttribs &= (ZipDOSAttributes)4294901760u;
				m_externalFileAttribs |= zipDOSAttributes;
			}
		}

		/// <summary>
		/// Derived each time from the current LastModifiedDateTime as a DOS time word, so it
		/// follows any date change; OriginalEncryptionKey gives the word exactly as read from the
		/// central header.
		/// </summary>
		public ushort EncryptionKey
		{
			get
			{
				ushort dosDate = 0;
				ushort dosTime = 0;
				Dates.ToDosDateTime(m_lastModifiedDateTime, out dosDate, out dosTime);
				return dosTime;
			}
		}

		public ushort OriginalEncryptionKey => m_originalLastModFileTime;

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

		public ItemHeader()
		{
		}

		/// <summary>
		/// New entries get a fresh instance of each default extra header, bound to this header; a
		/// name ending in the platform separator marks the entry as a folder.
		/// </summary>
		public ItemHeader(string filename)
		{
			m_fileName = filename;
			IsFolder = filename.EndsWith(Path.DirectorySeparatorChar.ToString());
			foreach (ExtraHeader defaultExtraHeader in ZipHandler.DefaultExtraHeaders)
			{
				m_extraHeaders.Add(defaultExtraHeader.CreateInstance(this));
			}
		}

		/// <summary>
		/// Turns a stored ZIP name into the internal form: slashes become the platform separator
		/// and one separator is prefixed. With backslash as separator, dir/a.txt becomes
		/// \dir\a.txt, and a name already starting with a separator, such as /a, becomes \.\a, so
		/// it stays distinct from plain a.
		/// </summary>
		public static string FixFilename(string filename)
		{
			filename = filename.Replace('/', Path.DirectorySeparatorChar);
			if (filename.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				return Path.DirectorySeparatorChar + "." + filename;
			}
			return Path.DirectorySeparatorChar + filename;
		}

		/// <summary>
		/// Reverses FixFilename for writing: drops one leading separator and turns separators into
		/// slashes, so \dir\a.txt becomes dir/a.txt and \.\a becomes ./a.
		/// </summary>
		public static string UnfixFilename(string filename)
		{
			if (filename.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				return filename.Substring(1).Replace(Path.DirectorySeparatorChar, '/');
			}
			return filename.Replace(Path.DirectorySeparatorChar, '/');
		}

		/// <summary>
		/// Saturates at uint.MaxValue instead of wrapping, so an oversized size or offset is
		/// written as the all-ones value that ReadLocalHeader leaves out of its size comparison.
		/// </summary>
		public static uint SafeUInt32(long value)
		{
			if (value > uint.MaxValue)
			{
				return uint.MaxValue;
			}
			return (uint)value;
		}

		public static uint SafeUInt32(ulong value)
		{
			if (value > uint.MaxValue)
			{
				return uint.MaxValue;
			}
			return (uint)value;
		}

		/// <summary>
		/// Saturates at ushort.MaxValue instead of wrapping; WriteCentralHeader uses it for the
		/// disk number.
		/// </summary>
		public static ushort SafeUInt16(long value)
		{
			if (value > 65535)
			{
				return ushort.MaxValue;
			}
			return (ushort)value;
		}

		public static ushort SafeUInt16(ulong value)
		{
			if (value > 65535)
			{
				return ushort.MaxValue;
			}
			return (ushort)value;
		}

		public static ushort SafeUInt16(uint value)
		{
			if (value > 65535)
			{
				return ushort.MaxValue;
			}
			return (ushort)value;
		}

		/// <summary>
		/// Expects the reader just after the central signature. It consumes the 42-byte fixed part
		/// in order, then the name, extra field and comment, using the lengths read from that fixed
		/// part.
		/// </summary>
		public void ReadCentralHeader(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			VersionMadeBy = (ZipVersionField)reader.ReadUInt16();
			VersionNeeded = (ZipVersionField)reader.ReadUInt16();
			GeneralBitFlags = (ZipGeneralBitFlags)reader.ReadUInt16();
			CompressionMethod = (ZipCompressionMethod)reader.ReadUInt16();
			// Time comes before date in the record, the reverse of the argument order of
			// FromDosDateTime.
			ushort fileTime = reader.ReadUInt16();
			ushort fileDate = reader.ReadUInt16();
			// An invalid DOS date leaves LastModifiedDateTime at its previous value instead of
			// failing the read.
			try
			{
				LastModifiedDateTime = Dates.FromDosDateTime(fileDate, fileTime);
			}
			catch
			{
			}
			Crc32 = reader.ReadUInt32();
			// Sizes and offset are read as unsigned 32-bit values and widened to long.
			CompressedSize = reader.ReadUInt32();
			UncompressedSize = reader.ReadUInt32();
			ushort fileNameLength = reader.ReadUInt16();
			ushort extraFieldLength = reader.ReadUInt16();
			ushort commentLength = reader.ReadUInt16();
			LocalHeaderDisk = reader.ReadUInt16();
			InternalFileAttribs = (ZipInternalFlags)reader.ReadUInt16();
			ExternalFileAttribs = (ZipDOSAttributes)reader.ReadUInt32();
			LocalHeaderOffset = reader.ReadUInt32();
			if (fileNameLength == 0)
			{
				FileName = string.Empty;
			}
			else
			{
				byte[] fileNameBytes = reader.ReadBytes(fileNameLength);
				if (fileNameBytes.Length != fileNameLength)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");
				}
				// Names are decoded with the OEM code page and normalized by FixFilename. A
				// trailing separator also marks the entry as a folder, but a name without one does
				// not clear IsFolder.
				string fileName = Encoding.OEMEncoding.GetString(fileNameBytes, 0, fileNameBytes.Length).Replace('/', Path.DirectorySeparatorChar);
				fileName = FixFilename(fileName);
				if (fileName.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					IsFolder = true;
				}
				FileName = fileName;
			}
			// Rebuilt from scratch, so a reused instance keeps no records from an earlier read.
			ExtraHeaders.Clear();
			if (extraFieldLength > 0)
			{
				byte[] extraField = reader.ReadBytes(extraFieldLength);
				if (extraField.Length != extraFieldLength)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");
				}
				ReadExtraHeaders(ZipHandler.AvailableExtraHeaders, extraField, fromCentralHeader: true);
			}
			if (commentLength == 0)
			{
				FileComment = string.Empty;
			}
			else
			{
				byte[] commentBytes = reader.ReadBytes(commentLength);
				if (commentBytes.Length != commentLength)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading a central header from a zip file.");
				}
				// Comments use the system default encoding, not the OEM code page used for names;
				// WriteCentralHeader mirrors this.
				FileComment = System.Text.Encoding.Default.GetString(commentBytes, 0, commentBytes.Length);
			}
			// Stores the raw time word whether or not the date conversion succeeded.
			m_originalLastModFileTime = fileTime;
		}

		/// <summary>
		/// Returns the stream offset where the record starts, computed as the position after
		/// writing minus the record size, and reports that size through size.
		/// </summary>
		public long WriteCentralHeader(ZipStream stream, out int size)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			string filename = UnfixFilename(FileName);
			byte[] fileNameBytes = Encoding.OEMEncoding.GetBytes(filename);
			// Extra fields are serialized before the fixed part because their byte length goes
			// into it.
			byte[] extraField = WriteExtraHeaders(ZipHandler.AvailableExtraHeaders, forCentralHeader: true);
			byte[] commentBytes = System.Text.Encoding.Default.GetBytes(FileComment);
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			try
			{
				binaryWriter.Write(CentralSignature);
				binaryWriter.Write((ushort)VersionMadeBy);
				binaryWriter.Write((ushort)VersionNeeded);
				binaryWriter.Write((ushort)GeneralBitFlags);
				// With WinZip AES encryption, the method field is written as 99 instead of
				// CompressionMethod.
				if (Encrypted && EncryptionMethod == EncryptionMethod.WinZipAes)
				{
					binaryWriter.Write((ushort)99);
				}
				else
				{
					binaryWriter.Write((ushort)CompressionMethod);
				}
				ushort dosTime = 0;
				ushort dosDate = 0;
				Dates.ToDosDateTime(LastModifiedDateTime, out dosDate, out dosTime);
				binaryWriter.Write(dosTime);
				binaryWriter.Write(dosDate);
				binaryWriter.Write(Crc32);
				// Values that do not fit in 32 bits are written as uint.MaxValue.
				binaryWriter.Write(SafeUInt32(CompressedSize));
				binaryWriter.Write(SafeUInt32(UncompressedSize));
				binaryWriter.Write((ushort)fileNameBytes.Length);
				binaryWriter.Write((ushort)extraField.Length);
				binaryWriter.Write((ushort)commentBytes.Length);
				binaryWriter.Write(SafeUInt16(LocalHeaderDisk));
				binaryWriter.Write((ushort)InternalFileAttribs);
				binaryWriter.Write((uint)ExternalFileAttribs);
				binaryWriter.Write(SafeUInt32(LocalHeaderOffset));
				if (fileNameBytes.Length != 0)
				{
					binaryWriter.Write(fileNameBytes);
				}
				if (extraField.Length != 0)
				{
					binaryWriter.Write(extraField);
				}
				if (commentBytes.Length != 0)
				{
					binaryWriter.Write(commentBytes);
				}
			}
			finally
			{
				((IDisposable)binaryWriter).Dispose();
			}
			byte[] headerBytes = memoryStream.ToArray();
			size = headerBytes.Length;
			stream.WriteNoBreak(headerBytes, 0, size);
			return stream.Position - size;
		}

		/// <summary>
		/// Expects the reader just after the local signature and checks the record against values
		/// already loaded, normally by ReadCentralHeader; returns false at the first mismatch.
		/// </summary>
		public bool ReadLocalHeader(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			ZipVersionField versionNeeded = (ZipVersionField)reader.ReadUInt16();
			ZipGeneralBitFlags zipGeneralBitFlags = (ZipGeneralBitFlags)reader.ReadUInt16();
			ZipCompressionMethod compressionMethod = (ZipCompressionMethod)reader.ReadUInt16();
			ushort fileTime = reader.ReadUInt16();
			ushort fileDate = reader.ReadUInt16();
			DateTime lastModified = DateTime.MinValue;
			try
			{
				lastModified = Dates.FromDosDateTime(fileDate, fileTime);
			}
			catch
			{
			}
			uint crc = reader.ReadUInt32();
			long compressedSize = reader.ReadUInt32();
			long uncompressedSize = reader.ReadUInt32();
			ushort fileNameLength = reader.ReadUInt16();
			ushort extraFieldLength = reader.ReadUInt16();
			// The name bytes are read only to move the reader past them; FileName keeps the
			// central directory name.
			if (fileNameLength > 0)
			{
				byte[] fileNameBytes = reader.ReadBytes(fileNameLength);
				if (fileNameBytes.Length != fileNameLength)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading a local header from a zip file.");
				}
				string path = Encoding.OEMEncoding.GetString(fileNameBytes, 0, fileNameBytes.Length).Replace('/', Path.DirectorySeparatorChar);
			}
			if (extraFieldLength > 0)
			{
				byte[] extraField = reader.ReadBytes(extraFieldLength);
				if (extraField.Length != extraFieldLength)
				{
					throw new EndOfStreamException("Unexpected end of stream while reading a local header from a zip file.");
				}
				// Local extra fields reuse headers already in ExtraHeaders and add none to the
				// list.
				ReadExtraHeaders(ZipHandler.AvailableExtraHeaders, extraField, fromCentralHeader: false);
			}
			// Only the low 13 flag bits are compared; on a mismatch the local flags replace the
			// stored ones before false is returned.
			if (((long)zipGeneralBitFlags & 0x1FFFL) != ((long)GeneralBitFlags & 0x1FFFL))
			{
				GeneralBitFlags = zipGeneralBitFlags;
				return false;
			}
			// A local method of Unknown passes the method check.
			if (versionNeeded != VersionNeeded || (compressionMethod != ZipCompressionMethod.Unknown && compressionMethod != CompressionMethod))
			{
				return false;
			}
			// CRC and sizes are checked only when there is no data descriptor, and a local size of
			// uint.MaxValue is never compared. For example, a local compressed size of
			// uint.MaxValue passes even when CompressedSize is larger.
			if (!HasDescriptorHeader && (crc != Crc32 || ((compressedSize != uint.MaxValue && compressedSize != CompressedSize) || (uncompressedSize != uint.MaxValue && uncompressedSize != UncompressedSize))))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Updates VersionNeeded before writing, so a later WriteCentralHeader writes the same
		/// choice: ZIP64 when either size reaches uint.MaxValue, otherwise Deflate64 for that
		/// method, otherwise VerRecent.
		/// </summary>
		public long WriteLocalHeader(ZipStream stream, out int size)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			string filename = UnfixFilename(FileName);
			byte[] fileNameBytes = Encoding.OEMEncoding.GetBytes(filename);
			byte[] extraField = WriteExtraHeaders(ZipHandler.AvailableExtraHeaders, forCentralHeader: false);
			if (CompressedSize >= uint.MaxValue || UncompressedSize >= uint.MaxValue)
			{
				VersionNeeded = ZipVersionField.VerZip64;
			}
			else if (CompressionMethod == ZipCompressionMethod.Deflated64)
			{
				VersionNeeded = ZipVersionField.VerDeflate64;
			}
			else
			{
				VersionNeeded = ZipVersionField.VerRecent;
			}
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			try
			{
				binaryWriter.Write(LocalSignature);
				binaryWriter.Write((ushort)VersionNeeded);
				binaryWriter.Write((ushort)GeneralBitFlags);
				if (Encrypted && EncryptionMethod == EncryptionMethod.WinZipAes)
				{
					binaryWriter.Write((ushort)99);
				}
				else
				{
					binaryWriter.Write((ushort)CompressionMethod);
				}
				ushort dosTime = 0;
				ushort dosDate = 0;
				// A date of DateTime.MinValue is written as zero date and time instead of being
				// converted.
				if (LastModifiedDateTime != DateTime.MinValue)
				{
					Dates.ToDosDateTime(LastModifiedDateTime, out dosDate, out dosTime);
				}
				binaryWriter.Write(dosTime);
				binaryWriter.Write(dosDate);
				binaryWriter.Write(Crc32);
				binaryWriter.Write(SafeUInt32(CompressedSize));
				binaryWriter.Write(SafeUInt32(UncompressedSize));
				binaryWriter.Write((ushort)fileNameBytes.Length);
				binaryWriter.Write((ushort)extraField.Length);
				if (fileNameBytes.Length != 0)
				{
					binaryWriter.Write(fileNameBytes);
				}
				if (extraField.Length != 0)
				{
					binaryWriter.Write(extraField);
				}
			}
			finally
			{
				((IDisposable)binaryWriter).Dispose();
			}
			byte[] headerBytes = memoryStream.ToArray();
			size = headerBytes.Length;
			stream.WriteNoBreak(headerBytes, 0, headerBytes.Length);
			return stream.Position - size;
		}

		/// <summary>
		/// Reads from the CRC onward, so any descriptor signature must already be consumed. The
		/// field width follows the sizes already held: 64-bit when either reaches uint.MaxValue,
		/// otherwise 32-bit, the same rule WriteDescriptorHeader uses.
		/// </summary>
		public bool ReadDescriptorHeader(BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			uint crc = reader.ReadUInt32();
			long compressedSize;
			long uncompressedSize;
			if (CompressedSize >= uint.MaxValue || UncompressedSize >= uint.MaxValue)
			{
				compressedSize = (long)reader.ReadUInt64();
				uncompressedSize = (long)reader.ReadUInt64();
			}
			else
			{
				compressedSize = reader.ReadUInt32();
				uncompressedSize = reader.ReadUInt32();
			}
			// On any difference, the descriptor's values replace the stored ones before false is
			// returned.
			if (crc != Crc32 || compressedSize != CompressedSize || uncompressedSize != UncompressedSize)
			{
				Crc32 = crc;
				CompressedSize = compressedSize;
				UncompressedSize = uncompressedSize;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Always writes the signature first, giving 16 bytes with 32-bit sizes or 24 bytes when
		/// either size reaches uint.MaxValue.
		/// </summary>
		public long WriteDescriptorHeader(ZipStream stream, out int size)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			try
			{
				binaryWriter.Write(DescriptorSignature);
				binaryWriter.Write(Crc32);
				if (CompressedSize >= uint.MaxValue || UncompressedSize >= uint.MaxValue)
				{
					binaryWriter.Write((ulong)CompressedSize);
					binaryWriter.Write((ulong)UncompressedSize);
				}
				else
				{
					binaryWriter.Write((uint)CompressedSize);
					binaryWriter.Write((uint)UncompressedSize);
				}
			}
			finally
			{
				((IDisposable)binaryWriter).Dispose();
			}
			byte[] headerBytes = memoryStream.ToArray();
			size = headerBytes.Length;
			stream.WriteNoBreak(headerBytes, 0, headerBytes.Length);
			return stream.Position - size;
		}

		/// <summary>
		/// Parses a run of records, each a 2-byte tag and a 2-byte data length followed by that
		/// many bytes, and hands each record to an ExtraHeader that reads into this header. For
		/// example, a record with length 8 at offset 0 moves the offset to 12.
		/// </summary>
		private void ReadExtraHeaders(ExtraHeaderList availableExtraHeaders, byte[] extraField, bool fromCentralHeader)
		{
			if (extraField == null)
			{
				throw new ArgumentNullException("extraField");
			}
			int offset = 0;
			int length = extraField.Length;
			try
			{
				CanChangeDates = true;
				while (offset < length)
				{
					// Parsing stops without error, keeping the records already read, on a trailing
					// fragment shorter than a record prefix, a length that reads as negative or
					// runs past the end, or a record that throws InvalidZipStructureException.
					if (length - offset < 4)
					{
						break;
					}
					short tagID = BitConverter.ToInt16(extraField, offset);
					short dataSize = BitConverter.ToInt16(extraField, offset + 2);
					offset += 4;
					if (dataSize < 0 || length - offset < dataSize)
					{
						break;
					}
					bool addToList = false;
					ExtraHeader extraHeader = null;
					// For a local record, an instance already held in ExtraHeaders is used first;
					// otherwise a registry entry is instantiated for this header.
					if (!fromCentralHeader)
					{
						extraHeader = ExtraHeaders.Find(tagID);
					}
					if (extraHeader == null)
					{
						extraHeader = availableExtraHeaders.Find(tagID);
						if (extraHeader != null)
						{
							extraHeader = extraHeader.CreateInstance(this);
							// Volatile headers are not stored; WriteExtraHeaders creates them anew
							// on each write.
							addToList = !extraHeader.Volatile;
						}
					}
					if (extraHeader == null)
					{
						// Unrecognized tags are kept as UnknownExtraHeader in the list, which
						// WriteExtraHeaders writes back out.
						extraHeader = new UnknownExtraHeader(tagID);
						addToList = true;
					}
					try
					{
						extraHeader.Read(this, extraField, offset, dataSize, fromCentralHeader);
					}
					catch (InvalidZipStructureException)
					{
						break;
					}
					offset += dataSize;
					// Only the central pass adds to the list, so a local pass never creates
					// duplicates.
					if (addToList && fromCentralHeader)
					{
						ExtraHeaders.Add(extraHeader);
					}
				}
			}
			finally
			{
				// Restores CanChangeDates even if a header threw, so dates stay settable after
				// parsing.
				CanChangeDates = true;
			}
		}

		/// <summary>
		/// Writes the stored headers first, then a fresh instance of each volatile registry header,
		/// so volatile fields are rebuilt from this header on every call.
		/// </summary>
		private byte[] WriteExtraHeaders(ExtraHeaderList availableExtraHeaders, bool forCentralHeader)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				try
				{
					foreach (ExtraHeader extraHeader in ExtraHeaders)
					{
						extraHeader.Write(this, binaryWriter, forCentralHeader);
					}
					foreach (ExtraHeader availableExtraHeader in availableExtraHeaders)
					{
						if (availableExtraHeader.Volatile)
						{
							availableExtraHeader.CreateInstance(this).Write(this, binaryWriter, forCentralHeader);
						}
					}
				}
				finally
				{
					((IDisposable)binaryWriter).Dispose();
				}
				return memoryStream.ToArray();
			}
		}
	}
}
