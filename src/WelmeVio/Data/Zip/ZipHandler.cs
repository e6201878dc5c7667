using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// Manager class for a Zip file that performs detailed access according to
	/// the VFS settings
	/// </summary>
	internal sealed class ZipHandler : IDisposable
	{
		#region Private Fields

		/// <summary>
		/// dispose flag that indicates if this object has been disposed already
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// The ZipHander reference count here to prevent ZipFile objects retrieved from multiple Zip Folders or from a Zip Folder and Zip File from closing each other when manipulated.
		/// </summary>
		private int m_referenceCount = 1;

		/// <summary>
		/// This The total reference count including both the reference count to this object and the handler's reference count.
		/// </summary>
		private int m_totalRefCount = 0;

		/// <summary>
		/// The reference count of the number of times ModifyZip has been called on to force the load to be performed again.
		/// </summary>
		private int m_modifyRefCount = 0;

		/// <summary>
		/// The hash table for all opened zip file handlers.
		/// </summary>
		private static HybridDictionary mg_zipHandlerTable = new HybridDictionary();

		/// <summary>
		/// AbstractFile used to store the handled zip file information.
		/// </summary>
		private AbstractFile m_zipFile = null;

		/// <summary>
		/// LastWriteTime of the last time the Refresh function has been called or the Dirty property was cleared.
		/// </summary>
		private DateTime m_lastWriteTime = DateTime.MaxValue;

		/// <summary>
		/// Size of the file when the Refresh function was last called or the Dirty property was cleared.
		/// </summary>
		private long m_lastSize = 0L;

		/// <summary>
		/// Dirtiness of the zip archive itself. When dirty, the zip archive must be flushed when all references to it have been freed.
		/// </summary>
		private Dirtiness m_dirty = Dirtiness.Clean;

		/// <summary>
		/// Cached copy of the zip's end header.
		/// </summary>
		private EndHeader m_endHeader = null;

		/// <summary>
		/// Hastable of all of the ZipItemHandler objects in the manager.
		/// </summary>
		private SortedList m_itemHandlers = new SortedList(CaseInsensitiveComparer.DefaultInvariant);

		/// <summary>
		/// Stores the default password used by for decryption unless overriden for each getting of a Stream.
		/// </summary>
		private string m_defaultDecryptionPassword = string.Empty;

		/// <summary>
		/// Stores the default password used for encryption unless overriden for each Stream object write.
		/// </summary>
		private string m_defaultEncryptionPassword = string.Empty;

		/// <summary>
		/// Stores the encryption method used when a Stream with a password is written by default unless overriden.
		/// </summary>
		private EncryptionMethod m_defaultEncryptionMethod = EncryptionMethod.Compatible;

		/// <summary>
		/// Stores the default encryption strength used when a Stream with a password is written by default unless overriden.
		/// </summary>
		private int m_defaultEncryptionStrength = 256;

		/// <summary>
		/// Default compression method used when no method is forced by Zip.Utility
		/// </summary>
		private CompressionMethod m_defaultCompressionMethod = CompressionMethod.Deflated;

		/// <summary>
		/// Default compression ratio used when no method is forced by Zip.Utility
		/// </summary>
		private CompressionLevel m_defaultCompressionLevel = CompressionLevel.Normal;

		/// <summary>
		/// Number of folders in the current zip file, updated every time the file is refreshed.
		/// </summary>
		private int m_folderCount = 0;

		/// <summary>
		/// Number of files in the current zip file, updated every time the file is refreshed.
		/// </summary>
		private int m_fileCount = 0;

		/// <summary>
		/// The number of bytes of all of the currently calculated zip headers.
		/// </summary>
		private long m_compressedSizeTotal = 0L;

		/// <summary>
		/// The total size of the uncompressed data for files in the zip file.
		/// </summary>
		private long m_uncompressedSizeTotal = 0L;

		/// <summary>
		/// The SFX prefix information to write before the start of the zip file.
		/// </summary>
		private SfxPrefix m_sfxPrefix;

		/// <summary>
		/// The size of each archive part when created.
		/// </summary>
		private long m_splitSize = 0L;

		/// <summary>
		/// The disk split name format that should be created when new zip file parts are needed.
		/// </summary>
		private SplitNameFormat m_splitNameFormat;

		/// <summary>
		/// The current value used to set the naming of split files.
		/// </summary>
		private SplitNameFormat m_activeSplitNameFormat;

		/// <summary>
		/// Automatically switch to a new archive part when an archive part does not have enough space left for compressing a zip entry. If a zip entry does not fit in an empty disk, the library will split it between disks. If the Split property is bigger than zero, the library switches to a new archive part when the disk is filled up to the point where only one byte is left in the archive part. In all other cases, the library switches to a new archive part when there is not enough space available to store the whole compressed zip entry.
		/// </summary>
		private bool m_allowSpanning = false;

		#region Stream Support

		/// <summary>
		/// Used to count the number of open streams on this zip archive.
		/// </summary>
		private int m_openStreams = 0;

		/// <summary>
		/// Used to prevent other streams from being opened on this zip archive because it is being updated.
		/// </summary>
		private bool m_preventStreams = false;

		/// <summary>
		/// Used to create a copy of the zip so that it can be read from to allow it to be modified without affecting readers
		/// </summary>
		private AbstractFile m_cachedFile = null;

		/// <summary>
		/// Stack of the streams awaiting reuse
		/// </summary>
		private Stack m_cachedStreams = new Stack();
		
		/// <summary>
		/// Array of streams still being processed.
		/// </summary>
		private ArrayList m_busyStreams = new ArrayList();

		#endregion

		/// <summary>
		/// The current disk number that stores the information in the CurrentZipFile property.
		/// </summary>
		private uint m_currentDisk = 0xffffffff;

		/// <summary>
		/// Current file where new information is to be stored (could be the main file or any of the split files).
		/// </summary>
		private AbstractFile m_currentFile = null;

		/// <summary>
		/// The folder used in operations that need to access a temporary path.
		/// </summary>
		private AbstractFolder m_tempFolder = null;

		/// <summary>
		/// The folder used in operations that need to access a temporary path for newly created handlers.
		/// </summary>
		private static AbstractFolder mg_defaultTempFolder = new DiskFolder(Path.GetTempPath());

		#region Extra Headers Support

		/// <summary>
		/// Contains the AES extra header information.
		/// </summary>
		private static ExtraHeaderList mg_availableExtraHeaders;

		/// <summary>
		/// Contains the default extra headers for AES operations.
		/// </summary>
		private static ExtraHeaderList mg_defaultExtraHeaders;

		#endregion

		#endregion

		#region Public Interface

		#region Public Properties

		/// <summary>
		/// Zip archive comment
		/// </summary>
		public string ZipComment 
		{
			get
			{
				CheckIfDisposed();
				
				return m_endHeader.ZipComment;
			}
			set
			{
				CheckIfDisposed();
				
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, /*userData*/ null);
				// The modify reference keeps the handler referenced around the change. If no other
				// reference is held, ReleaseModify brings the count to zero and Release writes the
				// change at once.
				AddRefModify(session);
				try
				{
					if (m_endHeader.ZipComment != value)
					{
						m_endHeader.ZipComment = value;
						// Only a real change marks the archive dirty, so assigning the same
						// comment causes no rewrite.
						Dirty = Dirtiness.Dirty;
					}
				}
				finally
				{
					ReleaseModify(session);
				}
			}
		}

		/// <summary>
		/// The default decryption password used when opening streams for reading unless a specific password is provided for opening that stream.
		/// </summary>
		public string DefaultDecryptionPassword
		{
			get
			{
				return m_defaultDecryptionPassword;
			}
			set
			{
				m_defaultDecryptionPassword = value;
			}
		}

		/// <summary>
		/// The default encryption password used when opening streams for writing unless a specific password is provided for opening that stream.
		/// </summary>
		public string DefaultEncryptionPassword
		{
			get
			{
				return m_defaultEncryptionPassword;
			}
			set
			{
				m_defaultEncryptionPassword = value;
			}
		}

		/// <summary>
		/// The default encryption method used when opening streams for writing unless a specific password is provided for opening that stream.
		/// </summary>
		public EncryptionMethod DefaultEncryptionMethod
		{
			get
			{
				return m_defaultEncryptionMethod;
			}
			set
			{
				if (!Enum.IsDefined(typeof(EncryptionMethod), value))
					throw new ArgumentException("Unknown encryption method.");

				m_defaultEncryptionMethod = value;
			}
		}

		/// <summary>
		/// The default encryption strength used when opening streams for writing unless a specific password is provided for opening that stream.
		/// </summary>
		public int DefaultEncryptionStrength
		{
			get
			{
				return m_defaultEncryptionStrength;
			}
			set
			{
				switch (value)
				{
					// Only the three AES key sizes, in bits, are accepted.
					case 128: case 192: case 256:
						m_defaultEncryptionStrength = value;
						break;
					default:
						throw new ArgumentException("Invalid encryption strength. Possible values are 128, 192 and 256.");
				}
			}
		}

		/// <summary>
		/// The compression method used when compressing data when adding it to a zip archive.
		/// </summary>
		public CompressionMethod DefaultCompressionMethod
		{
			get
			{
				return m_defaultCompressionMethod;
			}
			set
			{
				m_defaultCompressionMethod = value;
			}
		}

		/// <summary>
		/// The compression ratio used when compressing data when adding it to a zip archive.
		/// </summary>
		public CompressionLevel DefaultCompressionLevel
		{
			get
			{
				return m_defaultCompressionLevel;
			}
			set
			{
				m_defaultCompressionLevel = value;
			}
		}

		/// <summary>
		/// Get the total number of folders contained in the zip file.
		/// </summary>
		public int FolderCount
		{
			get
			{
				CheckIfDisposed();
				return m_folderCount;
			}
		}

		/// <summary>
		/// Get the total number of files contained in the zip file.
		/// </summary>
		public int FileCount
		{
			get
			{
				CheckIfDisposed();
				return m_fileCount;
			}
		}

		/// <summary>
		/// Get the total size of the compressed data for files in the zip file as as recorded in the zip file itself.
		/// </summary>
		public long CompressedSizeTotal
		{
			get
			{
				CheckIfDisposed();
				return m_compressedSizeTotal;
			}
		}

		/// <summary>
		/// Get the total size of the uncompressed data for files in the zip file.
		/// </summary>
		public long UncompressedSizeTotal
		{
			get
			{
				CheckIfDisposed();
				return m_uncompressedSizeTotal;
			}
		}

		/// <summary>
		/// Indicate if this zip archive needs to be flushed back to its physical storage location.
		/// </summary>
		public Dirtiness Dirty
		{
			get
			{
				CheckIfDisposed();
				return m_dirty;
			}
			set
			{
				CheckIfDisposed();
				m_dirty = value;
			}
		}

		/// <summary>
		/// Specifies a prefix to place at the start of the archive to allow the
		/// downloading of a self extracting archive consisting of the prefix immediately
		/// followed by this zip archive.
		/// </summary>
		public SfxPrefix SfxPrefix
		{
			get 
			{
				CheckIfDisposed();
				return m_sfxPrefix;
			}
			set 
			{
				CheckIfDisposed();
				
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, /*userData*/ null);
				AddRefModify(session);
				try 
				{
					if (m_sfxPrefix != value) 
					{
						// The old prefix's listener is removed before the new one is attached, so
						// only the current prefix can mark the archive dirty.
						ClearSfxPrefix();
						SetSfxPrefix(value);
						Dirty = Dirtiness.Dirty;
					}
				}
				finally
				{
					ReleaseModify(session);
				}
			}
		}

		/// <summary>
		/// Get or set the maximum archive size.
		/// If this value is bigger than zero, it means that the new zip file will be
		/// created as a split archive composed of more than one file. To create a
		/// single-file zip archive, set the SplitSize property to zero.
		/// Note: To save a valid split archive, you must have
		/// AllowSpanning set to true and SplitSize must be bigger than zero.
		/// </summary>
		/// <returns>The maximum archive size in bytes.</returns>
		public long SplitSize
		{
			get
			{
				CheckIfDisposed();
				return m_splitSize;
			}
			set
			{
				CheckIfDisposed();
				
				// Zero means a single-file archive, and a positive value makes a split archive.
				if (value < 0)
					WelmeVio.Data.Utils.Exceptions.ThrowException.ThrowArgumentOutOfRangeException("SplitSize", value, "The split size cannot be less than zero.");

				m_splitSize = value;
			}
		}

		/// <summary>
		/// Get or set the format used to name split archives when creating zip files. This is ignored when opening existing split zip archives.
		/// </summary>
		public SplitNameFormat SplitNameFormat
		{
			get
			{
				CheckIfDisposed();
				return m_splitNameFormat;
			}
			set
			{
				CheckIfDisposed();
				
				if (!Enum.IsDefined(typeof(SplitNameFormat), value))
					throw new ArgumentException("Unknown split name format value.", "SplitNameFormat");

				m_splitNameFormat = value;
			}
		}

		/// <summary>
		/// Get or set if files can span more than one archive when split archives are created.
		/// </summary>
		public bool AllowSpanning
		{
			get
			{
				CheckIfDisposed();
				return m_allowSpanning;
			}
			set
			{
				CheckIfDisposed();
				m_allowSpanning = value;
			}
		}

		/// <summary>
		/// The current zip file part where data is being updated.
		/// </summary>
		public AbstractFile CurrentZipFile
		{
			get
			{
				CheckIfDisposed();
				return m_currentFile;
			}
		}

		/// <summary>
		/// The current zip disk number that that CurrentFile points to.
		/// </summary>
		public uint CurrentDiskNumber
		{
			get
			{
				CheckIfDisposed();
				return m_currentDisk;
			}
		}

		/// <summary>
		/// The zip file where the central directory and final ending information is stored.
		/// </summary>
		public AbstractFile LastZipFile
		{
			get
			{
				CheckIfDisposed();
				return m_zipFile;
			}
		}

		/// <summary>
		/// The disk number on the LastZipFile whore the central directory where the central directory and final ending information is stored. This must be checked to see which zip file contains these valuables structures.
		/// </summary>
		public uint LastDiskNumber
		{
			get
			{
				CheckIfDisposed();
				// 0xffffffff stands for no end header being loaded; Refresh and OpenWrite test for
				// it.
				if (m_endHeader == null)
					return 0xffffffff;

				return m_endHeader.DiskNumber;
			}
		}

		/// <summary>
		/// Get or set the default zip handler temporary path used in the operations that require a temporary path but not from a FileSystem object.
		/// </summary>
		public static AbstractFolder DefaultTempFolder
		{
			get
			{
				return mg_defaultTempFolder;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("DefaultTempFolder");

				mg_defaultTempFolder = value;
			}
		}

		/// <summary>
		/// Get or set the folder used in the operations that require a temporary path.
		/// </summary>
		public AbstractFolder TempFolder
		{
			get
			{
				CheckIfDisposed();
				return m_tempFolder;
			}
			set
			{
				CheckIfDisposed();
				
				if (value == null)
					throw new ArgumentNullException("TempFolder");

				m_tempFolder = value;
			}
		}

		/// <summary>
		/// Get a list of all available extra headers.
		/// </summary>
		public static ExtraHeaderList AvailableExtraHeaders
		{
			get
			{
				return mg_availableExtraHeaders;
			}
		}

		/// <summary>
		/// Get a list of the default headers used when creating new zip entries.
		/// </summary>
		public static ExtraHeaderList DefaultExtraHeaders
		{
			get
			{
				return mg_defaultExtraHeaders;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Add a reference to the archive handler
		/// </summary>
		/// <param name="session">Event session object</param>
		public void AddRef(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			
			m_totalRefCount++;
		}

		/// <summary>
		/// Add a modification reference to the archive handler
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <remarks>When the first modify reference is added, the handler is refreshed automatically.</remarks>
		public void AddRefModify(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			
			AddRef(session);

			try
			{
				if (++m_modifyRefCount == 1)
					Refresh(session);
			}
			catch
			{
				Release(session);
				throw;
			}
		}

		/// <summary>
		/// Add a stream reference to the archive handler
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <remarks>When a stream is added, the handler is automatically prepared for reading.</remarks>
		public void AddRefStream(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			
			// New streams are refused while a disk change or rewrite is in progress, because the
			// pooled handles are being closed then.
			if (m_preventStreams)
				throw new ZipIOException("The zip file is being updated and cannot be open.");

			AddRef(session);

			try
			{
				// Only the first concurrent stream prepares the read cache; later ones reuse it.
				if (++m_openStreams == 1)
					PrepareForReading();
			}
			catch
			{
				m_openStreams--;
				// This undoes the AddRef above so that the total count stays paired on failure.
				Release(session);
				throw;
			}
		}

		/// <summary>
		/// Remove a reference from the handler
		/// </summary>
		/// <param name="session">Event session object</param>
		public void Release(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			
			// The check comes before the decrement so that the count never goes below zero.
			if (m_totalRefCount == 0)
				throw new InvalidOperationException("Release was called once more than AddRef. Both calls should always match.");

			// When the last reference goes and the archive is dirty, the count is raised back to 1
			// for the duration of Flush. Any AddRef/Release pair made while flushing then cannot
			// bring the count to zero and start a nested Flush while the archive is still dirty.
			// The finally block returns the count to 0 even if Flush throws, so a failed flush
			// leaves the archive dirty with no references.
			if (--m_totalRefCount == 0 && Dirty == Dirtiness.Dirty)
			{
				//allow the reference count to increase and decrease even if all
				//others references have been removed.
				m_totalRefCount++;
				try
				{
					Flush(session);
				}
				finally
				{
					m_totalRefCount--;
				}
			}
		}

		/// <summary>
		/// Remove a modification reference from the handler
		/// </summary>
		/// <param name="session">Event session object</param>
		public void ReleaseModify(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			
			if (m_modifyRefCount == 0)
				throw new InvalidOperationException("ReleaseModify was called once more than AddRefModify. Both calls should always match.");

			// Release runs in finally, so the plain reference taken by AddRefModify is always
			// given back.
			try
			{
				m_modifyRefCount--;
			}
			finally
			{
				Release(session);
			}
		}

		/// <summary>
		/// Remove a stream reference from the handler
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="stream">The stream being released</param>
		/// <remarks>When the last stream is released, the cached streams are closed.</remarks>
		public void ReleaseStream(FileSystemEventsSession session, Stream stream)
		{
			CheckIfDisposed();
			if (m_openStreams == 0)
				throw new InvalidOperationException("ReleaseStream was called once more than AddRefStream. Both calls should always match.");

			try
			{
				// A released stream goes back into the pool rather than being closed, for reuse by
				// the next RawOpenRead.
				if (stream != null)
				{
					m_busyStreams.Remove(stream);
					m_cachedStreams.Push(stream);
				}
				
				// When the last stream is released, all pooled handles are closed so that the file
				// is no longer held open.
				if (--m_openStreams == 0)
				{
					//clear the stream cache
					while (m_cachedStreams.Count > 0)
						((Stream) m_cachedStreams.Pop()).Close();
				}
			}
			finally
			{
				Release(session);
			}
		}

		/// <summary>
		/// Prevent more file streams from being opened because the zip is going to be modified a little later.
		/// </summary>
		public void PreventStreams()
		{
			if (m_preventStreams)
				throw new FileSystemInternalException("An attempt was made to lock the ZipHandler when it is already locked.");

			// This check comes before the flag is set, so a failing call leaves the handler
			// unlocked.
			if (m_busyStreams.Count > 0)
				throw new ZipIOException("An attempt was made to change disks while another file is open in the ZipArchive.");

			// Pooled handles and the memory copy are discarded because they reflect the archive as
			// it was before the change.
			m_preventStreams = true;

			//close the read cache handles
			while (m_cachedStreams.Count > 0)
				((Stream) m_cachedStreams.Pop()).Close();

			//delete the cached copy of the CurrentZipFile if it exists
			if (m_cachedFile != null)
			{
				if (m_cachedFile.Exists)
					m_cachedFile.Delete();

				m_cachedFile = null;
			}
		}

		/// <summary>
		/// Allow more file streams to be opened because the zip has just finished being modified.
		/// </summary>
		/// <param name="reading">Indicate if the zip is in read or write mode.</param>
		public void AllowStreams(bool reading)
		{
			if (!m_preventStreams)
				throw new FileSystemInternalException("An attempt was made to unlock the ZipHandler when it is already unlocked.");

			try
			{
				if (reading)
					PrepareForReading();
			}
			finally
			{
				// The flag is cleared in finally so that a failing PrepareForReading does not
				// leave the handler locked.
				m_preventStreams = false;
			}
		}

		/// <summary>
		/// Check if the LastWriteDateTime and Size of the main zip file have changed since the last time the Refresh function was called and reload the information if needed.
		/// </summary>
		public void Refresh(FileSystemEventsSession session)
		{
			//don't refresh if the zip is being created, modified or read from
			//because this method should have been called before those operaions took place
			if (LastDiskNumber != 0xffffffff && LastDiskNumber != CurrentDiskNumber)
				return;
			// While modification references or open streams exist, the loaded state is in use and
			// is not reloaded.
			if (m_modifyRefCount > 0)
				return;
			if (m_openStreams > 0)
				return;

			// The default is out of date, so when the file is missing or its stamp cannot be read,
			// the contents are reloaded.
			bool isOutOfDate = true;

			try
			{
				if (m_zipFile.Exists)
				{
					m_zipFile.Refresh();
					// The archive counts as changed when its write time or size differs from the
					// values recorded at the last load. Because m_lastWriteTime starts at
					// DateTime.MaxValue, the first check reloads.
					isOutOfDate = (m_lastWriteTime != m_zipFile.LastWriteDateTime) || (m_lastSize != m_zipFile.Size);
				}
			}
			catch
			{
				//the zip file has no permissions or is in use by another user.
			}

			try
			{
				if (isOutOfDate)
				{
					// All item handlers, the end header, the memory copy and the SFX prefix are
					// dropped, so nothing from the previous load survives.
					ResetContents();
					ZipStream stream = null;
					// A missing or zero-length file, or one whose file system cannot be read,
					// becomes an empty archive.
					if (m_zipFile.Exists && m_zipFile.Size != 0)
					{
						try
						{
							stream = OpenRead(session);
						}
						catch (FileSystemNotSupportedException)
						{
							//some FS (zipped ones) don't provide read services but do provide write services
						}
					}

					if (stream == null)
					{
						//opening a non-existant file or returning an empty file
						//gives an empty zip archive definition
						m_endHeader = new EndHeader();
						// No disk is selected for an empty archive, so OpenWrite treats it as not
						// split unless SplitSize is set.
						m_currentDisk = 0xffffffff;

						//set up the root folder item handler
						ZipItemHandler root = this.GetItemHandler(Path.DirectorySeparatorChar.ToString());
						
						//A refresh MUST set m_lastSize and m_lastWriteTime to the main zip file
						try
						{
							// If the file does not exist, reading its write time may throw. The
							// previous time is then kept.
							m_lastSize = 0L;
							m_lastWriteTime = m_zipFile.LastWriteDateTime;
						}
						catch
						{}
					}
					else
					{
						using(BinaryReader reader = new BinaryReader(stream))
						{
							//read the end of central directory signature
							ReadEndHeader(reader, stream);

							//A refresh MUST set m_lastSize and m_lastWriteTime to the main zip file
							try
							{
								// The stamp is taken after the end header is found but before the
								// central directory is parsed.
								m_lastSize = m_zipFile.Size;
								m_lastWriteTime = m_zipFile.LastWriteDateTime;
							}
							catch
							{}

							//read the central directory
							ReadCentralDirectory(session, reader, stream);
						}
					}
				}
			}
			catch (FileSystemIOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
			catch (IOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
		}

		/// <summary>
		/// Open a zip file for reading
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <returns>The stream used for reading information</returns>
		public ZipStream OpenRead(FileSystemEventsSession session)
		{
			Stream rawStream = RawOpenRead(session);

			try
			{
				return new ZipStream(session, this, rawStream);
			}
			catch
			{
				// This returns the raw stream to the pool and drops the stream reference taken by
				// RawOpenRead.
				ReleaseStream(session, rawStream);
				throw;
			}
		}

		/// <summary>
		/// Open a zip file for reading
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <returns>The stream used for reading information</returns>
		public System.IO.Stream RawOpenRead(FileSystemEventsSession session)
		{
			// The stream reference is counted before a stream is obtained. Every failure path
			// gives it back through ReleaseStream, which accepts a null stream.
			AddRefStream(session);
			Stream stream = null;
			try
			{
				//get a stream to read from, much like the DiskFile class does
				//to accomodate concurrent reading
				if (m_cachedStreams.Count == 0)
				{
					// When a memory copy exists it is read instead of the current part.
					if (m_cachedFile != null)
						stream = m_cachedFile.OpenRead(session.Events, session.UserData);
					else
						stream = CurrentZipFile.OpenRead(session.Events, session.UserData);
				}
				else
				{
					// Pooled streams keep their old position. Seeking to 0 rewinds and also fails
					// early if the stream is no longer usable.
					stream = m_cachedStreams.Pop() as Stream;

					// verify readable state and reset position to beginning of file.
					stream.Seek(0L, SeekOrigin.Begin);
				}
			}
			catch
			{
				ReleaseStream(session, stream);
				throw;
			}

			// The stream stays in the busy list until ReleaseStream, so PreventStreams can refuse
			// a disk change while it is in use.
			m_busyStreams.Add(stream);
			return stream;
		}

		/// <summary>
		/// Open a zip file for writing
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <returns>The stream used for writing information</returns>
		public ZipStream OpenWrite(FileSystemEventsSession session)
		{
			// A write is split when SplitSize is set or when the archive already sits past disk 0.
			// A value of 0xffffffff means no disk is selected and counts as not split.
			bool splitZip = (this.SplitSize > 0) || (this.CurrentDiskNumber > 0 && this.CurrentDiskNumber != unchecked((uint)-1));

			//create a brand new header for updating purposes so the one that is being viewed
			//is not modified (especially wrt. iterations)
			m_endHeader = new EndHeader(m_endHeader);

			// Split writes start at disk 0 through ChangeDisk with reason Updating, which lets the
			// event handler supply the first part.
			if (splitZip)
			{
				//The zip file is currently either split or will become split:
				//Each disk must have a card header informing of its unique number
				//update the end header with this information and fill in the disk number zero archive file
				this.ChangeDisk(session as ZipEventsSession, 0, DiskRequiredReason.Updating);
			}
			else
			{
				// Single-file writes go straight to the main file as disk 0.
				m_currentFile = m_zipFile;
				m_currentDisk = 0;
			}

			//open write on the main zip archive
			return new ZipStream(session, this);
		}

		/// <summary>
		/// Request that the disk be changed
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="diskNumber">The new disk number being requested</param>
		/// <param name="reason">Why is the user changing disks</param>
		/// <remarks>This function should always be called when no ZipStreams are open.
		/// Moreover, user code should never call this method directly. Instead, it should
		/// call ZipStream.ChangeDisk. Once this method returns, the ZipStreams are updated
		/// to reflect the new location.</remarks>
		public void ChangeDisk(ZipEventsSession session, uint diskNumber, DiskRequiredReason reason)
		{
			// This is paired with AllowStreams in finally. It throws if any stream is still busy.
			PreventStreams();

			try
			{
				DiskRequiredAction defaultAction = DiskRequiredAction.Fail;
				// The default is Continue when a split name format is active, or when updating
				// disk 0, which is the main file itself. Otherwise an event handler has to change
				// the action explicitly or the call fails.
				if (m_activeSplitNameFormat != SplitNameFormat.None || (reason == DiskRequiredReason.Updating && CurrentDiskNumber == 0))
					defaultAction = DiskRequiredAction.Continue;

				// The event receives the proposed part file for the disk and a one-based disk
				// number, so disk 0 is reported as 1.
				DiskRequiredEventArgs changeDiskArgs = new DiskRequiredEventArgs(reason, GetSplitFile(LastZipFile, LastDiskNumber, diskNumber, m_activeSplitNameFormat), (int) diskNumber + 1, this.SplitSize, defaultAction);

				while (true)
				{
					if (session != null)
						session.OnDiskRequired(changeDiskArgs);

					if (changeDiskArgs.Action == DiskRequiredAction.Fail)
						throw new ZipIOException("The required disk was not inserted or the required zip file part was not provided.");

					// The event handler may change the split size, which then applies to the
					// remaining parts.
					if (changeDiskArgs.SplitSize != m_splitSize)
						m_splitSize = changeDiskArgs.SplitSize;

					// Reads need an existing part; updating or deleting accepts a file that does
					// not exist yet.
					if (reason != DiskRequiredReason.Reading || changeDiskArgs.ZipFile.Exists)
					{
						m_currentFile = changeDiskArgs.ZipFile;
						m_currentDisk = diskNumber;
						break;
					}

					// For reads, a part that does not exist sets Action back to Fail and loops, so
					// OnDiskRequired is raised again. The handler must set Action to something
					// else each time to retry. With no session, the second pass throws.
					changeDiskArgs.Action = DiskRequiredAction.Fail;
					//when accepting a file that doesn't exist, loops back and resets the Action field to fail.
				}
			}
			finally
			{
				// Streams are re-enabled in any case, and the read cache is rebuilt only when
				// reading.
				AllowStreams(reason == DiskRequiredReason.Reading);
			}
		}

		/// <summary>
		/// Get a zip handler for the zip archive file passed in.
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="zipFile">The zip archive file to get the handler for</param>
		/// <returns>The zip handler used when working with the specified archive</returns>
		public static ZipHandler GetZipHandler(FileSystemEventsSession session, AbstractFile zipFile)
		{
			if (zipFile == null)
				throw new ArgumentNullException("zipFile");

			// This must run before the lookup because it may replace zipFile with the
			// highest-numbered part, and the key is then that part rather than the file passed in.
			SplitNameFormat splitNameFormat = DeduceSplitNameFormat(ref zipFile);
			
			object key = zipFile;
			lock(mg_zipHandlerTable.SyncRoot)
			{
				// An existing handler is shared. Its handler count goes up, and it is not
				// refreshed here.
				if (mg_zipHandlerTable.Contains(key))
				{
					ZipHandler foundHandler = (ZipHandler) mg_zipHandlerTable[key];
					foundHandler.AddHandlerReference();
					return foundHandler;
				}

				ZipHandler newHandler = new ZipHandler(session, zipFile, splitNameFormat);
				mg_zipHandlerTable.Add(key, newHandler);
				// Refresh runs inside the lock, so other callers wait until the archive has been
				// read. A handler that fails to read is taken out of the table again.
				try
				{
					newHandler.Refresh(session);
				}
				catch
				{
					mg_zipHandlerTable.Remove(key);
					newHandler.Dispose();
					throw;
				}
				return newHandler;
			}
		}

		/// <summary>
		/// Get a zip handler (key is ready made)
		/// </summary>
		/// <param name="handler">The zip handler to increment</param>
		/// <returns>The handler passed in for convenience</returns>
		public static ZipHandler GetZipHandler(ZipHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");

			object key = handler.LastZipFile;
			lock(mg_zipHandlerTable.SyncRoot)
			{
				if (!mg_zipHandlerTable.Contains(key))
					throw new FileSystemInternalException("Missing ZipHandler in main table.");

				// Only the handler count changes; the handler must already be registered.
				handler.AddHandlerReference();
				return handler;
			}
		}

		/// <summary>
		/// Update the zip handler hashtable key for the specified zip file (key name is different)
		/// </summary>
		/// <param name="handler">The handler to update the key for</param>
		/// <param name="oldZipFile">The former last zip file in an zip file spanning operation</param>
		/// <param name="newZipFile">The new last zip file in an zip file spanning operation</param>
		public static void UpdateZipHandlerKey(ZipHandler handler, AbstractFile oldZipFile, AbstractFile newZipFile)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			if (oldZipFile == null)
				throw new ArgumentNullException("oldZipFile");
			if (newZipFile == null)
				throw new ArgumentNullException("newZipFile");

			lock(mg_zipHandlerTable.SyncRoot)
			{
				object key;

				key = oldZipFile;
				if (!mg_zipHandlerTable.Contains(key))
					throw new FileSystemInternalException("Missing ZipHandler in main table.");

				ZipHandler zipHandler = (ZipHandler) mg_zipHandlerTable[key];

				if (zipHandler != handler)
					throw new FileSystemInternalException("Invalid ZipHandler in main table.");

				// The old key is removed before the new one is added. HybridDictionary.Add throws
				// if the new file is already a key.
				mg_zipHandlerTable.Remove(key);

				key = newZipFile;
				mg_zipHandlerTable.Add(key, handler);
			}
		}

		/// <summary>
		/// Release a zip handler that is no longer needed.
		/// </summary>
		/// <param name="handler">The handler to release</param>
		public static void RemoveZipHandler(ZipHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			
			// A handler that is already disposed is ignored.
			if (handler.m_disposed)
				return;

			object key = handler.LastZipFile;
			lock(mg_zipHandlerTable.SyncRoot)
			{
				if (!mg_zipHandlerTable.Contains(key))
					throw new FileSystemInternalException("Missing ZipHandler in main table.");

				ZipHandler foundHandler = (ZipHandler) mg_zipHandlerTable[key];

				if (foundHandler != handler)
					throw new FileSystemInternalException("Invalid ZipHandler in main table.");

				// The handler leaves the table and is disposed only when its last handler
				// reference goes. This count is separate from m_totalRefCount.
				if (handler.ReleaseHandlerReference())
				{
					mg_zipHandlerTable.Remove(key);
					handler.Dispose();
				}
			}
		}

		/// <summary>
		/// Find the parent full name of the item with a name matching the one in the fullName.
		/// </summary>
		/// <param name="fullName">The full name of the item to find the parent folder name for</param>
		/// <returns>The formatted parent full name</returns>
		public static string GetParentFullName(string fullName)
		{
			try
			{
				// For example, '\a\b.txt' gives '\a\' and '\a\' gives '\'. A trailing separator is
				// always added.
				string parent = Path.GetDirectoryName(fullName.TrimEnd(Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar);
				return parent + Path.DirectorySeparatorChar;
			}
			catch (PathTooLongException exc)
			{
				throw new FileSystemIOException("The parent's full name is too long for item : " + fullName, null, exc);
			}
		}

		/// <summary>
		/// Allow looking up or creating a ZipItemHandler object
		/// </summary>
		/// <param name="fullName">Full name of the item to find</param>
		/// <returns>The ZipItemHandler object that handles this item</returns>
		public ZipItemHandler GetItemHandler(string fullName)
		{
			// Lookups ignore case because m_itemHandlers uses an invariant case-insensitive
			// comparer.
			if (m_itemHandlers.Contains(fullName))
				return (ZipItemHandler) m_itemHandlers[fullName];

			ZipItemHandler handler = new ZipItemHandler(this, fullName);

			//add the handler to its parent folder
			if (fullName.Length > 1)
			{
				// Parents are created on demand up to the root '\', whose length of 1 stops the
				// recursion. For example, '\a\b.txt' creates '\a\' and '\' if they are missing.
				ZipItemHandler parent = this.GetItemHandler(GetParentFullName(fullName));
				parent.AddChild(handler);
			}

			m_itemHandlers.Add(fullName, handler);
			return handler;
		}

		/// <summary>
		/// Add an item handler to the main array and perform a direct swap if there is an existing one that will never hold anything.
		/// </summary>
		/// <param name="item">The item handler to add or swap in.</param>
		public void AddItemHandler(ZipItemHandler item)
		{
			string fullName = item.FullName;
			ZipItemHandler existing;

			if (m_itemHandlers.Contains(fullName))
			{
				existing = m_itemHandlers[fullName] as ZipItemHandler;
				// A name held by an existing file or a persistent folder is never replaced.
				// IncrementFullName is called until the name is free, or until it is held by a
				// handler that does not exist or by a non-persistent folder.
				while (existing != null && existing.Exists && (!existing.IsFolder || existing.FolderPersistent))
				{
					item.IncrementFullName();
					fullName = item.FullName;
					if (m_itemHandlers.Contains(fullName))
					{
						existing = m_itemHandlers[fullName] as ZipItemHandler;
					}
					else
					{
						existing = null;
					}
				}

				// Such a handler is passed to Replace and removed so that the new one can be added
				// under its name.
				if (existing != null)
				{
					item.Replace(existing);
					m_itemHandlers.Remove(fullName);
				}
			}

			// GetItemHandler creates any missing parent folders before the item is attached.
			ZipItemHandler parent = this.GetItemHandler(GetParentFullName(fullName));
			parent.AddChild(item);
			m_itemHandlers.Add(fullName, item);
		}

		/// <summary>
		/// Remove an item handler from the handlers coillection by full name
		/// </summary>
		/// <param name="fullName">The full name of the item handler to remove from the list of handlers.</param>
		public void RemoveItemHandler(string fullName)
		{
			if (m_itemHandlers.Contains(fullName))
				m_itemHandlers.Remove(fullName);
		}

		/// <summary>
		/// Test if an item exists in the zip archive
		/// </summary>
		/// <param name="fullName">The full name of the item to test</param>
		/// <returns>True if the item does exist in the archive</returns>
		public bool ItemExists(string fullName)
		{
			if (m_itemHandlers.Contains(fullName))
			{
				ZipItemHandler existing = m_itemHandlers[fullName] as ZipItemHandler;
				// A handler can be in the table without existing.
				return existing.Exists;
			}

			return false;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Unmanaged resource cleanup procedure for the destructor and the Dispose method
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Destructor

		/// <summary>
		/// Release resources because the object is being destroyed
		/// </summary>
		~ZipHandler()
		{
			this.Dispose(false);
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Unmanaged resource cleanup procedure for the destructor and the Dispose method
		/// </summary>
		/// <param name="disposing">Indicate if we are being disposed or destroyed</param>
		private void Dispose(bool disposing)
		{
			// This is shared by Dispose and the finalizer. It only drops references and sets the
			// flag, so every later call to a method that runs CheckIfDisposed throws.
			if (!m_disposed)
			{
				m_cachedStreams = null;
				m_busyStreams = null;
				m_cachedFile = null;
				m_endHeader = null;

				m_disposed = true;
			}
		}

		/// <summary>
		/// Throw an exception if this object has been disposed
		/// </summary>
		private void CheckIfDisposed()
		{
			if (m_disposed)
				throw new ObjectDisposedException("ZipHandler", "Cannot access a disposed object.");
		}

		/// <summary>
		/// Initializer for the managed fields in this class.
		/// </summary>
		static ZipHandler()
		{
			mg_availableExtraHeaders = new ExtraHeaderList();
			mg_defaultExtraHeaders = new ExtraHeaderList();

			UnicodeExtraHeader uc = new UnicodeExtraHeader();
			FileTimesExtraHeader ft = new FileTimesExtraHeader();
			ExtendedTimeStampExtraHeader ts = new ExtendedTimeStampExtraHeader();
			Zip64ExtraHeader z64 = new Zip64ExtraHeader();
			AesExtraHeader aes = new AesExtraHeader();

			mg_availableExtraHeaders.Add(uc);
			mg_availableExtraHeaders.Add(ft);
			mg_availableExtraHeaders.Add(ts);
			mg_availableExtraHeaders.Add(z64);
			mg_availableExtraHeaders.Add(aes);

			// The same header instances are in both lists. New entries get the Unicode and
			// file-times headers by default, while the others are only available.
			mg_defaultExtraHeaders.Add(uc);
			mg_defaultExtraHeaders.Add(ft);
		}

		/// <summary>
		/// Private constructor for the zip handler.
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="zipFile">The zip file to open</param>
		/// <param name="splitNameFormat">The split name format found</param>
		private ZipHandler(FileSystemEventsSession session, AbstractFile zipFile, SplitNameFormat splitNameFormat)
		{
			if (zipFile == null)
				throw new ArgumentNullException("zipFile");

			//create a new handler
			m_zipFile = zipFile;
			m_currentFile = zipFile;
			// Each handler copies the static default at creation, so a later change to
			// DefaultTempFolder does not affect it.
			m_tempFolder = mg_defaultTempFolder;

			m_splitNameFormat = splitNameFormat;
			// Both formats start as the detected one. Flush switches the active format while
			// naming new and old parts.
			m_activeSplitNameFormat = splitNameFormat;
		}

		/// <summary>
		/// Flush the changes that have occurred in this ZipHandler object
		/// </summary>
		/// <param name="session">Event session object</param>
		private void Flush(FileSystemEventsSession session)
		{
			CheckIfDisposed();

			// Flush is only reached from Release when the archive is dirty; calling it otherwise
			// is an error.
			if (this.Dirty != Dirtiness.Dirty)
				throw new InvalidOperationException("Cannot call Flush when not dirty.");
			
			ZipEventsSession zipEvents = session as ZipEventsSession;

			try
			{
				//move all the original zip file data to temporary locations
				//load is variable so that it may be modified when the WriteZipToStream
				//function splits a zip file across a new piece
				MoveFilesToKeep(session);

				// The old last disk number is saved so that parts beyond the new last disk can be
				// deleted afterwards.
				uint lastDisk = this.LastDiskNumber;

				//save the original split name format, so that once the disk for the new
				//zip file is being written, it has the original name in case is splits.
				SplitNameFormat origSNF = m_activeSplitNameFormat;
				// New parts are named with the configured format. The format detected on open is
				// kept in origSNF to name the old parts being deleted.
				m_activeSplitNameFormat = m_splitNameFormat;

				//open the zip archive(s) and write the information
				ZipStream stream = this.OpenWrite(session);
				BinaryWriter writer = new BinaryWriter(stream);
				try
				{
					//write the SFX prefix data to the start of the stream
					this.WriteSfxPrefix(stream);

					//dump the zip data into the archive
					this.WriteZipToStream(session, writer);
				}
				finally
				{
					writer.Close();
				}

				//the current file contains the new archive. 
				//update the primary zip file to the new zip archive
				//PKZip always sets to the primary zip file and
				//WinZip sets its base name to the primary zip file
				if(this.SplitNameFormat == SplitNameFormat.PkZip 
					|| this.SplitNameFormat == SplitNameFormat.WinZip)
				{
					// For these two formats the final part must carry the main file's name, so it
					// is moved over the main file, replacing it.
					m_currentFile.MoveTo(m_zipFile, true);
					m_currentFile = m_zipFile;
				}
				else
				{
					//the first split sets a new ZipHandler ID using the
					//last file which is the first one written as its base name.
					ZipHandler.UpdateZipHandlerKey(this, m_zipFile, m_currentFile);
					// Otherwise the last part written becomes the main file. The static table key
					// moves with it so that GetZipHandler finds this handler under the new name.
					m_zipFile = m_currentFile;
				}

				//if some archive splits were taken away, remove them from the disk
				if (this.LastDiskNumber < lastDisk && lastDisk != 0xffffffff)
				{
					//force the disk number calculation to use the original activeSplitNameFormat
					m_activeSplitNameFormat = origSNF;
					try
					{
						//delete the extra split entries from the disk if they aren't needed
						//any more.
						for (uint diskNumber = LastDiskNumber + 1; diskNumber <= lastDisk; diskNumber ++)
						{
							// Each surplus old part, from one past the new last disk up to the old
							// one, is located through ChangeDisk with reason Deleting and removed.
							// For example, old last disk 4 and new last disk 2 delete disks 3 and
							// 4. Failures here are ignored.
							this.ChangeDisk(zipEvents, diskNumber, DiskRequiredReason.Deleting);
							try
							{
								this.CurrentZipFile.Delete();
							}
							catch
							{
							}
						}
					}
					catch
					{
						//ignoring exceptions for deleting previous zip archive parts as they aren't really
						//vital to any operation and the user cannot do anything about them.
					}
					finally
					{
						//restore the correct split number calculations
						m_activeSplitNameFormat = m_splitNameFormat;
					}
				}
			}
			catch (FileSystemIOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
			catch (IOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}

			// Dirtiness is cleared only after a successful write; if any step above throws, the
			// archive stays dirty.
			m_dirty = Dirtiness.Clean;
			Refresh(session);
		}

		/// <summary>
		/// Clear all managed contents that are stored in this object.
		/// </summary>
		private void ResetContents()
		{
			CheckIfDisposed();

			m_itemHandlers.Clear();
			m_endHeader = null;
			m_currentDisk = 0xffffffff;

			if (m_cachedFile != null)
			{
				if (m_cachedFile.Exists)
					m_cachedFile.Delete();

				m_cachedFile = null;
			}

			// The prefix is cleared together with its listener, so a reload only has a prefix if
			// the file still starts with one.
			this.ClearSfxPrefix();
		}

		/// <summary>
		/// Detect the format that the zip is split in. The zip file is pointed
		/// to the part holding the ending information when this function returns.
		/// </summary>
		/// <param name="zipFile">The zip file being opened</param>
		/// <returns>The format used for splitting the archive into parts.</returns>
		private static SplitNameFormat DeduceSplitNameFormat(ref AbstractFile zipFile)
		{
			string baseName = Path.GetFileNameWithoutExtension(zipFile.Name);
			string ext = Path.GetExtension(zipFile.Name);
			
			// ext.Substring(0, 2) is the dot plus the first extension letter, so the extension
			// needs at least two characters. For 'a.zip' the probes are 'a.z01', then 'a.zip.z01',
			// then 'a.z02', in that order. The first match wins.
			if (ext.Length > 1)
			{
				//see whether zip file is split
				AbstractFolder parent = zipFile.ParentFolder;
				//check if its winzip network access split file format.
				if (parent.GetFile(baseName + ext.Substring(0, 2) + "01").Exists)
					return SplitNameFormat.WinZip;
				//check if its pkzip network access file format
				if (parent.GetFile(zipFile.Name + ext.Substring(0, 2) + "01").Exists)
					return SplitNameFormat.PkZip;
				//check if its italian/french zippex network access split file format
				AbstractFile f = parent.GetFile(baseName + ext.Substring(0, 2) + "02");
				if (f.Exists)
				{
					bool isNotNumber = true;
					try
					{
						// When 'a.z03' itself is opened, the tail '03' parses and that file is
						// kept as given. When 'a.zip' is opened, the tail 'ip' does not parse, so
						// the highest part is searched for.
						Int32.Parse(ext.Substring(2));
						isNotNumber = false;
					}
					catch
					{}

					if(isNotNumber)
					{
						//find the highest numbered file to use as the new zip file since it
						//is the complete element that needs to be downloaded
						AbstractFile[] files = parent.GetFiles(false, baseName + ext.Substring(0, 2) + "*");
						int highest = 2;
						AbstractFile highestFile = f;
						foreach(AbstractFile f2 in files)
						{
							try
							{
								// The part number is the text after the base name and the two
								// probe characters, so 'a.z07' yields 7. Names that do not parse
								// are skipped. The search starts at 2, so only a higher part
								// replaces the probed 'a.z02'.
								int n = Int32.Parse(f2.Name.Substring(baseName.Length + 2));
								if(n > highest)
								{
									highest = n;
									highestFile = f2;
								}
							}
							catch
							{
							}
						}
						// The caller's zipFile is replaced through the ref parameter, so the
						// handler is keyed and read through this highest part.
						zipFile = highestFile;
					}
					return SplitNameFormat.XceedZipActiveX;
				}
			}

			return SplitNameFormat.None;
		}
		
		/// <summary>
		/// Read the central directory of a zip file into the WelmeVioData FileSystem.
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="reader">The binary reader for the incoming stream</param>
		/// <param name="stream">The stream already prepared for the central directory to be read</param>
		private void ReadCentralDirectory(FileSystemEventsSession session, BinaryReader reader, ZipStream stream)
		{
			CheckIfDisposed();
			ZipEventsSession zipEvents = session as ZipEventsSession;

			//check incoming parameters
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanRead)
				throw new ArgumentException("The stream must be readable.", "stream");
			if (!stream.CanSeek)
				throw new ArgumentException("The stream must be seekable.", "stream");

			//ensure that we are on the central directory header disk
			if (m_endHeader.CentralDiskNumber != stream.DiskNumber)
				stream.ChangeDisk(m_endHeader.CentralDiskNumber, DiskRequiredReason.Reading);

			//read through the central header information
			try
			{
				uint firstDisk = m_endHeader.DiskNumber;
				long firstOffset = m_endHeader.Offset;

				//set up the root folder item handler
				ZipItemHandler root = this.GetItemHandler(Path.DirectorySeparatorChar.ToString());

				//read all the directory items until all have been found
				if(zipEvents != null)
					zipEvents.InitializeTotalItems((long)m_endHeader.CentralHeadersTotal);

				if (m_endHeader.CentralHeadersTotal > 0)
				{
					//determine where the first file's local header is stored since it is
					//impossible to do so while iterating over the file chain.
					firstDisk = m_endHeader.CentralDiskNumber;
					// The search starts from the central directory position, which comes after
					// every local header, so any entry's local header is lower. With no entries,
					// the end header's own position is kept, and a nonzero one other than 4 is
					// then taken as a prefix.
					firstOffset = m_endHeader.CentralDirectoryOffset;

					stream.Seek(m_endHeader.CentralDirectoryOffset, SeekOrigin.Begin);
					int noNameCount = 1;
					// Nameless files get unique names under a folder made of '\noname' plus the
					// archive's write time as yyyyMMddHHmmss, then '\noname1', '\noname2' and so
					// on. Nameless folders fail the length test below and are dropped.
					String baseName = "\\noname" + (this.CurrentZipFile.LastWriteDateTime.ToString("yyyyMMddHHmmss"));
					for (ulong i = 0; i <  m_endHeader.CentralHeadersTotal; i++)
					{
						// Exactly CentralHeadersTotal headers are read. A short read or a wrong
						// signature means the directory is truncated or the offset is wrong.
						byte[] signature = reader.ReadBytes(4);
						if (signature.Length != 4)
							throw new InvalidZipStructureException("Could not find a central header where one was expected in the zip file.", m_zipFile);
						if (BitConverter.ToInt32(signature, 0) != ItemHeader.CentralSignature)
							throw new InvalidZipStructureException("Could not find a central header where one was expected in the zip file.", m_zipFile);

						ItemHeader header = new ItemHeader();
						header.ReadCentralHeader(reader);

						if (header.FileName.Length == 0 && !header.IsFolder)
						{
							header.FileName = baseName + "\\noname" + noNameCount;
							noNameCount++;
						}

						if (header.FileName.Length > 0)
						{
							//set the local header information
							if (firstDisk > header.LocalHeaderDisk || (firstDisk == header.LocalHeaderDisk && firstOffset > header.LocalHeaderOffset))
							{
								// This keeps the lowest (disk, offset) pair seen so far. Disk is
								// compared first, then offset.
								firstDisk = header.LocalHeaderDisk;
								firstOffset = header.LocalHeaderOffset;
							}

							ZipItemHandler item = new ZipItemHandler(this, header);
							this.AddItemHandler(item);
						}

						if(zipEvents != null)
							zipEvents.OnReadingZipItemProgression(m_zipFile);
					}
				}

				if(zipEvents != null)
					zipEvents.OnReadingZipItemCompletion();

				//if the first file was not found at the start of disk 0 nor at offset 4
				//of disk 0 and the archive is on a single disk, assume an SfxPrefix is present
				if ((firstDisk > 0 || firstOffset > 0) && (firstDisk != 0 || firstOffset != 4) && m_endHeader.DiskNumber == 0)
				{
					//position the stream at the start
					stream.Seek(0, SeekOrigin.Begin);

					SfxPrefix prefix = SfxPrefix.CreateSfxPrefix(stream, firstOffset);

					//this should never happen
					if (prefix == null)
						throw new FileSystemInternalException("Default prefix could not be created.");

					this.SetSfxPrefix(prefix);
				}
			}
			catch (FileSystemIOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
			catch (IOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
		}

		/// <summary>
		/// Read the central directory end header of the zip archive
		/// </summary>
		/// <param name="reader">The binary reader for the incoming stream</param>
		/// <param name="stream">The zip stream to seek on for the end information</param>
		private void ReadEndHeader(BinaryReader reader, ZipStream stream)
		{
			CheckIfDisposed();

			//check incoming parameters
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanRead)
				throw new ArgumentException("The stream must be readable.", "stream");
			if (!stream.CanSeek)
				throw new ArgumentException("The stream must be seekable.", "stream");

			try
			{
				//The end header is the last thing that was written
				//so move there first
				stream.Seek(0, SeekOrigin.End);

				//create a StreamSearcher so the begining of the end header can be found quickly
				WelmeVio.Data.Utils.Streams.StreamSearcher streamSearcher = new WelmeVio.Data.Utils.Streams.StreamSearcher(stream);

				//find the last instance of the end header signature in the zip file
				if (!streamSearcher.ReverseFind(0x06054b50))
					throw new InvalidZipStructureException("The zip end header signature could not be found in the zip file.", m_zipFile);

				//read the End Header
				m_endHeader = new EndHeader(reader);

				//prepare for split file operations
				m_currentDisk = m_endHeader.DiskNumber;

				// The locator is searched for only when the regular end header reports Zip64, and
				// the flag is tested again after the locator has been read.
				if (m_endHeader.Zip64Format && streamSearcher.ReverseFind(0x07064b50, true))
				{
					//read the Zip64 End Locator that Zip64 formatted archives must have
					m_endHeader.ReadZip64EndLocator(reader);

					if (m_endHeader.Zip64Format)
					{
						//move to the Zip64 EndHeader
						if (m_endHeader.DiskNumber != m_endHeader.Zip64EndHeaderDiskNumber)
							stream.ChangeDisk(m_endHeader.Zip64EndHeaderDiskNumber, DiskRequiredReason.Reading);

						// The Zip64 end header is read from the disk and offset given by the
						// locator.
						stream.Seek(m_endHeader.Zip64EndHeaderOffset, SeekOrigin.Begin);
						byte[] signature = reader.ReadBytes(4);
						if (signature.Length != 4)
							throw new InvalidZipStructureException("Could not find a Zip64 End Header where one was expected.", m_zipFile);
						if (BitConverter.ToInt32(signature, 0) != EndHeader.Zip64Signature)
							throw new InvalidZipStructureException("Could not find a Zip64 End Header where one was expected.", m_zipFile);

						//read it
						m_endHeader.ReadZip64EndHeader(reader);
					}
				}
			}
			catch (FileSystemIOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
			catch (IOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
		}

		/// <summary>
		/// Move all the file data that is not getting updated to a temporary folder
		/// </summary>
		/// <param name="session">Event session object</param>
		private void MoveFilesToKeep(FileSystemEventsSession session)
		{
			ZipEventsSession zipEvents = session as ZipEventsSession;

			// The byte total is computed only when the listener asks for byte progress.
			if (zipEvents != null && zipEvents.Events.WantsGatheringZipContentByteProgression)
				zipEvents.InitializeTotalBytes(CountBytesToKeep());

			session.Events.BeginSubOperation();
			try
			{
				foreach (ZipItemHandler handler in m_itemHandlers.Values)
				{
					if (handler.Exists && !handler.IsFolder)
						handler.MoveFromZipToTemp(session);
				}
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}

		/// <summary>
		/// Perform a lightweight test to see which files that are stored in the zip file are not being updated. This is currently just a count of the compressed size member variables of the item handlers included for testing purposes only. A more evolved approach can be taken but it was felt that this was the most effective diagnostic counter to use even if a bit off.
		/// </summary>
		/// <returns>The number of bytes in the files that are stored in the zip archive that will not be updated or removed based on compressed size.</returns>
		private long CountBytesToKeep()
		{
			long toKeepBytes = 0L;

			foreach (ZipItemHandler item in m_itemHandlers.Values)
			{
				// Only compressed sizes of existing files are counted, since folders have no data
				// to move.
				if (item.Exists && !item.IsFolder)
					toKeepBytes += item.CompressedSize;
			}

			return toKeepBytes;
		}

		/// <summary>
		/// Write the zip data to the stream
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="writer">The binary writer for the output stream being written to</param>
		/// <exception cref="Exception">When an I/O failure occurs</exception>
		private void WriteZipToStream(FileSystemEventsSession session, BinaryWriter writer)
		{
			CheckIfDisposed();

			//check incoming parameters
			if (writer == null)
				throw new ArgumentNullException("writer");

			//reset the item counters after calculating them
			m_folderCount = 0;
			m_fileCount = 0;
			m_compressedSizeTotal = 0;
			m_uncompressedSizeTotal = 0;

			ZipEventsSession zipEvents = session as ZipEventsSession;

			try
			{
				if(zipEvents != null)
				{
					long totalItems = 0;
					long totalBytes = 0;
					this.CalculateTotals(ref totalItems, ref totalBytes);

					zipEvents.InitializeTotalItems(totalItems);
					zipEvents.InitializeTotalBytes(totalBytes);
				}

				//if this is the main zip file of a set of split archives, add the 
				//spanning signature to the beginning of the file
				if (this.AllowSpanning || this.SplitSize > 0)
					writer.Write(ItemHeader.DescriptorSignature);

				//write out the local file headers
				this.WriteLocalHeaders(session, writer);

				if(zipEvents != null)
					zipEvents.OnBuildingZipItemCompletion();

				//reset the end header counters since all the zip data has been built
				//write out the central directory
				m_endHeader.CentralDirectoryOffset = 0;
				m_endHeader.CentralDirectorySize = 0;
				m_endHeader.CentralDiskNumber = 0;
				m_endHeader.CentralHeadersCurrentDisk = 0;
				m_endHeader.CentralHeadersTotal = 0;

				this.WriteCentralDirectory(writer);
				ZipStream stream = writer.BaseStream as ZipStream;

				//write out the end header information for the disk we are writing to.
				m_endHeader.DiskNumber = this.CurrentDiskNumber;

				//write out the Zip64EndHeader information if we are using Zip64
				if (m_endHeader.Zip64Format)
				{
					//write out the zip64endheader
					m_endHeader.Zip64EndHeaderDiskNumber = this.CurrentDiskNumber;
					// The Zip64 end header's disk and offset are recorded before it is written.
					m_endHeader.Zip64EndHeaderOffset = stream.Position;
					m_endHeader.WriteZip64EndHeader(stream);

					//if the Zip64 end header spans the last disk, write it again at the start
					//of the new disk.
					if (m_endHeader.Zip64EndHeaderDiskNumber != this.CurrentDiskNumber)
					{
						// If writing moved the stream to a new disk, the record is written again
						// at offset 0 of the current disk so that it lies wholly on one disk.
						// Writing the same bytes must end at the same position, otherwise the
						// recorded disk or offset would be wrong.
						m_endHeader.Zip64EndHeaderDiskNumber = this.CurrentDiskNumber;
						m_endHeader.CentralHeadersCurrentDisk = 0;
						m_endHeader.Zip64EndHeaderOffset = 0;
						long oldOffset = writer.BaseStream.Position;
						writer.Seek(0, SeekOrigin.Begin);
						m_endHeader.WriteZip64EndHeader(stream);

						//verify disk number and offset didn't change for some reason
						if (m_endHeader.Zip64EndHeaderDiskNumber != this.CurrentDiskNumber || stream.Position != oldOffset)
							throw new FileSystemInternalException("The Zip64 ending header spanned on the last disk and could not be rewritten to the same position.");
					}
				}

				m_endHeader.DiskNumber = this.CurrentDiskNumber;
				// The regular end header follows the same rule: its position is recorded first,
				// and it is rewritten at the start of the new disk if it spanned.
				m_endHeader.Offset = stream.Position;
				m_endHeader.WriteToStream(stream);

				//if the end header spans the last disk, write it again at the start
				//of the new disk.
				if (m_endHeader.DiskNumber != this.CurrentDiskNumber)
				{
					// The count of central headers on this disk becomes 0 because the rewritten
					// end header is alone at the start of the new part.
					m_endHeader.DiskNumber = this.CurrentDiskNumber;
					m_endHeader.CentralHeadersCurrentDisk = 0;
					m_endHeader.Offset = 0;
					long oldOffset = writer.BaseStream.Position;
					writer.Seek(0, SeekOrigin.Begin);
					m_endHeader.WriteToStream(stream);
					
					//verify disk number and offset didn't change for some reason
					if (m_endHeader.DiskNumber != this.CurrentDiskNumber || stream.Position != oldOffset)
						throw new FileSystemInternalException("The ending header spanned on the last disk and could not be rewritten to the same position.");
				}
			}
			catch (FileSystemIOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
			catch (IOException exc)
			{
				throw new ZipIOException(m_zipFile, exc);
			}
		}

		/// <summary>
		/// Calculate the total bytes to be written to the zip archive
		/// </summary>
		/// <param name="totalItems">Output number of items to be written to the zip archive</param>
		/// <param name="totalBytes">Output number of bytes to be written to the zip archive</param>
		private void CalculateTotals(ref long totalItems, ref long totalBytes)
		{
			foreach (ZipItemHandler handler in m_itemHandlers.Values)
			{
				// This uses the same filter as WriteLocalHeaders and WriteCentralDirectory, so the
				// progress total matches the items written. Non-persistent folders are left out.
				if (handler.Exists && (!handler.IsFolder || handler.FolderPersistent))
				{
					totalItems ++;
					totalBytes += handler.CompressedSize;
				}
			}
		}

		/// <summary>
		/// Write all local headers of the items to be kept.
		/// </summary>
		/// <param name="session">Event session object</param>
		/// <param name="writer">The binary writer for the output stream being written to</param>
		private void WriteLocalHeaders(FileSystemEventsSession session, BinaryWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			ZipEventsSession zipEvents = session as ZipEventsSession;

			foreach (ZipItemHandler handler in m_itemHandlers.Values)
			{
				if (handler != null && handler.Exists && (!handler.IsFolder || handler.FolderPersistent))
				{
					if(zipEvents != null)
						zipEvents.OnBuildingZipItemProgression(m_zipFile);

					handler.WriteLocalHeader(session, writer.BaseStream as ZipStream);
				}
			}
		}

		/// <summary>
		/// Write out the central headers of all the items
		/// </summary>
		/// <param name="writer">The binary writer for the output stream being written to</param>
		private void WriteCentralDirectory(BinaryWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (ZipItemHandler handler in m_itemHandlers.Values)
			{
				if (handler != null && handler.Exists && (!handler.IsFolder || handler.FolderPersistent))
					handler.WriteCentralHeader(writer.BaseStream as ZipStream, m_endHeader);
			}
		}

		/// <summary>
		/// Write the SFX prefix to the beginning of the archive
		/// </summary>
		/// <param name="stream">The zip stream to write the prefix data to</param>
		private void WriteSfxPrefix(ZipStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (!stream.CanWrite)
				throw new ArgumentException("The stream must be writable.", "stream");

			if (m_sfxPrefix == null)
				return;

			// AllowBreak is off while the prefix is written and is restored in finally, even if
			// writing throws.
			stream.AllowBreak = false;
			try
			{
				m_sfxPrefix.WriteSfxPrefix(stream);
			}
			finally
			{
				stream.AllowBreak = true;
			}
		}

		/// <summary>
		/// Stop listening to modification events on the SfxPrefix object
		/// </summary>
		private void ClearSfxPrefix()
		{
			// Unsubscribing works with a new delegate because delegates for the same method and
			// target compare equal.
			INotifyChanges notifyChanges = m_sfxPrefix as INotifyChanges;
			if (notifyChanges != null)
				notifyChanges.Changed -= new ChangedEventHandler(SfxPrefixChanged);

			m_sfxPrefix = null;
		}

		/// <summary>
		/// Set and listen to modification events on the SfxPrefix object
		/// </summary>
		/// <param name="prefix">The ne SfxPrefix object to listen to modification events on</param>
		private void SetSfxPrefix(SfxPrefix prefix)
		{
			INotifyChanges notifyChanges = prefix as INotifyChanges;
			if (notifyChanges != null)
				notifyChanges.Changed += new ChangedEventHandler(SfxPrefixChanged);

			m_sfxPrefix = prefix;
		}

		/// <summary>
		/// React to a modification in the SFXPrefix object in this zip archive
		/// </summary>
		/// <param name="sender">The object that sent this notification</param>
		/// <param name="e">The arguments to the event handler</param>
		private void SfxPrefixChanged(object sender, EventArgs e)
		{
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, /*userData*/ null);
			// This takes a modify reference like the property setters, so a change made while
			// nothing else holds the archive is written out on release.
			AddRefModify(session);

			try
			{
				Dirty = Dirtiness.Dirty;
			}
			finally
			{
				ReleaseModify(session);
			}
		}

		/// <summary>
		/// Retrieve the split archive file for a disk number. The part name is built from the zip file's base name, its extension and the two-digit part number, according to the split name format.
		/// </summary>
		/// <param name="zipFile">The original zip file name where the archive was first being created.</param>
		/// <param name="lastDiskNumber">The disk number of the last part of the archive</param>
		/// <param name="currentDiskNumber">The part number to create the name for</param>
		/// <param name="splitNameFormat">The split name format to encapsulate</param>
		/// <returns>The new zip file name</returns>
		private AbstractFile GetSplitFile(AbstractFile zipFile, uint lastDiskNumber, uint currentDiskNumber, SplitNameFormat splitNameFormat)
		{
			if (splitNameFormat == SplitNameFormat.None)
				return zipFile;

			string baseName = Path.GetFileNameWithoutExtension(zipFile.Name);
			string extName = Path.GetExtension(zipFile.Name);
			if (extName == null || extName.Length < 2)
				extName = ".zip";

			// Disk numbers are zero-based and part names one-based, so disk 1 of 'a.zip' becomes
			// part 2. A lastDiskNumber of 0xffffffff, meaning no end header is loaded, wraps to 0
			// with default unchecked arithmetic. That turns off the last-part rule below.
			currentDiskNumber ++;
			lastDiskNumber ++;

			// The first part of this format is always the base name plus '.zip', whatever the
			// extension was. For example, 'a.z05' yields 'a.zip' for disk 0.
			if (currentDiskNumber == 1 && splitNameFormat == SplitNameFormat.XceedZipActiveX)
			{
				baseName += ".zip";
			}
			else
			{
				// For the two formats tested here, the last disk maps back to zipFile itself. For
				// example, the final part of a three-part 'a.zip' is 'a.zip' and not 'a.z03'.
				if(lastDiskNumber != 0 && currentDiskNumber == lastDiskNumber)
				{
					if(splitNameFormat == SplitNameFormat.PkZip || splitNameFormat == SplitNameFormat.WinZip)
						return zipFile;
				}

				// With 'a.zip', disk 1 of this format gives 'a.zip.z02', and parts above 99 switch
				// to 'a.zip.100'. The other formats give 'a.z02'.
				if (splitNameFormat == SplitNameFormat.PkZip)
				{
					if (currentDiskNumber > 99)
						baseName += extName + "." + currentDiskNumber.ToString("D2");
					else
						baseName += extName + extName.Substring(0, 2) + currentDiskNumber.ToString("D2");
				}
				else // splitNameFormat == SplitNameFormat.WinZip || splitNameFormat == SplitNameFormat.XceedZipActiveX
					baseName += extName.Substring(0, 2) + currentDiskNumber.ToString("D2");
			}

			return zipFile.ParentFolder.GetFile(baseName);
		}

		/// <summary>
		/// Increment the handler reference (after the lock on the ZipFile has been acquired)
		/// </summary>
		private void AddHandlerReference()
		{
			// Callers hold mg_zipHandlerTable.SyncRoot; the count itself has no lock of its own.
			m_referenceCount ++;
		}

		/// <summary>
		/// Decrease the handler reference (after the lock on the ZipFile has been acquired)
		/// </summary>
		/// <returns>True if the reference count reaches zero and the object is no longer in use</returns>
		private bool ReleaseHandlerReference()
		{
			// The count starts at 1 for the creator, and this returns true exactly when the last
			// holder releases.
			if (m_referenceCount == 0)
				throw new FileSystemInternalException("Invalid ZipHandler reference count.");

			return (--m_referenceCount == 0);
		}

		/// <summary>
		/// Prepare the archive for being read from
		/// </summary>
		private void PrepareForReading()
		{
			if (m_cachedFile == null)
			{
				Stream primary = null;

				//reuse the single cached handle if there is one
				if (m_cachedStreams.Count == 1)
					primary = (Stream) m_cachedStreams.Pop();
				else
					primary = CurrentZipFile.OpenRead();

				// A seekable stream is kept in the pool, and the first RawOpenRead pops it instead
				// of reopening the file.
				if (primary.CanSeek)
				{
					// cache handle to avoid repeated Open and Close operations
					m_cachedStreams.Push(primary);
					return;
				}

				Stream copy = null;
				try
				{
					// dump stream into memory. At some point this should be file-backed,but VFS
					// doesn't support non-seekable streams on all OSes
					m_cachedFile = new MemoryFile();
					m_cachedFile.Create();
					copy = m_cachedFile.OpenWrite(true);
					if (!copy.CanSeek)
						throw new FileSystemNotSupportedException("Files created in the TempFolder must provide seekable streams.", TempFolder);

					StreamCopy.Copy(primary, copy, -1);
					// The write stream is closed before the copy is reopened for reading.
					copy.Close();
					copy = m_cachedFile.OpenRead();
					m_cachedStreams.Push(copy);
					return;
				}
				catch
				{
					// On failure, the partial copy is deleted and m_cachedFile reset, so the next
					// call tries again from scratch.
					if (copy != null)
						copy.Close();

					if (m_cachedFile != null)
					{
						if (m_cachedFile.Exists)
							m_cachedFile.Delete();

						m_cachedFile = null;
					}
					throw;
				}
				finally
				{
					// The source is closed after copying, whether or not the copy succeeded. The
					// seekable path returned earlier and keeps it open.
					primary.Close();
				}
			}

			// Once a memory copy exists, each later preparation opens another reader on the copy
			// instead of the archive file.
			Stream cached = m_cachedFile.OpenRead();
			m_cachedStreams.Push(cached);
		}

		#endregion
	}
}
