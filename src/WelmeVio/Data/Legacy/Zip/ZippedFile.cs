using System;
using System.ComponentModel;
using System.IO;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Zip;

namespace WelmeVio.Data.Legacy.Zip
{
	/// <summary>
	/// Represents a file stored in a ZIP archive.
	/// </summary>
	/// <remarks>
	/// <para>
	/// ZippedFile objects are platform independent. That is, 
	/// the full name of the file and the full names of all folders in 
	/// the hierarchy that lead to it are the same under Windows, Unix, 
	/// or any other platform. 
	/// </para>
	/// <para>
	/// Zipped files only support reading and writing.  Copy, Move and Rename operations
	/// are not supported for ZippedFile objects.  However, if specifying a ZippedFile as 
	/// the source it is possible to move or copy that file to elsewhere in the ZIP archive 
	/// by specifying a destination of a ZippedFile.
	/// </para>
	/// </remarks>
	/// <example>
	/// <code>
	/// // open an existing ZIP archive
	/// ZipArchive zipArc = new ZipArchive(@"c:\temp\Archive.zip");
	/// 
	/// // iterate the files and folders
	/// foreach(FileSystemItem item in zipArc.Items)
	/// {
	///		if(item is ZippedFile)
	///		{
	///			Console.WriteLine("File with name {0}", item.FullName);
	///		}
	///		else
	///		{
	///			Console.WriteLine("Folder with name {0}", item.FullName);
	///		}
	///	}
	/// </code>
	/// </example>
	/// <seealso cref="ZipArchive"/>
	/// <seealso cref="ZippedFolder"/>
	/// <seealso cref="AbstractFile"/>
	public class ZippedFile : AbstractFile
	{
		#region ZippedFile(AbstractFile, string)

		/// <summary>
		/// Initializes a new <see cref="ZippedFile"/> instance with the specified 
		/// zip file to operate on and the name of the file in that zip to represent.
		/// </summary>
		/// <param name="zipFile">The zip file which is to contain the file.</param>
		/// <param name="fileName">The name of the file that this instance is to represent.  
		/// The name must be a valid file name and can contain either forward or backslashes 
		/// known as <see cref="System.IO.Path.AltDirectorySeparatorChar">Path.AltDirectorySeparatorChar</see> 
		/// and <see cref="System.IO.Path.DirectorySeparatorChar">Path.DirectorySeparatorChar</see> 
		/// respectively.</param>
		/// <remarks>
		/// <para>
		/// The zip file specified, if one is being created or written to, can be manipulated 
		/// via the <see cref="ZippedFile.HostFile"/> property to specify further properties.
		/// </para>
		/// <para>All relative paths are resolved to the current directory of a process.</para>
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="zipFile"/> or <paramref name="fileName"/> are null.</exception>
		/// <exception cref="ArgumentException"><paramref name="fileName"/> is invalid.</exception>
		public ZippedFile(AbstractFile zipFile, string fileName) : this(FileSystemEvents.Empty, null, zipFile, fileName)
		{
		}

		#endregion
		#region ZippedFile(FileSystemEvents, object, AbstractFile, string)

		/// <summary>
		/// Initializes a new <see cref="ZippedFile"/> instance with the specified 
		/// zip file to operate on and the name of the file in that zip to represent.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage events for.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="zipFile">The zip file which is to contain the file.</param>
		/// <param name="fileName">The name of the file that this instance is to represent.  
		/// The name must be a valid file name and can contain either forward or backslashes 
		/// known as <see cref="System.IO.Path.AltDirectorySeparatorChar">Path.AltDirectorySeparatorChar</see> 
		/// and <see cref="System.IO.Path.DirectorySeparatorChar">Path.DirectorySeparatorChar</see> 
		/// respectively.</param>
		/// <remarks>
		/// <para>
		/// The zip file specified, if one is being created or written to, can be manipulated 
		/// via the <see cref="ZippedFile.HostFile"/> property to specify further properties.
		/// </para>
		/// <para>All relative paths are resolved to the current directory of a process.</para>
		/// </remarks>
		/// <exception cref="ArgumentNullException"><paramref name="events"/>, <paramref name="zipFile"/> or <paramref name="fileName"/> are null.</exception>
		/// <exception cref="ArgumentException"><paramref name="fileName"/> is invalid.</exception>
		public ZippedFile(FileSystemEvents events, object userData, AbstractFile zipFile, string fileName)
		{
			if(events == null)
			{
				throw new ArgumentNullException("events");
			}
			if(zipFile == null)
			{
				throw new ArgumentNullException("zipFile");
			}
			if(fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}

			// Only trailing whitespace is trimmed, and this happens before the checks below. So
			// "a.txt   " is accepted as "a.txt", while leading spaces stay part of the name.
			fileName = fileName.TrimEnd();
			if(fileName.Length == 0)
			{
				throw new ArgumentException("The file name is empty or contains only whitespace.", "fileName");
			}
			// Invalid characters are checked before separators are unified. Both separator
			// characters therefore have to pass the InvalidChars test for paths with folders to be
			// accepted.
			if(fileName.IndexOfAny(InvalidChars) != -1)
			{
				throw new ArgumentException("The file name contains invalid characters.", "fileName");
			}
			// After this line only DirectorySeparatorChar appears in the name, so the EndsWith and
			// StartsWith checks below need to test one character only.
			fileName = fileName.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			
			// A trailing separator would make the name a folder. For example, "docs/" becomes
			// "\docs\" on Windows and is rejected here.
			if(fileName.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				throw new ArgumentException("The file name represents a folder.", "fileName");
			}
			// Names are stored rooted at the archive. "docs/a.txt" becomes "\docs\a.txt" on
			// Windows, and a name that already starts with a separator is left as it is.
			if(!fileName.StartsWith(Path.DirectorySeparatorChar.ToString()))
			{
				fileName = Path.DirectorySeparatorChar + fileName;
			}

			// The session is created only after every argument check has passed, so invalid input
			// throws before any event session or zip handler is set up.
			FileSystemEventsSession session = events.CreateSession(this, userData);
			
			// The handler is obtained last, so a failure in the name checks never takes a handler
			// that the finalizer would later have to release.
			m_zipHandler = ZipHandler.GetZipHandler(session, zipFile);
			m_fullName = fileName;
		}

