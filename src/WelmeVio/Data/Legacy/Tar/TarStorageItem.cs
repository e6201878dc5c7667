/*
 * Represents one tar entry header and converts it to and from a single fixed-size block.
 * ReadHeader parses the fields from a stream into the backing fields, checks the checksum,
 * rebuilds the full name from the prefix and name fields, and marks the item up to date. SkipData
 * then moves the stream past the entry's data blocks, so a sequential reader calls ReadHeader and
 * then SkipData for each entry. The FullName setter works out where the path will be split into
 * the prefix and name fields and rejects paths that cannot be split; WriteHeader uses that split
 * and writes the fields in the same order ReadHeader reads them, then goes back and fills in the
 * checksum.
 */
using System;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils;
using WelmeVio.Data.Legacy.Utils.Dates;
using WelmeVio.Data.Legacy.Utils.Storage;
using WelmeVio.Data.Legacy.Utils.Streams;
using StorageItemState = WelmeVio.Data.Utils.Storage.StorageItemState;

namespace WelmeVio.Data.Legacy.Tar
{
    /// <summary>
    /// Summary description for TarStorageItem.
    /// </summary>
    internal class TarStorageItem : StorageItem
    {
        // Offset of the header checksum
        private static readonly int HeaderChecksumOffset = 148;

        // Lengths of header fields
        private static readonly int NameLength = 100;
        /// <summary>
        /// The field widths are listed in header order. Together with NameLength they add up to 512
        /// bytes (100+8+8+8+12+12+8+1+100+8+32+32+8+8+155+12), which is the length WriteHeader
        /// builds. The widths in front of the checksum field add up to 148, which matches
        /// HeaderChecksumOffset.
        /// </summary>
        private static readonly int PermissionsLength = 8;
        private static readonly int UserIDLength = 8;
        private static readonly int GroupIDLength = 8;
        private static readonly int SizeLength = 12;
        private static readonly int LastModifiedDateTimeLength = 12;
        private static readonly int HeaderChecksumLength = 8;
        private static readonly int HeaderTypeLength = 1;
        private static readonly int LinkNameLength = 100;
        private static readonly int MagicFieldLength = 8;
        private static readonly int UserNameLength = 32;
        private static readonly int GroupNameLength = 32;
        private static readonly int DeviceMajorNumberLength = 8;
        private static readonly int DeviceMinorNumberLength = 8;
        private static readonly int PrefixLength = 155;
        private static readonly int HeaderFillingLength = 12;

        /// <summary>
        /// ReadHeader accepts either marker on a non-empty header, but it parses the prefix field
        /// only when the first marker is present. WriteHeader always writes the first marker.
        /// </summary>
        private static readonly string USTarMagic = "ustar\0" + "00";
        private static readonly string GNUTarMagic = "ustar" + "  \0";

        private bool m_checksumValid;
        private string m_name = string.Empty;
        /// <summary>
        /// A new item starts with the first marker so that it matches what WriteHeader will emit.
        /// </summary>
        private string m_magicField = USTarMagic;
        private string m_prefix = string.Empty;

        //==========================================================================
        // Constructors
        //==========================================================================
        public TarStorageItem(TarStorage storage, string fullName) : base(storage)
        {
            if (fullName == null)  throw new ArgumentNullException("fullName");
            if (fullName.Length == 0) throw new ArgumentException("The full name cannot be empty.", "fullName");

            this.FullName = fullName;

            // A trailing directory separator is the only thing that makes a new entry a directory
            // here; for any other name the type stays File until a caller changes it.
            this.HeaderType = fullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ?
                HeaderType.Directory :
                HeaderType.File;
        }

        /// <summary>
        /// This constructor does not pass a storage to the base class; the handler uses it to
        /// create items from a name alone.
        /// </summary>
        public TarStorageItem(string fullName)
        {
            if (fullName == null) throw new ArgumentNullException("fullName");
            if (fullName.Length == 0) throw new ArgumentException("The full name cannot be empty.", "fullName");

            this.FullName = fullName;

            this.HeaderType = fullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ?
                HeaderType.Directory :
                HeaderType.File;
        }

