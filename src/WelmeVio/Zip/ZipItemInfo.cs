/*
 * Holds one ZIP entry's header fields and converts them to and from local file headers, central
 * directory headers, data descriptors and their extra-field records, writing multi-byte values
 * with BitConverter. The readers expect the stream to be just past the record signature, while the
 * writers emit the signature themselves. After the fixed fields, the readers pass the extra field
 * to InterpreteExtraField, which fills in 64-bit sizes, file times, stream data, the original path
 * and the file identity. Before writing, the writers rebuild extra_field through
 * GenerateExtraField, so its contents always follow the current state. The general purpose flag is
 * shared by IsEncrypted, HasDataDescriptor, CompressionLevel, IsDirectory and the filename
 * encoding, and each of them edits its own bits.
 */
using System;
using System.IO;
using System.Text;

namespace WelmeVio.Zip
{
	/// <summary>
	/// The Zip file header information
	/// </summary>
	public class ZipItemInfo
	{
		public ulong		Serial;

		/// <summary>
		/// Used to decode names when flag bit 11 is clear and to decode central header comments,
		/// and also as the starting value of TextEncoding.
		/// </summary>
		private static readonly System.Text.Encoding	defaultEncoding = DefaultConstants.DefaultEncoding;
		private ushort		version_made_by	= ZipConstants.VersionMadeBy;
		private ushort		version_needed_to_extract = ZipConstants.VersionNeededToExtract;
		private ushort		general_purpose_bit_flag = 8;		// bit 3 set: the fields crc-32, compressed 
		/// <summary>
		/// ZIP method 8 is deflate; Z_NO_COMPRESSION switches it to 0 (stored), and 99 on disk
		/// marks AES encryption.
		/// </summary>
		public ushort		compression_method = 8;				// size and uncompressed size are set to zero in the
		public ushort		last_mod_file_time = 43690;			// local header
		public ushort		last_mod_file_date = 43690;			// 10101010 10101010 binary, 43690 decimal

		private WelmeVio.Traverser.FileInfo fileInfo;
		private WelmeVio.Traverser.Path originalPath;
		public uint			crc_32;
		public byte[]		AesFinalAuthentification;
		public byte[]		AesSalt;
		public byte[]		AesGeneratedPV;

		private bool		hasLongNTFSStream;
		private long		longNTFSOffset;
		private long		longNTFSLength;
		/// <summary>
		/// Bit 11 of the general purpose flag: when it is set, the filename bytes are UTF-8.
		/// </summary>
		private const ushort LanguageEncodingFlag = 0x800;

		/// <summary>
		/// Raised with the entry's logical path when writing the long-stream reference record
		/// throws inside GenerateExtraField.
		/// </summary>
		public event Action<string> NTFSStreamsTooLong;

		private bool	isNTFSStreamTooLong;
		/// <summary>
		/// Offset written into the long-stream reference record; it stays 0 until
		/// UpdateOffsetLongNTFSStreamsStore is called, so set it before the local header is
		/// generated.
		/// </summary>
		private long	OffsetLongNTFSStreamsStore;
		private bool	copyNTFSStreams;
		private ulong	offsetLocalFileHeader;
		private ulong	compressedSize;
		private ulong	uncompressedSize;
		private bool	isDirectory;

		private bool	includeInBackup = true;

		private	WelmeVio.Traverser.HardLinkTracker.HardLinkInfo hardLinkInfo;
		private UniqueFileID	uniqueFileID;
		private bool			hasHardLinkExtraField;

		// The implementation of the UniqueFileID is not portable on other
		// filesystems than NTFS

		public ushort VersionNeededToExtract	{ get { return version_needed_to_extract; } }
		public bool HasLongNTFSStream			{ get { return hasLongNTFSStream; } }
		public long LongNTFSOffset				{ get { return longNTFSOffset; } }
		public long LongNTFSLength				{ get { return longNTFSLength; } }

		public byte[] LongNTFSStreamsNoZipExtraHeader
		{
			get
			{
				// Returns a copy of NTFSNonData from byte 4 onward; NTFSNonData must be non-null
				// and at least 4 bytes long, or the allocation or the copy throws.
				byte[] ExtraLongNoHeader = new byte[ntfsNonData.Length - 4];
				System.Array.Copy(ntfsNonData, 4, ExtraLongNoHeader, 0, 
					ntfsNonData.Length - 4);
				return ExtraLongNoHeader;
			}
		}

		/// <summary>
		/// These three lengths are recomputed by the writers from the encoded name, the comment and
		/// the regenerated extra field, so assigning them directly has no lasting effect.
		/// </summary>
		private ushort file_name_length;
		private ushort extra_field_length;
		private ushort file_comment_length;

		public ushort disk_number_start;
		public ushort file_attributes;
		public ushort internal_file_attributes;
		public uint   external_file_attributes;
		public string file_name;
		public byte[] extra_field = new byte[0];
		public string file_comment = "";

		/// <summary>
		/// Filled from a 28-byte Zip64 record and written back only into the central-header form of
		/// that record.
		/// </summary>
		public uint   zip64_number_of_disk_on_which_this_file_starts;
		public ulong   zip64_relative_offset_local_header;
		public uint   zip64_total_number_of_disks;
		

		/// <summary>
		/// Payload of a 0x0C38 record without its 4-byte ID and size prefix; GenerateExtraField
		/// writes it inline in the local header when it fits, or otherwise writes a reference to
		/// the long-stream store.
		/// </summary>
		private byte[]	ntfsNonData;

		private bool		zip64Format; 

		private bool		hasDataDescriptor;

		private bool		isEncrypted;

		private System.Text.Encoding textEncoding = defaultEncoding;

		private ZLibCompressionLevel compressionLevel;

		public bool IsNTFSStreamTooLong
		{
			get	{ return isNTFSStreamTooLong; }
		}

		/// <summary>
		/// Is this the original path on the filesystem, and not the
		/// range path in the archive (Xceed reserved extra field)
		/// </summary>
		/// <remarks>
		/// This is the corrected absolute path (with drive letter)
		/// </remarks>
		public WelmeVio.Traverser.Path OriginalPath
		{
			get { return originalPath; }
			set { originalPath = value; }
		}

