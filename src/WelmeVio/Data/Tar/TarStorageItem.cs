using System;
using System.IO;
using System.Text;

using WelmeVio.Data;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Dates;
using WelmeVio.Data.Utils.Storage;

namespace WelmeVio.Data.Tar
{
	/// <summary>
	/// Represents a typical Tar ustar storage item.
	/// </summary>
	internal class TarStorageItem : StorageItem
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItem"/>.
		/// </summary>
		/// <param name="storage">Owner storage object.</param>
		/// <param name="fullName">The full storage item name.</param>
		/// <exception cref="ArgumentNullException">Occurs when <paramref name="fullName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="fullName"/> is empty.</exception>
		public TarStorageItem(TarStorage storage, string fullName)
			: base(storage)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}

			if (fullName.Length == 0)
			{
				throw new ArgumentException("The full name cannot be empty.", "fullName");
			}

			// Set defined properties.
			this.FullName = fullName;

			// Get the header type.
			this.HeaderType = fullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
				? HeaderType.Directory
				: HeaderType.File;
		}

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItem"/>.
		/// </summary>
		/// <param name="fullName">The full storage item name.</param>
		/// <exception cref="ArgumentNullException">Occurs when <paramref name="fullName"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Occurs when <paramref name="fullName"/> is empty.</exception>
		public TarStorageItem(string fullName)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}

			if (fullName.Length == 0)
			{
				throw new ArgumentException("The full name cannot be empty.", "fullName");
			}

			// Set defined properties.
			this.FullName = fullName;

			// Get the header type.
			this.HeaderType = fullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
				? HeaderType.Directory
				: HeaderType.File;
		}

		/// <summary>
		/// Creates a new instance of <see cref="TarStorageItem"/>.
		/// </summary>
		public TarStorageItem()
		{
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Gets the current header length. This property returns always 512 bytes.
		/// </summary>
		public override long CurrentHeaderSize
		{
			get
			{
				return TarStorageHandler.BlockSize;
			}
		}

		/// <summary>
		/// Gets the actual storage item count of 512-byte data blocks.
		/// </summary>
		public int DataBlockCount
		{
			get
			{
				if (!this.IsHeaderWithoutData)
				{
					// Rounds up to whole 512-byte blocks, e.g. a size of 513 gives (513 + 511) /
					// 512 = 2 blocks, and 0 gives 0.
					return (int)((this.Size + (TarStorageHandler.BlockSize - 1)) / TarStorageHandler.BlockSize);
				}
				else
				{
					// Header-only types occupy no data blocks whatever their stored size field
					// says.
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the major device number.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is not between 0 and 2,097,151.</exception>
		public int DeviceMajorNumber
		{
			get
			{
				return this.m_deviceMajorNumber;
			}
			set
			{
				// 0x1FFFFF is the largest value that fits in 7 octal digits, which leaves room for
				// the terminator in an 8-byte field.
				if (value < 0 || value > 0x1FFFFF)
				{
					throw new ArgumentOutOfRangeException(
						"DeviceMajorNumber",
						value,
						"The value must be between 0 and 2,097,151.");
				}

				this.m_deviceMajorNumber = value;
			}
		}

		/// <summary>
		/// Gets or sets the minor device number.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is not between 0 and 2,097,151.</exception>
		public int DeviceMinorNumber
		{
			get
			{
				return this.m_deviceMinorNumber;
			}
			set
			{
				if (value < 0 || value > 0x1FFFFF)
				{
					throw new ArgumentOutOfRangeException(
						"DeviceMinorNumber",
						value,
						"The value must be between 0 and 2,097,151.");
				}

				this.m_deviceMinorNumber = value;
			}
		}

		/// <summary>
		/// Gets or sets the specified data size within the storage headers.
		/// </summary>
		public long ExpectedSize
		{
			get
			{
				return this.m_expectedSize;
			}
			set
			{
				this.m_expectedSize = value;
			}
		}

		/// <summary>
		/// Gets the full storage item name.
		/// </summary>
		/// <exception cref="ArgumentNullException">Occurs when the value is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Occurs when the value is empty.</exception>
		public override string FullName
		{
			get
			{
				return this.m_fullName;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("FullName");
				}

				if (value.Length == 0)
				{
					throw new ArgumentException("The full name cannot be empty.", "value");
				}

				// The split index is computed here so that every accepted name is known to fit the
				// prefix and name fields; WriteHeader relies on it.
				int fullNameSplitIndex = this.GetFullNameSplitIndex(value);
				// A result of -1 means no separator position lets the name fit, so the name is
				// rejected before any state changes.
				if (fullNameSplitIndex == -1)
				{
					throw new ArgumentException("The full name could not be stored.");
				}

				// The split index is stored before the name, and both are set only after
				// validation, so they always describe the same value.
				this.m_fullNameSplitIndex = fullNameSplitIndex;
				this.m_fullName = value;
			}
		}

		/// <summary>
		/// Gets or sets the group ID.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is not between 0 and 2,097,151.</exception>
		public int GroupID
		{
			get
			{
				return this.m_groupID;
			}
			set
			{
				if (value < 0 || value > 0x1FFFFF)
				{
					throw new ArgumentOutOfRangeException(
						"GroupID",
						value,
						"The value must be between 0 and 2,097,151.");
				}

				this.m_groupID = value;
			}
		}

		/// <summary>
		/// Gets or sets the group name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value exceeds the dedicated length in the storage item.</exception>
		public string GroupName
		{
			get
			{
				return this.m_groupName;
			}
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				// One byte of the field is kept for the NUL terminator, so a 32-byte field holds
				// at most 31 characters.
				if (value.Length > (TarStorageItem.GroupNameLength - 1))
				{
					throw new ArgumentOutOfRangeException(
						"GroupName",
						string.Format(
							"The field length cannot exceed {0} characters.",
							TarStorageItem.GroupNameLength - 1));
				}

				this.m_groupName = value;
			}
		}

		/// <summary>
		/// Gets or sets the header checksum included within storage item.
		/// </summary>
		public int HeaderChecksum
		{
			get
			{
				return this.m_headerChecksum;
			}
			set
			{
				this.m_headerChecksum = value;
			}
		}

		/// <summary>
		/// Gets or sets the tar storage item type.
		/// </summary>
		public HeaderType HeaderType
		{
			get
			{
				return this.m_headerType;
			}
			set
			{
				this.m_headerType = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the tar storage item has empty header.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return this.m_emptyHeader;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the tar storage item is a folder.
		/// </summary>
		public bool IsFolder
		{
			get
			{
				return (this.HeaderType == HeaderType.Directory);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the tar storage item is a header-only item.
		/// </summary>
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

		/// <summary>
		/// Gets or sets the last modified time of the item.
		/// </summary>
		public DateTime LastModifiedDateTime
		{
			get
			{
				return this.m_modifyTime;
			}
			set
			{
				this.m_modifyTime = value;
			}
		}

		/// <summary>
		/// Gets or sets the link name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value exceeds the dedicated length in the storage item.</exception>
		public string LinkName
		{
			get
			{
				return this.m_linkName;
			}
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				// Unlike the user and group names, the link name may fill all 100 bytes with no
				// terminator; ParseHeaderString reads it back without needing one.
				if (value.Length > TarStorageItem.LinkNameLength)
				{
					throw new ArgumentOutOfRangeException(
						"LinkName",
						string.Format(
							"The field length cannot exceed {0} characters.",
							TarStorageItem.LinkNameLength));
				}

				this.m_linkName = value;
			}
		}

		/// <summary>
		/// Gets or sets the storage item permissions.
		/// </summary>
		public Permission Permissions
		{
			get
			{
				return this.m_permissions;
			}
			set
			{
				this.m_permissions = value;
			}
		}

		/// <summary>
		/// Gets the storage item data size, in bytes.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is not between 0 and 8,589,934,591.</exception>
		public long Size
		{
			get
			{
				return this.m_size;
			}
			set
			{
				// 0x1FFFFFFFF is the largest value that fits in 11 octal digits, the content of
				// the 12-byte size field.
				if (value < 0 || value > 0x1FFFFFFFF)
				{
					throw new ArgumentOutOfRangeException(
						"Size",
						value,
						"The value must be between 0 and 8,589,934,591.");
				}

				this.m_size = value;
			}
		}

		/// <summary>
		/// Gets or sets the owner ID.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value is not between 0 and 2,097,151.</exception>
		public int UserID
		{
			get
			{
				return this.m_userID;
			}
			set
			{
				if (value < 0 || value > 0x1FFFFF)
				{
					throw new ArgumentOutOfRangeException(
						"UserID",
						value,
						"The value must be between 0 and 2,097,151.");
				}

				this.m_userID = value;
			}
		}

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">Occurs when the value exceeds the dedicated length in the storage item.</exception>
		public string UserName
		{
			get
			{
				return this.m_userName;
			}
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				if (value.Length > (TarStorageItem.UserNameLength - 1))
				{
					throw new ArgumentOutOfRangeException(
						"UserName",
						string.Format(
							"The field length cannot exceed {0} characters.",
							TarStorageItem.UserNameLength - 1));
				}

				this.m_userName = value;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Reads the tar storage item header from stream and returns the actual header length.
		/// </summary>
		/// <param name="source">The source stream.</param>
		/// <returns>The actual header length.</returns>
		/// <exception cref="FileSystemIOException">Occurs when the entire header size is not available within stream.</exception>
		public override long ReadHeader(Stream source)
		{
			// Check the arguments for null.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Check the header size. If there is no available byte in the source stream return.
			BinaryReader sourceReader = new BinaryReader(source);
			byte[] readBuffer;
			// ReadBytes may return fewer than 512 bytes at end of stream. The block is copied so
			// the fields can be parsed from memory and checksummed as a whole.
			readBuffer = sourceReader.ReadBytes(TarStorageHandler.BlockSize);
			MemoryStream headerStream = new MemoryStream(readBuffer);
			headerStream.Seek(0, SeekOrigin.Begin);
			sourceReader = new BinaryReader(headerStream);

			// No bytes at all is treated as a clean end of archive and reported as a header length
			// of 0.
			if (headerStream.Length == 0)
			{
				return 0L;
			}

			// Check the header size. We must assure at least one block length is actually available.
			if (headerStream.Length != TarStorageHandler.BlockSize)
			{
				// A partial block can only mean a truncated archive, so it is an error rather than
				// an end.
				throw new FileSystemIOException("Incomplete tar header. Premature end of stream reached.");
			}

			string name = string.Empty;
			string prefix = string.Empty;

			// Read the storage item filename.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.NameLength);
			name = this.ParseHeaderString(readBuffer);

			// Read the permissions of the current item.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.PermissionsLength);
			this.m_permissions = (Permission)this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));

			// Read the user and group id of the current item.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.UserIDLength);
			this.m_userID = this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));
			readBuffer = sourceReader.ReadBytes(TarStorageItem.GroupIDLength);
			this.m_groupID = this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));

			// Read the size of the item.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.SizeLength);
			this.m_size = this.ConvertOctalToLong(this.ParseHeaderOctal(readBuffer));
			// The size as read is kept apart so that OnClosingWriteStream can tell whether
			// rewritten data changed the length.
			this.m_expectedSize = this.m_size;

			// Read the modified time of the item.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.LastModifiedDateTimeLength);
			uint modified = this.ConvertOctalToUInt(this.ParseHeaderOctal(readBuffer));
			this.m_modifyTime = DateTime.MinValue;
			// A time of 0 maps to DateTime.MinValue, which WriteHeader writes back as 0.
			if (modified > 0)
			{
				this.m_modifyTime = Dates.FromUnixDateTime(modified);
			}

			// Read the checksum of this header.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.HeaderChecksumLength);
			this.m_headerChecksum = this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));

			// Read the header type. A zero byte denotes a regular file.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.HeaderTypeLength);
			// Older archives store NUL instead of a type character for a regular file.
			if (readBuffer[0] == 0)
			{
				this.m_headerType = HeaderType.File;
			}
			else
			{
				this.m_headerType = (HeaderType)readBuffer[0];
			}

			// Read the link name of the archive item and
			// the tar format of the archive.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.LinkNameLength);
			this.m_linkName = this.ParseHeaderString(readBuffer);
			readBuffer = sourceReader.ReadBytes(TarStorageItem.MagicFieldLength);
			this.m_magicField = this.GetHeaderEncoding().GetString(readBuffer);

			// Read the user and group name of the archive item.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.UserNameLength);
			this.m_userName = this.ParseHeaderString(readBuffer);
			readBuffer = sourceReader.ReadBytes(TarStorageItem.GroupNameLength);
			this.m_groupName = this.ParseHeaderString(readBuffer);

			// Read the device major and minor numbers.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.DeviceMajorNumberLength);
			this.m_deviceMajorNumber = this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));
			readBuffer = sourceReader.ReadBytes(TarStorageItem.DeviceMinorNumberLength);
			this.m_deviceMinorNumber = this.ConvertOctalToInt(this.ParseHeaderOctal(readBuffer));

			// Read the filename prefix only if we are reading a ustar archive.
			readBuffer = sourceReader.ReadBytes(TarStorageItem.PrefixLength);
			// The prefix bytes are always consumed to keep the stream aligned, but they are only
			// used for the ustar magic.
			if (this.m_magicField == TarStorageItem.USTarMagic)
			{
				prefix = this.ParseHeaderString(readBuffer);
			}

			// Compute checksum.
			int computedChecksum = this.ComputeChecksum(headerStream);
			this.m_checksumValid = (computedChecksum == this.m_headerChecksum);

			// Get the item filename.
			string fullName = string.Empty;
			if (prefix.Length > 0)
			{
				fullName = this.FixFilename(prefix + System.IO.Path.DirectorySeparatorChar + name);
			}
			else
			{
				fullName = this.FixFilename(name);
			}

			// If the filename actually ends with a slash treat it as a directory item.
			if (fullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) &&
				this.m_headerType == HeaderType.File)
			{
				this.m_headerType = HeaderType.Directory;
			}

			// Set the storage item name.
			this.FullName = fullName;

			// Evaluate the state of the item.
			this.m_emptyHeader = (name.Length == 0 && prefix.Length == 0);
			if (!this.m_emptyHeader)
			{
				// If we have read an invalid header type throw an exception or
				// if the tar format is not supported.
				if (!Enum.IsDefined(typeof(HeaderType), this.m_headerType))
				{
					throw new FileSystemNotSupportedException("An unknown header type was encountered.");
				}

				if (this.m_magicField != TarStorageItem.USTarMagic && this.m_magicField != TarStorageItem.GNUTarMagic)
				{
					throw new FileSystemNotSupportedException("An unknown tar format was encountered.");
				}
			}

			// Close the header stream but don't close
			// the source stream because it doesn't belong to us
			// and the entity that created that stream must handle that.
			headerStream.Close();
			this.State = StorageItemState.UpToDate;

			// Return the actual header length.
			return TarStorageHandler.BlockSize;
		}

		/// <summary>
		/// Skips data bytes if exist and returns the quantity of bytes skipped.
		/// The source must point after the header.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <returns>The quantity of bytes skipped.</returns>
		public override long SkipData(Stream source)
		{
			// Only whole blocks are skipped, including the padding after the last data byte.
			long dataSkipped = (long)TarStorageHandler.BlockSize * this.DataBlockCount;
			if (dataSkipped > 0)
			{
				source.Seek(dataSkipped, SeekOrigin.Current);
			}

			return dataSkipped;
		}

		/// <summary>
		/// Write the header stream.
		/// </summary>
		/// <param name="dest">Destination stream.</param>
		/// <returns>The write header data length.</returns>
		public override long WriteHeader(Stream dest)
		{
			// Create the memory stream and attach it with a binary writer.
			MemoryStream headerStream = new MemoryStream(TarStorageHandler.BlockSize);
			BinaryWriter headerWriter = new BinaryWriter(headerStream);
			try
			{
				// Invert the filename.
				string headerFilename = this.UnfixFilename(this.FullName);

				// Split the filename and prefix and update the header data.
				this.m_name = string.Empty;
				this.m_prefix = string.Empty;

				// A split index above 0 means the name is divided at that separator: the text
				// before it becomes the prefix and the text after it becomes the name, with the
				// separator itself dropped.
				if (this.m_fullNameSplitIndex - 1 > -1)
				{
					// The index was computed on FullName with its leading separator, while
					// headerFilename has that separator removed. Both substrings are therefore
					// offset by one from the original split.
					if (this.m_fullNameSplitIndex <= headerFilename.Length)
					{
						this.m_name = headerFilename.Substring(
							this.m_fullNameSplitIndex,
							headerFilename.Length - this.m_fullNameSplitIndex);
					}

					this.m_prefix = headerFilename.Substring(0, this.m_fullNameSplitIndex - 1);
				}
				else
				{
					// With no split, a name too long for the name field is put whole into the
					// prefix.
					if (headerFilename.Length > TarStorageItem.NameLength)
					{
						this.m_prefix = headerFilename;
					}
					else
					{
						this.m_name = headerFilename;
					}
				}

				// Get the header encoding and write the current header data into the stream.
				// 1. The item name.
				Encoding headerEncoding = this.GetHeaderEncoding();
				string currentHeaderValue = string.Empty;
				currentHeaderValue = this.FormatString(this.m_name, TarStorageItem.NameLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 2. The permissions are converted into an octal form. If the conversion
				// failed it means that the maximum value representation in octal was
				// exceeded and that requires some action. The easiest is to replace the value
				// with the maximum octal representation.
				// In order to be as safe as possible the octal value is filled with zeroes.
				currentHeaderValue = Utils.Convert.ToOctal((int)this.Permissions);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.PermissionsLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 3. The user and group identifiers.
				currentHeaderValue = Utils.Convert.ToOctal(this.UserID);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.UserIDLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				currentHeaderValue = Utils.Convert.ToOctal(this.GroupID);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.GroupIDLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 4. The size representation in octal.
				currentHeaderValue = Utils.Convert.ToOctal(this.ExpectedSize);

				// If it's a header only item we store the current size.
				if (this.IsHeaderWithoutData)
				{
					currentHeaderValue = Utils.Convert.ToOctal(this.Size);
				}

				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.SizeLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 5. The last modified time.
				uint unixTime = 0;
				if (this.LastModifiedDateTime > DateTime.MinValue)
				{
					unixTime = Dates.ToUnixDateTime(this.LastModifiedDateTime);
				}

				currentHeaderValue = Utils.Convert.ToOctal(unixTime);
				currentHeaderValue = this.FormatOctal(
					currentHeaderValue,
					TarStorageItem.LastModifiedDateTimeLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 6. The header checksum will be written later after generating all data blocks.
				// The checksum is exactly the sum of all octets in the block, treated as unsigned octets and
				// using the checksum field as if it were filled with blanks. Although a little flawed,
				// the solution is the standard behavior for POSIX implementations.
				currentHeaderValue = this.FormatOctal("", TarStorageItem.HeaderChecksumLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 7. The header type.
				headerWriter.Write((byte)this.HeaderType);

				// 8. The link name.
				currentHeaderValue = this.FormatString(this.LinkName, TarStorageItem.LinkNameLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 9. The magic field.
				currentHeaderValue = this.FormatString(
					TarStorageItem.USTarMagic,
					TarStorageItem.MagicFieldLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 10. The user name.
				currentHeaderValue = this.FormatString(this.UserName, TarStorageItem.UserNameLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 11. The group name.
				currentHeaderValue = this.FormatString(this.GroupName, TarStorageItem.GroupNameLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 12. The device major number.
				currentHeaderValue = Utils.Convert.ToOctal(this.DeviceMajorNumber);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.DeviceMajorNumberLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 13. The device minor number.
				currentHeaderValue = Utils.Convert.ToOctal(this.DeviceMinorNumber);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.DeviceMinorNumberLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 14. The filename prefix.
				currentHeaderValue = this.FormatString(this.m_prefix, TarStorageItem.PrefixLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// 15. The header filling.
				currentHeaderValue = this.FormatString(string.Empty, TarStorageItem.HeaderFillingLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));

				// Evaluate the header checksum and write it.
				this.HeaderChecksum = this.ComputeChecksum(headerStream);
				// The cursor moves back to offset 148 to overwrite the placeholder. The stream
				// stays 512 bytes long because everything before this point has already been
				// written.
				headerWriter.Seek(TarStorageItem.HeaderChecksumOffset, SeekOrigin.Begin);

				currentHeaderValue = Utils.Convert.ToOctal(this.HeaderChecksum);
				currentHeaderValue = this.FormatOctal(currentHeaderValue, TarStorageItem.HeaderChecksumLength);
				headerWriter.Write(headerEncoding.GetBytes(currentHeaderValue));
			}
			finally
			{
				// Keep in mind this doesn't actually close the memory stream.
				headerWriter.Close();
			}

			// Write the current buffer.
			byte[] buffer = headerStream.ToArray();
			dest.Write(buffer, 0, buffer.Length);
			this.State = StorageItemState.UpToDate;

			return buffer.Length;
		}

		/// <summary>
		/// Checks whether the node name exceeds all limits in the storage system used in the tar fileformat (PREFIX + NAME)
		/// </summary>
		/// <param name="path">The current file system path.</param>
		/// <param name="name">The name.</param>
		/// <returns><c>true</c> when the name cannot be stored; otherwise <c>false</c>.</returns>
		public bool FullNameTooLong(string path, string name)
		{
			// Get the split index.
			int splitIndex = this.GetFullNameSplitIndex(path + name);

			// If split index is -1 the store operation cannot succeed.
			return (splitIndex == -1); // Name is too long.
		}

		#endregion

		#region Private methods

		private int ComputeChecksum(MemoryStream headerStream)
		{
			// Check the arguments for null.
			if (headerStream == null)
			{
				throw new ArgumentNullException("headerStream");
			}

			// Calculate the header checksum.
			byte[] headerBuffer = headerStream.ToArray();
			int computedCheckSum = 0;
			// This is the POSIX header sum: an unsigned total of all 512 bytes, with the 8
			// checksum bytes counted as spaces (32 each). The largest possible sum is 512 × 255 =
			// 130560, which fits easily in an int.
			for (int i = 0; i < headerBuffer.Length; i++)
			{
				if (i >= TarStorageItem.HeaderChecksumOffset && i < (TarStorageItem.HeaderChecksumOffset + TarStorageItem.HeaderChecksumLength))
				{
					computedCheckSum += Convert.ToByte(' ');
				}
				else
				{
					computedCheckSum += headerBuffer[i];
				}
			}

			return computedCheckSum;
		}

		private int ConvertOctalToInt(string octal)
		{
			// Check for null or empty strings.
			if (octal == null || octal == string.Empty)
			{
				return 0;
			}

			// Try and convert the octal value.
			try
			{
				// Get the int32 value.
				return Convert.ToInt32(octal, 8);
			}
			catch
			{
				// Error if the conversion fails.
				throw new InvalidTarStructureException("Cannot convert value.");
			}
		}

		private uint ConvertOctalToUInt(string octal)
		{
			// Check for null or empty strings.
			if (octal == null || octal == string.Empty)
			{
				return 0;
			}

			// Try and convert the octal value.
			try
			{
				// Get the uint32 value.
				return Convert.ToUInt32(octal, 8);
			}
			catch
			{
				// Error if the conversion fails.
				throw new InvalidTarStructureException("Cannot convert value.");
			}
		}

		private long ConvertOctalToLong(string octal)
		{
			// Check for null or empty strings.
			if (octal == null || octal == string.Empty)
			{
				return 0;
			}

			// Try and convert the octal value.
			try
			{
				// Get the int64 value.
				return Convert.ToInt64(octal, 8);
			}
			catch
			{
				// Error if the conversion fails.
				throw new InvalidTarStructureException("Cannot convert value.");
			}
		}

		private string FixFilename(string filename)
		{
			// Replace all '/' chars with the system directory separtior char.
			string fixedFilename = filename;
			fixedFilename = filename.Replace('/', System.IO.Path.DirectorySeparatorChar);

			// Check if the filename is starting with the system directory separator char.
			if (fixedFilename.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				// A name that was absolute in the archive gets "." inserted, e.g. "/etc/x" becomes
				// "\.\etc\x" on Windows, so every stored name starts with a single separator.
				fixedFilename = System.IO.Path.DirectorySeparatorChar + "." + fixedFilename;
			}
			else
			{
				fixedFilename = System.IO.Path.DirectorySeparatorChar + fixedFilename;
			}

			// If we are creating a folder name we must assure that it ends with a directory separator char.
			if (this.IsFolder)
			{
				if (!fixedFilename.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				{
					fixedFilename = fixedFilename + System.IO.Path.DirectorySeparatorChar;
				}
			}

			return fixedFilename;
		}

		private string FormatOctal(string octal, int length)
		{
			if (octal.Length > (length - 1))
			{
				// Overflow turns into all 7s. The PadRight below then cuts nothing and adds no
				// NUL, so the field is full of digits with no terminator.
				octal = new string('7', length);
			}

			// For a length of 8, "755" becomes "0000755" followed by a NUL.
			octal = octal.PadLeft(length - 1, '0');
			octal = octal.PadRight(length, '\0');

			return octal;
		}

		private string FormatString(string data, int length)
		{
			// The result is longer than the field when the data is too long; callers rely on the
			// setters to bound the length beforehand.
			return data.PadRight(length, '\0');
		}

		private int GetFullNameSplitIndex(String fullName)
		{
			// Init splitting values.
			int splitIndex = -1;
			// 156 allows a separator at the position just after a 155-character prefix, counting
			// the leading separator that names carry.
			int maximumFullNameLength = TarStorageItem.PrefixLength + 1;
			bool addsDirectorySeparator = fullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString());
			// 100 name characters, plus the separator, plus one for a trailing directory separator
			// that UnfixFilename strips.
			int minimumNameLength = 1 + TarStorageItem.NameLength + (addsDirectorySeparator ? 1 : 0);
			int minimumFullNameLength = maximumFullNameLength + minimumNameLength;

			// Check if the name can fit at all.
			if (fullName.Length <= minimumFullNameLength)
			{
				int directorySeparatorIndex = -1;
				// Separators are scanned from the left, so the first (shortest-prefix) split whose
				// remainder fits is the one chosen.
				while ((directorySeparatorIndex = fullName.IndexOf(System.IO.Path.DirectorySeparatorChar.ToString(), directorySeparatorIndex + 1)) > -1)
				{
					// Check if we are outside the maximum full name length.
					if (directorySeparatorIndex > maximumFullNameLength)
					{
						break;
					}

					// Check if we have a valid name that fits.
					if (fullName.Length - directorySeparatorIndex <= minimumNameLength)
					{
						splitIndex = directorySeparatorIndex;
						break;
					}
				}
			}

			return splitIndex;
		}

		private Encoding GetHeaderEncoding()
		{
			// Code page 28591 (ISO-8859-1) maps each byte to one character and back, so field
			// lengths in characters equal lengths in bytes.
			return Encoding.GetEncoding(28591);
		}

		private string ParseHeaderOctal(byte[] buffer)
		{
			string returnValue =
				this.GetHeaderEncoding().GetString(buffer).Trim(new char[] { '\0', ' ' });
			return returnValue;
		}

		private string ParseHeaderString(byte[] buffer)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				if (buffer[i] == 0)
				{
					// The text is cut at the first NUL, and padding spaces are trimmed.
					return this.GetHeaderEncoding().GetString(buffer, 0, i).Trim();
				}
			}

			return this.GetHeaderEncoding().GetString(buffer, 0, buffer.Length).Trim();
		}

		private string UnfixFilename(string filename)
		{
			// Strip leading directory separator chars.
			string unfixedFilename = filename;
			if (unfixedFilename.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				// The leading separator added by FixFilename is removed, and the separators are
				// turned back into the '/' that tar uses.
				unfixedFilename = unfixedFilename.Substring(1).Replace(System.IO.Path.DirectorySeparatorChar, '/');
			}
			else
			{
				unfixedFilename = unfixedFilename.Replace(System.IO.Path.DirectorySeparatorChar, '/');
			}

			// Strip trailing directory separator chars.
			if (unfixedFilename.EndsWith("/"))
			{
				unfixedFilename = unfixedFilename.TrimEnd(new char[] { '/' });
			}

			return unfixedFilename;
		}
		#endregion

		#region Private fields

		private bool m_emptyHeader;
		private bool m_checksumValid;
		private int m_userID;
		private int m_groupID;
		private long m_size;
		private long m_expectedSize;
		private int m_headerChecksum;
		private int m_deviceMajorNumber;
		private int m_deviceMinorNumber;
		private string m_fullName = string.Empty;
		private int m_fullNameSplitIndex = -1;
		private string m_name = string.Empty;
		private Permission m_permissions = Permission.ReadByOwner | Permission.WriteByOwner | Permission.ReadByGroup | Permission.ReadByOther;
		private DateTime m_modifyTime = DateTime.MinValue;
		private HeaderType m_headerType = HeaderType.File;
		private string m_linkName = string.Empty;
		private string m_magicField = TarStorageItem.USTarMagic;
		private string m_userName = string.Empty;
		private string m_groupName = string.Empty;
		private string m_prefix = string.Empty;

		#endregion

		#region Private constants

		// Excluding the header checksum the start offset within the header
		private static readonly int HeaderChecksumOffset = 148; // The number of characters before the header checksum field.

		// The lengths of item data fields.
		private static readonly int NameLength = 100;
		private static readonly int PermissionsLength = 8;
		private static readonly int UserIDLength = 8;
		private static readonly int GroupIDLength = 8;
		private static readonly int SizeLength = 12;
		private static readonly int LastModifiedDateTimeLength = 12;
		private static readonly int HeaderChecksumLength = 8;
		private static readonly int HeaderTypeLength = 1;
		private static readonly int LinkNameLength = 100;
		private static readonly int MagicFieldLength = 8; // The format and version of the storage item.
		private static readonly int UserNameLength = 32;
		private static readonly int GroupNameLength = 32;
		private static readonly int DeviceMajorNumberLength = 8;
		private static readonly int DeviceMinorNumberLength = 8;
		private static readonly int PrefixLength = 155;
		private static readonly int HeaderFillingLength = 12;

		// Currently we support the USTar format.
		private static readonly string USTarMagic = "ustar\000";
		/// <summary>
		/// This is the GNU magic: "ustar" followed by two spaces and a NUL, 8 bytes in all.
		/// </summary>
		private static readonly string GNUTarMagic = "ustar\x20\x20\x00";

		#endregion
	}
}
