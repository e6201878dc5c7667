/*
 * Represents one entry of a zip archive, either a file or a folder, for the ZipHandler that owns
 * it, and keeps that entry's header, existence flag, open-stream state, child list and optional
 * temp file. A read goes from OpenRead to OpenRawRead, which takes the stored bytes from the
 * archive or from the temp file, and then adds decryption, decompression and a CRC check. A write
 * goes through OpenWrite, which chains compression and optional encryption into a temp file; the
 * closing handler then records the final sizes and frees the entry. When the archive is rebuilt,
 * WriteLocalHeader writes the header, the data and the descriptor, and then WriteCentralHeader
 * adds each entry's central record to the EndHeader. Most metadata setters hold a modify reference
 * on the handler while they change the header, and they mark the archive dirty only for an entry
 * that exists.
 */
using System;
using System.IO;
using System.Collections;
using WelmeVio.Data.Legacy.Compression;
using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using WelmeVio.Data.Legacy.Compression.Formats;
using DiskRequiredReason = WelmeVio.Data.Zip.DiskRequiredReason;
using EncryptionMethod = WelmeVio.Data.Zip.EncryptionMethod;
using ExtraHeaders = WelmeVio.Data.Zip.ExtraHeaders;
using ZipCompressionMethod = WelmeVio.Data.Zip.ZipCompressionMethod;
using CompressionException = WelmeVio.Data.Compression.CompressionException;
using TransientStream = WelmeVio.Data.Utils.Streams.TransientStream;

namespace WelmeVio.Data.Legacy.Zip
{
	internal sealed class ZipItemHandler
	{
		private ZipHandler m_zipHandler;
		/// <summary>
		/// When set, this file holds the entry's stored bytes, already compressed and possibly
		/// encrypted, and OpenRawRead reads them in place of the archive copy; WriteLocalHeader and
		/// Delete remove it.
		/// </summary>
		private AbstractFile m_tempFile;
		private ItemHeader m_header;
		/// <summary>
		/// False for entries built from a bare name until Create, the Exists setter or AddChild
		/// makes them exist.
		/// </summary>
		private bool m_exists;
		/// <summary>
		/// Counts read streams that are still open; OnClosingReadingStreamEvent decrements it.
		/// </summary>
		private int m_openReadRefCount;
		private bool m_isOpenWrite;
		/// <summary>
		/// Starts false for a folder whose name ends with the directory separator; a metadata
		/// change or Create sets it to true.
		/// </summary>
		private bool m_folderPersistent = true;
		/// <summary>
		/// Number of times IncrementFullName has run; the copy template is built on the first run
		/// only.
		/// </summary>
		private int m_copyIndex;

		/// <summary>
		/// Keys are the children's full names, compared case-insensitively with the invariant
		/// culture, so "A/x" and "a/X" take the same slot.
		/// </summary>
		public SortedList m_children = new SortedList(System.Collections.CaseInsensitiveComparer.DefaultInvariant);
		/// <summary>
		/// Share mode of the most recent reader; it returns to true whenever any read stream
		/// closes.
		/// </summary>
		private bool m_isFileShareRead = true;
		private string m_copyTemplate = string.Empty;

		/// <summary>
		/// Used for an entry read from the archive's headers, so it exists as soon as it is built.
		/// </summary>
		public ZipItemHandler(ZipHandler zipHandler, ItemHeader header)
		{
			if(zipHandler == null)
				throw new ArgumentNullException("zipHandler");

			if(header == null)
				throw new ArgumentNullException("header");

			m_zipHandler = zipHandler;
			m_header = header;
			m_exists = true;
		}

		public ZipItemHandler(ZipHandler zipHandler, string fullName)
		{
			if(zipHandler == null)
				throw new ArgumentNullException("zipHandler");
			
			if(fullName == null)
				throw new ArgumentNullException("fullName");

			m_zipHandler = zipHandler;
			m_header = new ItemHeader(fullName);
			// Only a one-character name counts as existing at once; every other name stays absent
			// until it is created or a child that exists is added.
			m_exists = fullName.Length == 1;

			if(fullName.EndsWith(Path.DirectorySeparatorChar.ToString()))
				m_folderPersistent = false;
		}

		#region Item properties

