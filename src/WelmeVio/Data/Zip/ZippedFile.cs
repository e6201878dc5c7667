using System;
using System.IO;
using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Represents a file inside a ZIP file.
	/// </summary>
	public class ZippedFile : AbstractFile
	{
		/// <summary>
		/// The zip handler for the rest of the zipped files.
		/// </summary>
		private ZipHandler m_zipHandler;

		/// <summary>
		/// The full name of the file inside the ZIP file.
		/// </summary>
		private string m_fullName = string.Empty;

		/// <summary>
		/// Creates a limbo <see cref="ZippedFile"/> object.
		/// </summary>
		/// <param name="zipFile">The ZIP file containing the destination ZIP file.</param>
		/// <param name="fileName">The name of the file in the ZIP file. It can be any relative path.</param>
		public ZippedFile(AbstractFile zipFile, string fileName)
			: this(FileSystemEvents.Empty, null, zipFile, fileName)
		{
		}

		/// <summary>
		/// Creates a limbo <see cref="ZippedFile"/>.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="zipFile">
		/// The ZIP file containing this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="fileName">The name of the file in the ZIP file. It can be any relative path.</param>
		public ZippedFile(FileSystemEvents events, object userData, AbstractFile zipFile, string fileName)
		{
			// Every argument is checked before a session or handler is created, so a rejected name
			// never registers this object with a shared ZipHandler.
			if(events == null)
				throw new ArgumentNullException("events");
			if(zipFile == null)
				throw new ArgumentNullException("zipFile");
			if(fileName == null)
				throw new ArgumentNullException("fileName");

			// Only trailing whitespace is trimmed; leading spaces stay part of the name. A name
			// made only of whitespace trims to empty and is rejected just below.
			fileName = fileName.TrimEnd();
			if(fileName.Length == 0)
				throw new ArgumentException("The file name is empty or contains only whitespace.", "fileName");

			// The invalid-character check runs before separators are normalized, so both '/' and
			// '\' reach this test unchanged.
			if(fileName.IndexOfAny(InvalidChars) != -1)
				throw new ArgumentException("The file name contains invalid characters.", "fileName");

			// Convert to windows paths
			fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			// After normalization a trailing '/' or '\' both end up as the directory separator, so
			// "docs/" and "docs\" are both rejected as folder names.
			if(fileName.EndsWith(Path.DirectorySeparatorChar.ToString())) // Not a file
				throw new ArgumentException("The file name represents a folder.", "fileName");

			// Every full name is kept rooted with a leading separator, e.g. "a/b.txt" becomes
			// "\a\b.txt". The handler lookups and the parent-name logic in DoParentFolder expect
			// this form.
			if(!fileName.StartsWith(Path.DirectorySeparatorChar.ToString()))
				fileName = Path.DirectorySeparatorChar + fileName;

			// The session is created with this object as its source and is only used to obtain the
			// shared handler for the archive.
			FileSystemEventsSession session = events.CreateSession(this, userData);

			// GetZipHandler is paired with RemoveZipHandler in the finalizer. If this call throws,
			// m_zipHandler stays null and the finalizer skips the removal.
			m_zipHandler    = ZipHandler.GetZipHandler(session, zipFile);
			m_fullName        = fileName;
		}

		/// <summary>
		/// Gets the compression level of the file. Returns <see cref="Compression.CompressionLevel.Normal"/> for folders or empty files.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual CompressionLevel CompressionLevel
		{
			get
			{
				try
				{
					return GetItemHandler().CompressionLevel;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the compression method of the file.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual CompressionMethod CompressionMethod
		{
			get
			{
				try
				{
					return GetItemHandler().CompressionMethod;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the CRC32 hash of the file.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual int Crc32
		{
			get
			{
				try
				{
					// The unsigned checksum is reinterpreted as a signed int, so a CRC of
					// 0xFFFFFFFF is returned as -1. Compare values with an unchecked cast back to
					// uint.
					return (int) GetItemHandler().Crc32;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the compressed size of the file. Returns 0 for folders or empty files.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file or the file does not exist.</exception>
		public virtual long CompressedSize
		{
			get
			{
				try
				{
					return GetItemHandler().CompressedSize;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the comment of this object.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual string Comment
		{
			get
			{
				try
				{
					return GetItemHandler().FileComment;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					GetItemHandler().FileComment = value;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the file is encrypted.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual bool Encrypted
		{
			get
			{
				try
				{
					return GetItemHandler().Encrypted;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the encryption method of this file. Returns <see cref="Zip.EncryptionMethod.Compatible"/> if the file is not encrypted.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual EncryptionMethod EncryptionMethod
		{
			get
			{
				try
				{
					return GetItemHandler().EncryptionMethod;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the encryption strength in bits.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual int EncryptionStrength
		{
			get
			{
				try
				{
					return GetItemHandler().EncryptionStrength;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the multi-disk number. Returns 0 if multi-disk numbers are not specified. 
		/// Otherwise, returns the 1-based disk number.
		/// </summary>
		/// <exception cref="FileSystemException">An error occurred while accessing the ZIP file.</exception>
		public virtual int DiskNumber
		{
			get
			{
				try
				{
					uint result = GetItemHandler().DiskNumber;
					// A stored value of uint.MaxValue means no disk number is present and is
					// reported as 0. Any other value is shifted to 1-based, e.g. a stored 0 reads
					// back as 1 and a stored 2 as 3.
					return result == uint.MaxValue ? 0 : ((int) result) + 1;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the extra headers of the file.
		/// </summary>
		public ExtraHeaders ExtraHeaders
		{
			// This getter calls the handler directly rather than through GetItemHandler and
			// PrepareException, so a null handler or handler errors are not rewrapped here.
			get
			{
				// Only the three recognized signatures map to flags. Any other extra header is
				// ignored, and duplicate records of one signature just set the same flag again.
				ExtraHeaders result = ExtraHeaders.None;
				ZipItemHandler zih = m_zipHandler.GetItemHandler(m_fullName);
				foreach(ExtraHeader eh in zih.ExtraHeaders)
				{
					switch(eh.Signature)
					{
						case FileTimesExtraHeader.FileTimesSignature:
							result |= ExtraHeaders.FileTimes;
							break;

						case ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature:
							result |= ExtraHeaders.ExtendedTimeStamp;
							break;

						case UnicodeExtraHeader.UnicodeSignature:
							result |= ExtraHeaders.Unicode;
							break;
					}
				}
				return result;
			}
			set
			{
				// The value must be a combination of the three known flags. Any extra bit is
				// rejected before the archive is touched, so nothing is left partly changed.
				if((value & (ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp)) != value)
					throw new ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");

				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);

				// AddRefModify and ReleaseModify must stay paired. The finally block guarantees
				// the release even when Find, Add or Remove throws partway through.
				m_zipHandler.AddRefModify(session);
				try
				{
					ZipItemHandler zih = m_zipHandler.GetItemHandler(m_fullName);

					// Each header type is reconciled independently: it is added only when the flag
					// is set and it is absent, and removed only when the flag is clear and it is
					// present. Setting the same value twice therefore leaves the archive
					// unchanged.
					ExtraHeader unicode = zih.ExtraHeaders.Find(UnicodeExtraHeader.UnicodeSignature);
					if((value & ExtraHeaders.Unicode) == ExtraHeaders.Unicode)
					{
						if(unicode == null)
						{
							zih.ExtraHeaders.Add(new UnicodeExtraHeader());
							// The handler is marked dirty only when a header was actually added or
							// removed, so a no-op assignment does not force a rewrite.
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(unicode != null)
						{
							zih.ExtraHeaders.Remove(unicode);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}

					ExtraHeader fileTimes = zih.ExtraHeaders.Find(FileTimesExtraHeader.FileTimesSignature);
					if((value & ExtraHeaders.FileTimes) == ExtraHeaders.FileTimes)
					{
						if(fileTimes == null)
						{
							zih.ExtraHeaders.Add(new FileTimesExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(fileTimes != null)
						{
							zih.ExtraHeaders.Remove(fileTimes);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}

					ExtraHeader extendedTimeStamp = zih.ExtraHeaders.Find(ExtendedTimeStampExtraHeader.ExtendedTimeStampSignature);
					if((value & ExtraHeaders.ExtendedTimeStamp) == ExtraHeaders.ExtendedTimeStamp)
					{
						if(extendedTimeStamp == null)
						{
							zih.ExtraHeaders.Add(new ExtendedTimeStampExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(extendedTimeStamp != null)
						{
							zih.ExtraHeaders.Remove(extendedTimeStamp);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
		}

		/// <summary>
		/// Gets the File System Object that contains this <see cref="WelmeVio.Data.FileSystem.AbstractFile"/> object.
		/// </summary>
		/// <value>The File System Object that contains this <see cref="WelmeVio.Data.FileSystem.AbstractFile"/> object.</value>
		public override AbstractFile HostFile
		{
			get
			{
				// The host is whatever archive file the shared handler last used, not necessarily
				// the AbstractFile passed to the constructor.
				return m_zipHandler.LastZipFile;
			}
		}

		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="decryptionPassword">If the file is encrypted, this is the decryption password.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenRead(string decryptionPassword)
		{
			return OpenRead(FileShare.Read, decryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="decryptionPassword">If the file is encrypted, this is the decryption password.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenRead(FileShare share, string decryptionPassword)
		{
			return OpenRead(FileSystemEvents.Empty, null, share, decryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="decryptionPassword">If the file is encrypted, this is the decryption password.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenRead(FileSystemEvents events, object userData, string decryptionPassword)
		{
			return OpenRead(events, userData, FileShare.Read, decryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="decryptionPassword">If the file is encrypted, this is the decryption password.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenRead(FileSystemEvents events, object userData, FileShare share, string decryptionPassword)
		{
			if(events == null)
				throw new ArgumentNullException("events");
			// Reading allows only FileShare.None or FileShare.Read; any other sharing mode is
			// refused before a session is created.
			if(share != FileShare.None && share != FileShare.Read)
				throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);

			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);
				// The session's current item is set before opening so that events raised during
				// the open refer to this file.
				session.CurrentItem = this;

				return DoOpenRead(session, share, decryptionPassword);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing.
		/// </summary>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			return OpenWrite(overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing. If the file already exists, it is overwritten.
		/// </summary>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <param name="encryptionMethod">The encryption method to use.</param>
		/// <param name="encryptionStrength">The key length to use, in bits. -1 if not specified.</param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			return OpenWrite(FileSystemEvents.Empty, null, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing.
		/// </summary>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			return OpenWrite(FileSystemEvents.Empty, null, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			return OpenWrite(events, userData, overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing. If the file already exists, it is overwritten.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <param name="encryptionMethod">The encryption method to use.</param>
		/// <param name="encryptionStrength">The key length to use, in bits. -1 if not specified.</param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(FileSystemEvents events, object userData, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			if(events == null)
				throw new ArgumentNullException("events");
			// The read-only check reads Attributes, which goes through the archive. This check
			// runs outside the try block, so its errors are not passed through PrepareException
			// here.
			if((Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				throw new ItemIsReadOnlyException(this);

			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);
				session.CurrentItem = this;

				// This overload always overwrites and forces FileShare.None, so it never needs the
				// overwrite and share checks done in the other writer.
				return DoOpenWrite(session, true, FileShare.None, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Opens the file in the ZIP file for writing.
		/// </summary>
		/// <param name="events">
		/// The <see cref="FileSystemEvents"/> object to use for the members of this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="userData">
		/// The user data to use for the file system events fired by this new <see cref="ZippedFile"/> object.
		/// </param>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <returns>An compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="ItemDoesNotExistException">The item has not been created.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to open a read only file for writing.
		/// </exception>
		/// <exception cref="FileSystemNotSupportedException">The underlaying file system does not support the operation.</exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		public Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			if(events == null)
				throw new ArgumentNullException("events");
			// Appending is not supported, so overwrite must be true. The checks run in order:
			// overwrite, then read-only, then sharing.
			if(!overwrite)
				throw new FileSystemNotSupportedException(this);
			if((Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				throw new ItemIsReadOnlyException(this);
			if(share != FileShare.None)
				throw new FileSystemNotSupportedException(
					"ZippedFile objects can only be opened with FileShare.None for writing.",	this);

			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);
				session.CurrentItem = this;

				// This path calls the six-argument DoOpenWrite, which always uses
				// EncryptionMethod.Compatible with strength 0 regardless of the handler defaults.
				return DoOpenWrite(session, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}
		#region Internal

		/// <summary>
		/// Creates a <see cref="ZippedFile"/> out of an existing <see cref="ZipHandler"/>.
		/// </summary>
		/// <param name="handler">The <see cref="ZipHandler"/> that owns the file.</param>
		/// <param name="fullName">The full name of the file.</param>
		internal ZippedFile(ZipHandler handler, string fullName)
		{
			if(handler == null)
				throw new ArgumentNullException("handler");
			if(fullName == null)
				throw new ArgumentNullException("fullName");

			// This uses the handler-based overload of GetZipHandler, and the finalizer pairs it
			// with RemoveZipHandler. The name is stored as given, so callers must pass it already
			// rooted and normalized.
			m_zipHandler = ZipHandler.GetZipHandler(handler);
			m_fullName = fullName;
		}

		#endregion

		#region Destructor
		/// <summary>
		/// Destructor.
		/// </summary>
		~ZippedFile()
		{
			// m_zipHandler is null when construction failed before the handler was obtained; only
			// a handler that was actually acquired is released.
			if(m_zipHandler != null)
				ZipHandler.RemoveZipHandler(m_zipHandler);
		}
		#endregion

		#region AbstractFileSystemItem members

		/// <summary>
		/// Gets or sets the name of the item.
		/// </summary>
		/// <value>The name of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading or setting this value.</exception>
		protected override string DoName
		{
			get
			{
				try
				{
					// Path.GetFileName of the stored full name is passed through
					// StringCheck.ReplaceNull, so a null from the path API does not escape as the
					// name.
					return StringCheck.ReplaceNull(Path.GetFileName(m_fullName));
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					ZipItemHandler zih = GetItemHandler();
					// The new name is joined to the parent's full name. m_fullName is updated only
					// after the handler accepts the rename, so a failed rename leaves this object
					// pointing at the old entry.
					zih.FullName = ZipHandler.GetParentFullName(m_fullName) + value;		// can throw
					// The name is read back from the handler rather than built locally, so
					// m_fullName follows whatever form the handler stored.
					m_fullName = zih.FullName;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the full name of the item.
		/// </summary>
		/// <value>The full name of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading this value.</exception>
		protected override string DoFullName
		{
			get
			{
				try
				{
					return m_fullName;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the attributes of the item.
		/// </summary>
		/// <value>The attributes of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading or setting this value.</exception>
		protected override FileAttributes DoAttributes
		{
			get
			{
				try
				{
					return GetItemHandler().FileAttributes;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					GetItemHandler().FileAttributes = value;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the file system supports creation date times.
		/// </summary>
		/// <value>Whether the file system supports creation date times.</value>
		/// <exception cref="FileSystemException">
		/// The underlaying file system thrown an exception while accessing this value.
		/// </exception>
		protected override bool DoHasCreationDateTime
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the creation date and time of the item.
		/// </summary>
		/// <value>The creation date and time of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading or setting this value.</exception>
		protected override DateTime DoCreationDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().CreationDateTime;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					GetItemHandler().CreationDateTime = value;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets or sets the last write date and time of the item.
		/// </summary>
		/// <value>The last write date and time of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading or setting this value.</exception>
		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastModifiedDateTime;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					// DateTime.MinValue is treated as "no value" and skipped, so copying an unset
					// timestamp leaves the stored one untouched.
					if(value != DateTime.MinValue)
						GetItemHandler().LastModifiedDateTime = value;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the file system supports last access date times.
		/// </summary>
		/// <value>Whether the file system supports last access date times.</value>
		/// <exception cref="FileSystemException">
		/// The underlaying file system thrown an exception while accessing this value.
		/// </exception>
		protected override bool DoHasLastAccessDateTime
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the last access date and time of the item.
		/// </summary>
		/// <value>The last access date and time of the item.</value>
		/// <exception cref="FileSystemNotSupportedException">
		/// The underlaying file system does not support the operation.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while reading or setting this value.</exception>
		protected override DateTime DoLastAccessDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastAccessDateTime;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
			set
			{
				try
				{
					GetItemHandler().LastAccessDateTime = value;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the file system folder that contains this item.
		/// </summary>
		/// <value>The file system folder that contains this item.</value>
		/// <exception cref="FileSystemException">
		/// An error occurred while reading the item's parent folder.
		/// </exception>
		protected override AbstractFolder DoParentFolder
		{
			get
			{
				try
				{
					string parentFullName = ZipHandler.GetParentFullName(m_fullName);
					// A parent name of length 1 is the lone root separator, e.g. "\b.txt" has
					// parent "\". That parent is the archive itself, not a ZippedFolder.
					if(parentFullName.Length == 1)
						return new ZipArchive(m_zipHandler);
					return new ZippedFolder(m_zipHandler, parentFullName);
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the file system folder that is the root folder for the item.
		/// </summary>
		/// <value>The file system folder that is the root folder for the item.</value>
		/// <exception cref="FileSystemException">
		/// An error occurred while obtaining the item's root folder.
		/// </exception>
		protected override AbstractFolder DoRootFolder
		{
			get
			{
				try
				{
					return new ZipArchive(m_zipHandler);
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this item exists in the file system.
		/// </summary>
		/// <value>Whether this item  exists in the file system.</value>
		/// <exception cref="FileSystemException">An error occurred while reading this value.</exception>
		protected override bool DoExists
		{
			get
			{
				try
				{
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);

					// The handler is refreshed first so that existence reflects the archive's
					// current state rather than cached data.
					m_zipHandler.Refresh(session);
					return GetItemHandler().Exists;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Gets the uncompressed size of the file.
		/// </summary>
		/// <value>The size of the file in bytes.</value>
		/// <exception cref="ItemDoesNotExistException">Attempted to read the size of a file that does not exist.</exception>
		/// <exception cref="FileSystemException">
		/// An error occurred while obtaining the file size from the underlyng file system.
		/// </exception>
		protected override long DoSize
		{
			get
			{
				// Existence is checked first, so asking for the size of a missing entry raises
				// ItemDoesNotExistException rather than returning a stale or zero size.
				if(!Exists)
					throw new ItemDoesNotExistException(this);

				try
				{
					return GetItemHandler().UncompressedSize;
				}
				catch(Exception ex)
				{
					throw PrepareException(ex);
				}
			}
		}

		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="session">The file system events session to use when opening the file.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
		/// <exception cref="FileSystemNotSupportedException">
		/// File system does not support the specified <see cref="FileShare"/>.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		protected override Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			try
			{
				if(!Exists)
					throw new ItemDoesNotExistException(this);
				if(share != FileShare.None && share != FileShare.Read)
					throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);

				// The base-class read path has no password parameter, so it falls back to the
				// handler's default decryption password.
				return DoOpenRead(session, share, m_zipHandler.DefaultDecryptionPassword);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}
		
		/// <summary>
		/// Opens the file in the ZIP file for read.
		/// </summary>
		/// <param name="session">The file system events session to use when opening the file.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="decryptionPassword">The password to use for decryption.</param>
		/// <returns>An uncompressed <see cref="Stream"/> with read access.</returns>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		protected virtual Stream DoOpenRead(FileSystemEventsSession session, FileShare share, string decryptionPassword)
		{
			try
			{
				return GetItemHandler().OpenRead(session, share, decryptionPassword);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Opens the file for write in the ZIP file.
		/// </summary>
		/// <param name="session">The file system events session to use when opening the file.</param>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <returns>A compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		protected override Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			try
			{
				if(!Exists)
					throw new ItemDoesNotExistException(this);
				if(!overwrite)
					throw new FileSystemNotSupportedException(this);
				if((Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					throw new ItemIsReadOnlyException(this);
				if(share != FileShare.None)
					throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None for writing.", this);

				// The base-class write path uses all of the handler's defaults, including the
				// encryption method and strength, unlike the six-argument overload.
				return DoOpenWrite(session, overwrite, share, m_zipHandler.DefaultCompressionMethod, m_zipHandler.DefaultCompressionLevel, m_zipHandler.DefaultEncryptionPassword, m_zipHandler.DefaultEncryptionMethod, m_zipHandler.DefaultEncryptionStrength);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Opens the file for write in the ZIP file.
		/// </summary>
		/// <param name="session">The file system events session to use when opening the file.</param>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <returns>A compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		protected virtual Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share,
			CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			try
			{
				// Encryption is fixed to the Compatible method with strength 0 on this path,
				// whatever the handler defaults are.
				return GetItemHandler().OpenWrite(share, compressionMethod, compressionLevel, encryptionPassword, EncryptionMethod.Compatible, 0);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Opens the file for write in the ZIP file.
		/// </summary>
		/// <param name="session">The file system events session to use when opening the file.</param>
		/// <param name="overwrite">
		///  Specifies whether this method should overwrite the file if it 
		///  already exists. True to ignore previous data in the file; 
		/// otherwise, false.</param>
		/// <param name="share">Specifies if other processes can share the pointed file. See <see cref="FileShare"/> values.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">
		/// The encryption password to use. Specify an empty string to store the file unencrypted.
		/// </param>
		/// <param name="encryptionMethod">The encryption method to use.</param>
		/// <param name="encryptionStrength">The key length to use, in bits. -1 if not specified.</param>
		/// <returns>A compressed and encrypted <see cref="Stream"/> with write access.</returns>
		/// <exception cref="FileSystemException">An error occurred while opening the file.</exception>
		protected virtual Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			try
			{
				return GetItemHandler().OpenWrite(share, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}
		
		/// <summary>
		/// Creates the file in the ZIP file.
		/// </summary>
		/// <param name="session">The file system events session to use when creating the file.</param>
		/// <exception cref="ItemAlreadyExistsException">The file already exists.</exception>
		/// <exception cref="FileSystemException">An error occurred while creating the file.</exception>
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			try
			{
				// Creation fails if the entry already exists, and the parent must exist too. A
				// missing parent is treated as an internal error, because callers are expected to
				// create folders first.
				if(Exists)
					throw new ItemAlreadyExistsException(this);

				if(!ParentFolder.Exists)
					throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);

				// The modify reference is held only around the structural change, and the finally
				// block releases it even when Create throws.
				m_zipHandler.AddRefModify(session);
				try
				{
					GetItemHandler().Create();
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Deletes the file in the ZIP file.
		/// </summary>
		/// <param name="session">The file system events session to use when deleting the file.</param>
		/// <exception cref="ItemDoesNotExistException">The file does not exist.</exception>
		/// <exception cref="ItemIsReadOnlyException">
		/// An attempt was made to delete a read-only file.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while deleting the file.</exception>
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			try
			{
				if(!Exists)
					throw new ItemDoesNotExistException(this);
				// Read-only files cannot be deleted. This is checked before the modify reference
				// is taken, so a refusal acquires nothing.
				if((Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					throw new ItemIsReadOnlyException(this);

				m_zipHandler.AddRefModify(session);
				try
				{
					GetItemHandler().Delete();
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}

		/// <summary>
		/// Refreshes all of the file's own properties and the properties in the <see cref="AbstractFileSystemItem.WeakProperties"/> collection.
		/// </summary>
		/// <param name="session">The file system events session to use when refreshing the file.</param>
		/// <exception cref="FileSystemException">An error occurred while refreshing properties.</exception>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			try
			{
				m_zipHandler.Refresh(session);
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}
		}
		#endregion

		#region AbstractFile members

		/// <summary>
		/// Ensures that the specified date is valid for the underlying file system.
		/// </summary>
		/// <param name="value">The <see cref="DateTime"/> object to evaluate.</param>
		protected override void EnsureDateIsValid(DateTime value)
		{
		}

		#endregion
		
		/// <summary>
		/// Determines whether this instance is the same object as the target object.
		/// </summary>
		/// <param name="target">The target object to compare with the current instance.</param>
		/// <returns>
		/// true if this instance and <paramref name="target"/> refer to the same object; otherwise, false.
		/// </returns>
		public override bool IsSameAs(FileSystemItem target)
		{
			// Check for nulls
			if(target == null)
				return false;

			// Are they the same type?
			ZippedFile item = target as ZippedFile;
			if(item == null)
				return false;

			// Two files are the same only when they share one handler instance and have exactly
			// matching full names; the name comparison is ordinal and case-sensitive.
			return m_zipHandler == item.m_zipHandler && m_fullName == item.m_fullName;
		}

		/// <summary>
		/// Determines whether this file has a relative path or a full one.
		/// </summary>
		/// <param name="path">The path to evaluate.</param>
		/// <returns>Whether this file has a relative path or a full one.</returns>
		protected override bool IsPathRooted(string path)
		{
			// Paths are always treated as relative to the archive, even when they start with a
			// separator.
			return false;
		}

		/// <summary>
		/// Copies properties from a source item to this item.
		/// </summary>
		/// <param name="session">The file system events session to use when copying properties.</param>
		/// <param name="sourceItem">The source item.</param>
		/// <exception cref="FileSystemNotSupportedException">
		/// A property could not be copied because the file system does not support it.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while copying properties.</exception>
		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			// The last-write time is copied only when the handler's defaults use Compatible
			// encryption with a non-empty password. Any failure in that copy is swallowed, so
			// applying properties never fails because of it.
			if(m_zipHandler.DefaultEncryptionPassword.Length > 0 && m_zipHandler.DefaultEncryptionMethod == EncryptionMethod.Compatible && sourceItem.HasLastWriteDateTime)
			{
				try
				{
					LastWriteDateTime = sourceItem.LastWriteDateTime;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Copies properties from this item to a target item.
		/// </summary>
		/// <param name="session">The file system events session to use when copying properties.</param>
		/// <param name="targetItem">The target item.</param>
		/// <exception cref="FileSystemNotSupportedException">
		/// A property could not be copied because the file system does not support it.
		/// </exception>
		/// <exception cref="FileSystemException">An error occurred while copying properties.</exception>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
			try
			{
				ZippedFile targetZF = targetItem as ZippedFile;
				if(targetZF != null)
				{
					try
					{
						// Comments are carried over only to another ZippedFile or ZippedFolder. A
						// FileSystemException while copying the comment is ignored, so the
						// base-class properties are still applied.
						targetZF.Comment = Comment;
					}
					catch(FileSystemException)
					{
					}
				}
				else
				{
					ZippedFolder targetZFol = targetItem as ZippedFolder;
					if(targetZFol != null)
					{
						try
						{
							targetZFol.Comment = Comment;
						}
						catch(FileSystemException)
						{
						}
					}
				}
			}
			catch(Exception ex)
			{
				throw PrepareException(ex);
			}

			// The base-class properties are applied after the comment, and outside the try block,
			// so errors raised here are not rewrapped by PrepareException.
			base.DoApplyPropertiesTo (session, targetItem);
		}

		/// <summary>
		/// Gets the <see cref="ZipItemHandler"/> representing the item.
		/// </summary>
		/// <returns>The <see cref="ZipItemHandler"/> representing the item.</returns>
		/// <exception cref="FileSystemInternalException">
		/// The ZIP handler did not return any item handler. This should not happen.
		/// </exception>
		private ZipItemHandler GetItemHandler()
		{
			ZipItemHandler zih = m_zipHandler.GetItemHandler(m_fullName);
			// A null handler is reported as an internal error instead of a NullReferenceException
			// at each caller.
			if(zih == null)
				throw new FileSystemInternalException("The main ZipHandler did not return a valid ZipItemHandler.");

			return zih;
		}

		/// <summary>
		/// Makes sure that the file control does not wrap the file system object.
		/// </summary>
		/// <param name="except">The exception to proccess.</param>
		/// <returns>
		/// The exception represented in a FileControl-friendly format so that it gets correctly displayed.
		/// </returns>
		private Exception PrepareException(Exception except)
		{
			// File-system exceptions are returned as the same instance, with the archive and the
			// item filled in only where they are missing, so values set deeper in the call are
			// kept.
			if(except is FileSystemException)
			{
				if(except is ZipException)
				{
					ZipException ze = (ZipException) except;
					if(ze.ZipFile == null)
						ze.ZipFile = m_zipHandler.LastZipFile;
				}

				FileSystemException fse = (FileSystemException) except;
				if(fse.Item == null)
					fse.Item = this;

				return fse;
			}

			// A NotSupportedException is wrapped so that callers see the file-system "not
			// supported" type. Other exceptions are passed on only if ExceptionFilter marks them
			// public; everything else becomes an internal error tied to this file.
			if(except is NotSupportedException)
				return new FileSystemNotSupportedException(this, except);

			if(ExceptionFilter.IsPublicException(except))
				return except;

			return new FileSystemInternalException(this, except);
		}
	}
}