		/// <summary>
		/// Information about the file from the filesystem
		/// </summary>
		/// <remarks>
		/// Since this is the FileInfo of the source filesystem,
		/// the file time attributes are in UTC (while the file
		/// offset are local)
		/// </remarks>
		public WelmeVio.Traverser.FileInfo	FileInfo
		{
			get { return fileInfo; }
			// The setter also ORs the file's attributes into external_file_attributes, so the
			// value must be non-null, and the bits that were already set are kept.
			set	{ fileInfo = value; UpdateExternalAttributes();}
		}

		public bool CopyNTFSStreams
		{
			get		{ return this.copyNTFSStreams; }
			set		{ this.copyNTFSStreams = value; }
		}

		public bool HasNTFSStreams
		{
			get 
			{
				// Both a null array and an empty array count as having no streams.
				if (this.NTFSNonData == null || this.NTFSNonData.Length == 0)
					return false;

				return true;
			}
		}

		public ulong OffsetLocalFileHeader
		{
			get { return offsetLocalFileHeader; }
			internal set
			{
				// Reaching uint.MaxValue turns on Zip64, because the 32-bit field can only hold
				// the 0xffffffff placeholder; setting a smaller value later never turns Zip64 off.
				offsetLocalFileHeader = value;

				if (offsetLocalFileHeader >= (long) uint.MaxValue)
					this.Zip64Format = true;
			}
		}

		public ulong CompressedSize
		{
			get	{ return compressedSize; }
			set
			{
				compressedSize = value;

				// For example, a compressed size of 4,294,967,295 already switches to Zip64, since
				// that exact value is the placeholder.
				if (compressedSize >= (long) uint.MaxValue)
					this.Zip64Format = true;
			}
		}

		public ulong UncompressedSize
		{
			get	{ return uncompressedSize; }
			set
			{
				uncompressedSize = value;

				if (uncompressedSize >= (long) uint.MaxValue)
					this.Zip64Format = true;
			}
		}

		public bool IsDirectory
		{
			get	
			{
				// The getter recomputes the result from the directory bit 0x10 on every call, so
				// assigning false leaves external_file_attributes and the result unchanged.
				if ((external_file_attributes & 0x10) > 0)
					isDirectory = true;
				else
					isDirectory = false;

				return isDirectory; 
			}
			set
			{
				isDirectory = value;

				// For directories, every flag bit is cleared, including the data descriptor,
				// encryption and UTF-8 bits, and the attributes are replaced by 0x10 alone, which
				// drops any hidden, read-only or system bits.
				if (isDirectory)
				{
					version_made_by = 20;
					version_needed_to_extract = 10;
					general_purpose_bit_flag = 0;
					external_file_attributes = 0x10;	// DIRECTORY
				}
			}
		}


		public WelmeVio.Traverser.HardLinkTracker.HardLinkInfo HardLinkInfo
		{
			get { return hardLinkInfo; }
			set	
			{
				// Not much error control here
				hardLinkInfo = value;
			}
		}

		public UniqueFileID UniqueFileID		{ get { return uniqueFileID; } }
		public bool HasHardLinkExtraField		{ get { return hasHardLinkExtraField; } }
		public bool HasHardLinks
		{
			get
			{ 
				// Each entry overwrites the result in turn, so the outcome reflects the last
				// ExtendedFileInfo; it is false when HardLinkInfo is null or its list is empty.
				bool returnValue = false;

				if (hardLinkInfo != null)
				{
					foreach ( WelmeVio.Traverser.ExtendedFileInfo xInfo in hardLinkInfo.ExtendedFileInfo)
					{
						returnValue = xInfo.NumberOfLinks > 1 ? true : false;
					}
				}

				return returnValue; 
			}
		}

		public bool CheckZip64()
		{
			// Re-evaluates all three values in case the fields were assigned directly, which
			// bypasses the setters; it can set Zip64 but never clears it.
			if (this.UncompressedSize >= (long)uint.MaxValue ||
				this.CompressedSize >= (long)uint.MaxValue ||
				this.OffsetLocalFileHeader >= (long)uint.MaxValue)
			 this.Zip64Format = true;

			return Zip64Format;
		}
		
		public bool IncludeInBackup 
		{
			get { return includeInBackup; }
			set { includeInBackup = value; }
		}

		public byte[] NTFSNonData
		{
			get	{ return ntfsNonData; }
			set	{ ntfsNonData = value; }
		}

		public bool Zip64Format
		{
			get	{ return zip64Format; }
			set	{ zip64Format = value; }
		}

		public bool HasDataDescriptor
		{
			get 
			{
				// Bit 3 of the flag. WriteLocalFileHeader reads the cached field
				// hasDataDescriptor, which only this getter and the setter below refresh.
				if ((general_purpose_bit_flag & 0x08) > 0)
					hasDataDescriptor = true;
				else
					hasDataDescriptor = false;

				return hasDataDescriptor; 
			}
			set
			{
				hasDataDescriptor = value; 

				if (hasDataDescriptor)
					general_purpose_bit_flag |= 0x08;
				else
					general_purpose_bit_flag &= 0xfff7; // 1111 1111 1111 0111
			}
		}

		public System.Text.Encoding TextEncoding	{ get { return textEncoding; } set { textEncoding = value; } }

		public bool IsEncrypted
		{
			get { return isEncrypted; }
			set 
			{
				isEncrypted = value; 

				// Bit 0 marks the entry as encrypted. The writers then emit method 99 and carry
				// the real method in the AES record.
				if (isEncrypted)
					general_purpose_bit_flag |= 0x01;
				else
					general_purpose_bit_flag &= 0xfffe; // 1111 1111 1111 1110
			}
		}