		public string FullName
		{
			get { return m_header.FileName; }
			// Renames this entry and, for a folder, every child below it, all under one modify
			// reference.
			set
			{
				string oldFullName = FullName;
				if(value == oldFullName)
					return;

				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				m_zipHandler.AddRefModify(session);
				try {

					if(m_zipHandler.ItemExists(value))
						throw new ItemAlreadyExistsException((FileSystemItem)null);

					// A copy is iterated because each child's rename removes the child's old key
					// from this item's list (see the parent step below).
					SortedList children = m_children.Clone() as SortedList;
					m_zipHandler.RemoveItemHandler(oldFullName);
					// ItemExists has already rejected the target, so any handler still registered
					// under the new name is dropped and this one can take its place.
					m_zipHandler.RemoveItemHandler(value);
					m_header.FileName = value;
					m_zipHandler.AddItemHandler(this);

					// Example: renaming "a/" to "b/" with a child "a/x.txt" gives relName "x.txt",
					// so the child becomes "b/x.txt", and its own children follow by recursion.
					foreach(ZipItemHandler item in children.Values) {
						string relName = item.FullName.Substring(oldFullName.Length);
						item.FullName = value + relName;                               
					}

					// The parent is found by the new path, and it is the old key that is removed
					// from its list.
					ZipItemHandler parent = m_zipHandler.GetItemHandler(ZipHandler.GetParentFullName(value));
					parent.m_children.Remove(oldFullName);

					if(Exists)
						m_zipHandler.Dirty = Dirtiness.Dirty;

				} finally {

					m_zipHandler.ReleaseModify(session);
				}
			}
		}

		public ZipHandler ZipHandler
		{
			get { return m_zipHandler; }
		}

		public bool IsFolder
		{
			get { return m_header.IsFolder; }
		}