        public TarStorageItem()
        {
        }


        //==========================================================================
        // Public properties
        //==========================================================================
        public override long CurrentHeaderSize
        {
            // A header always takes exactly one block, whatever the entry's type or size.
            get { return TarStorageHandler.BlockSize; }
        }

        public int DataBlockCount
        {
            get
            {
                // Header-only types such as directories and links have no data blocks after the
                // header. SkipData depends on this to move nothing past them.
                if (this.IsHeaderWithoutData)
                    return 0;
                // Integer ceiling of Size divided by the block size. If the block size is 512, a
                // Size of 513 gives (513+511)/512 = 2 blocks, and a Size of 0 gives 0.
                return (int)((Size + (TarStorageHandler.BlockSize - 1)) / TarStorageHandler.BlockSize);
            }
        }

        public int DeviceMajorNumber
        {
            get { return m_deviceMajorNumber; }
            set
            {
                // 0x1FFFFF is octal 7777777, the largest value that fits in the seven digits
                // FormatOctal leaves in an 8-byte field before its trailing NUL. The same limit
                // applies to the IDs and the minor number.
                if (value < 0 || value > 0x1FFFFF)
                    throw new ArgumentOutOfRangeException("DeviceMajorNumber", value,
                        "The value must be between 0 and 2,097,151.");

                m_deviceMajorNumber = value;
            }
        }
        private int m_deviceMajorNumber;

        public int DeviceMinorNumber
        {
            get { return m_deviceMinorNumber; }
            set
            {
                if (value < 0 || value > 0x1FFFFF)
                    throw new ArgumentOutOfRangeException("DeviceMinorNumber", value,
                        "The value must be between 0 and 2,097,151.");

                m_deviceMinorNumber = value;
            }
        }
        private int m_deviceMinorNumber;

        /// <summary>
        /// For data entries, WriteHeader writes this value into the size field, not Size.
        /// ReadHeader sets it equal to Size, and the handler brings it back in line after a write,
        /// which marks the header for rewriting.
        /// </summary>
        public long ExpectedSize
        {
            get { return m_expectedSize; }
            set { m_expectedSize = value; }
        }
        private long m_expectedSize;

        public override string FullName
        {
            get { return m_fullName; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("FullName");

                if (value.Length == 0)
                    throw new ArgumentException("The full name cannot be empty.", "value");

                // Get the full name to use to write filename & prefix
                int fullNameSplitIndex = GetFullNameSplitIndex(value);
                // A result of -1 means no separator lets the path fit into the 155-character
                // prefix and the 100-character name. The setter throws before it changes either
                // field, so the previous name and split stay in place.
                if (fullNameSplitIndex == -1)
                    throw new ArgumentException("The full name could not be stored.");
                // This index points into the full name, leading separator included. WriteHeader
                // subtracts one from it because UnfixFilename removes that separator.
                m_fullNameSplitIndex = fullNameSplitIndex;
                m_fullName = value;
            }
        }
        private string m_fullName = string.Empty;
        private int m_fullNameSplitIndex = -1;

        public int GroupID
        {
            get { return m_groupID; }
            set
            {
                if (value < 0 || value > 0x1FFFFF)
                    throw new ArgumentOutOfRangeException("GroupID", value,
                        "The value must be between 0 and 2,097,151.");

                m_groupID = value;
            }
        }
        private int m_groupID;

        public string GroupName
        {
            get { return m_groupName; }
            set
            {
                if (value == null) value = string.Empty;
                // The length is limited to one less than the 32-byte field, so the padded field
                // always ends with at least one NUL.
                if (value.Length > GroupNameLength - 1)
                    throw new ArgumentOutOfRangeException("GroupName",
                        string.Format("The field length cannot exceed {0} characters.", GroupNameLength - 1));

                m_groupName = value;
            }
        }
        private string m_groupName = string.Empty;

        public int HeaderChecksum
        {
            get { return m_headerChecksum; }
            set { m_headerChecksum = value; }
        }
        private int m_headerChecksum;