		#endregion
		#region ZippedFile(ZipHandler, string)

		/// <summary>
		/// Used inside the library when a handler already exists. The name is stored unnormalized,
		/// so callers must pass a name already in the rooted, separator-normalized form the public
		/// constructor produces.
		/// </summary>
		internal ZippedFile(ZipHandler handler, string fullName)
		{
			if(handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if(fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}

			// The handler is passed through GetZipHandler instead of being stored directly, so
			// this instance takes its own share. That share is what the finalizer gives back.
			m_zipHandler = ZipHandler.GetZipHandler(handler);
			m_fullName = fullName;
		}

		#endregion
		#region Destructor

		/// <summary>
		/// Destructs the zip file.
		/// </summary>
		~ZippedFile()
		{
			// The field can be null if a constructor threw before assigning it, for example on a
			// null argument. Releasing is then skipped.
			if(m_zipHandler != null)
			{
				ZipHandler.RemoveZipHandler(m_zipHandler);
			}
		}

		#endregion

		#region CompressionLevel

		/// <summary>
		/// Gets the compression level of the file.
		/// </summary>
		/// <value>A <see cref="CompressionLevel"/> value.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <see cref="CompressionLevel.Normal"/> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual CompressionLevel CompressionLevel
		{
			get
			{
				try
				{
					// Every getter and setter here goes through GetItemHandler and
					// PrepareException, so callers only ever see mapped exceptions carrying this
					// item.
					return GetItemHandler().CompressionLevel;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region CompressionMethod

		/// <summary>
		/// Gets the compression method of the file.
		/// </summary>
		/// <value>A <see cref="CompressionMethod"/> value.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <see cref="CompressionMethod.Stored"/> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual CompressionMethod CompressionMethod
		{
			get
			{
				try
				{
					return GetItemHandler().CompressionMethod;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region Crc32

		/// <summary>
		/// Gets the CRC32 checksum of the file.
		/// </summary>
		/// <value>The CRC32 checksum of the file, or 0 if it is not known.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is 0 and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual int Crc32
		{
			get
			{
				try
				{
					// The unchecked cast keeps the 32 bits of the checksum and reinterprets them
					// as signed. A stored checksum above int.MaxValue therefore comes back
					// negative; 0xFFFFFFFF, for example, reads as -1.
					return (int)GetItemHandler().Crc32;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region CompressedSize

		/// <summary>
		/// Gets the compressed size of the file.
		/// </summary>
		/// <value>The compressed size of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is 0 and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual long CompressedSize
		{
			get
			{
				try
				{
					return GetItemHandler().CompressedSize;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region Comment

		/// <summary>
		/// Gets or sets the comment of the file.
		/// </summary>
		/// <value>The comment of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <see cref="String.Empty"/> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual string Comment
		{
			get
			{
				try
				{
					return GetItemHandler().FileComment;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}

			set
			{
				try
				{
					// The comment is assigned to the item handler as it is. Any validation of its
					// contents happens in that handler.
					GetItemHandler().FileComment = value;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region Encrypted

		/// <summary>
		/// Gets the value indicating whether the file is encrypted.
		/// </summary>
		/// <value><b>True</b> if the file is encrypted. Otherwise, <b>false</b>.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <b>false</b> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual bool Encrypted
		{
			get
			{
				try
				{
					return GetItemHandler().Encrypted;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region EncryptionMethod

		/// <summary>
		/// Gets the encryption method used to obfuscate the file.
		/// </summary>
		/// <value>The encryption method used to obfuscate the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <see cref="EncryptionMethod.Compatible"/> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual EncryptionMethod EncryptionMethod
		{
			get
			{
				try
				{
					return GetItemHandler().EncryptionMethod;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region EncryptionStrength

		/// <summary>
		/// Gets the encryption strength of the file.
		/// </summary>
		/// <value>The encryption strength of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is 0 and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public virtual int EncryptionStrength
		{
			get
			{
				try
				{
					return GetItemHandler().EncryptionStrength;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DiskNumber

		/// <summary>
		/// Gets the number of the disk in the containing ZIP archive that has the file.
		/// </summary>
		/// <value>The one-based disk number, or 0 if it is not known.</value>
		public virtual int DiskNumber
		{
			get
			{
				try
				{
					uint diskNumber = GetItemHandler().DiskNumber;
					// The item handler reports the disk number zero-based and uses uint.MaxValue
					// for "unknown". This maps unknown to 0 and shifts every other value to
					// one-based, so a stored 0 reads as 1 and a stored 2 reads as 3.
					return diskNumber == uint.MaxValue ? 0 : (int)diskNumber + 1;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region ExtraHeaders

		/// <summary>
		/// Gets or sets the additional headers that this archive is to contain.
		/// </summary>
		/// <value>Zero or more flags that specify important headers for files and folders to have.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// The default value of this property cannot change because it is not persisted anywhere;
		/// the <see cref="FileSystemExceptionEvent"/> event is raised only to report the caught exception and cannot be used to resume the action.
		/// </exception>
		public ExtraHeaders ExtraHeaders
		{
			// This getter reads the handler directly and does not pass through GetItemHandler or
			// PrepareException. Headers whose signature matches none of the three constants add no
			// flag.
			get
			{
				ExtraHeaders headers = ExtraHeaders.None;
				ZipItemHandler handler = m_zipHandler.GetItemHandler(m_fullName);
				
				foreach(ExtraHeader header in handler.ExtraHeaders)
				{
					switch(header.Signature)
					{
						case UnicodeSignature : headers |= ExtraHeaders.Unicode; break;
						case FileTimesSignature : headers |= ExtraHeaders.FileTimes; break;
						case ExtendedTimeStampSignature : headers |= ExtraHeaders.ExtendedTimeStamp; break;
					}
				}

				return headers;
			}
			set
			{
				// The mask is the union of the three supported flags. Any bit outside it makes the
				// masked value differ from the input, so the whole assignment is rejected before
				// the archive is touched.
				if((value & (ExtraHeaders.Unicode | ExtraHeaders.FileTimes | ExtraHeaders.ExtendedTimeStamp)) != value)
				{
					throw new ArgumentException("Unknown extra header flag.", "DefaultExtraHeaders");
				}
				
				// A session on FileSystemEvents.Empty is created here because the property setter
				// has no events or user data to pass on.
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				// The modify reference is taken before any header is added or removed. The finally
				// block releases it even if a change throws part-way through.
				m_zipHandler.AddRefModify(session);
				try
				{
					ZipItemHandler handler = m_zipHandler.GetItemHandler(m_fullName);
					
					// Each of the three headers is handled the same way. It is added only if
					// requested and absent, and removed only if present and not requested. Dirty
					// is set only when something actually changed, so assigning the current value
					// leaves the archive clean.
					ExtraHeader unicodeHeader = handler.ExtraHeaders.Find(UnicodeSignature);
					if((value & ExtraHeaders.Unicode) == ExtraHeaders.Unicode)
					{
						if(unicodeHeader == null)
						{
							// A new header is added with its default contents. Its values are not
							// filled in from the entry here.
							handler.ExtraHeaders.Add(new UnicodeExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(unicodeHeader != null)
						{
							handler.ExtraHeaders.Remove(unicodeHeader);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					
					ExtraHeader fileTimesHeader = handler.ExtraHeaders.Find(FileTimesSignature);
					if((value & ExtraHeaders.FileTimes) == ExtraHeaders.FileTimes)
					{
						if(fileTimesHeader == null)
						{
							handler.ExtraHeaders.Add(new FileTimesExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(fileTimesHeader != null)
						{
							handler.ExtraHeaders.Remove(fileTimesHeader);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					
					ExtraHeader extendedTimeStampHeader = handler.ExtraHeaders.Find(ExtendedTimeStampSignature);
					if((value & ExtraHeaders.ExtendedTimeStamp) == ExtraHeaders.ExtendedTimeStamp)
					{
						if(extendedTimeStampHeader == null)
						{
							handler.ExtraHeaders.Add(new ExtendedTimeStampExtraHeader());
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
					else
					{
						if(extendedTimeStampHeader != null)
						{
							handler.ExtraHeaders.Remove(extendedTimeStampHeader);
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					}
				}
				finally
				{
					// Every AddRefModify must be matched by ReleaseModify. Skipping it on an
					// exception would leave the handler counted as being modified.
					m_zipHandler.ReleaseModify(session);
				}
			}
		}

		#endregion
		#region HostFile

		/// <summary>
		/// Gets the ZIP archive which contains the file.
		/// </summary>
		/// <value>If this item is the archive, <b>null</b>, otherwise an archive item.</value>
		public override AbstractFile HostFile
		{
			get
			{
				// This returns the handler's last zip file, so every item sharing the handler
				// reports the same host.
				return m_zipHandler.LastZipFile;
			}
		}

		#endregion

		#region OpenRead(string)

		/// <overloads>Opens the file and returns a stream to read its content.</overloads>
		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="decryptionPassword">The password to use for decrypting the file content or zero-length string if the content is not encrypted.</param>
		/// <returns>A stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenRead(FileShare,string)"/>
		/// <seealso cref="OpenRead(FileSystemEvents,object,string)"/>
		/// <seealso cref="OpenRead(FileSystemEvents,object,FileShare,string)"/>
		public System.IO.Stream OpenRead(string decryptionPassword)
		{
			// Defaults to FileShare.Read, the wider of the two sharing modes accepted for reading.
			return this.OpenRead(FileShare.Read, decryptionPassword);
		}

		#endregion
		#region OpenRead(FileShare. string)

		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="decryptionPassword">The password to use for decrypting the file content or zero-length string if the content is not encrypted.</param>
		/// <returns>A stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenRead(string)"/>
		/// <seealso cref="OpenRead(FileSystemEvents,object,string)"/>
		/// <seealso cref="OpenRead(FileSystemEvents,object,FileShare,string)"/>
		public System.IO.Stream OpenRead(System.IO.FileShare share, string decryptionPassword)
		{
			return this.OpenRead(FileSystemEvents.Empty, null, share, decryptionPassword);
		}

		#endregion
		#region OpenRead(FileSystemEvents, object, string)

		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage error handling.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="decryptionPassword">The password to use for decrypting the file content or zero-length string if the content is not encrypted.</param>
		/// <returns>A stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenRead(string)"/>
		/// <seealso cref="OpenRead(FileShare,string)"/>
		/// <seealso cref="OpenRead(FileSystemEvents,object,FileShare,string)"/>
		public System.IO.Stream OpenRead(FileSystemEvents events, object userData, string decryptionPassword)
		{
			return this.OpenRead(events, userData, FileShare.Read, decryptionPassword);
		}

		#endregion
		#region OpenRead(FileSystemEvents, object, FileShare, string)

		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage events for.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="decryptionPassword">The password to use for decrypting the file content or zero-length string if the content is not encrypted.</param>
		/// <returns>A stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		public System.IO.Stream OpenRead(FileSystemEvents events, object userData, FileShare share, string decryptionPassword)
		{
			if(events == null)
			{
				throw new ArgumentNullException("events");
			}
			// Only FileShare.None and FileShare.Read are accepted. Any other value, including
			// Write or combinations with Read, throws before a session is created.
			if(share != FileShare.None && share != FileShare.Read)
			{
				throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);
			}

			try
			{
				// The session and the stream are created inside the try block, so failures are
				// mapped by PrepareException and carry this item.
				FileSystemEventsSession session = events.CreateSession(this, userData);

				// The current item is set before opening, so event handlers raised during the open
				// see this file as the target.
				session.CurrentItem = this;
				return this.DoOpenRead(session, share, decryptionPassword);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region OpenWrite(bool, CompressionMethod, CompressionLevel, string)

		/// <overloads>Opens the file for writing or modifications.</overloads>
		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			// Writing always uses FileShare.None; the overload below rejects every other share
			// value.
			return this.OpenWrite(overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
		}

		#endregion
		#region OpenWrite(CompressionMethod, CompressionLevel, string, EncryptionMethod, int)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <param name="encryptionMethod">The encryption method to use if encryption is required.</param>
		/// <param name="encryptionStrength">The encryption strength to use if encryption is required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			// This overload has no overwrite parameter. The target overload always opens with
			// overwrite true and FileShare.None.
			return this.OpenWrite(FileSystemEvents.Empty, null, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
		}

		#endregion
		#region OpenWrite(bool, FileShare, CompressionMethod, CompressionLevel, string)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(bool overwrite, System.IO.FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			return this.OpenWrite(FileSystemEvents.Empty, null, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
		}

		#endregion
		#region OpenWrite(FileSystemEvents, object, bool, CompressionMethod, CompressionLevel, string)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage events for.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			return this.OpenWrite(events, userData, overwrite, FileShare.None, compressionMethod, compressionLevel, encryptionPassword);
		}

		#endregion
		#region OpenWrite(FileSystemEvents, object, CompressionMethod, CompressionLevel, string, EncryptionMethod, int)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage events for.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <param name="encryptionMethod">The encryption method to use if encryption is required.</param>
		/// <param name="encryptionStrength">The encryption strength to use if encryption is required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(FileSystemEvents events, object userData, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			// The events check and the read-only check come before the try block. Their exceptions
			// are thrown directly and are not passed through PrepareException.
			if(events == null)
			{
				throw new ArgumentNullException("events");
			}
			// Reading Attributes goes through the item handler. An entry that cannot be resolved
			// therefore fails here, before any stream is opened.
			if((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				throw new ItemIsReadOnlyException(this);
			}

			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);

				session.CurrentItem = this;
				// Overwrite is fixed to true and share to FileShare.None. These are the only
				// values the other write overloads accept.
				return this.DoOpenWrite(session, true, FileShare.None, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region OpenWrite(FileSystemEvents, object, bool, FileShare, CompressionMethod, CompressionLevel, string)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="events">The <see cref="FileSystemEvents"/> instance to manage events for.</param>
		/// <param name="userData">User data to associate with the current sequence of events.
		/// The value of this can be retrieved from within event handlers by using <see cref="FileSystemEventArgs.UserData"/>.</param>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		/// <seealso cref="OpenWrite(bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(bool,FileShare,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,bool,CompressionMethod,CompressionLevel,string)"/>
		/// <seealso cref="OpenWrite(CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		/// <seealso cref="OpenWrite(FileSystemEvents,object,CompressionMethod,CompressionLevel,string,EncryptionMethod,int)"/>
		public System.IO.Stream OpenWrite(FileSystemEvents events, object userData, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			if(events == null)
			{
				throw new ArgumentNullException("events");
			}
			// Only overwriting is supported. Passing false always throws, whether or not the entry
			// exists.
			if(!overwrite)
			{
				throw new FileSystemNotSupportedException(this);
			}
			// The checks run in a fixed order: overwrite, then read-only, then share. A caller
			// that breaks several rules sees the first one in this order.
			if((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				throw new ItemIsReadOnlyException(this);
			}
			if(share != FileShare.None)
			{
				throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None for writing.", this);
			}

			try
			{
				FileSystemEventsSession session = events.CreateSession(this, userData);

				session.CurrentItem = this;
				// This overload carries no encryption method or strength. The six-argument
				// DoOpenWrite fills in EncryptionMethod.Compatible with strength 0.
				return this.DoOpenWrite(session, overwrite, share, compressionMethod, compressionLevel, encryptionPassword);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion

		#region DoName

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the file system item targetted
		/// for the operation that raised the event is this item.
		/// When getting the property, if an exception is thrown, the value of the property is undefined.
		/// </exception>
		protected override string DoName
		{
			get
			{
				try
				{
					// Path.GetFileName returns the part after the last separator, so "\docs\a.txt"
					// gives "a.txt". ReplaceNull ensures the getter never returns null.
					return StringCheck.ReplaceNull(Path.GetFileName(m_fullName));
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
			set
			{
				try
				{
					ZipItemHandler handler = GetItemHandler();
					// The new name is joined to the current parent, so a rename keeps the entry in
					// the same folder. For example, "\docs\a.txt" renamed to "b.txt" becomes
					// "\docs\b.txt".
					handler.FullName = ZipHandler.GetParentFullName(m_fullName) + value;
					// The full name is read back from the handler instead of being recomputed, so
					// this instance keeps whatever form the handler stored. Lookups by m_fullName
					// keep working after the rename.
					m_fullName = handler.FullName;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoFullName

		/// <summary>
		/// Gets the full name of the file.
		/// </summary>
		/// <value>The full name of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <see cref="String.Empty"/> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override string DoFullName
		{
			get
			{
				try
				{
					return m_fullName;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoAttributes

		/// <summary>
		/// Gets or sets the attributes of the file.
		/// </summary>
		/// <value>Attribute flags for the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the file system item targetted
		/// for the operation that raised the event is this item.
		/// When getting the property, if an exception is thrown, the value of the property is undefined.
		/// </exception>
		protected override FileAttributes DoAttributes
		{
			get
			{
				try
				{
					return GetItemHandler().FileAttributes;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
			set
			{
				try
				{
					// Attributes are stored as they are given. A ReadOnly flag set here then
					// blocks OpenWrite and Delete on this file.
					GetItemHandler().FileAttributes = value;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoHasCreationDateTime

		/// <summary>
		/// Gets the value indicating whether the file represents a creation date and time.
		/// </summary>
		/// <value>True.</value>
		protected override bool DoHasCreationDateTime
		{
			get
			{
				return true;
			}
		}

		#endregion
		#region DoCreationDateTime

		/// <summary>
		/// Gets or sets the creation date and time of the file.
		/// </summary>
		/// <value>The creation date and time of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the file system item targetted
		/// for the operation that raised the event is this item.
		/// When getting the property, if an exception is thrown, the value of the property is undefined.
		/// </exception>
		/// <remarks>
		/// <para>
		/// This property represents the creation, last modified and last access date and time of the file.
		/// </para>
		/// <para>
		/// Getting or setting this value will result in the <see cref="LastWriteDateTime"/> 
		/// property returning or setting the same value.
		/// </para>
		/// <para>
		/// <see cref="IsDateTimeNative">IsDateTimeNative</see>: False.  
		/// Date and times are stored and retrieved in UTC format.
		/// </para>
		/// </remarks>
		protected override DateTime DoCreationDateTime
		{
			get
			{
				try
				{
					// The creation time is read from the item handler; the remarks describe it as
					// shared with the other date properties.
					return GetItemHandler().CreationDateTime;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
			set
			{
				try
				{
					GetItemHandler().CreationDateTime = value;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoLastWriteDateTime

		/// <summary>
		/// Gets or sets the last modified date and time of the file.
		/// </summary>
		/// <value>The last modified date and time of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the file system item targetted
		/// for the operation that raised the event is this item.
		/// When getting the property, if an exception is thrown, the value of the property is undefined.
		/// </exception>
		/// <remarks>
		/// <para>
		/// Getting or setting this value will result in the <see cref="CreationDateTime"/> 
		/// and <see cref="LastAccessDateTime"/> properties also returning or setting the same value.
		/// </para>
		/// <para>
		/// <see cref="IsDateTimeNative">IsDateTimeNative</see>: False.  
		/// Date and times are stored and retrieved in UTC format.
		/// </para>
		/// </remarks>
		protected override DateTime DoLastWriteDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastModifiedDateTime;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
			set
			{
				try
				{
					// DateTime.MinValue is ignored, so assigning it leaves the stored modification
					// time unchanged.
					if(value != DateTime.MinValue)
					{
						GetItemHandler().LastModifiedDateTime = value;
					}
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoHasLastAccessDateTime

		/// <summary>
		/// Gets the value indicating whether the file represents a last access date and time.
		/// </summary>
		/// <value>True.</value>
		protected override bool DoHasLastAccessDateTime
		{
			get
			{
				return true;
			}
		}

		#endregion
		#region DoLastAccessDateTime

		/// <summary>
		/// Gets or sets the last access date and time of the file.
		/// </summary>
		/// <value>The last access date and time of the file.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown when setting this property if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the file system item targetted
		/// for the operation that raised the event is this item.
		/// When getting the property, if an exception is thrown, the value of the property is undefined.
		/// </exception>
		/// <remarks>
		/// <para>
		/// Getting or setting this value will result in the <see cref="LastWriteDateTime"/> 
		/// and also the <see cref="CreationDateTime"/> properties returning or 
		/// setting the same value.
		/// </para>
		/// <para>
		/// <see cref="IsDateTimeNative">IsDateTimeNative</see>: False.  
		/// Date and times are stored and retrieved in UTC format.
		/// </para>
		/// </remarks>
		protected override DateTime DoLastAccessDateTime
		{
			get
			{
				try
				{
					return GetItemHandler().LastAccessDateTime;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
			set
			{
				try
				{
					// Unlike the last write setter, this one passes DateTime.MinValue through to
					// the handler.
					GetItemHandler().LastAccessDateTime = value;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoParentFolder

		/// <summary>
		/// Gets the parent folder of the current file.
		/// </summary>
		/// <value>The containing folder, or the archive if the file is at the archive root.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is <b>null</b> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override AbstractFolder DoParentFolder
		{
			get
			{
				try
				{
					string parentFullName = ZipHandler.GetParentFullName(m_fullName);
					// A parent name of length one is the root separator alone. A file at the top
					// level therefore reports the archive itself as its parent instead of a
					// ZippedFolder.
					if(parentFullName.Length == 1)
					{
						// Parent and root objects are built on the same handler each time they are
						// requested, so they refer to the same archive state as this file.
						return new ZipArchive(m_zipHandler);
					}
					return new ZippedFolder(m_zipHandler, parentFullName);
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoRootFolder

		/// <summary>
		/// Gets the root of the file system for the current item.
		/// </summary>
		/// <value>The archive containing the current item.</value>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override AbstractFolder DoRootFolder
		{
			get
			{
				try
				{
					return new ZipArchive(m_zipHandler);
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoExists

		/// <summary>
		/// Gets the value indicating whether the file exists.
		/// </summary>
		/// <value><b>True</b> if the file exists. Otherwise, <b>false</b>.</value>
		/// <remarks>
		/// This property is not subject to any security demands.
		/// </remarks>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is <b>false</b> and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override bool DoExists
		{
			get
			{
				try
				{
					// Exists refreshes the handler from storage before checking. Each call
					// therefore costs a refresh, and it reflects changes made through other
					// objects.
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.Refresh(session);
					return GetItemHandler().Exists;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}
		}

		#endregion
		#region DoSize

		/// <summary>
		/// Gets the size of the file, in bytes.
		/// </summary>
		/// <value>The size of the file, in bytes.</value>
		/// <exception cref="ItemDoesNotExistException">The item does not exist.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// property is 0 and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override long DoSize
		{
			get
			{
				// Existence is checked first, so a missing entry reports ItemDoesNotExistException
				// instead of a size from the handler.
				if(!this.Exists)
				{
					throw new ItemDoesNotExistException(this);
				}
				try
				{
					return GetItemHandler().UncompressedSize;
				}
				catch(Exception exc)
				{
					throw PrepareException(exc);
				}
			}

		}

		#endregion

		#region DoOpenRead(FileSystemEventsSession, FileShare)

		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <returns>A seekable stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override System.IO.Stream DoOpenRead(FileSystemEventsSession session, FileShare share)
		{
			try
			{
				// The existence check comes before the share check, so a missing file throws
				// ItemDoesNotExistException even when the share value is also unsupported.
				if(!this.Exists)
				{
					throw new ItemDoesNotExistException(this);
				}
				if(share != FileShare.None && share != FileShare.Read)
				{
					throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None or FileShare.Read for reading.", this);
				}

				// This override uses the handler's default decryption password. Callers that need
				// a specific password go through the public OpenRead overloads instead.
				return DoOpenRead(session, share, m_zipHandler.DefaultDecryptionPassword);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoOpenRead(FileSystemEventsSession, FileShare, string)

		/// <summary>
		/// Opens the file and returns a stream to read its content.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="decryptionPassword">The password to use for decrypting the file content or zero-length string if the content is not encrypted.</param>
		/// <returns>A stream to read the file content which must be closed when done.</returns>
		/// <remarks>
		/// <para>
		/// When reading or copying from the stream it is possible that an unchecked 
		/// exception of type <see cref="CRCCheckException"/> or <see cref="IncorrectOutputSizeException"/>
		/// occurs. However, if the <see cref="FileSystemExceptionEvent"/> event is not handled,
		/// the exception will be delivered wrapped in a suitable exception class.
		/// If the event is handled, then the programmer has the option to deal with the exception and
		/// can chose to ignore the unchecked exception.
		/// </para>
		/// </remarks>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected virtual System.IO.Stream DoOpenRead(FileSystemEventsSession session, FileShare share, string decryptionPassword)
		{
			try
			{
				// Opening the stream is left entirely to the item handler; the share and password
				// are passed through unchanged.
				return GetItemHandler().OpenRead(session, share, decryptionPassword);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoOpenWrite(FileSystemEventsSession, bool, FileShare)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="ItemDoesNotExistException">The item does not exist.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected override System.IO.Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share)
		{
			try
			{
				// Unlike the public OpenWrite overloads, this path requires the entry to exist
				// already and throws ItemDoesNotExistException otherwise.
				if(!this.Exists)
				{
					throw new ItemDoesNotExistException(this);
				}
				if(!overwrite)
				{
					throw new FileSystemNotSupportedException(this);
				}
				if((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					throw new ItemIsReadOnlyException(this);
				}
				if(share != FileShare.None)
				{
					throw new FileSystemNotSupportedException("ZippedFile objects can only be opened with FileShare.None for writing.", this);
				}

				// All compression and encryption settings come from the handler defaults here, so
				// writes through the base-class path follow the archive-wide settings.
				return DoOpenWrite(session, overwrite, share, 
					m_zipHandler.DefaultCompressionMethod, m_zipHandler.DefaultCompressionLevel,
					m_zipHandler.DefaultEncryptionPassword, m_zipHandler.DefaultEncryptionMethod, m_zipHandler.DefaultEncryptionStrength);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoOpenWrite(FileSystemEventsSession, bool, FileShare, CompressionMethod, CompressionLevel, string)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected virtual System.IO.Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword)
		{
			try
			{
				// This overload has no encryption method or strength parameters. It always uses
				// EncryptionMethod.Compatible with strength 0, and the overwrite flag is not
				// passed on.
				return GetItemHandler().OpenWrite(share, compressionMethod, compressionLevel, encryptionPassword, EncryptionMethod.Compatible, 0);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoOpenWrite(FileSystemEventsSession, bool, FileShare, CompressionMethod, CompressionLevel, string, EncryptionMethod, int)

		/// <summary>
		/// Opens the file for writing or modifications.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="overwrite">True to allow overwriting an existing file.</param>
		/// <param name="share">A <see cref="FileShare"/> value.</param>
		/// <param name="compressionMethod">The compression method to use.</param>
		/// <param name="compressionLevel">The compression level to use.</param>
		/// <param name="encryptionPassword">The password to use to encrypt the file or zero-length string if no encryption required.</param>
		/// <param name="encryptionMethod">The encryption method to use if encryption is required.</param>
		/// <param name="encryptionStrength">The encryption strength to use if encryption is required.</param>
		/// <returns>A stream to write the file content which must be closed when done.</returns>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception, the value of this
		/// method is null and the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected virtual System.IO.Stream DoOpenWrite(FileSystemEventsSession session, bool overwrite, FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			try
			{
				// All encryption settings passed by the caller go to the item handler without any
				// checks here.
				return GetItemHandler().OpenWrite(share, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoCreate(FileSystemEventsSession)
		
		/// <summary>
		/// Creates the file in the <see cref="HostFile"/> file.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="ItemAlreadyExistsException">The item already exists.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected internal override void DoCreate(FileSystemEventsSession session)
		{
			try
			{
				// The file must not already exist and its parent folder must exist. Both checks
				// run before the modify reference is taken, so a failed check leaves the handler
				// untouched.
				if(this.Exists)
				{
					throw new ItemAlreadyExistsException(this);
				}
				// Reaching this line with a missing parent is reported as an internal error,
				// because callers are expected to create folders first.
				if(!this.ParentFolder.Exists)
				{
					throw new FileSystemInternalException("An unexpected attempt was made to create an item in a folder that does not exist.", this);
				}

				// Create runs between AddRefModify and ReleaseModify, and the finally block
				// guarantees the release even when Create throws.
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
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoDelete(FileSystemEventsSession)
		
		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="ItemDoesNotExistException">The item does not exist.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// While handling the <see cref="FileSystemExceptionEvent"/> event for this exception the file system item targetted
		/// for the operation that raised the event is this item.
		/// </exception>
		protected internal override void DoDelete(FileSystemEventsSession session)
		{
			try
			{
				if(!this.Exists)
				{
					throw new ItemDoesNotExistException(this);
				}
				// A read-only entry cannot be deleted. The attribute check comes after the
				// existence check because reading attributes needs the entry.
				if((this.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					throw new ItemIsReadOnlyException(this);
				}

				// The deletion is bracketed by the same modify reference pairing as Create, and
				// the release happens in finally.
				m_zipHandler.AddRefModify(session);
				try
				{
					// The entry is removed through the item handler while the modify reference is
					// held.
					GetItemHandler().Delete();
				}
				finally
				{
					m_zipHandler.ReleaseModify(session);
				}
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		#region DoRefresh(FileSystemEventsSession)

		/// <summary>
		/// Refreshes the item from backing storage.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <exception cref="ArgumentNullException">The value of <paramref name="session"/> is <b>null</b>.</exception>
		/// <exception cref="FileSystemException">
		/// An exception derived from <see cref="FileSystemException"/> is thrown if an operating system error occurs.
		/// </exception>
		protected override void DoRefresh(FileSystemEventsSession session)
		{
			try
			{
				// Refresh acts on the shared handler, so it updates the view of every item that
				// uses the same handler, not only this file.
				m_zipHandler.Refresh(session);
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}
		}

		#endregion
		
		#region EnsureDateIsValid(DateTime)

		/// <summary>
		/// Checks that the specified date is valid.
		/// </summary>
		/// <param name="value">The date and time to check.</param>
		protected override void EnsureDateIsValid(DateTime value)
		{
		}

		#endregion
		#region IsSameAs(FileSystemItem)

		/// <summary>
		/// Gets the value indicating whether the two items are the same.
		/// </summary>
		/// <param name="target">The item to compare to.</param>
		/// <returns><b>True</b> if the two items are the same. Otherwise, <b>false</b>.</returns>
		/// <remarks>
		/// Two items having the same <see cref="FileSystemItem.FullName"/> and 
		/// having the same <see cref="AbstractFile.HostFile"/> are considered
		/// to be identical.
		/// </remarks>
		protected override bool IsSameAs(FileSystemItem target)
		{
			if(target == null)
			{
				return false;
			}
			
			ZippedFile file = target as ZippedFile;
			// Equality requires the same handler instance and an exact, case-sensitive match on
			// the stored full name. Two objects opened separately on the same archive match only
			// if they share a handler.
			return file != null && m_zipHandler == file.m_zipHandler && m_fullName == file.m_fullName;
		}

		#endregion

		#region IsPathRooted(string)

		/// <summary>
		/// Gets a value indicating whether the dynamic type of this instance can contain a rooted file system path.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <returns>Always returns <b>false</b>.</returns>
		protected override bool IsPathRooted(string path)
		{
			// Paths inside an archive are never treated as rooted, even when they start with a
			// separator.
			return false;
		}

		#endregion
		#region DoApplyPropertiesFrom(FileSystemEventsSession, FileSystemItem)

		/// <summary>
		/// Applies the properties of the specified file system item to this item.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="sourceItem">An item with properties to apply.</param>
		protected override void DoApplyPropertiesFrom(FileSystemEventsSession session, FileSystemItem sourceItem)
		{
			// The last write time is copied only when the handler's default password is non-empty,
			// the default method is Compatible, and the source has a last write time. In every
			// other case this method changes nothing.
			if(m_zipHandler.DefaultEncryptionPassword.Length > 0 
				&& m_zipHandler.DefaultEncryptionMethod == EncryptionMethod.Compatible 
				&& sourceItem.HasLastWriteDateTime)
			{
				// Any failure while copying the time is swallowed, so applying properties never
				// fails because of this step.
				try{this.LastWriteDateTime = sourceItem.LastWriteDateTime;}catch{}
			}
		}

		#endregion
		#region DoApplyPropertiesTo(FileSystemEventsSession, FileSystemItem)

		/// <summary>
		/// Applies the properties of this item to the specified file system item.
		/// </summary>
		/// <param name="session">The event session to use.</param>
		/// <param name="targetItem">An item to copy this item's properties to.</param>
		protected override void DoApplyPropertiesTo(FileSystemEventsSession session, FileSystemItem targetItem)
		{
			try
			{
				// The comment is copied only when the target is a zipped file or zipped folder.
				// Other targets rely on the base implementation alone.
				ZippedFile zippedFile = targetItem as ZippedFile;
				if(zippedFile != null)
				{
					// Only FileSystemException is swallowed here. Other exceptions reach the outer
					// catch and go through PrepareException.
					try{zippedFile.Comment = this.Comment;}catch(FileSystemException){}
				}
				else
				{
					ZippedFolder zippedFolder = targetItem as ZippedFolder;
					if(zippedFolder != null)
					{
						try{zippedFolder.Comment = this.Comment;}catch(FileSystemException){}
					}
				}
			}
			catch(Exception exc)
			{
				throw PrepareException(exc);
			}

			// The base call runs after the comment is copied, outside the try block, so its
			// exceptions are not mapped by this method.
			base.DoApplyPropertiesTo (session, targetItem);
		}

		#endregion
	
		#region GetItemHandler()
		
		/// <summary>
		/// Every member routed through here fails with an internal exception instead of a
		/// NullReferenceException when the handler has no item handler for this name.
		/// </summary>
		private ZipItemHandler GetItemHandler()
		{
			ZipItemHandler handler = m_zipHandler.GetItemHandler(m_fullName);
			if(handler == null)
			{
				throw new FileSystemInternalException("The main ZipHandler did not return a valid ZipItemHandler.");
			}

			return handler;
		}

		#endregion
		#region PrepareException(Exception)
		
		/// <summary>
		/// Mapping rules, applied in order: file system exceptions keep their type and only get the
		/// missing zip file and item filled in; NotSupportedException is wrapped as
		/// FileSystemNotSupportedException; public exception types pass through unchanged; anything
		/// else becomes FileSystemInternalException with the original as inner exception.
		/// </summary>
		private Exception PrepareException(Exception except)
		{
			FileSystemException fsException = except as FileSystemException;
			if(fsException != null)
			{
				// A ZipException is a FileSystemException, so it is handled inside this branch.
				// Fields already set by deeper code are never overwritten.
				ZipException zipException = except as ZipException;
				if(zipException != null && zipException.ZipFile == null)
				{
					zipException.ZipFile = m_zipHandler.LastZipFile;
				}

				if(fsException.Item == null)
				{
					fsException.Item = this;
				}

				return fsException;
			}

			// This check comes after the FileSystemException branch, so a
			// FileSystemNotSupportedException is returned as it is and not wrapped a second time.
			if(except is NotSupportedException)
			{
				return new FileSystemNotSupportedException(this, except);
			}
			
			// can just return the exception
			if(ExceptionFilter.IsPublicException(except))
			{
				return except;
			}

			return new FileSystemInternalException(this, except);
		}

		#endregion

		#region Private Member Variables

		/// <summary>
		/// These three values are the signatures the ExtraHeaders property matches against
		/// ExtraHeader.Signature to map headers to ExtraHeaders flags. Each flag depends on its
		/// constant matching the signature that the corresponding header class writes.
		/// </summary>
		private const short UnicodeSignature = 21838;
		private const short FileTimesSignature = 10;
		private const short ExtendedTimeStampSignature = 21589;

		/// <summary>
		/// Each instance obtains this handler through ZipHandler.GetZipHandler in its constructor,
		/// and the finalizer returns it through ZipHandler.RemoveZipHandler. Instances on the same
		/// archive can share one handler, and IsSameAs compares it by reference.
		/// </summary>
		private ZipHandler m_zipHandler;
		/// <summary>
		/// Once a constructor has run, this holds a name that starts with
		/// Path.DirectorySeparatorChar and never ends with one. The internal constructor takes the
		/// name as given.
		/// </summary>
		private string m_fullName = string.Empty;

		#endregion
	}
}
