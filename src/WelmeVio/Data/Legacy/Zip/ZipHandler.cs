/*
 * Keeps one shared, reference-counted handler per zip archive, holding its end header, a
 * case-insensitive tree of item handlers, default compression and encryption options, and
 * split-archive settings. Callers get an instance through the static GetZipHandler methods. They
 * bracket their work with AddRef, AddRefModify or AddRefStream and the matching Release call. The
 * last Release on a dirty archive runs Flush, which saves the kept item data to temporary storage,
 * rewrites the prefix, local headers, central directory and end header through a ZipStream, and
 * then calls Refresh. Refresh rebuilds the item tree from the end header and central directory
 * when the file's size or write time has changed. Read streams are pooled, and ChangeDisk blocks
 * them while it asks the session for another part of a spanned archive.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using WelmeVio.Data.Legacy.Zip.Sfx;
using WelmeVio.Data.Legacy.Utils.Exceptions;
using WelmeVio.Data.Legacy.Utils;
using DiskRequiredAction = WelmeVio.Data.Zip.DiskRequiredAction;
using DiskRequiredReason = WelmeVio.Data.Zip.DiskRequiredReason;
using EncryptionMethod = WelmeVio.Data.Zip.EncryptionMethod;
using SplitNameFormat = WelmeVio.Data.Zip.SplitNameFormat;
using StreamSearcher = WelmeVio.Data.Utils.Streams.StreamSearcher;
using ChangedEventHandler = WelmeVio.Data.Zip.Sfx.ChangedEventHandler;
using INotifyChanges = WelmeVio.Data.Zip.Sfx.INotifyChanges;

namespace WelmeVio.Data.Legacy.Zip
{
	// -----------------------------------------------------------------------------
	// ZipHandler Class
	// -----------------------------------------------------------------------------
	internal sealed class ZipHandler : IDisposable
	{
		/// <summary>
		/// Set only as the last step of Dispose(bool). CheckIfDisposed throws once it is set, and
		/// RemoveZipHandler reads it directly so that a handler already disposed is skipped.
		/// </summary>
		private bool m_disposed;

		// -----------------------------------------------------------------------------
		// Multiple Instancing
		// -----------------------------------------------------------------------------
		private int m_referenceCount = 1;
		/// <summary>
		/// Maps each archive file object to its single handler, under a lock on SyncRoot. The key
		/// is the file returned by DeduceSplitNameFormat. The m_referenceCount above starts at 1
		/// for the GetZipHandler call that creates the handler. The handler is removed and disposed
		/// when ReleaseHandlerReference brings that count back to 0.
		/// </summary>
		private static HybridDictionary mg_zipHandlerTable = new HybridDictionary();

		// -----------------------------------------------------------------------------
		// Session and Auto-Dispose
		// -----------------------------------------------------------------------------
		private int m_totalRefCount;
		/// <summary>
		/// m_totalRefCount above counts every AddRef of any kind, and Release flushes when it
		/// returns to zero on a dirty archive. This field counts only modify references. Refresh
		/// does nothing while it is above zero, so pending edits are not overwritten by a reload.
		/// </summary>
		private int m_modifyRefCount;

		// -----------------------------------------------------------------------------
		// Physical Content
		// -----------------------------------------------------------------------------
		private AbstractFile m_zipFile;
		/// <summary>
		/// Refresh compares this time and m_lastSize with the file on disk to decide whether to
		/// reload. Starting from MaxValue makes the first comparison a mismatch.
		/// </summary>
		private DateTime m_lastWriteTime = DateTime.MaxValue; // Max used as an invalid value
		private long m_lastSize;
		/// <summary>
		/// Comment and prefix changes set this to Dirty. Flush refuses to run unless it is Dirty
		/// and sets it to Clean after writing.
		/// </summary>
		private Dirtiness m_dirty;

		// -----------------------------------------------------------------------------
		// Zip Content
		// -----------------------------------------------------------------------------
		private EndHeader m_endHeader;
		/// <summary>
		/// These four totals are reset to zero at the start of WriteZipToStream.
		/// </summary>
		private int m_folderCount;
		private int m_fileCount;
		private long m_compressedSizeTotal;
		private long m_uncompressedSizeTotal;

		// -----------------------------------------------------------------------------
		// Prefix
		// -----------------------------------------------------------------------------
		private SfxPrefix m_sfxPrefix;

		// -----------------------------------------------------------------------------
		// Default Options
		// -----------------------------------------------------------------------------
		private string m_defaultDecryptionPassword = String.Empty;
		private string m_defaultEncryptionPassword = String.Empty;
		private EncryptionMethod m_defaultEncryptionMethod = EncryptionMethod.Compatible;
		/// <summary>
		/// Key size in bits. The setter accepts only 128, 192 or 256, and both password setters
		/// reject strings longer than 80 characters.
		/// </summary>
		private int m_defaultEncryptionStrength = 256;
		private CompressionMethod m_defaultCompressionMethod = CompressionMethod.Deflated;
		private CompressionLevel m_defaultCompressionLevel = CompressionLevel.Normal;

		// -----------------------------------------------------------------------------
		// Spanning
		// -----------------------------------------------------------------------------
		private long m_splitSize;
		/// <summary>
		/// m_splitSize above is the part size in bytes, where 0 means no splitting; ChangeDisk
		/// adopts whatever size the session returns. m_splitNameFormat is the format requested for
		/// the next write. m_activeSplitNameFormat names the parts of the archive as it sits on
		/// disk. It is set from the deduced format at construction and switched to the requested
		/// one by Flush.
		/// </summary>
		private SplitNameFormat m_splitNameFormat;
		private SplitNameFormat m_activeSplitNameFormat;
		/// <summary>
		/// When true, WriteZipToStream writes the data descriptor signature at the very start, just
		/// as it does when SplitSize is above zero.
		/// </summary>
		private bool m_allowSpanning;

		// -----------------------------------------------------------------------------
		// Temporary Folder
		// -----------------------------------------------------------------------------
		private static AbstractFolder mg_defaultTempFolder = new DiskFolder(Path.GetTempPath());
		/// <summary>
		/// Copied from the static default at construction, so a later change to DefaultTempFolder
		/// does not affect handlers that already exist.
		/// </summary>
		private AbstractFolder m_tempFolder;

		// -----------------------------------------------------------------------------
		// Item Handlers Table
		// -----------------------------------------------------------------------------
		private SortedList m_itemHandlers = new SortedList(CaseInsensitiveComparer.DefaultInvariant);

		// -----------------------------------------------------------------------------
		// Extra Headers
		// -----------------------------------------------------------------------------
		private static ExtraHeaderList mg_availableExtraHeaders; // This is a cache for faster obtention of extra headers (only add new instances).
		private static ExtraHeaderList mg_defaultExtraHeaders; // This is the list of all default implementations.

		// -----------------------------------------------------------------------------
		// Stream Handling for Multiple Zip Items (preserve opened streams e.g. for AES)
		// -----------------------------------------------------------------------------
		private Stack m_cachedStreams = new Stack();
		/// <summary>
		/// Streams handed out by RawOpenRead and not yet returned. Idle streams wait in
		/// m_cachedStreams above and are reused, rewound to position 0.
		/// </summary>
		private ArrayList m_busyStreams = new ArrayList();
		/// <summary>
		/// Number of outstanding AddRefStream calls. The first one calls PrepareForReading, and
		/// when the count drops back to zero every idle stream is closed.
		/// </summary>
		private int m_openStreams;
		/// <summary>
		/// True between PreventStreams and AllowStreams. While it is set, AddRefStream throws, so
		/// no reader can open the part that is being switched.
		/// </summary>
		private bool m_preventStreams;
		/// <summary>
		/// In-memory copy of the current part, made only when that part's stream cannot seek. It is
		/// deleted on disk switches and on ResetContents.
		/// </summary>
		private AbstractFile m_cachedFile;
		private AbstractFile m_currentFile;
		/// <summary>
		/// Disk number of m_currentFile. UInt32.MaxValue means no part is selected; OpenWrite and
		/// LastDiskNumber treat that value as unknown.
		/// </summary>
		private uint m_currentDisk = UInt32.MaxValue;

		/// <summary>
		/// Registers the same header instances in both lists. All five are available for lookup,
		/// but only the Unicode and file-times headers are defaults.
		/// </summary>
		static ZipHandler()
		{
			mg_availableExtraHeaders = new ExtraHeaderList();
			mg_defaultExtraHeaders = new ExtraHeaderList();
			UnicodeExtraHeader unicodeHeader = new UnicodeExtraHeader();
			FileTimesExtraHeader fileTimesHeader = new FileTimesExtraHeader();
			ExtendedTimeStampExtraHeader extendedTimeStampHeader = new ExtendedTimeStampExtraHeader();
			Zip64ExtraHeader zip64Header = new Zip64ExtraHeader();
			AesExtraHeader aesHeader = new AesExtraHeader();
			mg_availableExtraHeaders.Add(unicodeHeader);
			mg_availableExtraHeaders.Add(fileTimesHeader);
			mg_availableExtraHeaders.Add(extendedTimeStampHeader);
			mg_availableExtraHeaders.Add(zip64Header);
			mg_availableExtraHeaders.Add(aesHeader);
			mg_defaultExtraHeaders.Add(unicodeHeader);
			mg_defaultExtraHeaders.Add(fileTimesHeader);
		}

		// -----------------------------------------------------------------------------
		// Properties
		// -----------------------------------------------------------------------------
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
				// Taking a modify reference means that, when no other reference is held,
				// ReleaseModify drives the total count to zero and Flush writes the new comment at
				// once. If other references are open, the write waits for the last Release.
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				this.AddRefModify(session);
				try
				{
					if (m_endHeader.ZipComment != value)
					{
						m_endHeader.ZipComment = value;
						this.Dirty = Dirtiness.Dirty;
					}
				}
				finally
				{
					this.ReleaseModify(session);
				}
			}
		}
		public string DefaultDecryptionPassword
		{
			get { return m_defaultDecryptionPassword; }
			set
			{
				if (value.Length > 80)
				{
					throw new ArgumentException("The password length is greater than 80 characters.");
				}
				m_defaultDecryptionPassword = value;
			}
		}
		public string DefaultEncryptionPassword
		{
			get { return m_defaultEncryptionPassword; }
			set
			{
				if (value.Length > 80)
				{
					throw new ArgumentException("The password length is greater than 80 characters.");
				}
				m_defaultEncryptionPassword = value;
			}
		}
		public EncryptionMethod DefaultEncryptionMethod
		{
			get { return m_defaultEncryptionMethod; }
			set
			{
				// Enum.IsDefined also rejects numeric values cast to the enum that match no named
				// member.
				if (!Enum.IsDefined(typeof(EncryptionMethod), value))
				{
					throw new ArgumentException("Unknown encryption method.");
				}
				m_defaultEncryptionMethod = value;
			}
		}
		public int DefaultEncryptionStrength
		{
			get { return m_defaultEncryptionStrength; }
			set
			{
				switch (value)
				{
					case 128:
					case 192:
					case 256:
						m_defaultEncryptionStrength = value;
						break;
					default:
						throw new ArgumentException("Invalid encryption strength. Possible values are 128, 192 and 256.");
				}
			}
		}
		public CompressionMethod DefaultCompressionMethod
		{
			get { return m_defaultCompressionMethod; }
			set { m_defaultCompressionMethod = value; }
		}
		public CompressionLevel DefaultCompressionLevel
		{
			get { return m_defaultCompressionLevel; }
			set { m_defaultCompressionLevel = value; }
		}
		public int FolderCount
		{
			get
			{
				CheckIfDisposed();
				return m_folderCount;
			}
		}
		public int FileCount
		{
			get
			{
				CheckIfDisposed();
				return m_fileCount;
			}
		}
		public long CompressedSizeTotal
		{
			get
			{
				CheckIfDisposed();
				return m_compressedSizeTotal;
			}
		}
		public long UncompressedSizeTotal
		{
			get
			{
				CheckIfDisposed();
				return m_uncompressedSizeTotal;
			}
		}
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
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				this.AddRefModify(session);
				try
				{
					// The test compares identity. Assigning the same object does nothing, while an
					// equal but distinct prefix still marks the archive dirty. ClearSfxPrefix
					// detaches the change handler from the old prefix before SetSfxPrefix attaches
					// it to the new one, so edits to the old prefix no longer dirty this archive.
					if (object.ReferenceEquals(m_sfxPrefix, value) == false)
					{
						ClearSfxPrefix();
						SetSfxPrefix(value);

						this.Dirty = Dirtiness.Dirty;
					}
				}
				finally
				{
					this.ReleaseModify(session);
				}
			}
		}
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
				// Zero is allowed and means no splitting. OpenWrite only spans when this is above
				// zero or the archive already sits past disk 0.
				if (value < 0)
				{
					ThrowException.ThrowArgumentOutOfRangeException("SplitSize", value, "The split size cannot be less than zero.");
				}
				m_splitSize = value;
			}
		}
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
				{
					throw new ArgumentException("Unknown split name format value.", "SplitNameFormat");
				}
				m_splitNameFormat = value;
			}
		}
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
		/// The part currently being read or written. LastZipFile is the archive's main file, which
		/// is also its key in the handler table.
		/// </summary>
		public AbstractFile CurrentZipFile
		{
			get
			{
				CheckIfDisposed();
				return m_currentFile;
			}
		}
		public uint CurrentDiskNumber
		{
			get
			{
				CheckIfDisposed();
				return m_currentDisk;
			}
		}
		public AbstractFile LastZipFile
		{
			get
			{
				CheckIfDisposed();
				return m_zipFile;
			}
		}
		public uint LastDiskNumber
		{
			get
			{
				CheckIfDisposed();
				// A null end header exists before the first Refresh and after ResetContents, and
				// MaxValue stands for an unknown last disk in that case. Refresh and Flush both
				// test for MaxValue.
				if (m_endHeader == null)
				{
					return UInt32.MaxValue;
				}
				return m_endHeader.DiskNumber;
			}
		}
		public static AbstractFolder DefaultTempFolder
		{
			get { return mg_defaultTempFolder; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("DefaultTempFolder");
				}
				mg_defaultTempFolder = value;
			}
		}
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
				{
					throw new ArgumentNullException("TempFolder");
				}
				m_tempFolder = value;
			}
		}
		public static ExtraHeaderList AvailableExtraHeaders
		{
			get { return mg_availableExtraHeaders; }
		}
		public static ExtraHeaderList DefaultExtraHeaders
		{
			get { return mg_defaultExtraHeaders; }
		}

		// -----------------------------------------------------------------------------
		// Methods
		// -----------------------------------------------------------------------------

		// -----------------------------------------------------------------------------
		// IDisposable
		// -----------------------------------------------------------------------------

		public void Dispose()
		{
			// Both this path and the finalizer run the same body. It drops the stream collections,
			// the cached file and the end header, then marks the instance disposed.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		~ZipHandler()
		{
			Dispose(false);
		}
		private void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				m_cachedStreams = null;
				m_busyStreams = null;
				m_cachedFile = null;
				m_endHeader = null;
				
				m_disposed = true; // Must always be the last assignment.
			}
		}
		private void CheckIfDisposed()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("ZipHandler", "Cannot access a disposed object.");
			}
		}

		// -----------------------------------------------------------------------------
		// Explicit Public Methods
		// -----------------------------------------------------------------------------
		public void AddRef(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			m_totalRefCount++;
		}
		public void AddRefModify(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			AddRef(session);
			try
			{
				m_modifyRefCount++;
				// Only the transition from zero to one modify reference asks for a reload. If
				// anything throws, the total reference taken by AddRef is given back before the
				// exception is rethrown.
				if (m_modifyRefCount == 1)
				{
					Refresh(session);
				}
			}
			catch
			{
				this.Release(session);
				throw;
			}
		}
		public void AddRefStream(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			if (m_preventStreams)
			{
				throw new ZipIOException("The zip file is being updated and cannot be open.");
			}
			AddRef(session);
			try
			{
				// Only the first concurrent stream reference prepares a reader for the current
				// part. If that fails, both counters are rolled back before the exception is
				// rethrown.
				m_openStreams++;
				if (m_openStreams == 1)
				{
					PrepareForReading();
				}
			}
			catch
			{
				m_openStreams--;
				this.Release(session);
				throw;
			}
		}
		public void Release(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			if (m_totalRefCount == 0)
			{
				throw new InvalidOperationException("Release was called once more than AddRef. Both calls should always match.");
			}
			m_totalRefCount--;
			// Flush runs only when the last reference of any kind is released while the archive is
			// dirty.
			if (m_totalRefCount == 0 && this.Dirty == Dirtiness.Dirty)
			{
				// Lock the instance before starting the Flush.
				m_totalRefCount++;
				// The count is raised back to 1 for the duration of Flush, so nested AddRef and
				// Release calls made while writing and refreshing cannot reach zero and start a
				// second Flush. For example, the count goes from 1 to 0 and is raised back to 1. A
				// nested AddRefStream makes it 2, and the matching ReleaseStream returns it to 1.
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
		public void ReleaseModify(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			if (m_modifyRefCount == 0)
			{
				throw new InvalidOperationException("ReleaseModify was called once more than AddRefModify. Both calls should always match.");
			}
			try
			{
				// The modify count is lowered before Release, so if Release flushes, the Refresh
				// at the end of Flush sees no modify references and actually reloads the archive.
				m_modifyRefCount--;
			}
			finally
			{
				this.Release(session);
			}
		}
		public void ReleaseStream(FileSystemEventsSession session, Stream stream)
		{
			CheckIfDisposed();
			if (m_openStreams == 0)
			{
				throw new InvalidOperationException("ReleaseStream was called once more than AddRefStream. Both calls should always match.");
			}
			try
			{
				// A null stream, passed after a failed open, only lowers the counters. A real
				// stream leaves the busy list and goes back on the idle stack for reuse.
				if (stream != null)
				{
					m_busyStreams.Remove(stream);
					m_cachedStreams.Push(stream);
				}
				m_openStreams--;
				if (m_openStreams == 0)
				{
					// With no stream references left, every idle stream is closed, and the next
					// AddRefStream prepares a fresh one.
					while (m_cachedStreams.Count > 0)
					{
						(m_cachedStreams.Pop() as Stream).Close();
					}
				}
			}
			finally
			{
				this.Release(session);
			}
		}
		public void PreventStreams()
		{
			// Guards against nested locking. It also refuses while any stream is checked out,
			// because that stream would keep reading a part that is about to change.
			if (m_preventStreams)
			{
				throw new FileSystemInternalException("An attempt was made to lock the ZipHandler when it is already locked.");
			}
			if (m_busyStreams.Count > 0)
			{
				throw new ZipIOException("An attempt was made to change disks while another file is open in the ZipArchive.");
			}
			// The idle streams and the in-memory copy belong to the part being left, so they are
			// closed or deleted here.
			m_preventStreams = true;
			// Empty cached streams.
			while (m_cachedStreams.Count > 0)
			{
				(m_cachedStreams.Pop() as Stream).Close();
			}
			if (m_cachedFile != null)
			{
				if (m_cachedFile.Exists)
				{
					m_cachedFile.Delete();
				}
				m_cachedFile = null;
			}
		}
		public void AllowStreams(bool reading)
		{
			if (!m_preventStreams)
			{
				throw new FileSystemInternalException("An attempt was made to unlock the ZipHandler when it is already unlocked.");
			}
			try
			{
				// Only a read needs a stream ready on the newly selected part. The lock is cleared
				// in finally, even when preparing the stream throws.
				if (reading)
				{
					PrepareForReading();
				}
			}
			finally
			{
				m_preventStreams = false;
			}
		}

		public void Refresh(FileSystemEventsSession session)
		{
			// When the last disk is known and is not the current one, a multi-part operation is in
			// progress, so reading is put off.
			if (this.LastDiskNumber != UInt32.MaxValue && this.LastDiskNumber != this.CurrentDiskNumber)
			{
				return; // Switching disks, do not read it for now. This one should be released later.
			}
			if (m_modifyRefCount > 0)
			{
				return;
			}
			if (m_openStreams > 0)
			{
				return; // Prefer not to update content while reading. Some sort of refreshing may happen later, as Opens are handled.
			}
			// The archive is reloaded unless it exists and both its write time and size match the
			// last load. Any error while probing the file leaves refresh set to true.
			bool refresh = true;
			try
			{
				if (m_zipFile.Exists)
				{
					m_zipFile.Refresh();
					refresh = (m_lastWriteTime != m_zipFile.LastWriteDateTime) || (m_lastSize != m_zipFile.Size);
				}
			}
			catch { }
			try
			{
				if (refresh)
				{
					ResetContents();
					ZipStream stream = null;
					// If the zip file does not exist the stream will remain null
					if (m_zipFile.Exists && m_zipFile.Size != 0)
					{
						// A missing or zero-length file, or a source that cannot be opened for
						// reading, leaves stream null and is treated as an empty archive.
						try
						{
							stream = OpenRead(session);
						}
						catch (FileSystemNotSupportedException) { }
					}
					// An empty archive gets a blank end header and just the root item. It records
					// size 0 and the current write time, so the next Refresh sees the change once
					// content is written.
					if (stream == null)
					{
						m_endHeader = new EndHeader();
						m_currentDisk = UInt32.MaxValue;
						ZipItemHandler root = GetItemHandler(Path.DirectorySeparatorChar.ToString());
						try
						{
							m_lastSize = 0;
							m_lastWriteTime = m_zipFile.LastWriteDateTime;
						}
						catch { }
					}
					else
					{
						// The end header is read first because it gives the disk and offset of the
						// central directory. The size and time are recorded before
						// ReadCentralDirectory, which may switch disks.
						BinaryReader reader = new BinaryReader(stream);
						try
						{
							ReadEndHeader(reader, stream);
							try
							{
								m_lastSize = m_zipFile.Size;
								m_lastWriteTime = m_zipFile.LastWriteDateTime;
							}
							catch { }
							ReadCentralDirectory(session, reader, stream);
						}
						finally
						{
							reader.Close();
						}
					}
				}
			}
			catch (FileSystemIOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
			catch (IOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
		}

		public ZipStream OpenRead(FileSystemEventsSession session)
		{
			Stream stream = RawOpenRead(session);
			try
			{
				// If building the ZipStream fails, the raw stream goes back to the pool and the
				// references that RawOpenRead took are released.
				return new ZipStream(session, this, stream);
			}
			catch
			{
				this.ReleaseStream(session, stream); // No Dispose, was not created.
				throw;
			}
		}
		public Stream RawOpenRead(FileSystemEventsSession session)
		{
			this.AddRefStream(session);
			Stream stream = null;
			try
			{
				// After the first AddRefStream, PrepareForReading has normally pushed a stream, so
				// the idle pool is used first. A file is opened only when the pool is empty, and
				// the in-memory copy takes precedence over the current part.
				if (m_cachedStreams.Count == 0)
				{
					if (m_cachedFile != null)
					{
						stream = m_cachedFile.OpenRead(session.Events, session.UserData);
					}
					else
					{
						stream = this.CurrentZipFile.OpenRead(session.Events, session.UserData);
					}
				}
				else
				{
					stream = m_cachedStreams.Pop() as Stream;
					stream.Seek(0, SeekOrigin.Begin);
				}
			}
			catch
			{
				// The reference taken by AddRefStream is released. A stream that was popped but
				// could not be rewound is returned to the pool.
				this.ReleaseStream(session, stream);
				throw;
			}
			m_busyStreams.Add(stream);
			return stream;
		}
		public ZipStream OpenWrite(FileSystemEventsSession session)
		{
			// Spanning applies when splitting is requested or the existing archive ends past disk
			// 0. For example, with SplitSize 0 and CurrentDiskNumber 2, span is true. With
			// CurrentDiskNumber UInt32.MaxValue, meaning no archive yet, span is false and disk 0
			// is the main file.
			bool span = (this.SplitSize > 0) || (this.CurrentDiskNumber > 0 && this.CurrentDiskNumber != UInt32.MaxValue);
			m_endHeader = new EndHeader(m_endHeader); // Prepare a fresh new one for writing.

			if (span)
			{
				ChangeDisk(session as ZipEventsSession, 0, DiskRequiredReason.Updating);
			}
			else
			{
				m_currentFile = m_zipFile;
				m_currentDisk = 0;
			}
			return new ZipStream(session, this);
		}

		public void ChangeDisk(ZipEventsSession session, uint diskNumber, DiskRequiredReason reason)
		{
			this.PreventStreams();
			try
			{
				// The suggested action is Fail unless the parts have a naming format or disk 0 is
				// being rewritten. The session may override the action, the file and the split
				// size through the event args.
				DiskRequiredAction action = DiskRequiredAction.Fail;
				if (m_activeSplitNameFormat != SplitNameFormat.None ||
					(reason == DiskRequiredReason.Updating && this.CurrentDiskNumber == 0))
				{
					action = DiskRequiredAction.Continue;
				}
				DiskRequiredEventArgs args = new DiskRequiredEventArgs(
					reason,
					GetSplitFile(LastZipFile, LastDiskNumber, diskNumber, m_activeSplitNameFormat),
					(int)diskNumber + 1, // Display DiskNumber is 1 more than internal.
					this.SplitSize,
					action
					);
				// When reading, a suggested file that does not exist forces Fail and asks the
				// session again. Without a session, the second pass throws. The loop exits only
				// once a part is accepted or the request fails.
				while (true)
				{
					if (session != null)
					{
						session.OnDiskRequired(args);
					}
					if (args.Action == DiskRequiredAction.Fail)
					{
						throw new ZipIOException("The required disk was not inserted or the required zip file part was not provided.");
					}
					if (args.SplitSize != m_splitSize)
					{
						m_splitSize = args.SplitSize;
					}
					if (reason != DiskRequiredReason.Reading || args.ZipFile.Exists)
					{
						m_currentFile = args.ZipFile;
						m_currentDisk = diskNumber;
						break;
					}

					// This doesn't seem to be a valid zip file.
					args.Action = DiskRequiredAction.Fail;
				}
			}
			finally
			{
				// Streams are re-enabled whether or not a disk was found. A new read stream is
				// prepared only for the Reading reason.
				this.AllowStreams(reason == DiskRequiredReason.Reading);
			}
		}

		// -----------------------------------------------------------------------------
		// Static ZipHandler methods
		// -----------------------------------------------------------------------------
		public static ZipHandler GetZipHandler(FileSystemEventsSession session, AbstractFile zipFile)
		{
			if (zipFile == null)
			{
				throw new ArgumentNullException("zipFile");
			}
			// DeduceSplitNameFormat may replace zipFile with the highest-numbered part of an
			// archive split in the Xceed ActiveX format, and that part then becomes the table key.
			SplitNameFormat format = DeduceSplitNameFormat(ref zipFile);
			object key = zipFile;

			lock (mg_zipHandlerTable.SyncRoot)
			{
				// An existing handler gains a reference. A new one starts at reference count 1 and
				// is loaded while the lock is held. If loading fails, the new handler is removed
				// and disposed so that later calls can retry.
				if (mg_zipHandlerTable.Contains(key))
				{
					ZipHandler handler = (ZipHandler)mg_zipHandlerTable[key];
					handler.AddHandlerReference();
					return handler;
				}
				else
				{
					ZipHandler handler = new ZipHandler(session, zipFile, format);
					mg_zipHandlerTable.Add(key, handler);

					try
					{
						handler.Refresh(session);
					}
					catch
					{
						mg_zipHandlerTable.Remove(key);
						handler.Dispose();
						throw;
					}

					return handler;
				}
			}
		}
		public static ZipHandler GetZipHandler(ZipHandler handler)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			// Adds a reference to a handler that is already registered, looked up by its main
			// file.
			object key = handler.LastZipFile;

			lock (mg_zipHandlerTable.SyncRoot)
			{
				if (!mg_zipHandlerTable.Contains(key))
				{
					throw new FileSystemInternalException("Missing ZipHandler in main table.");
				}
				handler.AddHandlerReference();
				return handler;
			}
		}
		/// <summary>
		/// Moves the handler to a new key when its main file object changes. Flush uses this when
		/// the last written part keeps a different name from the previous main file.
		/// </summary>
		public static void UpdateZipHandlerKey(ZipHandler handler, AbstractFile oldZipFile, AbstractFile newZipFile)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (oldZipFile == null)
			{
				throw new ArgumentNullException("oldZipFile");
			}
			if (newZipFile == null)
			{
				throw new ArgumentNullException("newZipFile");
			}
			object key = oldZipFile;

			lock (mg_zipHandlerTable.SyncRoot)
			{
				if (!mg_zipHandlerTable.Contains(key))
				{
					throw new FileSystemInternalException("Missing ZipHandler in main table.");
				}
				ZipHandler handlerAtKey = (ZipHandler)mg_zipHandlerTable[key];
				if (!object.ReferenceEquals(handlerAtKey, handler))
				{
					throw new FileSystemInternalException("Invalid ZipHandler in main table.");
				}
				mg_zipHandlerTable.Remove(key);
				key = newZipFile;
				mg_zipHandlerTable.Add(key, handler);
			}
		}
		public static void RemoveZipHandler(ZipHandler handler)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (handler.m_disposed)
			{
				return; // It has already been disposed.
			}
			object key = handler.LastZipFile;

			lock (mg_zipHandlerTable.SyncRoot)
			{
				if (!mg_zipHandlerTable.Contains(key))
				{
					throw new FileSystemInternalException("Missing ZipHandler in main table.");
				}
				ZipHandler handlerAtKey = (ZipHandler)mg_zipHandlerTable[key];
				if (!object.ReferenceEquals(handlerAtKey, handler))
				{
					throw new FileSystemInternalException("Invalid ZipHandler in main table.");
				}
				// Drops one handler reference. The entry is removed and the handler disposed only
				// when the count reaches zero.
				if (handler.ReleaseHandlerReference())
				{
					mg_zipHandlerTable.Remove(key);
					handler.Dispose();
				}
			}
		}

		// -----------------------------------------------------------------------------
		// Zip structure observation methods
		// -----------------------------------------------------------------------------
		public static string GetParentFullName(string fullName)
		{
			// Trailing separators are trimmed first so that folders and files resolve alike, and
			// one separator is added back. With '\' as the separator, "\a\b.txt" and "\a\b\" both
			// give "\a\", and "\a\" gives "\".
			return Path.GetDirectoryName(fullName.TrimEnd(Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}
		/// <summary>
		/// Missing ancestors are created and linked recursively. For example, "\a\b\" creates "\a\"
		/// and "\" if they are absent. The recursion stops at the one-character root, which has no
		/// parent.
		/// </summary>
		public ZipItemHandler GetItemHandler(string fullName)
		{
			if (m_itemHandlers.Contains(fullName))
			{
				return (ZipItemHandler)m_itemHandlers[fullName];
			}
			else
			{
				ZipItemHandler item = new ZipItemHandler(this, fullName);
				if (fullName.Length > 1) // Do not add "/" as its own child.
				{
					ZipItemHandler parent = GetItemHandler(GetParentFullName(fullName));
					parent.AddChild(item);
				}
				m_itemHandlers.Add(fullName, item);
				return item;
			}
		}
		public void AddItemHandler(ZipItemHandler item)
		{
			string fullName = item.FullName;

			if (m_itemHandlers.Contains(fullName))
			{
				// Bump to another name as this one is already being used.
				ZipItemHandler removed = m_itemHandlers[fullName] as ZipItemHandler;
				// An existing entry that is a file, or a persistent folder, keeps its name, and
				// the new item is renamed until it reaches a free name or an entry it may take
				// over. A missing entry, or a folder that is not persistent, is replaced by the
				// new item.
				while (removed != null &&
					removed.Exists &&
					(!removed.IsFolder || removed.FolderPersistent))
				{
					item.IncrementFullName();
					fullName = item.FullName;
					if (m_itemHandlers.Contains(fullName))
					{
						removed = m_itemHandlers[fullName] as ZipItemHandler;
					}
					else
					{
						removed = null;
					}
				}
				if (removed != null)
				{
					item.Replace(removed);
					m_itemHandlers.Remove(fullName);
				}
			}

			// The parent chain is resolved from the final name, which may differ from the original
			// after renaming.
			ZipItemHandler parent = GetItemHandler(GetParentFullName(fullName));
			parent.AddChild(item);
			m_itemHandlers.Add(fullName, item);
		}
		public void RemoveItemHandler(string fullName)
		{
			// Removes only the table entry for this name.
			if (m_itemHandlers.Contains(fullName))
			{
				m_itemHandlers.Remove(fullName);
			}
		}
		public bool ItemExists(string fullName)
		{
			if (m_itemHandlers.Contains(fullName))
			{
				ZipItemHandler handler = m_itemHandlers[fullName] as ZipItemHandler;
				return handler.Exists;
			}
			return false;
		}

		// -----------------------------------------------------------------------------
		// Implicit Private Methods
		// -----------------------------------------------------------------------------
		private void Flush(FileSystemEventsSession session)
		{
			CheckIfDisposed();
			// Flush saves the data of existing files to temporary storage before OpenWrite,
			// because the write overwrites the archive they are read from.
			if (m_dirty != Dirtiness.Dirty)
			{
				throw new InvalidOperationException("Cannot call Flush when not dirty.");
			}
			ZipEventsSession zipSession = session as ZipEventsSession;
			try
			{
				// Plan: Move zip to temp, move content around, write new zip, Refresh at the end.
				MoveFilesToKeep(session);

				// The old last disk and the old naming are kept so that parts beyond the new end
				// can still be located and deleted afterwards.
				uint oldLastDiskNumber = this.LastDiskNumber;
				SplitNameFormat oldSplitNameFormat = m_activeSplitNameFormat;
				// The requested naming takes effect before OpenWrite, so every new part is named
				// with it.
				m_activeSplitNameFormat = m_splitNameFormat;
				ZipStream stream = OpenWrite(session); // Updating the zip file.
				BinaryWriter writer = new BinaryWriter(stream);
				try
				{
					WriteSfxPrefix(stream);
					WriteZipToStream(session, writer);
				}
				finally
				{
					writer.Close();
				}

				// With PkZip or WinZip naming, the last part carries the main name, so it is moved
				// onto the main file. Otherwise the last written part becomes the main file and
				// the table is rekeyed to it.
				if (this.SplitNameFormat == SplitNameFormat.PkZip || this.SplitNameFormat == SplitNameFormat.WinZip)
				{
					this.m_currentFile.MoveTo(this.m_zipFile, true);
					this.m_currentFile = this.m_zipFile;
				}
				else
				{
					ZipHandler.UpdateZipHandlerKey(this, this.m_zipFile, this.m_currentFile);
					this.m_zipFile = this.m_currentFile;
				}
				// Remove excess of files.
				if (this.LastDiskNumber < oldLastDiskNumber && oldLastDiskNumber != UInt32.MaxValue)
				{
					// For example, if the old archive ended on disk 4 and the new one ends on disk
					// 2, parts 3 and 4 are located with the old naming and deleted. Errors are
					// ignored, and the requested naming is restored afterwards.
					m_activeSplitNameFormat = oldSplitNameFormat;
					try
					{
						try
						{
							for (uint diskNumber = this.LastDiskNumber + 1; diskNumber <= oldLastDiskNumber; diskNumber++)
							{
								this.ChangeDisk(zipSession, diskNumber, DiskRequiredReason.Deleting);
								try
								{
									this.m_currentFile.Delete();
								}
								catch { }
							}
						}
						catch { }
					}
					finally
					{
						m_activeSplitNameFormat = m_splitNameFormat;
					}
				}
			}
			catch (FileSystemIOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
			catch (IOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}

			// The archive is marked clean before Refresh, so the reload rebuilds the item tree
			// from what was just written.
			m_dirty = Dirtiness.Clean;

			Refresh(session);
		}
		private void ResetContents()
		{
			CheckIfDisposed();
			// Clearing the items and the end header makes LastDiskNumber report unknown until the
			// archive is read again.
			m_itemHandlers.Clear();
			m_endHeader = null;
			m_currentDisk = UInt32.MaxValue;
			if (m_cachedFile != null)
			{
				if (m_cachedFile.Exists)
				{
					m_cachedFile.Delete();
				}
				m_cachedFile = null;
			}
			ClearSfxPrefix();
		}
		private static SplitNameFormat DeduceSplitNameFormat(ref AbstractFile zipFile)
		{
			// With "arc.zip", shortName is "arc" and the first two extension characters are ".z".
			// If "arc.z01" exists the format is WinZip. If "arc.zip.z01" exists it is PkZip. If
			// "arc.z02" exists it is Xceed ActiveX. Names with an extension of one character or
			// none are never treated as split.
			string shortName = Path.GetFileNameWithoutExtension(zipFile.Name);
			string extension = Path.GetExtension(zipFile.Name);
			if (extension.Length > 1)
			{
				AbstractFolder parent = zipFile.ParentFolder;
				if (parent.GetFile(shortName + extension.Substring(0, 2) + "01").Exists)
				{
					return SplitNameFormat.WinZip;
				}
				else if (parent.GetFile(zipFile.Name + extension.Substring(0, 2) + "01").Exists)
				{
					return SplitNameFormat.PkZip;
				}
				else
				{
					AbstractFile test = parent.GetFile(shortName + extension.Substring(0, 2) + "02");
					if (test.Exists)
					{
						bool checkAgain = true;
						try
						{
							// If the given extension is already numeric, as in "arc.z05", the
							// given part is kept. Otherwise, for example with ".zip", the sibling
							// parts are scanned.
							Int32.Parse(extension.Substring(2));
							checkAgain = false;
						}
						catch { }
						if (checkAgain)
						{
							// Check for other xceed activex pieces which are also splitted
							AbstractFile[] others = parent.GetFiles(false, shortName + extension.Substring(0, 2) + "*");
							// Picks the highest-numbered part. For "arc.z03", the name is read
							// from index shortName.Length + 2 onward, which gives "03" and
							// therefore 3. Names that cannot be parsed are skipped.
							int biggest = 2;
							AbstractFile match = test;
							foreach (AbstractFile other in others)
							{
								try
								{
									int number = Int32.Parse(other.Name.Substring(shortName.Length + 2));
									if (number > biggest)
									{
										biggest = number;
										match = other;
									}
								}
								catch { }
							}
							zipFile = match;
						}
						return SplitNameFormat.XceedZipActiveX;
					}
				}
			}
			return SplitNameFormat.None;
		}
		private void ReadCentralDirectory(FileSystemEventsSession session, BinaryReader reader, ZipStream stream)
		{
			CheckIfDisposed();
			ZipEventsSession zipSession = session as ZipEventsSession;
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (!stream.CanRead)
			{
				throw new ArgumentException("The stream must be readable.", "stream");
			}
			if (!stream.CanSeek)
			{
				throw new ArgumentException("The stream must be seekable.", "stream");
			}
			
			// The central directory may sit on another part than the one holding the end header,
			// so the stream is switched there first.
			if (m_endHeader.CentralDiskNumber != stream.DiskNumber)
			{
				stream.ChangeDisk(m_endHeader.CentralDiskNumber, DiskRequiredReason.Reading);
			}
			try
			{
				// Pre-defined values are for 'no folder zip'.
				uint currentDiskNumber = m_endHeader.DiskNumber;
				// Tracks the earliest local header as a disk and offset pair. With no entries, the
				// end header position is used, so any bytes before it count as a prefix.
				long currentOffset = m_endHeader.Offset;

				ZipItemHandler root = GetItemHandler(Path.DirectorySeparatorChar.ToString());
				if (zipSession != null)
				{
					zipSession.InitializeTotalItems((long)m_endHeader.CentralHeadersTotal);
				}
				if (m_endHeader.CentralHeadersTotal > 0)
				{
					currentDiskNumber = m_endHeader.CentralDiskNumber;
					currentOffset = m_endHeader.CentralDirectoryOffset;
					stream.Seek(m_endHeader.CentralDirectoryOffset, SeekOrigin.Begin);
					byte[] signature = new byte[4];
					// Entries without a name and not folders are placed in a folder named after
					// the archive's write time, as noname1, noname2 and so on, so they keep
					// distinct keys.
					string fileNameTemplate = @"\noname" + this.CurrentZipFile.LastWriteDateTime.ToString("yyyyMMddHHmmss");
					int fileIndex = 1;
					for (ulong index = 0; index < m_endHeader.CentralHeadersTotal; index++)
					{
						if (reader.Read(signature, 0, signature.Length) != signature.Length)
						{
							throw new InvalidZipStructureException("Could not find a central header where one was expected in the zip file.", m_zipFile);
						}
						if (BitConverter.ToInt32(signature, 0) != ItemHeader.CentralSignature) // Central header signature.
						{
							throw new InvalidZipStructureException("Could not find a central header where one was expected in the zip file.", m_zipFile);
						}
						ItemHeader itemHeader = new ItemHeader();
						// The whole header is consumed even for entries that are later skipped, so
						// the next read starts at the next signature.
						itemHeader.ReadCentralHeader(reader); // Must read all of it even though the file may be discarded later.
						if (itemHeader.FileName.Length == 0 && !itemHeader.IsFolder)
						{
							itemHeader.FileName = fileNameTemplate + @"\noname" + fileIndex.ToString();
							fileIndex++;
						}
						if (itemHeader.FileName.Length > 0)
						{
							// Keeps the smallest pair of disk and offset. A lower disk wins
							// outright, and on the same disk the lower offset wins.
							if (currentDiskNumber > itemHeader.LocalHeaderDisk || ((currentDiskNumber == itemHeader.LocalHeaderDisk) && (currentOffset > itemHeader.LocalHeaderOffset)))
							{
								currentDiskNumber = itemHeader.LocalHeaderDisk;
								currentOffset = itemHeader.LocalHeaderOffset;
							}
							ZipItemHandler item = new ZipItemHandler(this, itemHeader);
							AddItemHandler(item);
						}
						if (zipSession != null)
						{
							zipSession.OnReadingZipItemProgression(m_zipFile);
						}
					}
				}
				if (zipSession != null)
				{
					zipSession.OnReadingZipItemCompletion();
				}
				// Will check if there is a signature at the beginning of the zip file, to see if we have a prefix.
				if (currentDiskNumber > 0 || currentOffset > 0)
				{
					// Data before the first local header on a single-part archive becomes the SFX
					// prefix. Disk 0 at offset 4 holds only the signature that WriteZipToStream
					// writes for spanning, so it means no prefix.
					if ((currentDiskNumber != 0 || currentOffset != 4) // Just the length of the signature is zero length prefix.
						&& m_endHeader.DiskNumber == 0)
					{
						stream.Seek(0, SeekOrigin.Begin);
						SfxPrefix sfx = SfxPrefix.CreateSfxPrefix(stream, currentOffset);
						if (sfx == null)
						{
							throw new FileSystemInternalException("Default prefix could not be created.");
						}
						SetSfxPrefix(sfx);
					}
				}
			}
			catch (FileSystemIOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
			catch (IOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
		}

		private void ReadEndHeader(BinaryReader reader, ZipStream stream)
		{
			CheckIfDisposed();
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (!stream.CanRead)
			{
				throw new ArgumentException("The stream must be readable.", "stream");
			}
			if (!stream.CanSeek)
			{
				throw new ArgumentException("The stream must be seekable.", "stream");
			}
			try
			{
				// The search runs backwards from the end, because the end header sits near the
				// end, followed only by a variable-length comment.
				stream.Seek(0, SeekOrigin.End);
				StreamSearcher searcher = new StreamSearcher(stream);
				if (!searcher.ReverseFind(101010256)) // Signature = 0x06054b50
				{
					throw new InvalidZipStructureException("The zip end header signature could not be found in the zip file.", m_zipFile);
				}
				m_endHeader = new EndHeader(reader);
				m_currentDisk = m_endHeader.DiskNumber;
				// A Zip64 archive leads from the end header back to the locator, then to the Zip64
				// end header, which may sit on another part at a recorded offset. The signature is
				// checked before it is read.
				if (m_endHeader.Zip64Format && searcher.ReverseFind(117853008, true)) // Signature = 0x07064b50 - May be a zip64 end locator.
				{
					m_endHeader.ReadZip64EndLocator(reader);
					if (m_endHeader.Zip64Format)
					{
						if (m_endHeader.DiskNumber != m_endHeader.Zip64EndHeaderDiskNumber)
						{
							stream.ChangeDisk(m_endHeader.Zip64EndHeaderDiskNumber, DiskRequiredReason.Reading);
						}
						stream.Seek(m_endHeader.Zip64EndHeaderOffset, SeekOrigin.Begin);
						byte[] signature = reader.ReadBytes(4);
						if (signature.Length != 4)
						{
							throw new InvalidZipStructureException("Could not find a Zip64 End Header where one was expected.", m_zipFile);
						}
						if (BitConverter.ToInt32(signature, 0) != EndHeader.Zip64Signature) // Zip64 end header signature.
						{
							throw new InvalidZipStructureException("Could not find a Zip64 End Header where one was expected.", m_zipFile);
						}
						m_endHeader.ReadZip64EndHeader(reader);
					}
				}
			}
			catch (FileSystemIOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
			catch (IOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
		}
		private void MoveFilesToKeep(FileSystemEventsSession session)
		{
			ZipEventsSession zipSession = session as ZipEventsSession;
			// The byte total is computed only when the events ask for byte progress. The
			// sub-operation bracket is closed even if a move fails.
			if (zipSession != null && zipSession.Events.WantsGatheringZipContentByteProgression)
			{
				zipSession.InitializeTotalBytes(CountBytesToKeep());
			}
			session.Events.BeginSubOperation();
			try
			{
				foreach (ZipItemHandler item in m_itemHandlers.Values)
				{
					if (item.Exists && !item.IsFolder)
					{
						item.MoveFromZipToTemp(session);
					}
				}
			}
			finally
			{
				session.Events.EndSubOperation();
			}
		}
		/// <summary>
		/// Counts the compressed bytes of existing files, the same set MoveFilesToKeep moves, and
		/// skips folders.
		/// </summary>
		private long CountBytesToKeep()
		{
			long result = 0;
			foreach (ZipItemHandler item in m_itemHandlers.Values)
			{
				if (item.Exists && !item.IsFolder)
				{
					result += item.CompressedSize;
				}
			}
			return result;
		}
		private void WriteZipToStream(FileSystemEventsSession session, BinaryWriter writer)
		{
			CheckIfDisposed();
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// The totals are cleared here, and the end header's central directory fields are
			// cleared later, before the headers are written.
			m_folderCount = 0;
			m_fileCount = 0;
			m_compressedSizeTotal = 0;
			m_uncompressedSizeTotal = 0;

			ZipEventsSession zipSession = session as ZipEventsSession;
			try
			{
				if (zipSession != null)
				{
					long totalItems = 0;
					long totalBytes = 0;
					CalculateTotals(ref totalItems, ref totalBytes);
					zipSession.InitializeTotalItems(totalItems);
					zipSession.InitializeTotalBytes(totalBytes);
				}
				if (this.AllowSpanning || SplitSize > 0)
				{
					writer.Write(ItemHeader.DescriptorSignature); // Has to go in first block (also included when splitted).
				}
				WriteLocalHeaders(session, writer);
				if (zipSession != null)
				{
					zipSession.OnBuildingZipItemCompletion();
				}
				// These fields are reset because WriteCentralDirectory fills them in through the
				// end header as each central header is written.
				m_endHeader.CentralDirectoryOffset = 0;
				m_endHeader.CentralDirectorySize = 0;
				m_endHeader.CentralDiskNumber = 0;
				m_endHeader.CentralHeadersCurrentDisk = 0;
				m_endHeader.CentralHeadersTotal = 0; // Will count as its being written.
				WriteCentralDirectory(writer);
				ZipStream stream = (writer.BaseStream as ZipStream);
				m_endHeader.DiskNumber = this.CurrentDiskNumber; // This one will have the Zip64 ending header locator, which has to be in the last part.
				// The Zip64 end header is written at the current position. If that write crossed
				// into a new part, the record is written again at offset 0 of that part, and the
				// code checks that it ends where the first attempt ended, so that it sits whole on
				// the last disk.
				if (m_endHeader.Zip64Format)
				{
					m_endHeader.Zip64EndHeaderDiskNumber = this.CurrentDiskNumber;
					m_endHeader.Zip64EndHeaderOffset = stream.Position;
					m_endHeader.WriteZip64EndHeader(stream);
					if (m_endHeader.Zip64EndHeaderDiskNumber != this.CurrentDiskNumber)
					{
						// We cannot rewrite the Zip64 in another disk. Must use the last and rewrite it in the beginning.
						m_endHeader.Zip64EndHeaderDiskNumber = this.CurrentDiskNumber;
						m_endHeader.CentralHeadersCurrentDisk = 0;
						m_endHeader.Zip64EndHeaderOffset = 0;
						long currentPosition = writer.BaseStream.Position;
						writer.Seek(0, SeekOrigin.Begin);
						m_endHeader.WriteZip64EndHeader(stream);

						if (m_endHeader.Zip64EndHeaderDiskNumber != this.CurrentDiskNumber || stream.Position != currentPosition)
						{
							throw new FileSystemInternalException("The Zip64 ending header spanned on the last disk and could not be rewritten to the same position.");
						}
					}
				}
				// The same approach applies to the end header. If writing it moved to another
				// part, it is rewritten at the start of that part with a zero offset and only that
				// part counted as the current disk.
				m_endHeader.DiskNumber = this.CurrentDiskNumber;
				m_endHeader.Offset = stream.Position;
				m_endHeader.WriteToStream(stream);
				if (m_endHeader.DiskNumber != this.CurrentDiskNumber)
				{
					// We cannot write the end header partially, so let's rewrite it in the beginning of the volume.
					m_endHeader.DiskNumber = this.CurrentDiskNumber;
					m_endHeader.CentralHeadersCurrentDisk = 0;
					m_endHeader.Offset = 0;
					long currentPosition = stream.Position;
					writer.Seek(0, SeekOrigin.Begin);
					m_endHeader.WriteToStream(stream);

					if (m_endHeader.DiskNumber != this.CurrentDiskNumber || stream.Position != currentPosition)
					{
						throw new FileSystemInternalException("The ending header spanned on the last disk and could not be rewritten to the same position.");
					}
				}
			}
			catch (FileSystemIOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
			catch (IOException exception)
			{
				throw new ZipIOException(m_zipFile, exception);
			}
		}
		/// <summary>
		/// Counts existing files and persistent folders, the same filter the write methods use, so
		/// the progress totals match the items written.
		/// </summary>
		private void CalculateTotals(ref long totalItems, ref long totalBytes)
		{
			foreach (ZipItemHandler zipItem in m_itemHandlers.Values)
			{
				if (zipItem.Exists)
				{
					if (!zipItem.IsFolder || zipItem.FolderPersistent)
					{
						totalItems++;
						totalBytes += zipItem.CompressedSize;
					}
				}
			}
		}
		private void WriteLocalHeaders(FileSystemEventsSession session, BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			ZipEventsSession zipSession = session as ZipEventsSession;
			// The SortedList orders items by name without regard to case, so local headers and
			// central headers come out in the same order.
			foreach (ZipItemHandler zipItem in m_itemHandlers.Values)
			{
				if (zipItem != null && zipItem.Exists)
				{
					if (!zipItem.IsFolder || zipItem.FolderPersistent)
					{
						if (zipSession != null)
						{
							zipSession.OnBuildingZipItemProgression(m_zipFile);
						}
						zipItem.WriteLocalHeader(session, writer.BaseStream as ZipStream);
					}
				}
			}
		}
		private void WriteCentralDirectory(BinaryWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			foreach (ZipItemHandler zipItem in m_itemHandlers.Values)
			{
				if (zipItem != null && zipItem.Exists)
				{
					if (!zipItem.IsFolder || zipItem.FolderPersistent)
					{
						zipItem.WriteCentralHeader(writer.BaseStream as ZipStream, m_endHeader);
					}
				}
			}
		}
		/// <summary>
		/// The prefix comes first in the stream. AllowBreak is turned off while it is written and
		/// turned back on afterwards, even when writing fails.
		/// </summary>
		private void WriteSfxPrefix(ZipStream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (!stream.CanWrite)
			{
				throw new ArgumentException("The stream must be writable.", "stream");
			}
			if (m_sfxPrefix == null)
			{
				return;
			}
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
		private void ClearSfxPrefix()
		{
			// Detaches the change handler before dropping the prefix, so a discarded prefix can no
			// longer mark this archive dirty.
			INotifyChanges notify = m_sfxPrefix as INotifyChanges;
			if (notify != null)
			{
				notify.Changed -= new ChangedEventHandler(SfxPrefixChanged);
			}
			m_sfxPrefix = null;
		}
		private void SetSfxPrefix(SfxPrefix prefix)
		{
			INotifyChanges notify = prefix as INotifyChanges;
			if (notify != null)
			{
				notify.Changed += new ChangedEventHandler(SfxPrefixChanged);
			}
			m_sfxPrefix = prefix;
		}
		private void SfxPrefixChanged(object sender, EventArgs e)
		{
			// Uses the same modify bracket as the property setters. With no other reference held,
			// an edit to the prefix is flushed to disk at once.
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
			this.AddRefModify(session);
			try
			{
				this.Dirty = Dirtiness.Dirty;
			}
			finally
			{
				this.ReleaseModify(session);
			}
		}
		private AbstractFile GetSplitFile(AbstractFile zipFile, uint lastDiskNumber, uint currentDiskNumber, SplitNameFormat splitNameFormat)
		{
			if (splitNameFormat == SplitNameFormat.None)
			{
				return zipFile;
			}
			string shortName = Path.GetFileNameWithoutExtension(zipFile.Name);
			string fileExtension = Path.GetExtension(zipFile.Name);
			// An extension shorter than two characters is replaced by ".zip", so Substring(0, 2)
			// below has enough characters.
			if (fileExtension == null || fileExtension.Length < 2)
			{
				fileExtension = ".zip";
			}

			// Both numbers are made one-based. An unknown last disk, UInt32.MaxValue, wraps to 0,
			// which turns off the last-part rule below.
			currentDiskNumber++; // First one is 001, so abstract name by 1.
			lastDiskNumber++;

			// For example, with "arc.zip", Xceed naming gives "arc.zip" for the first part and
			// "arc.z02" for the second. WinZip gives "arc.z01" for the first part, and PkZip gives
			// "arc.zip.z01".
			if (currentDiskNumber == 1 && splitNameFormat == SplitNameFormat.XceedZipActiveX)
			{
				shortName += ".zip"; // Part 1 xceed file.
			}
			else
			{
				// For PkZip and WinZip the final part keeps the main name. For example, with three
				// parts, disk 2 becomes 3, equals the last, and "arc.zip" is returned.
				if (lastDiskNumber != 0 && currentDiskNumber == lastDiskNumber)
				{
					// This is supposed to be the last piece of the file. We should return the same file name, so
					// that pkzip and winzip compressors get consistent naming.
					if (splitNameFormat == SplitNameFormat.PkZip || splitNameFormat == SplitNameFormat.WinZip)
					{
						return zipFile;
					}
				}
				if (splitNameFormat == SplitNameFormat.PkZip)
				{
					// Past part 99, PkZip switches to a plain numeric extension, so part 100 of
					// "arc.zip" is "arc.zip.100".
					if (currentDiskNumber > 99)
					{
						shortName += fileExtension + "." + currentDiskNumber.ToString("D2");
					}
					else
					{
						shortName += fileExtension + fileExtension.Substring(0, 2) + currentDiskNumber.ToString("D2");
					}
				}
				else
				{
					shortName += fileExtension.Substring(0, 2) + currentDiskNumber.ToString("D2");
				}
			}

			return zipFile.ParentFolder.GetFile(shortName);
		}
		private void AddHandlerReference()
		{
			m_referenceCount++;
		}
		/// <summary>
		/// Returns true when the last handler reference is gone, which tells RemoveZipHandler to
		/// drop and dispose the handler.
		/// </summary>
		private bool ReleaseHandlerReference()
		{
			if (m_referenceCount == 0)
			{
				throw new FileSystemInternalException("Invalid ZipHandler reference count.");
			}
			m_referenceCount--;
			return (m_referenceCount == 0);
		}
		private ZipHandler(FileSystemEventsSession session, AbstractFile zipFile, SplitNameFormat splitNameFormat)
		{
			if (zipFile == null)
			{
				throw new ArgumentNullException("zipFile");
			}
			// The main file and the current part start out the same. Both split formats start from
			// the deduced format until Flush switches the active one.
			m_zipFile = zipFile;
			m_currentFile = zipFile;
			m_tempFolder = mg_defaultTempFolder;
			m_splitNameFormat = splitNameFormat;
			m_activeSplitNameFormat = splitNameFormat;
		}
		private void PrepareForReading()
		{
			// A seekable stream on the current part is pooled directly. Otherwise the whole part
			// is copied into an in-memory file, because reading the end header and central
			// directory needs to seek.
			if (m_cachedFile == null)
			{
				Stream stream = this.CurrentZipFile.OpenRead();
				if (stream.CanSeek)
				{
					m_cachedStreams.Push(stream);
				}
				else
				{
					Stream streamToUse = null;
					try
					{
						// Cache the whole file
						m_cachedFile = new MemoryFile();
						// If anything fails, the partial copy is closed and deleted so that the
						// next attempt starts over. The source stream is closed in every case.
						m_cachedFile.Create();
						streamToUse = m_cachedFile.OpenWrite(true);
						if (!streamToUse.CanSeek)
						{
							throw new FileSystemNotSupportedException("Files created in the TempFolder must provide seekable streams.", this.TempFolder);
						}
						StreamCopy.Copy(stream, streamToUse, -1);
						streamToUse.Close();
						streamToUse = m_cachedFile.OpenRead();
						m_cachedStreams.Push(streamToUse);
					}
					catch
					{
						if (streamToUse != null)
						{
							streamToUse.Close();
						}
						if (m_cachedFile != null)
						{
							if (m_cachedFile.Exists)
							{
								m_cachedFile.Delete();
							}
							m_cachedFile = null;
						}
						throw;
					}
					finally
					{
						stream.Close();
					}
				}
			}
			else
			{
				// With a copy already in memory, one more reader is opened on it and added to the
				// pool.
				Stream stream = m_cachedFile.OpenRead();
				m_cachedStreams.Push(stream);
			}
		}
	}
}