        public HeaderType HeaderType
        {
            get { return m_headerType; }
            set { m_headerType = value; }
        }
        private HeaderType m_headerType = HeaderType.File;

        public bool IsEmpty
        {
            get { return m_emptyHeader; }
        }
        private bool m_emptyHeader;

        public bool IsFolder
        {
            get { return this.HeaderType == HeaderType.Directory; }
        }

        public bool IsHeaderWithoutData
        {
            get
            {
                switch (this.HeaderType)
                {
                case HeaderType.LinkFile:
                case HeaderType.SymbolicLink:
                case HeaderType.CharacterSpecialDevice:
                case HeaderType.BlockSpecialDevice:
                case HeaderType.Directory:
                case HeaderType.FIFOSpecialFile:
                    return true;
                }

                return false;
            }
        }

        public DateTime LastModifiedDateTime
        {
            get { return m_modifyTime; }
            set { m_modifyTime = value; }
        }
        private DateTime m_modifyTime = DateTime.MinValue;

        public string LinkName
        {
            get { return m_linkName; }
            set
            {
                if (value == null) value = string.Empty;
                // Unlike the user and group names, the link name may fill all 100 bytes, in which
                // case it is written without a NUL.
                if (value.Length > LinkNameLength)
                    throw new ArgumentOutOfRangeException("LinkName",
                        string.Format("The field length cannot exceed {0} characters.", LinkNameLength));

                m_linkName = value;
            }
        }
        private string m_linkName = string.Empty;

        public Permission Permissions
        {
            get { return m_permissions; }
            set { m_permissions = value; }
        }
        /// <summary>
        /// New entries default to read and write for the owner and read only for the group and
        /// others.
        /// </summary>
        private Permission m_permissions = Permission.ReadByOwner | Permission.WriteByOwner | Permission.ReadByGroup | Permission.ReadByOther;

        public long Size
        {
            get { return m_size; }
            set
            {
                // 0x1FFFFFFFF is eleven octal sevens, the most that fits in the 12-byte size field
                // after FormatOctal keeps one byte for the NUL.
                if (value < 0 || value > 0x1FFFFFFFFL)
                    throw new ArgumentOutOfRangeException("Size", value,
                        "The value must be between 0 and 8,589,934,591.");

                m_size = value;
            }
        }
        private long m_size;

        public int UserID
        {
            get { return m_userID; }
            set
            {
                if (value < 0 || value > 0x1FFFFF)
                    throw new ArgumentOutOfRangeException("UserID", value,
                        "The value must be between 0 and 2,097,151.");

                m_userID = value;
            }
        }
        private int m_userID;

        public string UserName
        {
            get { return m_userName; }
            set
            {
                if (value == null) value = string.Empty;
                if (value.Length > UserNameLength - 1)
                    throw new ArgumentOutOfRangeException("UserName",
                        string.Format("The field length cannot exceed {0} characters.", UserNameLength - 1));

                m_userName = value;
            }
        }
        private string m_userName = string.Empty;