		public ZLibCompressionLevel CompressionLevel
		{
			get { return compressionLevel; }
			set
			{
				this.compressionLevel = value;  

				// Bits 1 and 2 hold the deflate option. These masks only clear bits:
				// BEST_COMPRESSION clears bit 2 and leaves bit 1 as it was, and DEFAULT clears
				// both bits. Only Z_NO_COMPRESSION changes the method, and the other levels do not
				// set it back to 8.
				switch (this.compressionLevel)
				{
					case ZLibCompressionLevel.Z_BEST_COMPRESSION:
						general_purpose_bit_flag &= 0xfffb; // 1111 1111 1111 1011
						break;
					case ZLibCompressionLevel.Z_BEST_SPEED:
						general_purpose_bit_flag &= 0xffff; // 1111 1111 1111 1111
						break;
					case ZLibCompressionLevel.Z_DEFAULT_COMPRESSION:
						general_purpose_bit_flag &= 0xfff9; // 1111 1111 1111 1001
						break;
					case ZLibCompressionLevel.Z_NO_COMPRESSION:
						this.compression_method = 0;
						break;
				}
			}
		}

		public void ReadLocalFileHeader(Stream stream)
		{
			// Reads the fixed fields in ZIP order after the signature, each from a 2-byte or
			// 4-byte buffer that is reused for every field.
			byte[] local_file_header = new byte[2];
			byte[] local_file_fixed_header = new byte[4];
			
			stream.Read(local_file_header, 0, 2);
			version_needed_to_extract = BitConverter.ToUInt16(local_file_header,0);
			stream.Read(local_file_header, 0, 2);
			general_purpose_bit_flag = BitConverter.ToUInt16(local_file_header,0);
			stream.Read(local_file_header, 0, 2);
			compression_method = BitConverter.ToUInt16(local_file_header,0);
			// Goes through the property, so flag bit 0 is also set; ReadCentralFileHeader sets
			// only the field.
			if (compression_method == 99)
				IsEncrypted = true;
			stream.Read(local_file_header, 0, 2);
			last_mod_file_time = BitConverter.ToUInt16(local_file_header,0);
			stream.Read(local_file_header, 0, 2);
			last_mod_file_date = BitConverter.ToUInt16(local_file_header,0);
			stream.Read(local_file_fixed_header, 0, 4);
			crc_32 = BitConverter.ToUInt32(local_file_fixed_header,0);
			stream.Read(local_file_fixed_header, 0, 4);
			compressedSize = BitConverter.ToUInt32(local_file_fixed_header,0);
			// 0xffffffff means the real size is in the Zip64 extra record, which
			// InterpreteExtraField reads further down and which overwrites this value.
			if (compressedSize == 0xffffffff)
				Zip64Format = true;
			stream.Read(local_file_fixed_header, 0, 4);
			uncompressedSize = BitConverter.ToUInt32(local_file_fixed_header,0);
			if (uncompressedSize == 0xffffffff)
				Zip64Format = true;

			stream.Read(local_file_header, 0, 2);
			file_name_length = BitConverter.ToUInt16(local_file_header,0);
			stream.Read(local_file_header, 0, 2);
			extra_field_length = BitConverter.ToUInt16(local_file_header,0);

			// The name is decoded only after the flag has been read, because DecodeFilename
			// chooses UTF-8 from bit 11.
			if (file_name_length > 0)
			{
				byte[] encoded = new byte[file_name_length];
				stream.Read(encoded, 0, file_name_length);
				file_name = DecodeFilename(encoded);
			}

			// When the length is 0, extra_field keeps the array it already held, which starts out
			// empty.
			if (extra_field_length > 0)
			{
				extra_field = new byte[extra_field_length];
				stream.Read(extra_field, 0, extra_field_length);
			}

			// Parsing has to follow the fixed fields: the Zip64 record replaces the size
			// placeholders, and the AES record replaces method 99 before the compression level is
			// derived from the method.
			InterpreteExtraField(extra_field);

			GetCompressionLevelFromGeneralPurposeBitFlag();
		}

		public int WriteLocalFileHeader(Stream stream)
		{
			// Returns the number of bytes written, measured from the stream position.
			long beginBlock = stream.Position;

			// The extra field is built first so that extra_field_length is current; it always
			// holds at least the 4-byte original-location record and the 36-byte NTFS time record,
			// so it is at least 40 bytes.
			GenerateExtraField(false);

			// Encoding the name sets or clears flag bit 11, so it has to happen before the flag is
			// written below.
			byte [] encodedName = EncodeFilename();
			file_name_length = (ushort) encodedName.Length;

			stream.Write(HeaderSignature.LocalFile, 0, 4);
			stream.Write(BitConverter.GetBytes(version_needed_to_extract),0,2);
			stream.Write(BitConverter.GetBytes(general_purpose_bit_flag),0,2);
			stream.Write(BitConverter.GetBytes(IsEncrypted ? (ushort) 99 : compression_method),0,2);
			stream.Write(BitConverter.GetBytes(last_mod_file_time),0,2);
			stream.Write(BitConverter.GetBytes(last_mod_file_date),0,2);
			// With a data descriptor, the CRC is written as zero here and the real value follows
			// in the descriptor.
			stream.Write(BitConverter.GetBytes(hasDataDescriptor ? 0 : crc_32),0,4);
			if (this.Zip64Format)
			{
				// Both sizes become placeholders, and the Zip64 record in the extra field carries
				// the 64-bit values.
				stream.Write(BitConverter.GetBytes((UInt32) 0xffffffff),0,4);
				stream.Write(BitConverter.GetBytes((UInt32) 0xffffffff),0,4);
			}
			else
			{
				stream.Write(BitConverter.GetBytes((UInt32)CompressedSize),0,4);
				stream.Write(BitConverter.GetBytes((UInt32)UncompressedSize),0,4);
			}
			stream.Write(BitConverter.GetBytes(file_name_length),0,2);
			stream.Write(BitConverter.GetBytes(extra_field_length),0,2);
			if (file_name_length > 0)
				stream.Write(encodedName, 0, encodedName.Length);
			if (extra_field.Length > 0)
				stream.Write(extra_field, 0, extra_field.Length);

			return (int) (stream.Position - beginBlock);
		}

