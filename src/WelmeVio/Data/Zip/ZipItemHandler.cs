/*
 * Manages one entry of a zip archive: its header, its child entries, and where its raw bytes
 * currently live. Reads come either from the archive, by seeking to the local header, checking it
 * and limiting the stream to CompressedSize, or from a temp file. Those raw bytes are then
 * decrypted, decompressed and CRC-checked. Writes always go to a temp file through compression and
 * encryption, and NotifyStream callbacks keep the header's CRC and sizes current until the stream
 * closes. When the archive is rebuilt, WriteLocalHeader writes header, data and descriptor and
 * drops the temp file, then WriteCentralHeader adds each entry to the EndHeader totals.
 */
using System;
using System.IO;
using System.Collections;
using WelmeVio.Data.Compression;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Zip
{
	/// <summary>
	/// An object acting as an intermediate between the specs of the class and
	/// the user's view of a ZipItem.
	/// </summary>
	internal sealed class ZipItemHandler
	{
		/// <summary>
		/// Owning archive handler, used for modify sessions, disk changes, the temp folder and the
		/// registry of handlers by full name.
		/// </summary>
		private ZipHandler m_zipHandler;
		/// <summary>
		/// When non-null, holds the entry's raw (compressed and, if set, encrypted) bytes, and
		/// OpenRawRead reads from it instead of the archive; WriteLocalHeader and Delete delete it.
		/// </summary>
		private FileSystem.AbstractFile m_tempFile;
		private ItemHeader m_header;
		/// <summary>Indicates that the child is a valid item, and is not an artefact.</summary>
		private bool m_exists = false;
		/// <summary>
		/// Number of reading streams still open; OpenRead raises it and OnClosingReadingStreamEvent
		/// lowers it, and OpenWrite refuses while it is above zero.
		/// </summary>
		private int m_openReadRefCount = 0;
		/// <summary>
		/// True from OpenWrite until its stream closes; blocks OpenRead and a second OpenWrite
		/// meanwhile.
		/// </summary>
		private bool m_isOpenWrite = false;
		/// <summary>
		/// Starts false only for names ending with the directory separator; any metadata change on
		/// a folder, or Create, sets it back to true.
		/// </summary>
		private bool m_folderPersistent = true;
		/// <summary>
		/// Child handlers keyed by their FullName, compared case-insensitively with the invariant
		/// culture, so "A/x" and "a/X" share one key.
		/// </summary>
		public SortedList m_children = new SortedList(CaseInsensitiveComparer.DefaultInvariant);
		/// <summary>
		/// Whether the current readers allow FileShare.Read; the latest OpenRead sets it, and it is
		/// reset to true each time a reading stream closes.
		/// </summary>
		private bool m_isFileShareRead = true;
		/// <summary>
		/// Copy counter and format template used only by IncrementFullName; the template is built
		/// on the first increment.
		/// </summary>
		private int m_copyIndex = 0;
		private string m_copyTemplate = string.Empty;



		//

		/// <summary>
		/// Construct an element from a ItemHeader.
		/// </summary>
		/// <param name="header"></param>
		public ZipItemHandler(ZipHandler zipHandler, ItemHeader header)
		{
			// Handlers built from an existing header are treated as real entries from the start.
			if(zipHandler == null) {
				throw new ArgumentNullException("zipHandler");
			}
			if(header == null) {
				throw new ArgumentNullException("header");
			}
			this.m_zipHandler = zipHandler;
			this.m_header = header;
			m_exists = true;
		}

		/// <summary>
		/// Construct an element from a full path.
		/// </summary>
		/// <param name="zipHandler"></param>
		/// <param name="fullName"></param>
		public ZipItemHandler(ZipHandler zipHandler, string fullName)
		{
			if(zipHandler == null) {
				throw new ArgumentNullException("zipHandler");
			}
			if(fullName == null) {
				throw new ArgumentNullException("fullName");
			}
			this.m_zipHandler = zipHandler;
			this.m_header = new ItemHeader(fullName);
			// Only a one-character full name is marked existing at once; any other name starts as
			// a placeholder until Exists is set, a child that exists is added, or Create runs.
			if(fullName.Length == 1) m_exists = true;
			else m_exists = false;
			// A trailing separator makes a folder non-persistent until its metadata is changed or
			// it is created.
			if(fullName.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				m_folderPersistent = false;
			}
		}



		//

		public string FullName
		{
			get {
				return m_header.FileName;
			}
			set {
				string oldName = this.FullName;
				if(value != oldName) {
					ZipItemHandler newParent;
					// Every setter in this class that changes something brackets the change with
					// AddRefModify and, in a finally, ReleaseModify on a session with empty
					// events.
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						// Renaming onto a name that already exists throws before any state
						// changes.
						if(m_zipHandler.ItemExists(value)) {
							throw new ItemAlreadyExistsException(null);
						}
						// copy the sorted list to avoid conflicts with children deletion
						SortedList mainChildren = this.m_children.Clone() as SortedList; 
						// The handler is unregistered under both names, so a placeholder handler
						// under the target name is dropped, and is then registered again under the
						// new name.
						m_zipHandler.RemoveItemHandler(oldName);
						m_zipHandler.RemoveItemHandler(value);
						this.m_header.FileName = value;
						m_zipHandler.AddItemHandler(this);
						// Each child keeps its suffix after the old prefix, e.g. old "a/", new
						// "c/", child "a/b.txt" becomes "c/b.txt"; the child's own setter then
						// renames its descendants in turn.
						foreach(ZipItemHandler child in mainChildren.Values) {
							string end = child.FullName.Substring(oldName.Length);
							child.FullName = value + end;
						}
						// The parent of the new name loses the entry keyed by the old name; the
						// new name is not added to it here.
						newParent = m_zipHandler.GetItemHandler(ZipHandler.GetParentFullName(value));
						newParent.m_children.Remove(oldName);
						// Only real entries mark the archive dirty; renaming a placeholder does
						// not.
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		/// <summary>The zip file that is actually storing the item.</summary>
		public ZipHandler ZipHandler {
			get {
				return m_zipHandler;
			}
		}

		/// <summary>
		/// If set to true, this ZipItemHandler represents a folder. Else it represents a file.
		/// </summary>
		public bool IsFolder {
			get {
				return m_header.IsFolder;
			}
		}

		public FileAttributes FileAttributes {
			get {
				return m_header.FileAttributes;
			}
			set {
				// The Directory bit must match IsFolder, so attributes can never change an item's
				// kind.
				if(((value & FileAttributes.Directory) == 0) && this.IsFolder) {
					throw new ArgumentException("A folder can't be turned into a file.");
				}
				if(((value & FileAttributes.Directory) != 0) && (this.IsFolder == false)) {
					throw new ArgumentException("A file can't be turn into a folder.");
				}
				if(m_header.FileAttributes != value) {
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						this.m_header.FileAttributes = value;
						// A metadata change on a folder makes it persistent, so it is kept as a
						// real folder entry.
						if(this.IsFolder) {
							this.FolderPersistent = true;
						}
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public DateTime CreationDateTime {
			get {
				return m_header.CreationDateTime;
			}
			set {
				if(m_header.CreationDateTime != value) {
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						m_header.CreationDateTime = value;
						if(this.IsFolder) {
							this.FolderPersistent = true;
						}
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		/// <summary>
		/// Gets or set the last date and time the item was modified.
		/// </summary>
		public DateTime LastModifiedDateTime {
			get {
				return m_header.LastModifiedDateTime;
			}
			set {
				// PKZip Compatible Encryption with descriptor headers uses the time as part of the
				// encryption header, so the value can't be changed once the data has been written.
				if((this.IsFolder == false) && 
					(this.Encrypted) && 
					(this.EncryptionMethod == EncryptionMethod.Compatible) && 
					(m_header.HasDescriptorHeader)) {
					// Changes that the encryption header depends on are ignored silently rather
					// than rejected.
					return;
				}

				if(m_header.LastModifiedDateTime != value) {
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						m_header.LastModifiedDateTime = value;
						if(this.IsFolder) {
							this.FolderPersistent = true;
						}
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public DateTime LastAccessDateTime {
			get {
				return m_header.LastAccessedDateTime;
			}
			set {
				if(m_header.LastAccessedDateTime != value) {
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						m_header.LastAccessedDateTime = value;
						if(this.IsFolder) {
							this.FolderPersistent = true;
						}
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public bool Exists {
			get {
				return m_exists;
			}
			set {
				// Turning a placeholder into a real entry makes its parent real too, which repeats
				// upward until an ancestor already exists; setting false leaves the parent alone.
				if(!m_exists && value) {
					// Implicitely create the parent folder.
					ZipItemHandler parent = m_zipHandler.GetItemHandler(ZipHandler.GetParentFullName(this.FullName));
					parent.Exists = true;
				}
				m_exists = value;
			}
		}

		/// <summary>
		/// The compression, CRC and size setters below write straight into the header, with no
		/// modify session and without marking the archive dirty.
		/// </summary>
		public CompressionLevel CompressionLevel {
			get {
				return m_header.CompressionLevel;
			}
			set {
				m_header.CompressionLevel = value;
			}
		}

		public CompressionMethod CompressionMethod {
			get {
				// Converts between the two compression enums by cast, so their numeric values must
				// match.
				return (CompressionMethod) m_header.CompressionMethod;
			}
			set {
				m_header.CompressionMethod = (ZipCompressionMethod) value;
			}
		}

		public uint Crc32 {
			get {
				return m_header.Crc32;
			}
			set {
				m_header.Crc32 = value;
			}
		}

		public long CompressedSize {
			get {
				return m_header.CompressedSize;
			}
			set {
				m_header.CompressedSize = value;
			}
		}

		public long UncompressedSize {
			get {
				return m_header.UncompressedSize;
			}
			set {
				m_header.UncompressedSize = value;
			}
		}

		public string FileComment {
			get {
				return m_header.FileComment;
			}
			set {
				if(m_header.FileComment != value) {
					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
						m_header.FileComment = value;
						if(this.IsFolder) {
							this.FolderPersistent = true;
						}
						if(this.Exists) {
							m_zipHandler.Dirty = Dirtiness.Dirty;
						}
					} finally {
						this.m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public bool Encrypted {
			get {
				return m_header.Encrypted;
			}
		}

		public EncryptionMethod EncryptionMethod {
			get {
				return m_header.EncryptionMethod;
			}
		}

		public int EncryptionStrength {
			get {
				return m_header.EncryptionStrength;
			}
		}



		/// <summary>
		/// If set to false, the folder handler will not return an actual file info
		/// when asked, but will pass responsibility to one of its children...
		/// </summary>
		public bool FolderPersistent {
			get {
				return m_folderPersistent;
			}
			set {
				m_folderPersistent = value;
			}
		}

		public ICollection ChildItems
		{
			get
			{
				return this.m_children.Values;
			}
		}

		public UInt32 DiskNumber
		{
			get {
				return this.m_header.LocalHeaderDisk;
			}
		}

		public ExtraHeaderList ExtraHeaders
		{
			get {
				return m_header.ExtraHeaders;
			}
		}


		//

		public bool UsesTempFile {
			get {
				return m_tempFile != null;
			}
		}

		//

		private Stream OpenRawRead(FileSystemEventsSession session)
		{
			// Returns the stored bytes as they are, still compressed and encrypted; OpenRead and
			// WriteData build on it.
			try {
				Stream stream = null;
				if(m_tempFile == null) {
					

					// In multi-disk archives, the disk holding the local header must be mounted
					// before the stream is opened.
					if(m_zipHandler.CurrentDiskNumber != m_header.LocalHeaderDisk) {
						m_zipHandler.ChangeDisk(session as ZipEventsSession, m_header.LocalHeaderDisk, DiskRequiredReason.Reading);
					}

					ZipStream zipStream = m_zipHandler.OpenRead(session);
					try {
						// The first four bytes at LocalHeaderOffset must be the local header
						// signature, or the archive is rejected.
						zipStream.Seek(m_header.LocalHeaderOffset, SeekOrigin.Begin);
						byte[] headerBuffer = new byte[4];
						zipStream.Read(headerBuffer, 0, headerBuffer.Length);
						if(BitConverter.ToInt32(headerBuffer, 0) != ItemHeader.LocalSignature) {
							throw new InvalidZipStructureException("Could not find a local header where one was expected in the zip file.", m_zipHandler.LastZipFile);
						}

						// The header is parsed through a reader that is closed straight after,
						// while zipStream itself is still used below.
						BinaryReader reader = new BinaryReader(new TransientStream(zipStream));
						try {
							// A local header that differs from the central header is reported to
							// the session, not thrown, and only when the archive has no unsaved
							// changes.
							if(m_header.ReadLocalHeader(reader) == false && m_zipHandler.Dirty == Dirtiness.Clean) {
								session.OnException(new InvalidZipStructureException("The information contained in the local header does not match the information of the central header.", m_zipHandler.LastZipFile));
							}
						} finally {
							reader.Close();
						}

						zipStream.Lock(this.m_header.CompressedSize);

						// Reading starts just past the local header, and the WindowStream is sized
						// by CompressedSize.
						stream = new WindowStream(zipStream, m_header.CompressedSize);
					} catch {
						zipStream.Close();
						throw;
					}
				} else {
					stream = m_tempFile.OpenRead();
				}
				return stream;
			} catch (FileSystemIOException exc) {
				throw new ZipIOException(m_zipHandler.LastZipFile, exc);
			} catch (IOException exc) {
				throw new ZipIOException(m_zipHandler.LastZipFile, exc);
			}
		}

		public Stream OpenRead(FileSystemEventsSession session, FileShare share, string decryptionPassword)
		{
			if(Exists == false) {
				throw new FileSystem.ItemDoesNotExistException(null);
			}

			try {
			
				if(m_isOpenWrite) {
					throw new FileSystemIOException("The file is currently opened for writing.", null, null);
				}
				// A second reader is allowed only if the first allowed FileShare.Read and the new
				// caller does not ask for FileShare.None.
				if(m_openReadRefCount != 0) {
					if(m_isFileShareRead == false) {
						throw new FileSystemIOException("The file is already opened for reading, and FileShare.Read is denied.", null, null);
					} else if(share == FileShare.None) {
						throw new FileSystemIOException("The file is currently opened for reading.", null, null);
					}
				}


				Stream stream;

				// The reference taken here is released on failure below, or by
				// OnClosingReadingStreamEvent when the returned stream closes.
				m_zipHandler.AddRef(session);
				try {
					stream = OpenRawRead(session);
					try {
						m_openReadRefCount++;
						m_isFileShareRead = (share & FileShare.Read) != 0;
						// The header travels as the stream's user data; closing the stream runs
						// OnClosingReadingStreamEvent.
						NotifyStream nStream = new NotifyStream(stream, m_header);
						nStream.ClosingStream += new ClosingStreamEventHandler2(OnClosingReadingStreamEvent);
						stream = nStream;
					} catch {
						stream.Close();
						throw;
					}
				} catch {
					m_zipHandler.Release(session);
					throw;
				}



				try {
					bool check32 = true;

					if(this.Encrypted) {
						// An empty password is rejected before any stream is built; a null one
						// would fail on Length.
						if(decryptionPassword.Length == 0) {
							throw new InvalidDecryptionPasswordException("The decryption password is empty.", m_zipHandler.LastZipFile);
						}

						switch(m_header.EncryptionMethod) {
							case EncryptionMethod.Compatible: {
								// On PKZip encrypted files the "crcOrTime" value will be either the Crc32
								// or the Dos Time preceding the last modified date (with descriptor headers).
								// This value is then XORed with the headerStream to check if the password is valid.
								long crcOrTime = (m_header.HasDescriptorHeader) ? m_header.OriginalEncryptionKey : (Crc32 >> 16);
								stream = new ZCryptStream(stream,
									decryptionPassword,
									crcOrTime,
									false);
								break;
							}
							case EncryptionMethod.WinZipAes: {
								stream = new AesEncryptionStream(stream, decryptionPassword, m_header.EncryptionStrength, false);
								// AES entries skip the CRC check; OnWritingToStreamEvent likewise
								// computes no CRC for them.
								check32 = false;
								break;
							}
							default: {
								throw new FileSystemInternalException("Unexpected encryption method.");
							}
						}
					}

					try {
						// Layers go raw bytes, then decryption, then decompression, the reverse of
						// the write chain in the private OpenWrite.
						stream = new CompressedStream(stream, this.CompressionMethod, this.CompressionLevel);
					} catch (ArgumentException exc) {
						throw new InvalidZipStructureException("The file is compressed with an unknown compression method.", m_zipHandler.LastZipFile, exc);
					}

					if(check32) {
						// The stored unsigned CRC is cast to int for the checksum stream.
						return new ChecksumStream(stream, ChecksumType.CRC32, (int) this.Crc32);
					} else {
						return stream;
					}
				} catch {
					stream.Close();
					throw;
				}
			} catch (CompressionException exc) {
				throw new ZipIOException("An exception occurred in the compression engine.", m_zipHandler.LastZipFile, exc);
			} catch (IOException exc) {
				throw new ZipIOException(null, exc);
			}
		}

		public Stream OpenWrite(FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			// Only files that exist and have no open reader or writer can be opened for writing.
			if(this.IsFolder) {
				throw new FileSystemInternalException("An unexpected attempt was made to open a folder for writing.", m_zipHandler.LastZipFile);
			}
			if(Exists == false) {
				throw new FileSystem.ItemDoesNotExistException(null);
			}
			if(m_isOpenWrite) {
				throw new FileSystemIOException("The file is currently opened for writing.", null, null);
			}
			if(m_openReadRefCount > 0) {
				throw new FileSystemIOException("The file is currently opened for reading.", null, null);
			}

			Stream stream = null;
			NotifyStream nStream = null;
			try {
				// The write flag is set first and cleared in the catch if setup fails.
				m_isOpenWrite = true;
				if(m_tempFile == null) {
					// An existing temp file is reused; otherwise a new one is made in the
					// archive's temp folder.
					m_tempFile = m_zipHandler.TempFolder.CreateTempFile();
				}
				// This modify session stays open while the stream is in use: it is released here
				// on setup failure, otherwise by OnClosingWritingStreamEvent.
				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				m_zipHandler.AddRefModify(session);
				try {
					stream = m_tempFile.OpenWrite(true, share);
					// Callers write plain bytes into the NotifyStream, so CRC and UncompressedSize
					// are tracked before compression and encryption reach the temp file.
					nStream = new NotifyStream(this.OpenWrite(stream, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength), m_header);
					nStream.WritingToStream += new WritingToStreamEventHandler(OnWritingToStreamEvent);
					nStream.ClosingStream += new ClosingStreamEventHandler2(OnClosingWritingStreamEvent);
				} catch {
					m_zipHandler.ReleaseModify(session);
					throw;
				}

				// The header is reset only after the stream chain is built; sizes and CRC then
				// grow through the write events, and CompressedSize is set on close.
				m_header.UncompressedSize = 0;
				m_header.CompressedSize = 0;
				m_header.Crc32 = 0;
				m_header.CompressionMethod = (ZipCompressionMethod) compressionMethod;
				m_header.CompressionLevel = compressionLevel;
				// Encryption is on exactly when the password is non-empty; the descriptor flag
				// starts true and is settled when the archive is written.
				m_header.Encrypted = (encryptionPassword.Length != 0);
				m_header.EncryptionMethod = encryptionMethod;
				m_header.EncryptionStrength = encryptionStrength;
				m_header.HasDescriptorHeader = true;
			} catch (Exception exc) {
				if(nStream != null) {
					nStream.Close();
				}
				if(stream != null) {
					stream.Close();
				}
				m_isOpenWrite = false;
				// IO failures are wrapped as ZipIOException; other exceptions pass through
				// unchanged.
				if(exc is FileSystemIOException || exc is IOException) {
					throw new ZipIOException(m_zipHandler.LastZipFile, exc);
				}
				throw;
			}
			return nStream;
		}

		/// <summary>
		/// Builds the write chain: an encryption stream over the target when a password is given,
		/// with the compressed stream on top, which is returned.
		/// </summary>
		private Stream OpenWrite(Stream stream, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			if(Exists == false) {
				throw new FileSystem.ItemDoesNotExistException(null);
			}
			CompressedStream compressedStream = null;
			Stream encrStream = stream;
			try {
				if(encryptionPassword.Length > 0) {
					switch(encryptionMethod) {
						case EncryptionMethod.Compatible: {
							encrStream = new ZCryptStream(stream, encryptionPassword, m_header.EncryptionKey, true);
							break;
						}
						case EncryptionMethod.WinZipAes: {
							encrStream = new AesEncryptionStream(stream, encryptionPassword, encryptionStrength, true);
							break;
						}
						default: {
							throw new FileSystemInternalException("Unexpected encryption method.");
						}
					}
				}
				compressedStream = new CompressedStream(encrStream, compressionMethod, compressionLevel);
			} catch (Exception exc) {
				// On failure the compressed stream is closed if it was built, otherwise the raw
				// target stream.
				if(compressedStream != null) {
					compressedStream.Close();
				} else if(stream != null) {
					stream.Close();
				}
				if(exc is CompressionException) {
					throw new ZipIOException("An exception occurred in the compression engine.", m_zipHandler.LastZipFile, exc);
				}
				throw;
			}
			return compressedStream;
		}

		/// <summary>
		/// Copies the entry's raw stored bytes out of the archive into a new temp file, so later
		/// reads and writes use that file; it does nothing if a temp file is already in use.
		/// </summary>
		public void MoveFromZipToTemp(FileSystemEventsSession session)
		{
			if(this.IsFolder) {
				throw new FileSystemInternalException("Cannot move a folder's data to temp storage.");
			}
			if(m_tempFile == null) {
				AbstractFile tempFile = m_zipHandler.TempFolder.CreateTempFile();
				ZipEventsSession zipSession = session as ZipEventsSession;
				if(zipSession != null) {
					zipSession.InitializeCurrentTotalBytes(this.CompressedSize);
				}
				try {
					using(Stream srcStream = this.OpenRawRead(session)) {
						using(Stream rawStream = tempFile.OpenWrite(session.Events, session.UserData, true)) {
							byte[] buffer = new byte[8192];
							int count = 0;
							// Each chunk is reported only once the next read returns data, so the
							// last chunk is covered by the completion call instead, e.g. chunks
							// 8192, 8192, 100 report 8192 twice.
							int previousCount = 0;
							while((count = srcStream.Read(buffer, 0, buffer.Length)) > 0) {
								if(zipSession != null && previousCount > 0) {
									zipSession.OnGatheringZipContentByteProgression((long) previousCount);
								}
								previousCount = count;
								rawStream.Write(buffer, 0, count);
							}
						}
					}
					if(zipSession != null) {
						zipSession.OnGatheringZipContentByteCompletion();
					}
					// The temp file is adopted only after a full copy; on failure it is deleted
					// and the item keeps reading from the archive.
					m_tempFile = tempFile;
				} catch {
					tempFile.Delete();
					throw;
				}
			}
		}

		/// <summary>
		/// Appends this entry's central header and adds it to the running offset, size and count
		/// totals in endHeader.
		/// </summary>
		public void WriteCentralHeader(ZipStream stream, EndHeader endHeader)
		{
			if(stream == null) {
				throw new ArgumentNullException("stream");
			}
			if(endHeader == null) {
				throw new ArgumentNullException("endHeader");
			}
			int byteLength;
			// startDisk is read before the header is written, so the comparison below sees a disk
			// change made while writing it.
			uint startDisk = m_zipHandler.CurrentDiskNumber;
			long headerOffset = m_header.WriteCentralHeader(stream, out byteLength);
			// The first header written fixes where the central directory starts and on which disk.
			if(endHeader.CentralHeadersTotal == 0) {
				endHeader.CentralDirectoryOffset = headerOffset;
				endHeader.CentralDiskNumber = m_zipHandler.CurrentDiskNumber;
			} else if(m_zipHandler.CurrentDiskNumber != startDisk) {
				endHeader.CentralHeadersCurrentDisk = 0;
			}
			endHeader.CentralDirectorySize += (ulong) byteLength;
			endHeader.CentralHeadersCurrentDisk++;
			endHeader.CentralHeadersTotal++;
		}

		/// <summary>
		/// Writes the local header, then for files the data and descriptor, and afterwards always
		/// deletes the temp file, ignoring any error from that.
		/// </summary>
		public void WriteLocalHeader(FileSystemEventsSession session, ZipStream stream)
		{
			if(stream == null) {
				throw new ArgumentNullException("stream");
			}
			try {
				// Descriptor headers are kept only for files with Compatible encryption; folders
				// and all other files drop them.
				if(this.IsFolder) {
					m_header.HasDescriptorHeader = false;
				}else if((this.Encrypted == false) || (this.EncryptionMethod != EncryptionMethod.Compatible)) {
					m_header.HasDescriptorHeader = false;
				}

				//unknown headers will be transformed into a stream of bytes
				//and written as is to the compressed file.
				int headersCount = m_header.ExtraHeaders.Count;
				// The loop runs backwards so RemoveAt does not shift entries not yet visited;
				// parsed headers whose signature is not in AvailableExtraHeaders are dropped,
				// while UnknownExtraHeader entries are kept.
				while(headersCount-- > 0) {
					ExtraHeader extraHeader = m_header.ExtraHeaders[headersCount];
					if(extraHeader is UnknownExtraHeader == false) {
						if(ZipHandler.AvailableExtraHeaders.Find(extraHeader.Signature) == null) {
							m_header.ExtraHeaders.RemoveAt(headersCount);
							continue;
						}
					}
				}

				int byteLength;
				long localOffset = m_header.WriteLocalHeader(stream, out byteLength);
				
				// The new offset and disk are stored so a later in-place header rewrite and later
				// reads find this entry.
				m_header.LocalHeaderOffset = localOffset;
				m_header.LocalHeaderDisk = m_zipHandler.CurrentDiskNumber;
				
				if(!this.IsFolder) {
					WriteData(session, stream);
					WriteDescriptorHeader(stream);
				}
			} catch (FileSystemIOException exc) {
				throw new ZipIOException(m_zipHandler.LastZipFile, exc);
			} catch (IOException exc) {
				throw new ZipIOException(m_zipHandler.LastZipFile, exc);
			} finally {
				// Once written, the data lives in the archive, so the temp file is removed and
				// reads return to the archive.
				try {
					if(m_tempFile != null) {
						m_tempFile.Delete();
						m_tempFile = null;
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// Streams the raw stored bytes unchanged into the archive stream in 8 KB chunks, with
		/// progress reports.
		/// </summary>
		public void WriteData(FileSystemEventsSession session, Stream stream)
		{
			Stream srcStream = null;
			TransientStream localStream = null;
			Stream dstStream = null;
			ZipEventsSession zipSession = session as ZipEventsSession;
			try {
				byte[] buffer = new byte[8192];
				int count = 0;

				srcStream = OpenRawRead(session);
				// Writing goes through a TransientStream over the archive stream, and that wrapper
				// is what gets closed in the finally.
				localStream = new TransientStream(stream);

				dstStream = localStream;

				// The progress total is the stored compressed size when reading from the archive,
				// or the temp file's size otherwise.
				if(m_tempFile == null) {
					if(zipSession != null) {
						zipSession.InitializeCurrentTotalBytes(this.CompressedSize);
					}
				} else if(zipSession != null) {
					zipSession.InitializeCurrentTotalBytes(m_tempFile.Size);
				}
				try {
					if(zipSession != null) {
						zipSession.OnBuildingZipByteProgression(0);
					}

					while((count = srcStream.Read(buffer, 0, buffer.Length)) > 0) {
						dstStream.Write(buffer, 0, count);
						if(zipSession != null) {
							zipSession.OnBuildingZipByteProgression(count);
						}
					}
				} catch {
					if(zipSession != null) {
						zipSession.OnBuildingZipByteCompletion();
					}
					throw;
				}
			} finally {
				if(srcStream != null) {
					srcStream.Close();
				}
				if(dstStream != null) {
					dstStream.Close();
				}
			}
		}

		public void WriteDescriptorHeader(ZipStream stream)
		{
			// No descriptor is written when none is flagged, or when the stream can seek back on
			// the same disk and the file is not Compatible-encrypted.
			if(m_header.HasDescriptorHeader == false
				|| (stream.CanSeek && (m_zipHandler.CurrentDiskNumber == m_header.LocalHeaderDisk) && ((!this.Encrypted) || (this.EncryptionMethod != EncryptionMethod.Compatible)))) {
				// In that case a flagged descriptor is cleared and the local header is rewritten
				// in place, e.g. header at 1000 and data ending at 5000: seek 1000, rewrite, seek
				// back to 5000; the rewrite must keep the same byte length.
				if(m_header.HasDescriptorHeader) {
					m_header.HasDescriptorHeader = false;
					long offset = stream.Position;
					stream.Seek(m_header.LocalHeaderOffset, SeekOrigin.Begin);
					int byteLength = 0;
					m_header.WriteLocalHeader(stream, out byteLength);
					stream.Seek(offset, SeekOrigin.Begin);
				}
			} else {
				// Otherwise the sizes and CRC follow the data in a descriptor header.
				m_header.HasDescriptorHeader = true;
				int byteLength = 0;
				m_header.WriteDescriptorHeader(stream, out byteLength);
			}
		}

		/// <summary>
		/// When multiple file create in a zip, "reservoir" folders are also 
		/// created implicitly. The proper way to handle this is to let this
		/// class create them. -> Since the name is not part of the header, it
		/// doesn't matter if the created folder is different from the original one.
		/// By default : If the folder does not exists in the archive, a token
		/// will be written in it, not a folder: it will be read back as a "folder"
		/// since it proceeds to its name...
		/// </summary>
		public void Create()
		{
			// Timestamps are set only when none was set before; the setters do not mark the
			// archive dirty here, because m_exists is still false until the end.
			DateTime now = DateTime.Now;
			if(this.LastModifiedDateTime == DateTime.MinValue) {
				this.LastModifiedDateTime = now;
				this.CreationDateTime = now;
				this.LastAccessDateTime = now;
			}
			if(m_tempFile == null) {
				if(!this.IsFolder) {
					// A new file gets an empty temp file so it has a data source before anything
					// is written.
					m_tempFile = m_zipHandler.TempFolder.CreateTempFile();
				}
			}
			if(this.IsFolder) {
				this.FolderPersistent = true;
			}
			m_zipHandler.Dirty = Dirtiness.Dirty;
			m_exists = true;
		}

		public void Delete()
		{
			// Temp file deletion errors are ignored; the handler remains in place, marked as not
			// existing.
			try {
				if(m_tempFile != null) {
					m_tempFile.Delete();
					m_tempFile = null;
				}
			} catch {
			}
			m_zipHandler.Dirty = Dirtiness.Dirty;
			m_exists = false;
		}

		public void Replace(ZipItemHandler replaced)
		{
			// should never occur... -> tempFile used by the replaced folder somewhere...
			if(m_children.Count > 0
				|| !m_exists
				|| (this.IsFolder && (m_folderPersistent == false))
				|| m_isOpenWrite
				|| m_openReadRefCount > 0
				|| m_tempFile != null) {

				throw new FileSystemInternalException("Only a newly created ZipItemHandler can replace another ZipItemHandler.");
			}
			// should never occur...
			if(replaced.m_isOpenWrite
				|| replaced.m_openReadRefCount > 0
				|| replaced.m_tempFile != null) {

				throw new FileSystemInternalException("Only an idle ZipItemHandler can get replaced.");
			}

			// The replacing handler takes the replaced one's child list object itself, not a copy.
			this.m_children = replaced.m_children;
		}

		public void AddChild(ZipItemHandler child)
		{
			// An entry under the same name, compared case-insensitively, is replaced rather than
			// duplicated.
			if(this.m_children.Contains(child.FullName)) {
				this.m_children.Remove(child.FullName);
			}
			this.m_children.Add(child.FullName, child);
			// Adding a child that exists makes a placeholder parent real, which in turn makes its
			// own ancestors real.
			if(!this.m_exists && child.Exists) {
				this.Exists = true;
			}
		}

		/// <summary>
		/// Defines a sequential number for this element (used in copy)
		/// </summary>
		public void IncrementFullName()
		{
			// The template is built once from the name at the first call, e.g. "a/report.txt"
			// becomes "a/report({0}).txt", giving "a/report(1).txt", then "a/report(2).txt".
			if(++m_copyIndex == 1) {
				string oldPath = m_header.FileName;
				string extension = Path.GetExtension(oldPath);
				if(extension.Length > 0) {
					oldPath = oldPath.Substring(0, oldPath.Length - extension.Length);
				}
				// Braces in the name are doubled so string.Format keeps them literally.
				m_copyTemplate = string.Format("{0}({{0}}){1}",
					oldPath.Replace("{", "{{").Replace("}", "}}"),
					extension.Replace("{", "{{").Replace("}", "}}"));
			}
			// Only the header name changes; unlike the FullName setter, the handler registry and
			// children are not updated.
			m_header.FileName = string.Format(m_copyTemplate, m_copyIndex.ToString());
		}



		#region Events

		private void OnReadingFromStreamEvent(object sender, DataNotifyStreamArgs args)
		{
		}

		private void OnWritingToStreamEvent(object sender, DataNotifyStreamArgs args)
		{
			// The header arrives as the NotifyStream user data set in OpenWrite; CRC is
			// accumulated over plain bytes for every entry except AES-encrypted ones.
			ItemHeader itemHeader = (ItemHeader) args.UserData;
			if(!itemHeader.Encrypted
				|| itemHeader.EncryptionMethod != EncryptionMethod.WinZipAes) {
				itemHeader.Crc32 = ChecksumStream.CalculateCrc32(args.Buffer, args.Offset, args.Count, itemHeader.Crc32);
			}
			itemHeader.UncompressedSize += args.Count;
		}

		private void OnClosingWritingStreamEvent(object sender, NotifyStreamArgs args)
		{
			NotifyStream nStream = sender as NotifyStream;
			nStream.WritingToStream -= new WritingToStreamEventHandler(OnWritingToStreamEvent);
			nStream.ClosingStream -= new ClosingStreamEventHandler2(OnClosingWritingStreamEvent);
			// CompressedSize is the temp file's length, so it covers encryption overhead as well
			// as compressed data.
			m_header.CompressedSize = m_tempFile.Size;
			// An empty result is stored as uncompressed and unencrypted.
			if(m_header.CompressedSize == 0) {
				m_header.CompressionMethod = ZipCompressionMethod.Stored;
				m_header.CompressionLevel = CompressionLevel.None;
				m_header.Encrypted = false;
			}
			// Timestamps are refreshed except for Compatible encryption, matching the rule in the
			// LastModifiedDateTime setter.
			if((!m_header.Encrypted) || (m_header.EncryptionMethod != EncryptionMethod.Compatible)) {
				m_header.LastModifiedDateTime = DateTime.Now;
				m_header.LastAccessedDateTime = m_header.LastModifiedDateTime;
			}
			m_zipHandler.Dirty = Dirtiness.Dirty;
			m_isOpenWrite = false;
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
			// This release pairs with the AddRefModify taken in OpenWrite.
			m_zipHandler.ReleaseModify(session);
		}

		private void OnClosingReadingStreamEvent(object sender, NotifyStreamArgs args)
		{
			NotifyStream nStream = sender as NotifyStream;
			nStream.ClosingStream -= new ClosingStreamEventHandler2(OnClosingReadingStreamEvent);
			// Pairs with the increment and AddRef in OpenRead; the share flag is reset on every
			// close.
			m_openReadRefCount--;
			m_isFileShareRead = true;
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
			m_zipHandler.Release(session);
		}

		#endregion
	}
}