        //==========================================================================
        // Public method
        //==========================================================================
        public override long ReadHeader(Stream source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            BinaryReader headerReader = new BinaryReader(source);
            // The read can return fewer bytes than asked for; the length check below tells end of
            // stream apart from a truncated header.
            byte[] headerBytes = headerReader.ReadBytes(TarStorageHandler.BlockSize);

            MemoryStream headerStream = new MemoryStream(headerBytes);
            headerStream.Seek(0, SeekOrigin.Begin);
            headerReader = new BinaryReader(headerStream);

            // Zero bytes means there are no more entries, and the caller sees 0 bytes consumed.
            // Any other short read is a corrupt archive.
            if (headerStream.Length == 0)
                return 0;
            else if (headerStream.Length != TarStorageHandler.BlockSize)
                throw new FileSystemIOException("Incomplete tar header. Premature end of stream reached.");

            // Local working set
            string name = string.Empty;
            string prefix = string.Empty;

            byte[] dataBuffer = headerReader.ReadBytes(NameLength);
            name = ParseHeaderString(dataBuffer);

            dataBuffer = headerReader.ReadBytes(PermissionsLength);
            // Numeric fields are octal text padded with NULs or spaces. An empty field becomes 0,
            // and a field that will not parse throws InvalidTarStructureException.
            m_permissions = (Permission)ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(UserIDLength);
            m_userID = ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(GroupIDLength);
            m_groupID = ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(SizeLength);
            m_size = ConvertOctalToLong(ParseHeaderOctal(dataBuffer));
            // Right after a read, the size on disk and the expected size are the same.
            m_expectedSize = m_size;

            dataBuffer = headerReader.ReadBytes(LastModifiedDateTimeLength);
            uint modifyTime = ConvertOctalToUInt(ParseHeaderOctal(dataBuffer));
            m_modifyTime = DateTime.MinValue;
            // A zero timestamp is kept as DateTime.MinValue, and WriteHeader turns MinValue back
            // into 0, so the timestamp survives a read followed by a write.
            if (modifyTime > 0)
                m_modifyTime = Dates.FromUnixDateTime(modifyTime);

            dataBuffer = headerReader.ReadBytes(HeaderChecksumLength);
            m_headerChecksum = ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(HeaderTypeLength);
            // A type byte of 0 is read as a regular file.
            if (dataBuffer[0] == 0)
                m_headerType = HeaderType.File;
            else
                m_headerType = (HeaderType)dataBuffer[0];

            dataBuffer = headerReader.ReadBytes(LinkNameLength);
            m_linkName = ParseHeaderString(dataBuffer);

            dataBuffer = headerReader.ReadBytes(MagicFieldLength);
            // The magic field is not trimmed, so it has to match one of the two 8-character
            // markers exactly, including its NULs and spaces.
            m_magicField = GetHeaderEncoding().GetString(dataBuffer);

            dataBuffer = headerReader.ReadBytes(UserNameLength);
            m_userName = ParseHeaderString(dataBuffer);

            dataBuffer = headerReader.ReadBytes(GroupNameLength);
            m_groupName = ParseHeaderString(dataBuffer);

            dataBuffer = headerReader.ReadBytes(DeviceMajorNumberLength);
            m_deviceMajorNumber = ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(DeviceMinorNumberLength);
            m_deviceMinorNumber = ConvertOctalToInt(ParseHeaderOctal(dataBuffer));

            dataBuffer = headerReader.ReadBytes(PrefixLength);
            // When the first marker is missing, the prefix bytes are ignored and the full name
            // comes only from the name field.
            if (m_magicField == USTarMagic)
                prefix = ParseHeaderString(dataBuffer);

            // Calculate the checksum covering the header
            int computedChecksum = this.ComputeChecksum(headerStream);
            // The checksum is computed over the whole block, with the stored checksum bytes
            // counted as spaces, so it can be compared with the value read from the checksum
            // field.
            m_checksumValid = computedChecksum == m_headerChecksum;

            string fullName = string.Empty;
            // A prefix "a/b" and a name "c.txt" are joined as "a/b" + separator + "c.txt", and
            // FixFilename then adds a leading separator. FixFilename uses IsFolder, so it has to
            // run after the type byte has been read; that way directory entries get their trailing
            // separator.
            if (prefix.Length > 0)
                fullName = FixFilename(prefix + Path.DirectorySeparatorChar + name);
            else
                fullName = FixFilename(name);

            // Make sure directories are treated as such!
            if (fullName.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                m_headerType == HeaderType.File)
                m_headerType = HeaderType.Directory;

            // Don't forget to set the all stuff for StorageItem
            this.FullName      = fullName;
            // A header with neither a name nor a prefix, such as a zero block at the end of an
            // archive, is marked empty and skips the type and format checks below. FixFilename
            // still gives it a full name of one separator, which the FullName setter accepts.
            m_emptyHeader      = name.Length == 0 && prefix.Length == 0;
            if (!m_emptyHeader)
            {
                // Any type byte that has no HeaderType member is rejected, but only for non-empty
                // headers.
                if (!Enum.IsDefined(typeof(HeaderType), m_headerType))
                    throw new FileSystemNotSupportedException(
                        "An unknown header type was encountered.", null);

                if (m_magicField != USTarMagic && m_magicField != GNUTarMagic)
                    throw new FileSystemNotSupportedException(
                        "An unknown tar format was encountered.", null);
            }

            headerStream.Close();
            State = StorageItemState.UpToDate;

            // The method reports one block consumed so that the caller can move its offset
            // forward.
            return TarStorageHandler.BlockSize;
        }