		/// <summary>
		/// Same layout as the local header plus version made by, comment length, disk, internal and
		/// external attributes and the local header offset.
		/// </summary>
		public void ReadCentralFileHeader(Stream stream)
		{
			byte[] buffer = new byte [2];
			byte[] local_file_fixed_header = new byte[4];

			stream.Read(buffer, 0, 2);
			version_made_by = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			version_needed_to_extract = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			general_purpose_bit_flag = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			compression_method = BitConverter.ToUInt16(buffer,0);
			// Sets the field only, so the flag bits read from the stream stay as they are.
			if (compression_method == 99)
				isEncrypted = true;
			stream.Read(buffer, 0, 2);
			last_mod_file_time = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			last_mod_file_date = BitConverter.ToUInt16(buffer,0);
			stream.Read(local_file_fixed_header, 0, 4);
			crc_32 = BitConverter.ToUInt32(local_file_fixed_header,0);
			stream.Read(local_file_fixed_header, 0, 4);
			compressedSize = BitConverter.ToUInt32(local_file_fixed_header,0);
			if (compressedSize == 0xffffffff)
				Zip64Format = true;
			stream.Read(local_file_fixed_header, 0, 4);
			uncompressedSize = BitConverter.ToUInt32(local_file_fixed_header,0);
			if (uncompressedSize == 0xffffffff)
				Zip64Format = true;

			stream.Read(buffer, 0, 2);
			file_name_length = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			extra_field_length = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			file_comment_length = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			disk_number_start = BitConverter.ToUInt16(buffer,0);
			stream.Read(buffer, 0, 2);
			internal_file_attributes = BitConverter.ToUInt16(buffer,0);
			stream.Read(local_file_fixed_header, 0, 4);
			external_file_attributes = BitConverter.ToUInt32(local_file_fixed_header,0);
			stream.Read(local_file_fixed_header, 0, 4);
			// Assigned through the property, so an offset at or above uint.MaxValue already
			// switches on Zip64.
			OffsetLocalFileHeader = BitConverter.ToUInt32(local_file_fixed_header,0);
			if (OffsetLocalFileHeader == 0xffffffff)
				Zip64Format = true;

			if (file_name_length > 0)
			{
				byte[] encoded = new byte[file_name_length];
				stream.Read(encoded, 0, file_name_length);
				file_name = DecodeFilename(encoded);

			}

			if (extra_field_length > 0)
			{
				extra_field = new byte[extra_field_length];
				stream.Read(extra_field, 0, extra_field_length);
			}

			if (file_comment_length > 0)
			{
				byte[] rawFilecomment = new byte[file_comment_length];
				stream.Read(rawFilecomment, 0, file_comment_length);
				// Decoded with the default encoding whatever the state of bit 11 or TextEncoding;
				// the writer uses TextEncoding, and both start out as the same encoding.
				file_comment = defaultEncoding.GetString(rawFilecomment);
			}	

			// Runs after the external attributes are read, because the 0x000a record builds
			// FileInfo from those attribute bits.
			InterpreteExtraField(extra_field);

			GetCompressionLevelFromGeneralPurposeBitFlag();
		}

		public int WriteCentralFileHeader(Stream stream)
		{
			byte [] encodedName = EncodeFilename();
			file_name_length = (ushort) encodedName.Length;

			byte[] encodedComment = TextEncoding.GetBytes(file_comment); 
			file_comment_length = (ushort) encodedComment.Length;

			long beginBlock = stream.Position;

			// The central form of the Zip64 record adds the offset and the disk number, and the
			// NTFS stream data is left out.
			GenerateExtraField(true);			

			stream.Write(HeaderSignature.CentralFile, 0, 4);
			stream.Write(BitConverter.GetBytes(version_made_by),0,2);
			stream.Write(BitConverter.GetBytes(version_needed_to_extract),0,2);
			stream.Write(BitConverter.GetBytes(general_purpose_bit_flag),0,2);
			stream.Write(BitConverter.GetBytes(IsEncrypted ? (ushort) 99 : compression_method),0,2);
			stream.Write(BitConverter.GetBytes(last_mod_file_time),0,2);
			stream.Write(BitConverter.GetBytes(last_mod_file_date),0,2);
			// Unlike the local header, the central header always carries the real CRC.
			stream.Write(BitConverter.GetBytes(crc_32),0,4);
			if (this.Zip64Format)
			{
				stream.Write(BitConverter.GetBytes((UInt32) 0xffffffff),0,4);
				stream.Write(BitConverter.GetBytes((UInt32) 0xffffffff),0,4);
			}
			else
			{
				stream.Write(BitConverter.GetBytes((UInt32)CompressedSize),0,4);
				stream.Write(BitConverter.GetBytes((UInt32)UncompressedSize),0,4);
			}
			stream.Write(BitConverter.GetBytes(file_name_length),0,2);
			stream.Write(BitConverter.GetBytes(extra_field_length),0,2);
			stream.Write(BitConverter.GetBytes(file_comment_length),0,2);
			// In Zip64 mode, the disk number and the offset are placeholders, and their real
			// values are in the 28-byte Zip64 record.
			if (Zip64Format)
				stream.Write(BitConverter.GetBytes((UInt16) 0xffff),0,2);
			else
				stream.Write(BitConverter.GetBytes(disk_number_start),0,2);
			stream.Write(BitConverter.GetBytes(internal_file_attributes),0,2);
			stream.Write(BitConverter.GetBytes(external_file_attributes),0,4);
			if (Zip64Format)
				stream.Write(BitConverter.GetBytes((UInt32) 0xffffffff),0,4);
			else
				stream.Write(BitConverter.GetBytes((UInt32)OffsetLocalFileHeader),0,4);
			if (file_name_length > 0)
				stream.Write(encodedName, 0, encodedName.Length);
			if (extra_field.Length > 0)
				stream.Write(extra_field, 0, extra_field.Length);
			if (file_comment_length > 0)
				stream.Write(encodedComment, 0, encodedComment.Length);

			return (int) (stream.Position - beginBlock);
		}