		public FileAttributes FileAttributes
		{
			get { return m_header.FileAttributes; }
			set
			{
				// The Directory bit must match the entry's kind; attributes can't change a file
				// into a folder or a folder into a file.
				if((value & FileAttributes.Directory) == 0 && IsFolder)
					throw new ArgumentException("A folder can't be turned into a file.");

				if((value & FileAttributes.Directory) != 0 && !IsFolder)
					throw new ArgumentException("A file can't be turn into a folder.");

				if(m_header.FileAttributes != value) {

					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {

						m_header.FileAttributes = value;
						// Any metadata change makes a folder persistent.
						if(IsFolder)
							this.FolderPersistent = true;

						if(Exists)
							m_zipHandler.Dirty = Dirtiness.Dirty;

					} finally {

						m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public DateTime CreationDateTime
		{
			get { return m_header.CreationDateTime; }
			set
			{
				if(m_header.CreationDateTime != value) {

					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {

						m_header.CreationDateTime = value;
						if(IsFolder)
							this.FolderPersistent = true;

						if(Exists)
							m_zipHandler.Dirty = Dirtiness.Dirty;

					} finally {

						m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public DateTime LastModifiedDateTime
		{
			get { return m_header.LastModifiedDateTime; }
			set
			{
				// The change is silently ignored for an encrypted file that uses the Compatible
				// method and has a descriptor header; for that same case OpenRead takes its
				// decryption key from OriginalEncryptionKey and not from the CRC.
				if(!IsFolder && Encrypted && this.EncryptionMethod == EncryptionMethod.Compatible && m_header.HasDescriptorHeader)
					return;

				if(m_header.LastModifiedDateTime != value) {

					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {

						m_header.LastModifiedDateTime = value;
						if(IsFolder)
							this.FolderPersistent = true;

						if(Exists)
							m_zipHandler.Dirty = Dirtiness.Dirty;

					} finally {

						m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public DateTime LastAccessDateTime
		{
			get { return m_header.LastAccessedDateTime; }
			set
			{
				if(m_header.LastAccessedDateTime != value) {

					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {

						m_header.LastAccessedDateTime = value;
						if(IsFolder)
							this.FolderPersistent = true;

						if(Exists)
							m_zipHandler.Dirty = Dirtiness.Dirty;

					} finally {

						m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		#endregion

		#region Zip-specific properties

		public bool Exists
		{
			get { return m_exists; }
			// Setting true on an absent entry first sets true on its parent, and that recursion
			// goes up until it reaches a parent that already exists. Setting false leaves parents
			// alone.
			set
			{
				if(!m_exists && value) {
					
					ZipItemHandler parent = m_zipHandler.GetItemHandler(ZipHandler.GetParentFullName(this.FullName));
					parent.Exists = true;
				}

				m_exists = value;
			}
		}

		public CompressionLevel CompressionLevel
		{
			get { return m_header.CompressionLevel; }
			// This property and the ones below it up to UncompressedSize write the header
			// directly, with no modify reference and no dirty marking.
			set { m_header.CompressionLevel = value; }
		}

		public CompressionMethod CompressionMethod
		{
			get { return (CompressionMethod)m_header.CompressionMethod; }
			// The value is cast through ushort because the two enums share their numeric codes.
			set { m_header.CompressionMethod = (ZipCompressionMethod)(ushort)value; }
		}
   
		public uint Crc32
		{
			get { return m_header.Crc32; }
			set { m_header.Crc32 = value; }
		}

		public long CompressedSize
		{
			get { return m_header.CompressedSize; }
			set { m_header.CompressedSize = value; }
		}

		public long UncompressedSize
		{
			get { return m_header.UncompressedSize; }
			set { m_header.UncompressedSize = value; }
		}

		public string FileComment
		{
			get { return m_header.FileComment; }
			set 
			{
				if(m_header.FileComment != value) {

					FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
					m_zipHandler.AddRefModify(session);
					try {
   
						m_header.FileComment = value;
						if(IsFolder)
							this.FolderPersistent = true;

						if(Exists)
							m_zipHandler.Dirty = Dirtiness.Dirty;

					} finally {

						m_zipHandler.ReleaseModify(session);
					}
				}
			}
		}

		public bool Encrypted
		{
			get { return m_header.Encrypted; }
		}

		public EncryptionMethod EncryptionMethod
		{
			get { return m_header.EncryptionMethod; }
		}

		public int EncryptionStrength
		{
			get { return m_header.EncryptionStrength; }
		}

		public bool FolderPersistent
		{
			get
			{
				return m_folderPersistent;
			}
			set
			{
				m_folderPersistent = value;
			}
		}

		public ICollection ChildItems
		{
			get { return m_children.Values; }
		}

		public uint DiskNumber
		{
			get { return m_header.LocalHeaderDisk; }
		}

		public bool UsesTempFile
		{
			get { return m_tempFile != null; }
		}

		public ExtraHeaderList ExtraHeaders
		{
			get { return m_header.ExtraHeaders; }
		}

		#endregion

		#region Contents manipulation

		/// <summary>
		/// Returns the entry's bytes exactly as stored, still compressed and encrypted, and limited
		/// to CompressedSize when they come from the archive.
		/// </summary>
		private Stream OpenRawRead(FileSystemEventsSession session)
		{
			Stream rawReadStream = null;
			
			try {

				if(m_tempFile == null) {
					// The archive may span several disks, so the disk that holds the local header
					// is loaded first.
					if(m_zipHandler.CurrentDiskNumber != m_header.LocalHeaderDisk)
						m_zipHandler.ChangeDisk(session as ZipEventsSession, m_header.LocalHeaderDisk, DiskRequiredReason.Reading);

					ZipStream zipStream = m_zipHandler.OpenRead(session);
						try {

							zipStream.Seek(m_header.LocalHeaderOffset, SeekOrigin.Begin);
							byte[] localHeaderSignatureBuffer = new byte[4];
							zipStream.Read(localHeaderSignatureBuffer, 0, localHeaderSignatureBuffer.Length);
							// The first 4 bytes at the local header offset must be the local
							// header signature, or the archive is treated as malformed.
							if(BitConverter.ToInt32(localHeaderSignatureBuffer, 0) != ItemHeader.LocalSignature)
								throw new InvalidZipStructureException("Could not find a local header where one was expected in the zip file.", m_zipHandler.LastZipFile);

							// The reader wraps the zip stream in a TransientStream before the
							// using block disposes it, because zipStream is still needed after
							// this block.
							using(BinaryReader reader = new BinaryReader(new TransientStream(zipStream) )) {

								// A local header that disagrees with the central one is reported
								// to the session without throwing, and only when the handler's
								// dirtiness value is zero.
								if(!m_header.ReadLocalHeader(reader) && (ushort)m_zipHandler.Dirty == 0)
									session.OnException(new InvalidZipStructureException("The information contained in the local header does not match the information of the central header.", m_zipHandler.LastZipFile)); }

							zipStream.Lock(this.CompressedSize);
							// The stream is now just past the local header, so the window exposes
							// exactly CompressedSize bytes of entry data.
							rawReadStream = new WindowStream(zipStream, this.CompressedSize);
							
						} catch {

							// Once the window is built it owns zipStream; before that, this catch
							// must close zipStream.
							zipStream.Close();
							throw;
						}
				} else {

					rawReadStream = m_tempFile.OpenRead();
				}

			} catch(FileSystemIOException ex) {

				throw new ZipIOException(m_zipHandler.LastZipFile, ex);

			} catch(IOException ex) {

				throw new ZipIOException(m_zipHandler.LastZipFile, ex);
			}

			return rawReadStream;
		}

		/// <summary>
		/// Wraps the raw stream in this order: a NotifyStream for close tracking, then decryption,
		/// then decompression, then a CRC32 check unless the entry uses AES.
		/// </summary>
		public Stream OpenRead(FileSystemEventsSession session, FileShare share, string decryptionPassword)
		{
			if(!Exists)
				throw new ItemDoesNotExistException((FileSystemItem)null);

			try {

				// There can only have one write stream.
				// No read is possible while a stream is being 
				// written in the file. Deny
				if(m_isOpenWrite)
					throw new FileSystemIOException("The file is currently opened for writing.", null, null);

				// More than one read is not possible if the previous
				// opened read was not initiated with FileShare.Read					
				if(m_openReadRefCount != 0) {
					// Example: a first reader opened with FileShare.Read lets a second reader open
					// with Read; a first reader opened with None, or a second request with None,
					// is refused.
					if(!m_isFileShareRead)
						throw new FileSystemIOException("The file is already opened for reading, and FileShare.Read is denied.", null, null);

					if(share == FileShare.None)
						throw new FileSystemIOException("The file is currently opened for reading.", null, null);
				}

				// Raw read
				Stream stream = null;
				// This AddRef is paired with the Release in OnClosingReadingStreamEvent, or with
				// the one in the catch below if the raw open fails.
				m_zipHandler.AddRef(session);
				try {

					stream = OpenRawRead(session);
					try {

						m_openReadRefCount++;
						// The share mode of the latest reader overwrites the earlier one.
						m_isFileShareRead = (share & FileShare.Read) != 0;
					
						NotifyStream notifyStream = new NotifyStream(stream, m_header);
						notifyStream.ClosingStream += new ClosingStreamEventHandler(OnClosingReadingStreamEvent);
						stream = notifyStream;

					} catch {

						stream.Close();
						throw;
					}

				} catch {

					m_zipHandler.Release(session);
					throw;
				}

				// Decrypt
				try {
					
					bool checksum = true;
					if(Encrypted) {
						
						if(decryptionPassword.Length == 0)
							throw new InvalidDecryptionPasswordException("The decryption password is empty.", m_zipHandler.LastZipFile);

						switch(m_header.EncryptionMethod) {
							case EncryptionMethod.Compatible: {

									// Without a descriptor header the key comes from the stored
									// CRC: for example, Crc32 0x1234ABCD shifted right by 16 gives
									// 0x1234.
									long key = (m_header.HasDescriptorHeader ? m_header.OriginalEncryptionKey : (long)(Crc32 >> 16) );
									stream = new ZCryptStream(stream, decryptionPassword, key, false);
									break;
								}

							case EncryptionMethod.WinZipAes: {

									stream = new AesEncryptionStream(stream, decryptionPassword, m_header.EncryptionStrength, false);
									// AES entries aren't wrapped in a ChecksumStream, so their
									// stored CRC is never compared.
									checksum = false;
									break;
								}

							default:
								throw new FileSystemInternalException("Unexpected encryption method.");
						}
					}
					
					try {

						// The CompressedStream constructor signals an unsupported method with an
						// ArgumentException, and that is reported as a structure error.
						stream = new CompressedStream(stream, this.CompressionMethod, this.CompressionLevel);

					} catch(ArgumentException ex) {

						throw new InvalidZipStructureException("The file is compressed with an unknown compression method.", m_zipHandler.LastZipFile, ex);
					}

					if(checksum)
						return new ChecksumStream(stream, ChecksumType.CRC32, (int)this.Crc32);

					return stream;

				} catch {

					// The stream being closed contains the NotifyStream, whose closing handler is
					// what rolls back the read count and the AddRef.
					stream.Close();
					throw;
				}

			} catch(CompressionException ex) {

				throw new ZipIOException("An exception occurred in the compression engine.", m_zipHandler.LastZipFile, ex);

			} catch(IOException ex) {

				throw new ZipIOException((AbstractFile)null, ex);
			}
		}

		/// <summary>
		/// Data is written to a temp file and not to the archive; the archive takes it in only when
		/// it is rebuilt through WriteLocalHeader.
		/// </summary>
		public Stream OpenWrite(FileShare share, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{
			if(IsFolder)
				throw new FileSystemInternalException("An unexpected attempt was made to open a folder for writing.", m_zipHandler.LastZipFile);

			// The item doesn't exist in the zip file
			if(!Exists)
				throw new ItemDoesNotExistException((FileSystemItem)null);

			// There can only have one write stream
			if(m_isOpenWrite)
				throw new FileSystemIOException("The file is currently opened for writing.", null, null);

			// Can't open for writing if it's still open for reading
			if(m_openReadRefCount > 0)
				throw new FileSystemIOException("The file is currently opened for reading.", null, null);

			Stream tempFileStream = null;
			NotifyStream writingStream = null;
			AbstractFile tempFile = null;

			try {

				// The flag is set before any stream exists so a concurrent open sees the item as
				// busy; it is cleared by the closing handler, or below if opening fails.
				m_isOpenWrite = true;
				// The local tempFile is set only when this call creates the file, so the failure
				// path deletes only a file it created and keeps an existing one.
				if(m_tempFile == null)
					m_tempFile = tempFile = m_zipHandler.TempFolder.CreateTempFile();

				FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
				// This modify reference stays held while the stream is open, and
				// OnClosingWritingStreamEvent releases it.
				m_zipHandler.AddRefModify(session);
				try {

					tempFileStream = m_tempFile.OpenWrite(true, share);
					// Bytes written by the caller pass through the NotifyStream, then compression,
					// then optional encryption, and end in the temp file, so the CRC and size in
					// the handler are counted on the uncompressed data.
					writingStream = new NotifyStream(OpenWrite(tempFileStream, compressionMethod, compressionLevel, encryptionPassword, encryptionMethod, encryptionStrength), m_header);
					writingStream.WritingToStream += new WritingToStreamEventHandler(OnWritingToStreamEvent);
					writingStream.ClosingStream += new ClosingStreamEventHandler(OnClosingWritingStreamEvent);

				} catch {

					m_zipHandler.ReleaseModify(session);
					throw;
				}

				// The counters are reset here because OnWritingToStreamEvent adds each write to
				// them, and the compressed size is set when the stream closes.
				m_header.UncompressedSize = 0;
				m_header.CompressedSize = 0;
				m_header.Crc32 = 0;
   
				m_header.CompressionMethod = (ZipCompressionMethod)(ushort)compressionMethod;
				m_header.CompressionLevel = compressionLevel;
				
				// The entry counts as encrypted whenever the password is non-empty.
				m_header.Encrypted = encryptionPassword.Length != 0;
				m_header.EncryptionMethod = encryptionMethod;
				m_header.EncryptionStrength = encryptionStrength;

				// A descriptor is assumed here; WriteLocalHeader and WriteDescriptorHeader may
				// clear it later when the sizes can be written into the local header instead.
				m_header.HasDescriptorHeader = true;
			
			} catch(Exception ex) {

				if(writingStream != null)
					writingStream.Close();

				if(tempFileStream != null)
					tempFileStream.Close();

				m_isOpenWrite = false;

				if(tempFile != null) {

					try {

						tempFile.Delete();
					
					} catch {
					}

					m_tempFile = null;
				}

				if(ex is FileSystemIOException || ex is IOException)
					throw new ZipIOException(m_zipHandler.LastZipFile, ex);

				throw;
			}

			return writingStream;
		}

		/// <summary>
		/// Builds the compression stage and the optional encryption stage over the given stream;
		/// the Compatible method takes its key from the header's EncryptionKey.
		/// </summary>
		private Stream OpenWrite(Stream stream, CompressionMethod compressionMethod, CompressionLevel compressionLevel, string encryptionPassword, EncryptionMethod encryptionMethod, int encryptionStrength)
		{			
			if(!Exists)
				throw new ItemDoesNotExistException((FileSystemItem)null);

			CompressedStream compressedStream = null;
			Stream seekStream = stream;
			try {

				// Encrypt
				if(encryptionPassword.Length > 0) {
					switch(encryptionMethod) {
						case EncryptionMethod.Compatible:
							seekStream = new ZCryptStream(stream, encryptionPassword, (long)m_header.EncryptionKey, true);
							break;

						case EncryptionMethod.WinZipAes:
							seekStream = new AesEncryptionStream(stream, encryptionPassword, encryptionStrength, true);
							break;

						default:
							throw new FileSystemInternalException("Unexpected encryption method.");
					}
				}

				compressedStream = new CompressedStream(seekStream, compressionMethod, compressionLevel);
				
			} catch(Exception ex) {

				// A built CompressedStream already wraps the given stream, so closing it is
				// enough; otherwise the given stream is closed directly.
				if(compressedStream != null)
					compressedStream.Close();
				else if(stream != null)
					stream.Close();

				if(ex is CompressionException)
					throw new ZipIOException("An exception occurred in the compression engine.", m_zipHandler.LastZipFile, ex);

				throw;
			}

			return compressedStream;
		}

		/// <summary>
		/// Copies the stored bytes from the archive into a new temp file, so later reads and writes
		/// no longer depend on the entry's place in the archive; if a temp file already exists,
		/// nothing happens.
		/// </summary>
		public void MoveFromZipToTemp(FileSystemEventsSession session)
		{
			if(IsFolder)
				throw new FileSystemInternalException("Cannot move a folder's data to temp storage.");

			if(m_tempFile == null) {
				
				AbstractFile tempFile = m_zipHandler.TempFolder.CreateTempFile();
				ZipEventsSession zipSession = session as ZipEventsSession;

				if(zipSession != null)
					zipSession.InitializeCurrentTotalBytes(this.CompressedSize);
				
				try {

					using(Stream rawReadStream = OpenRawRead(session)) {
						using(Stream writeStream = tempFile.OpenWrite(session.Events, session.UserData, true)) {

							int count = 0, lastProgress = 0; byte[] buffer = new byte[8192];
							// Progress for each chunk is reported one pass late: reads of 8192,
							// 8192 and 100 bytes report 8192 and 8192, and the completion call
							// stands for the last chunk.
							while( (count = rawReadStream.Read(buffer, 0, buffer.Length)) > 0) {

								if(zipSession != null && lastProgress > 0)
									zipSession.OnGatheringZipContentByteProgression(lastProgress);

								lastProgress = count;
								writeStream.Write(buffer, 0, count); } } }

					if(zipSession != null)
						zipSession.OnGatheringZipContentByteCompletion();

					// The temp file is attached only after the whole copy succeeds; on failure it
					// is deleted and the entry keeps reading from the archive.
					m_tempFile = tempFile;

				} catch {

					tempFile.Delete();
					throw;
				}
			}
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes this entry's central record and updates the end header's offset, size and counts
		/// for the central directory.
		/// </summary>
		public void WriteCentralHeader(ZipStream stream, EndHeader endHeader)
		{
			if(stream == null)
				throw new ArgumentNullException("stream");

			if(endHeader == null)
				throw new ArgumentNullException("endHeader");

			int headerSize = 0;
			// The disk is captured before writing, so a record that makes the archive move to a
			// new disk can be detected afterwards.
			uint disk = m_zipHandler.CurrentDiskNumber;
			long offset = m_header.WriteCentralHeader(stream, out headerSize);

			// The first record sets where the central directory starts, both its offset and its
			// disk.
			if(endHeader.CentralHeadersTotal == 0) {
				endHeader.CentralDirectoryOffset = offset;
				endHeader.CentralDiskNumber = m_zipHandler.CurrentDiskNumber;

			} else if(m_zipHandler.CurrentDiskNumber != disk) {

				// The per-disk count restarts when the disk changes and then reaches 1 below:
				// three records on one disk give 1, 2, 3, and a third record that moves to a new
				// disk gives 1.
				endHeader.CentralHeadersCurrentDisk = 0; }

			endHeader.CentralDirectorySize += (ulong)headerSize;
			endHeader.CentralHeadersCurrentDisk++;
			endHeader.CentralHeadersTotal++;
		}

		/// <summary>
		/// Writes the local header, and for files also the data and the descriptor, then records
		/// where the header was placed; afterwards the temp file is deleted whether or not the
		/// write succeeded.
		/// </summary>
		public void WriteLocalHeader(FileSystemEventsSession session, ZipStream stream)
		{
			if(stream == null)
				throw new ArgumentNullException("stream");

			try {
				
				// The descriptor flag is kept only for a file using Compatible encryption; every
				// other entry loses it here.
				if(IsFolder)
					m_header.HasDescriptorHeader = false;
				else if(!Encrypted || this.EncryptionMethod != EncryptionMethod.Compatible)
					m_header.HasDescriptorHeader = false;

				// The loop runs backwards so RemoveAt doesn't shift entries it has yet to visit.
				// Extra headers of known types that the handler no longer lists are dropped, and
				// unknown ones are kept.
				for(int i = m_header.ExtraHeaders.Count - 1; i >= 0; i--) {

					ExtraHeader header = m_header.ExtraHeaders[i];
					if(header is UnknownExtraHeader)
						continue;

					if(ZipHandler.AvailableExtraHeaders.Find(header.Signature) == null)
						m_header.ExtraHeaders.RemoveAt(i);
				}

				int headerSize = 0;
				// The offset and disk are updated before the data is written, because
				// WriteDescriptorHeader and later OpenRawRead calls use them.
				m_header.LocalHeaderOffset = m_header.WriteLocalHeader(stream, out headerSize);
				m_header.LocalHeaderDisk = m_zipHandler.CurrentDiskNumber;

				if(!IsFolder) {

					WriteData(session, stream);
					WriteDescriptorHeader(stream);
				}

			} catch(FileSystemIOException ex) {

				throw new ZipIOException(m_zipHandler.LastZipFile, ex);

			} catch(IOException ex) {

				throw new ZipIOException(m_zipHandler.LastZipFile, ex);

			} finally {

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
		/// Copies the raw stored bytes, from the temp file or from the old archive location, into
		/// the output stream, and reports progress by the number of bytes read.
		/// </summary>
		public void WriteData(FileSystemEventsSession session, Stream stream)
		{
			Stream rawReadStream = null;
			TransientStream transientStream = null;
			Stream resizingStream = null;			

			ZipEventsSession zipSession = session as ZipEventsSession;

			try {

				byte[] bytes = new byte[8192];
				int count = 0;

				rawReadStream = OpenRawRead(session);
				// The caller's stream is used again by WriteDescriptorHeader once this returns, so
				// only the TransientStream wrapper is closed in the finally block.
				transientStream = new TransientStream(stream);
				resizingStream = transientStream;
   
				if(m_tempFile == null) {

					if(zipSession != null)
						zipSession.InitializeCurrentTotalBytes(this.CompressedSize);

				} else {

					if(zipSession != null)
						zipSession.InitializeCurrentTotalBytes(m_tempFile.Size);
				}

				try {

					if(zipSession != null)
						zipSession.OnBuildingZipByteProgression(0);

					while( (count = rawReadStream.Read(bytes, 0, bytes.Length)) > 0) {

						resizingStream.Write(bytes, 0, count);

						if(zipSession != null)
							zipSession.OnBuildingZipByteProgression(count); }

				} catch {

					// Completion is signaled here only when the copy fails.
					if(zipSession != null)
						zipSession.OnBuildingZipByteCompletion();

					throw;
				}

			} finally {

				if(rawReadStream != null)
					rawReadStream.Close();

				if(resizingStream != null)
					resizingStream.Close();
			}
		}

		public void WriteDescriptorHeader(ZipStream stream)
		{
			// With no descriptor, nothing is written. With a descriptor on a seekable stream, on
			// the same disk, and without Compatible encryption, the local header is rewritten in
			// place. In every other case the descriptor record follows the data.
			if(!m_header.HasDescriptorHeader || (stream.CanSeek && m_zipHandler.CurrentDiskNumber == m_header.LocalHeaderDisk && (!Encrypted || EncryptionMethod != EncryptionMethod.Compatible) )) {
				
				if(m_header.HasDescriptorHeader) {

					// The flag is cleared before the rewrite, so the local header is written with
					// the final sizes and CRC and without the descriptor bit.
					m_header.HasDescriptorHeader = false;
					long offset = stream.Position;
					stream.Seek(m_header.LocalHeaderOffset, SeekOrigin.Begin);
					int headerSize = 0;
					m_header.WriteLocalHeader(stream, out headerSize);
					// The position returns to the end of the data, so the next entry follows it.
					stream.Seek(offset, SeekOrigin.Begin);
				}

			} else {

				// This branch is reached only when the flag is already set, and the assignment
				// keeps it set.
				m_header.HasDescriptorHeader = true;

				int headerSize = 0;
				m_header.WriteDescriptorHeader(stream, out headerSize);
			}
		}

		#endregion

		/// <summary>
		/// Dates are filled in only when LastModifiedDateTime still holds MinValue. A file gets an
		/// empty temp file, so reads return zero bytes before any write.
		/// </summary>
		public void Create()
		{
			DateTime now = DateTime.Now;

			if(this.LastModifiedDateTime == DateTime.MinValue) {
   
				this.LastModifiedDateTime = now;
				this.CreationDateTime = now;
				this.LastAccessDateTime = now;
			}

			if(m_tempFile == null && !IsFolder)
				m_tempFile = m_zipHandler.TempFolder.CreateTempFile();

			if(IsFolder)
				this.FolderPersistent = true;

			m_zipHandler.Dirty = Dirtiness.Dirty;           
			// The field is set directly and not through the Exists setter, so parents aren't
			// marked as existing.
			m_exists = true;
		}

		/// <summary>
		/// Errors while deleting the temp file are ignored; child entries are not changed.
		/// </summary>
		public void Delete()
		{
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

		/// <summary>
		/// This entry must be newly created: existing, idle, with no children and no temp file. The
		/// entry being replaced must be idle. The child list is then shared by reference and not
		/// copied.
		/// </summary>
		public void Replace(ZipItemHandler replaced)
		{
			if(m_children.Count > 0 || !m_exists ||
				(IsFolder && !m_folderPersistent) ||
				(m_isOpenWrite || m_openReadRefCount > 0 || m_tempFile != null))

				throw new FileSystemInternalException("Only a newly created ZipItemHandler can replace another ZipItemHandler.");

			if(replaced.m_isOpenWrite || replaced.m_openReadRefCount > 0 || replaced.m_tempFile != null)
				throw new FileSystemInternalException("Only an idle ZipItemHandler can get replaced.");

			m_children = replaced.m_children;
		}

		public void AddChild(ZipItemHandler child)
		{
			// An entry whose key compares equal without regard to case is replaced.
			if(m_children.Contains(child.FullName))
				m_children.Remove(child.FullName);

			m_children.Add(child.FullName, child);

			// The Exists setter is used so the change reaches the ancestors.
			if(!m_exists && child.Exists)
				this.Exists = true;
		}

		/// <summary>
		/// Example: "dir/report.txt" becomes "dir/report(1).txt" and then "dir/report(2).txt"; the
		/// template comes from the name at the first call, so the numbers don't pile up.
		/// </summary>
		public void IncrementFullName()
		{
			if(++m_copyIndex == 1) {

				string name = m_header.FileName;
				string ext = Path.GetExtension(name);
				if(ext.Length > 0)
					name = name.Substring(0, name.Length - ext.Length);

				// Braces in the name and the extension are doubled, so String.Format keeps them as
				// literal text and fills only the index slot.
				m_copyTemplate = string.Format("{0}({{0}}){1}", name.Replace("{", "{{").Replace("}", "}}"), ext.Replace("{", "{{").Replace("}", "}}"));
			}

			m_header.FileName = string.Format(m_copyTemplate, m_copyIndex.ToString());
		}

		private void OnReadingFromStreamEvent(object sender, DataNotifyStreamArgs args)
		{
		}

		/// <summary>
		/// Runs on the uncompressed bytes of each write: the CRC is carried over from one call to
		/// the next, and the size grows by args.Count, so writes of 100 and 50 bytes give 150.
		/// </summary>
		private void OnWritingToStreamEvent(object sender, DataNotifyStreamArgs args)
		{
			// The stream carries the item's header as user data,
			// so the header is updated directly
			ItemHeader header = (ItemHeader)args.UserData;

			// Will update the CRC
			if(!header.Encrypted || header.EncryptionMethod != EncryptionMethod.WinZipAes)
				header.Crc32 = ChecksumStream.CalculateCrc32(args.Buffer, args.Offset, args.Count, header.Crc32);

			header.UncompressedSize += args.Count;
		}

		private void OnClosingWritingStreamEvent(object sender, NotifyStreamArgs args)
		{
			// We're done writing. Now that the compression stream
			// is closed, we're ready to read the data.

			NotifyStream notifyStream = sender as NotifyStream;
			// Both handlers are removed so the header can no longer change after the stream is
			// closed.
			notifyStream.WritingToStream -= new WritingToStreamEventHandler(OnWritingToStreamEvent);
			notifyStream.ClosingStream -= new ClosingStreamEventHandler(OnClosingWritingStreamEvent);

			// The actual length of the compressed temp file is the most reliable
			// value
			m_header.CompressedSize = m_tempFile.Size;

			// And, in case nothing was written in the file, 
			// make sure consistency is maintained
			if(m_header.CompressedSize == 0) {

				m_header.CompressionMethod = ZipCompressionMethod.Stored;
				m_header.CompressionLevel = CompressionLevel.None;
				// An empty result is stored plainly and unencrypted, whatever options were asked
				// for.
				m_header.Encrypted = false;
			}

			// With the compatible encryption method, don't touch the modified dates
			if(!m_header.Encrypted || m_header.EncryptionMethod != EncryptionMethod.Compatible) {

				// For Compatible encryption the dates stay as they were, to match the rule in the
				// LastModifiedDateTime setter.
				m_header.LastModifiedDateTime = DateTime.Now;
				m_header.LastAccessedDateTime = m_header.LastModifiedDateTime;
			}

			m_zipHandler.Dirty = Dirtiness.Dirty;

			m_isOpenWrite = false;
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
			// This releases the modify reference taken in OpenWrite, through a new session object.
			m_zipHandler.ReleaseModify(session);
		}

		private void OnClosingReadingStreamEvent(object sender, NotifyStreamArgs args)
		{
			NotifyStream notifyStream = sender as NotifyStream;
			notifyStream.ClosingStream -= new ClosingStreamEventHandler(OnClosingReadingStreamEvent);

			m_openReadRefCount--;
			// The flag resets to true even when other readers are still open.
			m_isFileShareRead = true;
			
			FileSystemEventsSession session = FileSystemEvents.Empty.CreateSession(this, null);
			// This Release is paired with the AddRef taken in OpenRead.
			m_zipHandler.Release(session);
		}
	}
}