        public override long SkipData(Stream source)
        {
            // This seeks forward relative to the current position, so the stream has to be
            // seekable and already positioned just after this item's header.
            long skipBytes = TarStorageHandler.BlockSize * this.DataBlockCount;
            if (skipBytes > 0)
                source.Seek(skipBytes, SeekOrigin.Current);

            return skipBytes;
        }

        public override long WriteHeader(Stream dest)
        {
            MemoryStream headerStream = new MemoryStream(TarStorageHandler.BlockSize);
            BinaryWriter headerWriter = new BinaryWriter(headerStream);
            byte[] buffer;
            try
            {
                // Split the full name into n + p
                string filename = UnfixFilename(this.FullName);
                m_name = string.Empty;
                m_prefix = string.Empty;

                // A split index of 1 or more means the separator at that position divides the
                // prefix from the name. With FullName "/p/n" and index 2, the filename is "p/n",
                // the name is its substring from index 2 ("n"), and the prefix is its first
                // index-1 characters ("p").
                if (m_fullNameSplitIndex - 1 > -1)
                {
                    if (m_fullNameSplitIndex <= filename.Length)
                        m_name = filename.Substring(m_fullNameSplitIndex, filename.Length - m_fullNameSplitIndex);
                    m_prefix = filename.Substring(0, m_fullNameSplitIndex - 1);
                }
                else
                    if (filename.Length > NameLength)
                    m_prefix = filename;
                else
                    m_name = filename;

                // Reading and writing use the same code page, so the header text written here
                // decodes the same way in ReadHeader.
                System.Text.Encoding encoding = GetHeaderEncoding();

                string stringData = string.Empty;
                stringData = this.FormatString(m_name, NameLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal((int)this.Permissions);
                stringData = FormatOctal(stringData, PermissionsLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.UserID);
                stringData = FormatOctal(stringData, UserIDLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.GroupID);
                stringData = FormatOctal(stringData, GroupIDLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.ExpectedSize);
                // Data entries record ExpectedSize. Header-only types record Size instead, because
                // they have no data stream that would update ExpectedSize.
                if (this.IsHeaderWithoutData)
                    stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.Size);

                stringData = FormatOctal(stringData, SizeLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                uint modifyTime = 0;
                // A timestamp that was never set is written as 0, not converted.
                if (this.LastModifiedDateTime > DateTime.MinValue)
                    modifyTime = Dates.ToUnixDateTime(this.LastModifiedDateTime);

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(modifyTime);
                stringData = FormatOctal(stringData, LastModifiedDateTimeLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                // Leave the header checksum empty for now...
                stringData = FormatOctal("", HeaderChecksumLength);
                // The placeholder comes out as "0000000" followed by a NUL, but its content does
                // not matter, because ComputeChecksum counts these eight bytes as spaces.
                headerWriter.Write(encoding.GetBytes(stringData));

                // The type is written as one raw byte, just as ReadHeader reads it.
                headerWriter.Write((byte)this.HeaderType);

                stringData = FormatString(this.LinkName, LinkNameLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                // The marker is exactly 8 characters, so no padding is added.
                stringData = FormatString(USTarMagic, MagicFieldLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = FormatString(this.UserName, UserNameLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = FormatString(this.GroupName, GroupNameLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.DeviceMajorNumber);
                stringData = FormatOctal(stringData, DeviceMajorNumberLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.DeviceMinorNumber);
                stringData = FormatOctal(stringData, DeviceMinorNumberLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                stringData = FormatString(m_prefix, PrefixLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                // These 12 filler bytes bring the header to a full block.
                stringData = FormatString(string.Empty, HeaderFillingLength);
                headerWriter.Write(encoding.GetBytes(stringData));

                // The checksum is computed over the finished block before the writer seeks back;
                // the checksum field itself is counted as spaces.
                this.HeaderChecksum = ComputeChecksum(headerStream);

                // The writer overwrites the placeholder at offset 148 in place with seven octal
                // digits and a NUL, so the block length does not change.
                headerWriter.Seek(HeaderChecksumOffset, SeekOrigin.Begin);
                stringData = WelmeVio.Data.Utils.Convert.ToOctal(this.HeaderChecksum);
                stringData = FormatOctal(stringData, TarStorageItem.HeaderChecksumLength);
                headerWriter.Write(encoding.GetBytes(stringData));
            }
            finally
            {
                headerWriter.Close();
            }

            // The buffer is taken after the writer has closed the stream, which
            // MemoryStream.ToArray still allows.
            buffer = headerStream.ToArray();
            dest.Write(buffer, 0, buffer.Length);

            // Once the header has been written, the item no longer needs a header update.
            this.State = StorageItemState.UpToDate;

            return buffer.Length;
        }


        //==========================================================================
        // Public methods
        //==========================================================================
        public bool FullNameTooLong(string path, string name)
        {
            // This asks the same question as the FullName setter, whether a prefix/name split
            // exists for the joined path, but does not change any state.
            int nameIndex = GetFullNameSplitIndex(path + name);

            return nameIndex == -1;
        }

        //==========================================================================
        // Private methods
        //==========================================================================
        // Compute the checksum covering the header (the checksum field is assumed empty)
        private int ComputeChecksum(MemoryStream headerStream)
        {
            if (headerStream == null)
                throw new ArgumentNullException("headerStream");

            byte[] dataBytes = headerStream.ToArray();
            int checksum = 0;

            for (int ctr = 0; ctr < dataBytes.Length; ctr ++)
            {
                // The eight bytes of the checksum field each count as a space (32), so the
                // checksum field always adds 256 to the sum. Every other byte adds its unsigned
                // value.
                if ((ctr >= HeaderChecksumOffset) && (ctr < HeaderChecksumOffset + HeaderChecksumLength))
                    checksum += System.Convert.ToByte(' ');
                else
                    checksum += dataBytes[ctr];
            }

            return checksum;
        }

        private int ConvertOctalToInt(string octal)
        {
            // A missing or empty field is read as 0 rather than treated as an error.
            if ((octal == null) || (octal == string.Empty))
                return 0;

            try
            {
                return System.Convert.ToInt32(octal, 8);
            }
            catch
            {
                // Text that is not octal, or that overflows the target type, is reported as a
                // structure error and the original exception is dropped.
                throw new InvalidTarStructureException("Cannot convert value.");
            }
        }

        private uint ConvertOctalToUInt(string octal)
        {
            if ((octal == null) || (octal == string.Empty))
                return 0;

            try
            {
                return System.Convert.ToUInt32(octal, 8);
            }
            catch
            {
                throw new InvalidTarStructureException("Cannot convert value.");
            }
        }

        private long ConvertOctalToLong(string octal)
        {
            if ((octal == null) || (octal == string.Empty))
                return 0;

            try
            {
                return System.Convert.ToInt64(octal, 8);
            }
            catch
            {
                throw new InvalidTarStructureException("Cannot convert value.");
            }
        }

        /// <summary>
        /// The result always starts with a separator. "a/b" becomes "/a/b", and "/abs" becomes
        /// "/./abs", which keeps the leading part visible. Folders also get a trailing separator.
        /// </summary>
        private string FixFilename(string filename)
        {
            string fullName = filename;

            // Replace slashes by the machine's directory separator
            fullName = filename.Replace('/', Path.DirectorySeparatorChar);

            // Add a leading slash to the full name, for respect format specification
            if (fullName.StartsWith(Path.DirectorySeparatorChar.ToString()))
                fullName = Path.DirectorySeparatorChar + "." + fullName;
            else
                fullName = Path.DirectorySeparatorChar + fullName;

            // Append a trailling slash if folder
            if (this.IsFolder)
                if (!fullName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    fullName = fullName + Path.DirectorySeparatorChar;

            return fullName;
        }

        private string FormatOctal(string octal, int length)
        {
            // A value longer than length-1 digits is replaced by length sevens, and that field has
            // no terminating NUL. Otherwise the digits are zero-padded to length-1 and a NUL is
            // added, so "755" with length 8 becomes "0000755" plus a NUL.
            if (octal.Length > length - 1)
                octal = new string('7', length);

            octal = octal.PadLeft(length - 1, '0');
            octal = octal.PadRight(length, '\0');

            return octal;
        }

        private string FormatString(string data, int length)
        {
            // PadRight never shortens its input, so the length limits in the setters and in
            // GetFullNameSplitIndex are what keep each field inside its width.
            return data.PadRight(length, '\0');
        }

        /// <summary>
        /// returns best index to split entrie path to a name/prefix
        /// </summary>
        /// <param name="fullName"></param>
        private int GetFullNameSplitIndex(string fullName)
        {
            // The prefix may take up to 155 characters plus its separator. The name part, counted
            // from the separator, may take up to 101 characters, or 102 if there is a trailing
            // separator. The first separator at or before index 156 that leaves a short enough
            // remainder wins. For "/dir/file.txt" the separator at index 0 already leaves 13
            // characters, so the result is 0. For a 150-character path whose separators are at 0
            // and 60, index 0 leaves 150 and index 60 leaves 90, so the result is 60.
            int index = -1;
            int prefixMaxLength = PrefixLength + 1; // including /
            int slashMaxCount = 1 + NameLength + (fullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? 1 : 0); // entry name includes/trailling /
            int entryMaxSize = prefixMaxLength + slashMaxCount;

            if (fullName.Length <= entryMaxSize)
            {
                int i = -1;
                while ((i = fullName.IndexOf(Path.DirectorySeparatorChar.ToString(), i + 1)) > -1)
                {
                    if (i > prefixMaxLength)
                        break;

                    if (fullName.Length - i <= slashMaxCount)
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        private System.Text.Encoding GetHeaderEncoding()
        {
            // Reading and writing both go through this method, so the two always use the same code
            // page.
            return System.Text.Encoding.GetEncoding(28591);
        }

        private string ParseHeaderOctal(byte[] buffer)
        {
            // Numeric fields may be padded with NULs or spaces at either end; all of it is
            // stripped before the octal conversion.
            return GetHeaderEncoding().GetString(buffer).Trim('\0', ' ');
        }

        private string ParseHeaderString(byte[] buffer)
        {
            // The text ends at the first NUL, so padding and any bytes after it are ignored. A
            // field with no NUL is decoded in full.
            for (int i = 0; i < buffer.Length; i ++)
                if (buffer[i] == 0)
                    return GetHeaderEncoding().GetString(buffer, 0, i).Trim();

            return GetHeaderEncoding().GetString(buffer, 0, buffer.Length).Trim();
        }

        private string UnfixFilename(string filename)
        {
            // This reverses FixFilename for writing. "/a/b/" becomes "a/b": the separators become
            // '/', the leading separator is removed, and the trailing slashes are removed.
            string fullName = filename;

            // Remove the leading slash and replace directory separators by slashes
            if (fullName.StartsWith(Path.DirectorySeparatorChar.ToString()))
                fullName = fullName.Substring(1).Replace(Path.DirectorySeparatorChar, '/');
            else
                fullName = fullName.Replace(Path.DirectorySeparatorChar, '/');

            // Remove the ending slash if it's a folder
            if (fullName.EndsWith("/"))
                fullName = fullName.TrimEnd('/');

            return fullName;
        }
    }
}