		public int WriteZip64ExtraField(System.IO.Stream stream, bool fromCentralFileHeader)
		{
			// Writes the Zip64 record: ID 0x0001, then its size, 16 in the local form (two 8-byte
			// sizes) or 28 in the central form (plus an 8-byte offset and a 4-byte disk number),
			// so 20 or 32 bytes in total.
			long beginBlock = stream.Position;

			// Extra field header ID
			stream.WriteByte(0x01);
			stream.WriteByte(0x00);
			// Length of extra field
			stream.Write(BitConverter.GetBytes(fromCentralFileHeader ? 28 : 16),0,2);
			// Original file size
			stream.Write(BitConverter.GetBytes(UncompressedSize),0,8);
			// Compressed file size
			stream.Write(BitConverter.GetBytes(CompressedSize),0,8);

			if (fromCentralFileHeader)
			{
				// This is used only if on ZIP from CDH extra field
				stream.Write(BitConverter.GetBytes(OffsetLocalFileHeader),0,8);
				// Number of disk where this file starts
				stream.Write(BitConverter.GetBytes(zip64_number_of_disk_on_which_this_file_starts),0,4);
			}

			return (int) (stream.Position - beginBlock);
		}

		public void ReadDataDescriptor(System.IO.Stream Stream)
		{
			byte[] data  = new byte[4];
			byte[] data8 = new byte[8];

			// No signature is read. Zip64Format must already reflect the header, because it
			// selects the 20-byte layout (4+8+8) or the 12-byte layout (4+4+4); the fields are
			// assigned directly, so Zip64 is not re-evaluated here.
			Stream.Read(data, 0, 4);
			crc_32 = BitConverter.ToUInt32(data,0);
			if (Zip64Format)
			{
				Stream.Read(data8, 0, 8);
				compressedSize = BitConverter.ToUInt64(data8,0);
				Stream.Read(data8, 0, 8);
				uncompressedSize = BitConverter.ToUInt64(data8,0);
			}
			else
			{
				Stream.Read(data, 0, 4);
				compressedSize = BitConverter.ToUInt32(data,0);
				Stream.Read(data, 0, 4);
				uncompressedSize = BitConverter.ToUInt32(data,0);
			}
		}

		public int WriteDataDescriptor(System.IO.Stream stream)
		{
			// Mirrors ReadDataDescriptor without a signature and returns 20 or 12.
			long beginBlock = stream.Position;

			if (Zip64Format)
			{
				stream.Write(BitConverter.GetBytes(crc_32),0,4);
				stream.Write(BitConverter.GetBytes(CompressedSize),0,8);
				stream.Write(BitConverter.GetBytes(UncompressedSize),0,8);
			}
			else
			{
				stream.Write(BitConverter.GetBytes(crc_32),0,4);
				stream.Write(BitConverter.GetBytes((UInt32)CompressedSize),0,4);
				stream.Write(BitConverter.GetBytes((UInt32)UncompressedSize),0,4);
			}
			
			return (int) (stream.Position - beginBlock);
		}

		public byte[] GetCentralFileHeader()
		{
			// Serializes into memory, but it still rebuilds extra_field and may change flag bit 11
			// as side effects.
			Stream OutData = new MemoryStream();
			WriteCentralFileHeader(OutData);
			return ((MemoryStream)OutData).ToArray();
		}

		public byte[] GetLocalFileHeader()
		{
			Stream OutData = new MemoryStream();
			WriteLocalFileHeader(OutData);
			return ((MemoryStream)OutData).ToArray();
		}

		public byte[] GetZip64ExtraField(bool fromCentralFileHeader)
		{
			Stream OutData = new MemoryStream();
			WriteZip64ExtraField(OutData, fromCentralFileHeader);
			return ((MemoryStream)OutData).ToArray();
		}

		public byte[] GetEncodedFilename()
		{
			Stream OutData = new MemoryStream();
			// Builds a record with ID 21838 and the byte count, followed by the name encoded with
			// TextEncoding and not with the bit-11 choice that EncodeFilename makes;
			// GenerateExtraField does not include this record.
			OutData.Write(BitConverter.GetBytes((ushort)21838), 0, 2);
			byte[] filename = this.TextEncoding.GetBytes(file_name);
			OutData.Write(BitConverter.GetBytes((ushort)(filename.Length)), 0, 2);
			OutData.Write(filename, 0, filename.Length);
			return ((MemoryStream)OutData).ToArray();
		}

		public void InterpreteExtraField(byte[] extraField)
		{
			int extraFieldLength = extraField.Length;
			int index = 0;
			
			// Walks the 4-byte ID and size headers. Any trailing 1 to 3 bytes are ignored. For
			// example, 01 00 10 00 followed by 16 bytes gives ID 1, size 16 and recordEnd 20.
			while (index + 4 <= extraFieldLength)
			{
				UInt16 header = BitConverter.ToUInt16(extraField, index);
				index += 2;
				UInt16 dataSize = BitConverter.ToUInt16(extraField, index);
				index += 2;

				int recordEnd = index + dataSize;
				// A record that claims more bytes than remain aborts the whole parse with
				// InvalidDataException.
				if (recordEnd > extraFieldLength)
					throw new InvalidDataException("Extra field record exceeds the extra field length.");

				switch (header)
				{
					// WinZIP Aes extra header to determine level of compression
					case 0x9901:
						// AES record: 2 bytes of vendor version, 2 bytes of vendor ID and 1
						// strength byte (5 bytes), then the actual compression method, which
						// replaces 99.
						if (dataSize < 7)
							break;
						index += 5;
						compression_method = BitConverter.ToUInt16(extraField, index);
						index += 2;
						break;

					// Zip64 extra field
					case (UInt16) 0x01:
						// Fields are read by position: 16 bytes give both sizes, 24 add the offset
						// and 28 add the disk number. The offset is written to the field, so the
						// setter's Zip64 check does not run.
						if (dataSize < 16)
							break;
						uncompressedSize = BitConverter.ToUInt64(extraField, index);
						index += 8;
						compressedSize = BitConverter.ToUInt64(extraField, index);
						index += 8;

						// This is what defines the CFH Zip64 extra field version
						if (dataSize > 16)
						{
							if (dataSize >= 24)
							{
								offsetLocalFileHeader = BitConverter.ToUInt64(extraField, index);
								index += 8;
							}

							if (dataSize >= 28)
							{
								zip64_number_of_disk_on_which_this_file_starts = BitConverter.ToUInt32(extraField, index);
								index += 4;
							}
						}
						break;

					// NTFS non data streams
					case (UInt16) 0x0C38:
						// Only the payload is kept; the ID and size prefix are not copied.
						NTFSNonData = new byte[dataSize];
						System.Array.Copy(extraField, index, NTFSNonData, 0, dataSize);
						index += dataSize;
						break;

						// Xceed extra field to store the original file location
					case 20288:
						// The payload is UTF-16 little-endian, matching the original-location
						// record built by the writer below.
						byte[] originalLocationBytes = new byte[dataSize];
						System.Array.Copy(extraField, index, originalLocationBytes, 0, dataSize);
						this.originalPath = WelmeVio.Traverser.Path.FromString(System.Text.Encoding.Unicode.GetString(originalLocationBytes));
						index += dataSize;
						break;

					// Standard NTFS based extra field to store file attributes
					case (UInt16) 0x000a: 
						// Layout: 4 reserved bytes, a 2-byte tag and a 2-byte size (8 bytes), then
						// three 8-byte FILETIMEs, which is why at least 32 bytes are needed. The
						// access time is read and discarded.
						if (dataSize < 32)
							break;
						// Reserved 4 bytes, attribute tag and attribute size
						index += 8;

						// The 24 byte NTFS attribute record
						// Three FILETIME items with one attribute tag

						// ModificationTime
						long modificationFileTime = BitConverter.ToInt64(extraField, index);
						index += 8;
						// LastAccessTime
						BitConverter.ToInt64(extraField, index);
						index += 8;
						// CreationTime
						long creationFileTime = BitConverter.ToInt64(extraField, index);
						index += 8;

						// The NTFS attributes are not preserved - an attempt is made to get and transpose
						// this into the zip file
						FileAttributes fileAttributes = 0;
						
						// Only the hidden, read-only and system bits are carried over, and they
						// come from whatever external_file_attributes holds, which the local
						// header reader never sets.
						if ((external_file_attributes & 0x02) > 0)
							fileAttributes |= FileAttributes.Hidden;
						if ((external_file_attributes & 0x01) > 0)
							fileAttributes |= FileAttributes.ReadOnly;
						if ((external_file_attributes & 0x04) > 0)
							fileAttributes |= FileAttributes.System;
						
						// Assigned through the property, so UpdateExternalAttributes ORs these
						// same bits back into external_file_attributes.
						FileInfo	= new WelmeVio.Traverser.FileInfo(
							this.UncompressedSize,
							DateTime.FromFileTimeUtc(modificationFileTime),
							DateTime.FromFileTimeUtc(creationFileTime),
							fileAttributes, 
							WelmeVio.Traverser.FileAttributesEx.NTFS2KOnly);
						break;

						// Long NTFS streams
					case 52651:
						// Reference to streams stored outside the extra field: an 8-byte offset,
						// then an 8-byte length.
						if (dataSize < 16)
							break;
						longNTFSOffset = BitConverter.ToInt64(extraField, index);
						index += 8;
						longNTFSLength = BitConverter.ToInt64(extraField, index);
						index += 8;
						hasLongNTFSStream = true;
						break;
					case 34868:
						// File identity: a 4-byte volume serial number followed by an 8-byte file
						// index, which is 12 bytes.
						if (dataSize < 12)
							break;
						uint volumeSerialNumber = BitConverter.ToUInt32(extraField, index);
						index += 4;
						ulong fileIndex = BitConverter.ToUInt64(extraField, index);
						index += 8;                                         
						uniqueFileID = new UniqueFileID(volumeSerialNumber, fileIndex);
						index += 8;
						hasHardLinkExtraField = true;
						break;
					default:
						index += dataSize;
						break;
				}

				// Jumping to recordEnd makes the next record's position independent of how far
				// each case moved index.
				index = recordEnd;
			}
		}

		public void GenerateExtraField(bool fromCentralFileHeader)
		{
			// Records are appended in a fixed order: Zip64, AES, original location, NTFS times,
			// hard link, then stream data in the local form only. OriginalPath and FileInfo must
			// be non-null.
			MemoryStream output      = new MemoryStream(64 * 1024);
			
			if (Zip64Format)
			{
				// Assemble Zip64 ExtraField
				byte[] zip64info = GetZip64ExtraField(fromCentralFileHeader);
				output.Write(zip64info,0, zip64info.Length);
			}

			if (this.IsEncrypted)
			{
				byte[] encryptInfo = GetAESExtraData();
				output.Write(encryptInfo,0, encryptInfo.Length);
			}

			byte[] xceed = GetXceedProginalLocationExtraField();
			if (xceed.Length > 0)
				output.Write(xceed,0,xceed.Length);

			byte[] ntfs = GetStandardNTFSExtraField();
			output.Write(ntfs,0, ntfs.Length);

			if (HasHardLinks)
			{
				byte[] hardLinkInfo = this.GetHardLinkInfoExtraField();
				output.Write(hardLinkInfo, 0, hardLinkInfo.Length);
			}

			// If the NTFS data fits into the normal extra field - do it,
			// otherwise reference the long NTFS streams store
			if (HasNTFSStreams && !fromCentralFileHeader)
			{
				// The extra field length is a ushort, so the 4-byte header plus the payload must
				// fit below 65536 along with the records already written. For example, with 60
				// bytes already written, a 65,472-byte payload gives 65,536 and takes the 20-byte
				// reference record instead.
				if ( ntfsNonData.Length + output.Position + 4 < 65536)
				{
					byte[] ntfsData = GetNTFSNonDataExtraField(ntfsNonData);
					output.Write(ntfsData, 0, ntfsData.Length);
				}
				else
				{
					byte[] ntfsData = GetLongNTFSStreamsExtraField();

					try
					{
						output.Write(ntfsData, 0, ntfsData.Length);
					}
					catch
					{
						if (NTFSStreamsTooLong != null)
							this.NTFSStreamsTooLong(this.OriginalPath.LogicalPath.ToString());
					}

					// Set even when the write above threw, and never cleared again.
					this.isNTFSStreamTooLong = true;
				}
			}
			
			if (output.Length > 0)
			{
				// The array is replaced only when output is non-empty; otherwise the length
				// becomes 0 while extra_field keeps its previous bytes.
				extra_field = output.ToArray();
				extra_field_length = (ushort) extra_field.Length;
			}
			else
				extra_field_length = 0;

			output.Close();
		}        
		
		#region Assemble extra fields

		/// <summary>
		/// Recreate the Winzip AES extra field
		/// </summary>
		internal byte[] GetAESExtraData()
		{
			// Builds an 11-byte record: ID 0x9901 (bytes 01 99), size 7, vendor version 1, vendor
			// ID "AE", strength byte 3, then the real compression method.
			Stream encryptInfo = new MemoryStream();
			byte[] header = {0x01, 0x99};
			byte[] vendor = {(byte) 'A', (byte) 'E'};

			encryptInfo.Write(header, 0, 2);
			encryptInfo.Write(BitConverter.GetBytes(7),0,2);
			// Vendor version
			encryptInfo.Write(BitConverter.GetBytes(1),0,2);
			encryptInfo.Write(vendor,0,2);
			encryptInfo.Write(BitConverter.GetBytes(3),0,1);

			// Store the compression method
			encryptInfo.Write(BitConverter.GetBytes(compression_method),0,2);
			encryptInfo.Seek(0, SeekOrigin.Begin);

			return ((MemoryStream)encryptInfo).ToArray();
		}

		internal byte[] GetNTFSNonDataExtraField(byte[] nonDataNTFS)
		{
			byte[] header = { 0x38, 0x0C };
			// Prefixes the payload with ID 0x0C38 and its ushort length; the fit check in
			// GenerateExtraField keeps that length in range.
			byte[] result = new byte[4 + nonDataNTFS.Length];
			header.CopyTo(result, 0);
			BitConverter.GetBytes((ushort) nonDataNTFS.Length).CopyTo(result, 2);
			nonDataNTFS.CopyTo(result, 4);
			return result;
		}

		internal byte[] GetStandardNTFSExtraField()
		{
			// NTFS Header ID 
			byte[] header		= {0x0a,0x00};
			// A 36-byte record: ID, size 32, 4 reserved bytes, tag 1 with size 24, then FILETIMEs
			// at offsets 12, 20 and 28.
			int	   size			= 36;
			byte[] standardNTFS = new byte[size];

			header.CopyTo(standardNTFS, 0);

			// Size of data
			BitConverter.GetBytes((ushort) (size-4)).CopyTo(standardNTFS, 2);

			// Reserved block
			BitConverter.GetBytes((ushort) 0x00).CopyTo(standardNTFS, 4);
			BitConverter.GetBytes((ushort) 0x00).CopyTo(standardNTFS, 6);

			// NTFS Attribute Tag 1
			BitConverter.GetBytes((ushort) 0x01).CopyTo(standardNTFS, 8);

			// NTFS Attribute Tag 1 - Size attribute data
			BitConverter.GetBytes((ushort) 0x18).CopyTo(standardNTFS, 10);

			try
			{
				// ToFileTimeUtc throws ArgumentOutOfRangeException for dates before 1601, and the
				// current time is used in that case. A null fileInfo is not caught.
				BitConverter.GetBytes(fileInfo.ModificationTime.ToFileTimeUtc()).CopyTo(standardNTFS, 12);
			}
			catch (ArgumentOutOfRangeException)
			{
				// This will happen if the dates are out of range
				BitConverter.GetBytes(DateTimeEx.Now.ToFileTimeUtc()).CopyTo(standardNTFS, 12);
			}

			try
			{
				// The second slot, which the reader skips as the access time, is filled from the
				// modification time.
				BitConverter.GetBytes(fileInfo.ModificationTime.ToFileTimeUtc()).CopyTo(standardNTFS, 20);
			}
			catch (ArgumentOutOfRangeException)
			{
				// This will happen if the dates are out of range
				BitConverter.GetBytes(DateTimeEx.Now.ToFileTimeUtc()).CopyTo(standardNTFS, 20);
			}

			try
			{
				BitConverter.GetBytes(fileInfo.CreationTime.ToFileTimeUtc()).CopyTo(standardNTFS, 28);
			}
			catch (ArgumentOutOfRangeException)
			{
				// This will happen if the dates are out of range
				BitConverter.GetBytes(DateTimeEx.Now.ToFileTimeUtc()).CopyTo(standardNTFS, 28);
			}

			return standardNTFS;
		}

		internal byte[] GetXceedProginalLocationExtraField()
		{
			// The ID bytes 40 4F read as 20288, the value that InterpreteExtraField matches; the
			// full path is written as UTF-16.
			byte[] xceedHeader				= {0x40,0x4f}; // Xceed ID
			byte[] loc						= System.Text.Encoding.Unicode.GetBytes(this.OriginalPath.FullPath.ToString());
			byte[] xceedOriginalLocation	= new byte[loc.Length + 4];

			xceedHeader.CopyTo(xceedOriginalLocation, 0);

			BitConverter.GetBytes((UInt16)(loc.Length)).CopyTo(xceedOriginalLocation, 2);

			loc.CopyTo(xceedOriginalLocation, 4);

			return xceedOriginalLocation;
		}

		internal byte[] GetLongNTFSStreamsExtraField()
		{
			// 20 bytes
			byte[] longNTFSStreamsHeader = Utilities.ConvertIntToByteArray(52651); 
			// A 20-byte record: header, size 16, the offset of the store at byte 4 and the stream
			// length at byte 12, in the same order the 52651 case reads them.
			int	   size					 = 20;
			byte[] ntfsStreamExtraField  = new byte[size];

			longNTFSStreamsHeader.CopyTo(ntfsStreamExtraField, 0);

			// Size of data
			BitConverter.GetBytes((UInt16) (size - 4)).CopyTo(ntfsStreamExtraField, 2);
			BitConverter.GetBytes(this.OffsetLongNTFSStreamsStore).CopyTo(ntfsStreamExtraField, 4);
			BitConverter.GetBytes((long) ntfsNonData.Length).CopyTo(ntfsStreamExtraField, 12);

			return ntfsStreamExtraField;
		}

		internal byte[] GetHardLinkInfoExtraField()
		{
			// 24 bytes
			byte[] longNTFSStreamsHeader = Utilities.ConvertIntToByteArray(34868); 
			// A 24-byte record with size 20: volume serial at byte 4 and file index at byte 8,
			// with bytes 16 to 23 left zero; the reader needs only the first 12 data bytes.
			int	   size					 = 24;
			byte[] tmpEntry				 = new byte[size];

			longNTFSStreamsHeader.CopyTo(tmpEntry, 0);

			// Size of data
			BitConverter.GetBytes((UInt16) (size - 4)).CopyTo(tmpEntry, 2);

			uint volumeSerialNumber = uint.MaxValue;
			ulong fileIndex = ulong.MaxValue;
			// The last entry wins; with an empty list both values stay at their MaxValue defaults.
			// HardLinkInfo must be non-null, which HasHardLinks ensures before GenerateExtraField
			// calls this.
			foreach (WelmeVio.Traverser.ExtendedFileInfo fileInfo in this.HardLinkInfo.ExtendedFileInfo)
			{
				volumeSerialNumber = fileInfo.VolumeSerialNumber;
				fileIndex = fileInfo.FileIndex;
			}

			BitConverter.GetBytes(volumeSerialNumber).CopyTo(tmpEntry, 4);
			BitConverter.GetBytes(fileIndex).CopyTo(tmpEntry, 8);

			return tmpEntry;
		}

		#endregion

		internal void UpdateExternalAttributes()
		{
//			FILE_ATTRIBUTE_ARCHIVE is 32 (0x20) indicating an archive file or
//			FILE_ATTRIBUTE_READONLY is 1 (0x01) indicating a read-only file or
//			FILE_ATTRIBUTE_HIDDEN is 2 (0x02) indicating a hidden file or
//			FILE_ATTRIBUTE_SYSTEM is 4 (0x04) indicating a system file or
//			FILE_ATTRIBUTE_DIRECTORY is 16 (0x10) indicating a directory or
//			FILE_ATTRIBUTE_TEMPORARY is 256 (0x100) indicating a temporary file or
//			FILE_ATTRIBUTE_NOT_CONTENT_INDEXED is 8192 (0x2000) indicating a file or directory that should not be indexed by the content indexing service.

			if (((fileInfo.FileAttributes & FileAttributes.Archive) != 0))
				external_file_attributes |= 0x20;
			if ((fileInfo.FileAttributes & FileAttributes.Hidden) != 0)
				external_file_attributes |= 0x02;
			if ((fileInfo.FileAttributes & FileAttributes.ReadOnly) != 0)
				external_file_attributes |= 0x01;
			if ((fileInfo.FileAttributes & FileAttributes.System) != 0)
				external_file_attributes |= 0x04;
		}

		/// <summary>
		/// These three getters dereference fileInfo, so it must be set first.
		/// </summary>
		public bool IsReadOnly	{ get { return (fileInfo.FileAttributes & System.IO.FileAttributes.ReadOnly) != 0 ? true : false; } }
		public bool IsHiddenFile	{ get { return (fileInfo.FileAttributes & System.IO.FileAttributes.Hidden) != 0 ? true : false; } }
		public bool IsSystemFile	{ get { return (fileInfo.FileAttributes & System.IO.FileAttributes.System) != 0 ? true : false; } }

		internal ZLibCompressionLevel GetCompressionLevelFromGeneralPurposeBitFlag()
		{
			ushort flags = this.general_purpose_bit_flag;
			ZLibCompressionLevel compressionLevel = ZLibCompressionLevel.Z_BEST_SPEED;

			// Takes bits 1 and 2. For example, flag 0x0006 gives 3 (BEST_SPEED), 0x0002 gives 1
			// (BEST_COMPRESSION), and 0x0004 gives 2, which has no case and keeps the BEST_SPEED
			// default.
			flags = (byte) ((flags & 0x6) >> 1);

			switch (flags)
			{
				case 0:
					compressionLevel = ZLibCompressionLevel.Z_DEFAULT_COMPRESSION;
					break;
				case 1:
					compressionLevel = ZLibCompressionLevel.Z_BEST_COMPRESSION;
					break;
				case 3:
					compressionLevel = ZLibCompressionLevel.Z_BEST_SPEED;
					break;
			}

			// The stored method (0) overrides whatever the flag bits say.
			if (this.compression_method == 0x0)
				compressionLevel = ZLibCompressionLevel.Z_NO_COMPRESSION;

			// Writes the field and not the property, so the flag and the method are left as they
			// are.
			this.compressionLevel = compressionLevel;
			
			return compressionLevel;
		}


		internal void UpdateOffsetLongNTFSStreamsStore(long offset)
		{
			// Must be called before GenerateExtraField builds a local header that refers to the
			// long-stream store.
			this.OffsetLongNTFSStreamsStore = offset;
		}

		private string DecodeFilename(byte[] encoded)
		{
            if ((general_purpose_bit_flag & LanguageEncodingFlag) == 0)
            {
                return defaultEncoding.GetString(encoded);
            }
            else
            {
                return Encoding.UTF8.GetString(encoded);
            }
		}

        private byte[] EncodeFilename()
        {
            // Sets or clears bit 11 on every call, so the flag written after encoding always
            // matches the bytes chosen for the current name.
            if (NeedsUtf8Encoding(file_name))
            {
                general_purpose_bit_flag |= LanguageEncodingFlag;
                return Encoding.UTF8.GetBytes(file_name);
            }
            else
            {
                general_purpose_bit_flag &= unchecked((ushort)~LanguageEncodingFlag);
                return defaultEncoding.GetBytes(file_name);
            }
        }
        internal static bool NeedsUtf8Encoding(string text) {
			// Round-trips the text through the default encoding: any character it cannot represent
			// comes back changed, so the name needs UTF-8. A null file_name makes GetBytes throw.
			byte[] bytes = defaultEncoding.GetBytes(text);
			return defaultEncoding.GetString(bytes) != text;
		}
	}
}
