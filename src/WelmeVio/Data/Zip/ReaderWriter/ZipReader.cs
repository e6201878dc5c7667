/*
 * Reads a zip archive one item at a time from a forward-only stream, which may not be seekable,
 * and hands each item's decoded bytes to the caller. The inner stream is wrapped so that every
 * read also runs ZipReader_ReadingFromStream. That callback keeps the latest inner chunk in
 * m_lastReadBuffer, and m_lastReadBufferOffset marks how much of it header parsing has used.
 * ReadItemLocalHeader parses signatures and local headers with the little-endian helpers, then
 * InitializeZipReader stacks window, decryption, decompression and CRC streams on the unused
 * bytes. ReadItemData drains that stack, then finds the next header in the buffer, reads any data
 * descriptor and checks the CRC-32. Callers must call ReadItemLocalHeader, then ReadItemData until
 * it returns 0, and repeat; a null header means the central directory was reached and every stream
 * is closed.
 */
using System;
using System.IO;
using WelmeVio.Data.Compression;
using WelmeVio.Data.Utils.Dates;
using WelmeVio.Data.Utils.Exceptions;
using WelmeVio.Data.Utils.Strings;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Zip.ReaderWriter
{
	public class ZipReader : IDisposable
	{
		#region Events

		/// <summary>
		/// Raised after every ReadItemData call that finds an open item, with the decompressed byte
		/// count so far and the declared total when it is nonzero.
		/// </summary>
		public event EventHandler<ZipReaderByteProgressionEventArgs> ByteProgression;
		/// <summary>
		/// Raised when the password is empty or is rejected; the handler may set NewPassword and
		/// clear Abort to retry, otherwise reading stops with an exception.
		/// </summary>
		public event EventHandler<ZipReaderInvalidPasswordEventArgs> InvalidPassword;

		#endregion

		#region Member variables

		/// <summary>
		/// Replaced for each item; it stays null until the first header is read, and
		/// ReadItemLocalHeader tests IsFolder on it only once the state has left
		/// INTIALIZE_ZIP_READER.
		/// </summary>
		private ZipItemLocalHeader	m_currentZipItemLocalHeader;
		private ReaderWriterItemInfo		m_currentItemInfo;

		/// <summary>
		/// Every read from this stream also runs ZipReader_ReadingFromStream, so m_lastReadBuffer
		/// and m_innerStreamPosition stay in step with it.
		/// </summary>
		private Stream						m_innerStream;
		/// <summary>
		/// Outermost stream of the current item's stack: the checksum stream, or the compressed
		/// stream for WinZip AES items.
		/// </summary>
		private Stream						m_readerStream;
		private CompressedStream			m_compressedStream;
		/// <summary>
		/// Stays null for WinZip AES items, so the CRC check must not run for them.
		/// </summary>
		private ChecksumStream				m_checksumStream;
		
		/// <summary>
		/// Drives ReadItemLocalHeader and ReadItemData; data is returned only in READING_DATA.
		/// </summary>
		private ZipReaderState				m_zipReaderState;
		private string						m_encryptionPassword;
		/// <summary>
		/// Index in m_lastReadBuffer of the first byte not yet consumed; bytes before it belong to
		/// headers already parsed.
		/// </summary>
		private int							m_lastReadBufferOffset;
		/// <summary>
		/// Total bytes read from the inner stream, counted by the read callback;
		/// DoReadItemLocalHeader derives header offsets from it.
		/// </summary>
		private long						m_innerStreamPosition;
		/// <summary>
		/// Decompressed bytes delivered for the current item; reset to 0 at item end.
		/// </summary>
		private long						m_uncompressedSize;
		
		#endregion

		#region Constructor(s)

		/// <summary>
		/// Starts empty, so the first Read goes straight to the inner stream.
		/// </summary>
		private byte[] m_lastReadBuffer = new byte[0];
		/// <summary>
		/// Scratch space for the integer helpers; eight bytes is enough for ReadUInt64.
		/// </summary>
		private byte[] m_readerBuffer = new byte[8];


		/// <summary>
		/// Initializes a new instance of the <see cref="ZipReader"/> class.
		/// </summary>
		/// <param name="innerStream">Stream containing zip archive data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="innerStream"/> is null.</exception>
		public ZipReader(Stream innerStream)
			: this(innerStream, string.Empty)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="ZipReader"/> class.
		/// </summary>
		/// <param name="innerStream">Stream containing zip archive data.</param>
		/// <param name="encryptionPassword">Encryption password of encrypted and protected archive data.</param>
		/// <exception cref="ArgumentNullException"><paramref name="innerStream"/> is null.</exception>
		public ZipReader(Stream innerStream, string encryptionPassword)
		{
			if (innerStream == null)
			{
				throw new ArgumentNullException("innerStream", "Inner stream can't be null.");
			}

			if (!innerStream.CanSeek)
			{
				//For non-seekable input streams, we need to keep a track on the input stream position.
				innerStream = new PositionedStream(innerStream);
			}

			// Registering the callback below is what fills the buffer that header parsing and
			// GetRawInnerStream depend on.
			NotifyStream notifyStream = new NotifyStream(innerStream, null);
			notifyStream.Transient = true;

			if (notifyStream != null)
			{
				notifyStream.ReadingFromStream += new ReadingFromStreamEventHandler(this.ZipReader_ReadingFromStream);
				m_innerStream = notifyStream;
			}
			else
			{
				throw new ZipReaderException("Error while creating NotifyStream with inner stream.");
			}

			// This start state makes the first ReadItemLocalHeader read a signature before
			// parsing.
			m_zipReaderState = ZipReaderState.INTIALIZE_ZIP_READER;
			// With the default empty password, any encrypted item raises InvalidPassword right
			// away.
			m_encryptionPassword = encryptionPassword;
		}
		#endregion

		/// <summary>
		/// Reads zip item header and initializes the underlying stream to read the item's data.
		/// </summary>
		/// <returns>Zip archive item header.</returns>
		/// <exception cref="ZipReaderException">ZipReader can't open current item.</exception>
		public ZipItemLocalHeader ReadItemLocalHeader()
		{
			// Folder entries are read and passed over, so the caller gets only non-folder headers
			// or null.
			bool mustLoop;
			do
			{
				mustLoop = false;
				// A signature is read here only at start or after a folder; when
				// ReadNextHeaderInLastReadBuffer has set READ_LOCAL_HEADER, the header fields are
				// parsed directly.
				if (m_zipReaderState == ZipReaderState.INTIALIZE_ZIP_READER || m_currentZipItemLocalHeader.IsFolder)
				{
					ZipSignatureType signatureType = ReadSignature();
					switch (signatureType)
					{
						case ZipSignatureType.LocalHeader:
							m_zipReaderState = ZipReaderState.READ_LOCAL_HEADER;
							break;
						// CentralHeaderReached closes every stream, the inner one included, so
						// null marks the end of reading.
						case ZipSignatureType.CentralHeader:
							m_zipReaderState = ZipReaderState.READ_CENTRAL_HEADER;
							CentralHeaderReached();
							return null;
						default:
							throw new ZipReaderException("Unable to find file LocalHeader or CentralDirectory signature of zip file.");
					}
				}
				else if (m_zipReaderState == ZipReaderState.READ_DATA_DESCRIPTOR)
				{
					CentralHeaderReached();
					return null;
				}

				// A new info object is needed because DoReadItemLocalHeader sets the offset only
				// while it is 0 and adds to LocalHeaderSize.
				m_currentItemInfo = new ReaderWriterItemInfo();
				DoReadItemLocalHeader(m_currentItemInfo);

				//deliver item local header to user
				m_currentZipItemLocalHeader = new ZipItemLocalHeader(m_currentItemInfo);
				m_currentZipItemLocalHeader.EncryptionPassword = m_encryptionPassword;

				//initialize reader
				InitializeZipReader(m_currentItemInfo);
				m_zipReaderState = ZipReaderState.READING_DATA;

				// An encrypted folder has no data pulled through ReadItemData, so its descriptor
				// is read here and the state reset so the next pass reads a signature.
				if (m_currentZipItemLocalHeader.IsFolder && m_currentItemInfo.Encrypted)
				{
					ZipSignatureType signatureType = ReadSignature();
					if (signatureType != ZipSignatureType.DataDescriptor)
					{
						throw new ZipReaderException("TODODOC Unable to read DataDescriptor for encrypted folder");
					}
					m_zipReaderState = ZipReaderState.READ_DATA_DESCRIPTOR;
					ReadItemDataDescriptorHeader(m_currentItemInfo);
					m_zipReaderState = ZipReaderState.INTIALIZE_ZIP_READER;
				}
				
				mustLoop = this.m_currentZipItemLocalHeader.IsFolder;
			} while (mustLoop);

			return m_currentZipItemLocalHeader;
		}


		/// <summary>
		/// Reads byte from current zip item.
		/// </summary>
		/// <param name="buffer">An array of bytes where the input reader stream data will be stored.</param>
		/// <param name="offset">The relative offset in the array at which to store bytes.</param>
		/// <param name="count">The maximum number of bytes to read.</param>
		/// <returns>The number of bytes read.</returns>
		public int ReadItemData(byte[] buffer, int offset, int count)
		{
			int bytesRead = 0;
			// Returns 0 without reading unless an item's data is open.
			if (m_zipReaderState == ZipReaderState.READING_DATA)
			{
				bytesRead = m_readerStream.Read(buffer, offset, count);
				// This count feeds progress events and the choice of 64-bit fields in
				// ReadItemDataDescriptorHeader.
				m_uncompressedSize += bytesRead;
				// Zero bytes means the item is exhausted: close its stack, find the next header
				// and check the CRC.
				if (bytesRead == 0)
				{
					OnByteProgression();

					try
					{
						// Close errors are ignored; the item data has already been fully
						// delivered.
						m_readerStream.Close();
					}
					catch
					{
					}

					m_zipReaderState = ZipReaderState.READ_DATA_DESCRIPTOR;
					// The decompressor may have read past the item's end, so the next header is
					// found inside the buffered bytes and the cursor moved to it.
					m_lastReadBufferOffset = ReadNextHeaderInLastReadBuffer(m_currentItemInfo);

					// ReadNextHeaderInLastReadBuffer sets READ_DATA_DESCRIPTOR when it searched
					// for a descriptor signature and found it.
					if (m_currentItemInfo.HasDescriptorHeader)
					{
						if (m_zipReaderState != ZipReaderState.READ_DATA_DESCRIPTOR)
						{
							throw new ZipReaderException("DataDescriptorHeader signature was expected but not found.");
						}
						ReadItemDataDescriptorHeader(m_currentItemInfo);
						m_zipReaderState = ZipReaderState.INTIALIZE_ZIP_READER;
					}
					// Skips WinZip AES items, which have no checksum stream; every other item is
					// checked against the CRC from the header or descriptor.
					if (!m_currentItemInfo.Encrypted || (m_currentItemInfo.Encrypted && m_currentItemInfo.EncryptionMethod != EncryptionMethod.WinZipAes))
					{
						if (m_checksumStream.Checksum != ((int) m_currentItemInfo.Crc32))
							throw new ZipReaderException("The calculated CRC does not match the CRC written in the data descriptor header for item " + m_currentItemInfo.FileName + ".");
					}

					// Reset so the next item's progress and descriptor field size start from zero.
					m_uncompressedSize = 0;
				}
				else
				{
					OnByteProgression();
				}
			}
			return bytesRead;
		}


		#region Dispose
		/// <summary>
		/// Releases the streams and buffers used by the reader.
		/// </summary>
		public void Dispose()
		{
			// Each stream is disposed in its own try, so one failure does not stop the rest, and
			// each field is nulled either way.
			try
			{
				if (m_readerStream != null) m_readerStream.Dispose();
			}
			catch
			{
			}
			finally
			{
				m_readerStream = null;
			}

			try
			{
				if (m_compressedStream != null) m_compressedStream.Dispose();
			}
			catch
			{
			}
			finally
			{
				m_compressedStream = null;
			}

			try
			{
				if (m_checksumStream != null) m_checksumStream.Dispose();
			}
			catch
			{
			}
			finally
			{
				m_checksumStream = null;
			}

			// The inner stream is only dropped here; it is closed only in CentralHeaderReached.
			m_innerStream = null;
			m_lastReadBuffer = null;
			m_readerBuffer = null;
			m_encryptionPassword = null;
			m_currentZipItemLocalHeader = null;
			m_currentItemInfo = null;
		}

		#endregion

		#region Internal methods

		internal void InitializeZipReader(ReaderWriterItemInfo itemInfo)
		{
			// Maps the zip method to a decompressor; any method not listed throws.
			CompressionMethod compressionMethod = CompressionMethod.Deflated;
			switch (itemInfo.CompressionMethod)
			{
				case ZipCompressionMethod.BWT: compressionMethod = CompressionMethod.BWT; break;
				case ZipCompressionMethod.BZip2: compressionMethod = CompressionMethod.BZip2; break;
				case ZipCompressionMethod.Deflated: compressionMethod = CompressionMethod.Deflated; break;
				case ZipCompressionMethod.Stored:
					// Stored data has no end marker, so a nonzero compressed size is required;
					// names ending in the separator (folders, after '/' is replaced) are exempt.
					if (!itemInfo.FileName.EndsWith(Path.DirectorySeparatorChar.ToString()) && itemInfo.CompressedSize == 0)
					{
						throw new ZipReaderException("Compression method Stored is not supported by " + GetType() + " when LocalHeader does not contains CompressedSize field (item " + itemInfo.FileName + ")");
					}
					compressionMethod = CompressionMethod.Stored;
					break;
				case ZipCompressionMethod.PPMd: compressionMethod = CompressionMethod.PPMd; break;
				default: throw new ZipReaderException("CompressionMethod " + itemInfo.CompressionMethod + " not supported by ZipReader.");
			}


			// The source starts with the unused buffered bytes, followed by the rest of the inner
			// stream.
			Stream reader = GetRawInnerStream();
			// A known size limits reads to the item's compressed bytes; with size 0 the stream is
			// unbounded and the decompressor decides where the item ends.
			if (itemInfo.CompressedSize != 0)
			{
				reader = new WindowStream(new TransientStream(reader), itemInfo.CompressedSize);
			}

			if (itemInfo.Encrypted)
			{
				// Repeats until a decryption stream is built or the InvalidPassword handler
				// aborts.
				bool invalidPassword = false;
				do
				{
					invalidPassword = false;
					if (string.IsNullOrEmpty(m_encryptionPassword))
					{
						invalidPassword = true;
					}

					if (!invalidPassword)
					{
						switch (itemInfo.EncryptionMethod)
						{
							case EncryptionMethod.Compatible:
								long checkValue;
								// With a descriptor the CRC is not known up front, so the key from
								// the header is used; otherwise the check value is the high 16
								// bits of the CRC, e.g. 0x1234ABCD gives 0x1234.
								if (itemInfo.HasDescriptorHeader)
								{
									checkValue = itemInfo.OriginalEncryptionKey;
								}
								else
								{
									checkValue = itemInfo.Crc32 >> 16;
								}
								ZCryptStream zCryptStream = null;

								try
								{
									zCryptStream = new ZCryptStream(reader, m_encryptionPassword, checkValue, false);
								}
								catch (ZCryptException) // with SFX is possible that reading ZCrypt12 files as Compatible encryption.
								{
									try
									{
										checkValue = itemInfo.EncryptionKey;
										// Rebuilt from the cursor, since the failed attempt may
										// already have read header bytes from the old stream.
										reader = GetRawInnerStream();
										if (itemInfo.CompressedSize != 0)
										{
											reader = new WindowStream(new TransientStream(reader), itemInfo.CompressedSize);
										}
										zCryptStream = new ZCryptStream(reader, m_encryptionPassword, checkValue, false);
									}
									catch (ZCryptException)
									{
										invalidPassword = true;
									}
								}
								finally
								{
									// The new stream is adopted only when one of the attempts
									// succeeded.
									if (!invalidPassword)
									{
										zCryptStream.Transient = true;
										reader = zCryptStream;
										zCryptStream = null;
										m_lastReadBufferOffset += 12; // Header datas
									}
								}
								break;

							case EncryptionMethod.WinZipAes:
								try
								{
									// The AES stream throws InvalidDecryptionPasswordException
									// when the password does not match, which sends control to the
									// prompt below.
									reader = new TransientStream(reader);
									reader = new AesEncryptionStream(reader, m_encryptionPassword, itemInfo.EncryptionStrength, false);
									m_lastReadBufferOffset += 18; // Header datas
								}
								catch (InvalidDecryptionPasswordException)
								{
									invalidPassword = true;
								}
								break;

							default:
								throw new ZipReaderException("Unknown encryption method: " + itemInfo.EncryptionMethod);
						}
					}

					if (invalidPassword)
					{
						string newPassword = null;
						bool abort = true;
						// abort starts true, so with no handler attached the read stops with an
						// exception.
						OnInvalidPassword(ref newPassword, ref abort);
						if (abort)
						{
							throw new ZipReaderException("Password exception. ZipReader process aborted.");
						}
						m_encryptionPassword = newPassword;
						// Fresh source for the retry, because the failed attempt consumed bytes
						// from the previous one.
						reader = GetRawInnerStream();
						if (itemInfo.CompressedSize != 0)
						{
							reader = new WindowStream(new TransientStream(reader), itemInfo.CompressedSize);
						}
					}
				} while (invalidPassword);
			}
			// Decompression sits on top of the raw or decrypted stream.
			m_compressedStream = new CompressedStream(reader, compressionMethod, itemInfo.CompressionLevel);
			m_compressedStream.Transient = true;

			// AES items skip the CRC stream; ReadItemData skips their CRC check to match.
			if (itemInfo.Encrypted && itemInfo.EncryptionMethod == EncryptionMethod.WinZipAes)
			{
				m_readerStream = m_compressedStream;
			}
			else
			{
				m_checksumStream = new ChecksumStream(m_compressedStream, ChecksumType.CRC32);
				m_readerStream = m_checksumStream;
			}
		}

		internal void OnInvalidPassword(ref string newPassword, ref bool abort)
		{
			// Defaults to abort; with no handler the method returns at once, leaving newPassword
			// unchanged.
			abort = true;
			ZipReaderInvalidPasswordEventArgs args = new ZipReaderInvalidPasswordEventArgs(m_currentZipItemLocalHeader);
			EventHandler<ZipReaderInvalidPasswordEventArgs> handler = InvalidPassword;
			if (handler != null) 
			{
				handler(this, args);
			}
			else
				return;
			// Values are taken from the event args after every handler has run.
			newPassword = args.NewPassword;
			abort = args.Abort;
		}

		internal ZipSignatureType ReadSignature()
		{
			byte[] buffer = new byte[4];
			// Goes through Read, so buffered bytes are consumed before the inner stream is
			// touched.
			int bytesRead = Read(buffer, 0, 4);

			// BitConverter uses the machine byte order, which matches the zip format's
			// little-endian order on little-endian hosts.
			uint signature = BitConverter.ToUInt32(buffer, 0);
			switch (signature)
			{
				case ReaderWriterConstants.CentralSignature: return ZipSignatureType.CentralHeader; // central directory file header
				case ReaderWriterConstants.DescriptorSignature: return ZipSignatureType.DataDescriptor; // data descriptor header
				case ReaderWriterConstants.LocalSignature: return ZipSignatureType.LocalHeader; // local file header
			}
			// Any value other than the three known signatures ends reading with an exception.
			throw new ZipReaderException("No zip header signature found.");
		}

		internal void DoReadItemLocalHeader(ReaderWriterItemInfo itemInfo)
		{
			if (itemInfo.LocalHeaderOffset == 0)
			{
				// Inner position minus buffer length gives the stream offset of the buffer's
				// start; adding the cursor gives the current offset. E.g. 1000 read, length 512,
				// cursor 34 gives 522, minus the 4-byte signature gives 518.
				long innerStreamPosition = m_innerStreamPosition - m_lastReadBuffer.Length + m_lastReadBufferOffset;
				// At the very start of the stream the computed value is not positive, so the
				// offset stays 0.
				if (innerStreamPosition > 0)
				{
					innerStreamPosition -= 4;
					itemInfo.LocalHeaderOffset = innerStreamPosition;
				}
			}
			itemInfo.VersionNeeded = (ZipVersionField)ReadUInt16();
			itemInfo.GeneralBitFlags = (ZipGeneralBitFlags)ReadUInt16();
			itemInfo.CompressionMethod = (ZipCompressionMethod)ReadUInt16();
			ushort fileTime = ReadUInt16();
			ushort fileDate = ReadUInt16();
			// An invalid DOS date or time leaves MinValue instead of failing the item.
			itemInfo.LastModifiedDateTime = DateTime.MinValue;
			try
			{
				itemInfo.LastModifiedDateTime = Dates.FromDosDateTime(fileDate, fileTime);
			}
			catch {}
			itemInfo.Crc32 = ReadUInt32();
			itemInfo.CompressedSize = (long) ReadUInt32();
			itemInfo.UncompressedSize = (long) ReadUInt32();
			ushort fileNameLength = ReadUInt16();
			ushort extraFieldLength = ReadUInt16();
			// 30 is the fixed local header length, signature included, before the variable name
			// and extra fields.
			itemInfo.LocalHeaderSize	+= 30 + fileNameLength + extraFieldLength;
			itemInfo.FileName = string.Empty;
			if (fileNameLength > 0)
			{
				byte[] buffer = ReadBytes(fileNameLength);
				if (buffer.Length != fileNameLength)
				{
					throw new ZipReaderException("Error while reading file name from local header. Read bytes: " + buffer.Length + ", expected file name length: " + fileNameLength);
				}
				// The '/' separator is changed to the platform separator, which the folder test in
				// InitializeZipReader relies on.
				itemInfo.FileName = Encoding.OEMEncoding.GetString(buffer, 0, buffer.Length).Replace('/', Path.DirectorySeparatorChar);
			}
			if (extraFieldLength > 0)
			{
				byte[] buffer = ReadBytes(extraFieldLength);
				if (buffer.Length != extraFieldLength)
				{
					throw new ZipReaderException("Error while reading extra fields from local header. Read bytes: " + buffer.Length + ", expected extra field length: " + extraFieldLength);
				}
				// A WinZip AES field replaces the compression method and marks the item as AES.
				ReadAesExtraHeaders(itemInfo, buffer);
				// 0xFFFFFFFF in the 32-bit size fields means the real sizes are in the Zip64 extra
				// field.
				if (itemInfo.CompressedSize == uint.MaxValue || itemInfo.UncompressedSize == uint.MaxValue)
				{
					ReadZip64ExtraHeaders(itemInfo, buffer);
				}
			}
		}

		internal void ReadItemDataDescriptorHeader(ReaderWriterItemInfo itemInfo)
		{
			// The caller has already consumed the descriptor signature.
			uint crc = ReadUInt32();
			long compressedSize, uncompressedSize;
			// 64-bit sizes are assumed once any known or counted size reaches 0xFFFFFFFF; the
			// counted size matters because descriptor items can carry zero sizes in the header.
			if (itemInfo.CompressedSize >= uint.MaxValue || itemInfo.UncompressedSize >= uint.MaxValue || m_uncompressedSize >= uint.MaxValue)
			{
				compressedSize = (long) ReadUInt64();
				uncompressedSize = (long) ReadUInt64();	
			}
			else
			{
				compressedSize = (long) ReadUInt32();
				uncompressedSize = (long) ReadUInt32();
			}
			itemInfo.Crc32 = crc;
			itemInfo.CompressedSize = compressedSize;
			itemInfo.UncompressedSize = uncompressedSize;

		}

		internal void ReadAesExtraHeaders(ReaderWriterItemInfo itemInfo, byte[] extraFieldsData)
		{
			using (MemoryStream extraFieldData = new MemoryStream(extraFieldsData))
			{
				StreamSearcher searcher = new StreamSearcher(extraFieldData);
				if (searcher.Find(ReaderWriterConstants.AesExtraHeaderSignature)) // WinZip AES extra field
				{
					// The searcher leaves Position just past the field ID, on the two-byte size;
					// version, vendor, strength and method follow at offsets 2, 4, 6 and 7.
					uint size = BitConverter.ToUInt16(extraFieldsData, (int)extraFieldData.Position);
					if (size != 7)
					{
						throw new ZipReaderException("The AES extra header's reported size is too small.");
					}

					short version = BitConverter.ToInt16(extraFieldsData, (int)extraFieldData.Position + 2);
					short vendorId = BitConverter.ToInt16(extraFieldsData, (int)extraFieldData.Position + 4);
					byte strength = extraFieldsData[(int)extraFieldData.Position + 6];
					short compressionMethod = BitConverter.ToInt16(extraFieldsData, (int)extraFieldData.Position + 7);
					if (version != 1 && version != 2)
					{
						throw new ZipReaderException("Unknown AES extra header version.", null);
					}
					if (vendorId != ReaderWriterConstants.AesVendorID) // "AE"
					{
						throw new ZipReaderException("Unknown AES extra header vendor ID.", null);
					}
					if (strength < 1 || strength > 3)
					{
						throw new ZipReaderException("The AES extra header contains an invalid strength value.");
					}
					// Strength 1, 2 and 3 give key sizes of 128, 192 and 256.
					int cryptographicStrength = strength * 64 + 64;
					itemInfo.CompressionMethod = (ZipCompressionMethod)(ushort)compressionMethod;
					itemInfo.EncryptionMethod = EncryptionMethod.WinZipAes;			
					itemInfo.EncryptionStrength = cryptographicStrength;
				}
			}
		}

		internal void ReadZip64ExtraHeaders(ReaderWriterItemInfo itemInfo, byte[] extraFieldsData)
		{
			using (MemoryStream extraFieldData = new MemoryStream(extraFieldsData))
			{
				StreamSearcher searcher = new StreamSearcher(extraFieldData);
				if (searcher.Find(ReaderWriterConstants.Zip64ExtraHeaderSignature)) // Zip64 extended information extra field
				{
					// Data starts after the two-byte size field.
					int dataOffset = (int) extraFieldData.Position + 2;
					uint size = BitConverter.ToUInt16(extraFieldsData, (int) extraFieldData.Position);
					bool hasRelativeHeaderOffset = false;
					// Uncompressed size is read first and compressed size second, 8 bytes each;
					// e.g. a size of 16 covers both.
					bool hasUncompressedSize = true;
					bool hasCompressedSize = true;
					if (hasUncompressedSize)
					{
						if (size < 8)
						{
							throw new ZipReaderException("The Zip64 extra header's reported size is too small.");
						}
						// With a descriptor the sizes come from the descriptor instead, so the
						// extra field values are skipped.
						if (!itemInfo.HasDescriptorHeader) itemInfo.UncompressedSize = (long)BitConverter.ToUInt64(extraFieldsData, dataOffset);
						size -= 8;
						dataOffset += 8;
					}
					if (hasCompressedSize)
					{
						if (size < 8)
						{
							throw new ZipReaderException("The Zip64 extra header's reported size is too small.");
						}
						if (!itemInfo.HasDescriptorHeader) itemInfo.CompressedSize = (long)BitConverter.ToUInt64(extraFieldsData, dataOffset);
						size -= 8;
						dataOffset += 8;
					}
					if (hasRelativeHeaderOffset)
					{
						if (itemInfo.LocalHeaderOffset >= uint.MaxValue)
						{
							if (size < 8)
							{
								throw new ZipReaderException("The Zip64 extra header's reported size is too small.");
							}
							itemInfo.LocalHeaderOffset = (long)BitConverter.ToUInt64(extraFieldsData, dataOffset);
							size -= 8;
							dataOffset += 8;
						}
						if (itemInfo.LocalHeaderDisk >= 0xffff)
						{
							if (size < 4)
							{
								throw new ZipReaderException("The Zip64 extra header's reported size is too small.");
							}
							itemInfo.LocalHeaderDisk = BitConverter.ToUInt32(extraFieldsData, dataOffset);
							size -= 4;
							dataOffset += 4;
						}
					}
				}
			}
		}

		internal void OnByteProgression()
		{
			if (this.ByteProgression != null)
			{
				ZipReaderByteProgressionEventArgs eventArgs = null;
				// Items with a descriptor may declare size 0, so the event then reports only the
				// bytes done.
				if (m_currentItemInfo.UncompressedSize != 0)
				{
					eventArgs = new ZipReaderByteProgressionEventArgs(m_currentZipItemLocalHeader, m_uncompressedSize, m_currentItemInfo.UncompressedSize);
				}
				else
				{
					eventArgs = new ZipReaderByteProgressionEventArgs(m_currentZipItemLocalHeader, m_uncompressedSize);
				}
				ByteProgression.Invoke(this, eventArgs);
				eventArgs = null;
			}
		}

		internal void ZipReader_ReadingFromStream(object sender, DataNotifyStreamArgs args)
		{
			// Empty reads change nothing.
			if (args.Count == 0)
			{
				return;
			}
			m_innerStreamPosition += args.Count;
			int readOffset = args.Offset;
			if (m_currentItemInfo != null && m_currentItemInfo.Encrypted && m_currentItemInfo.EncryptionMethod == EncryptionMethod.WinZipAes && !string.IsNullOrEmpty(m_encryptionPassword))
			{
				readOffset -= 10;
			}

			// A short read with a nonzero offset keeps the unused buffered bytes; otherwise the
			// buffer is simply replaced by the new chunk.
			if (m_lastReadBuffer != null && args.Count < m_lastReadBuffer.Length && readOffset != 0)
			{
				// Slide: drop the oldest bytes and append the new ones, moving the cursor back so
				// it marks the same byte. E.g. length 4096, cursor 4000, count 100: the new bytes
				// fill 3996 to 4095 and the cursor becomes 3900.
				if (m_lastReadBufferOffset >= args.Count)
				{
					Buffer.BlockCopy(m_lastReadBuffer, args.Count, m_lastReadBuffer, 0, m_lastReadBuffer.Length - args.Count);
					Buffer.BlockCopy(args.Buffer, args.Offset, m_lastReadBuffer, m_lastReadBuffer.Length - args.Count, args.Count);

					m_lastReadBufferOffset -= args.Count;
				}
				else
				{
					// Grow: keep the unused tail from the cursor and append the new bytes. E.g.
					// length 4096, cursor 50, count 100 gives a 4146-byte buffer with the cursor
					// at 0.
					byte[] newLastReadBuffer = new byte[m_lastReadBuffer.Length + args.Count - m_lastReadBufferOffset];
					Buffer.BlockCopy(m_lastReadBuffer, m_lastReadBufferOffset, newLastReadBuffer, 0, m_lastReadBuffer.Length - m_lastReadBufferOffset);
					Buffer.BlockCopy(args.Buffer, args.Offset, newLastReadBuffer, m_lastReadBuffer.Length - m_lastReadBufferOffset, args.Count);
					m_lastReadBuffer = newLastReadBuffer;
					m_lastReadBufferOffset = 0;
				}
			}
			else
			{
				if (m_lastReadBuffer == null)
				{
					m_lastReadBuffer = new byte[args.Count];
				}
				else if (m_lastReadBuffer.Length != args.Count)
				{
					m_lastReadBuffer = new byte[args.Count];
				}

				// The cursor is 0 here; callers such as Read move it past the bytes they take from
				// this chunk.
				Buffer.BlockCopy(args.Buffer, args.Offset, m_lastReadBuffer, 0, args.Count);
				m_lastReadBufferOffset = 0;
			}
		}

		internal int Read(byte[] buffer, int offset, int count)
		{
			int bytesRead = 0;
			// Buffered unused bytes are served first; the inner stream is read only for the rest.
			if (m_lastReadBuffer != null && m_lastReadBuffer.Length > m_lastReadBufferOffset)
			{
				int lastReadBufferCount = m_lastReadBuffer.Length - m_lastReadBufferOffset;
				if (lastReadBufferCount >= count)
				{
					Buffer.BlockCopy(m_lastReadBuffer, m_lastReadBufferOffset, buffer, 0, count);
					bytesRead = count;

					m_lastReadBufferOffset += count;
				}
				else
				{
					Buffer.BlockCopy(m_lastReadBuffer, m_lastReadBufferOffset, buffer, 0, lastReadBufferCount);
					bytesRead += lastReadBufferCount;
					m_lastReadBufferOffset += lastReadBufferCount;

					int newCount = count - lastReadBufferCount;
					// The inner read runs the callback, which can replace the buffer with the
					// bytes just read, so the cursor is then moved to mark them as used.
					bytesRead += m_innerStream.Read(buffer, lastReadBufferCount, newCount);
					m_lastReadBufferOffset += newCount;
				}
			}
			else
			{
				bytesRead = m_innerStream.Read(buffer, offset, count);
				// After the callback has stored this chunk, advancing the cursor by the bytes
				// returned marks them as consumed.
				m_lastReadBufferOffset += bytesRead;
			}
			return bytesRead;
		}

		internal void CentralHeaderReached()
		{
			// Each close is tried separately and errors are ignored; a field is nulled only if its
			// close succeeds.
			try
			{
				if (m_compressedStream != null)
				{
					m_compressedStream.Close();
					m_compressedStream = null;
				}
			}
			catch (Exception) {}

			try
			{
				if (m_checksumStream != null)
				{
					m_checksumStream.Close();
					m_checksumStream = null;
				}
			}
			catch (Exception) {}

			try
			{
				if (m_readerStream != null)
				{
					m_readerStream.Close();
					m_readerStream = null;
				}
			}
			catch (Exception) {}

			try
			{
				// Closing the inner stream ends all further reading through this reader.
				if (m_innerStream != null)
				{
					m_innerStream.Close();
					m_innerStream = null;
				}
			}
			catch (Exception) {}
		}

		internal int FindSignatureInBuffer(uint searchedSignature, byte[] readBuffer, int readBufferOffset)
		{
			int searchedSignatureOffset = -1;
			using (MemoryStream readBufferStream = new MemoryStream(readBuffer))
			{
				// The search starts at the given offset and returns the searcher's end position,
				// or -1 when the signature is not found.
				readBufferStream.Seek(readBufferOffset, SeekOrigin.Begin);
				StreamSearcher searcher = new StreamSearcher(readBufferStream);
				if (searcher.Find(searchedSignature))
				{
					searchedSignatureOffset = (int) readBufferStream.Position;
				}
				else if (searchedSignature == ReaderWriterConstants.LocalSignature) // local file header
				{
					searchedSignature = ReaderWriterConstants.CentralSignature; // central directory file header
					readBufferStream.Seek(0, SeekOrigin.Begin);
					if (searcher.Find(searchedSignature))
					{
						searchedSignatureOffset = (int)readBufferStream.Position;
					}
				}
			}
			return searchedSignatureOffset;
		}

		internal int ReadNextHeaderInLastReadBuffer(ReaderWriterItemInfo itemInfo)
		{
			//Searches the next header shadowed in the lastReadBuffer and sets the lastReadBufferOffset
			//to the offset where the next inner header beginns.
			//During this process the following two cases will be handled:
			//1. The next header begins at the end of the lastReadBuffer.
			//2. The next header was shadowed and is only partially contained in the lastReadBuffer.
			//	 This happens if the embedded compressor doesn't consume all bytes in the readerStream for one item.

			bool signatureFound = false;
			int searchedSignatureOffset = 0;

			//We search within the inner stream for the next item.
			//Hence, we either search for a local or a data descriptor header.
			uint nextSignatureToSearchFor = 0;

			//If the current item contained a descriptor header, we know that this stream can be completely searched
			//for the signature of a new local header (in the case a new item follows).
			//That means that all bytes in the compressed stream (as well as the descriptor header) have been consumed.

			if (itemInfo.HasDescriptorHeader)
			{
				nextSignatureToSearchFor = ReaderWriterConstants.DescriptorSignature; // data descriptor header
			}
			else
			{
				//If the current item contained no descriptor header, we can only search for a new local header or a central header 
				//(if no new item follows) because the compressed stream may not have been fully consumed by the compressor.
				nextSignatureToSearchFor = ReaderWriterConstants.LocalSignature; // local file header
			}

			// Items without a known compressed size end where the decompressor stops, so the next
			// header is first looked for among the buffered bytes.
			if (itemInfo.CompressedSize == 0)
			{
				searchedSignatureOffset = FindSignatureInBuffer(nextSignatureToSearchFor, m_lastReadBuffer, m_lastReadBufferOffset);
				if (searchedSignatureOffset > -1)
				{
					signatureFound = true;
				}
			}

			//If the signature is not already found in the lastReadBuffer
			//we get the last bytes of the previous inner buffer, in case the header is shadowed.
			//and we search again for the signature.
			if (!signatureFound)
			{
				// The header may straddle two reads, so an 8-byte window is built from the
				// buffer's last 4 bytes and the 4 bytes that follow.
				byte[] shadowedBuffer = new byte[8]; 
				Buffer.BlockCopy(m_lastReadBuffer, m_lastReadBuffer.Length - 4, shadowedBuffer, 0, 4); 

				// This read runs the callback, which can replace m_lastReadBuffer with the newly
				// read bytes; the next copy takes its first 4 bytes.
				m_innerStream.Read(m_readerBuffer, 0, 4); 

				Buffer.BlockCopy(m_lastReadBuffer, 0, shadowedBuffer, 4, 4); 

				searchedSignatureOffset = FindSignatureInBuffer(nextSignatureToSearchFor, shadowedBuffer, 0); 
				if (searchedSignatureOffset > -1)
				{
					// Subtracting 4 makes the result relative to the new bytes instead of to the
					// window.
					searchedSignatureOffset -= 4; 
					signatureFound = true;
				}

				if (!signatureFound)
				{
					throw new ZipReaderException("Unable to find Zip header: " + nextSignatureToSearchFor.ToString("X") + " (after item " + m_currentItemInfo.FileName + ")");
				}
			}

			// The state follows the signature that was searched for.
			switch (nextSignatureToSearchFor)
			{
				case ReaderWriterConstants.CentralSignature: m_zipReaderState = ZipReaderState.READ_CENTRAL_HEADER; break;
				case ReaderWriterConstants.DescriptorSignature: m_zipReaderState = ZipReaderState.READ_DATA_DESCRIPTOR; break;
				case ReaderWriterConstants.LocalSignature: m_zipReaderState = ZipReaderState.READ_LOCAL_HEADER; break;
				default: throw new ZipReaderException("Unexpected ZipReader state.");
			}

			return searchedSignatureOffset;
		}

		internal Stream GetRawInnerStream()
		{
			Stream stream = null;
			// Unused bytes are copied because later inner reads replace m_lastReadBuffer through
			// the callback.
			if (m_lastReadBuffer.Length > m_lastReadBufferOffset)
			{
				byte[] newLastReadBuffer = new byte[this.m_lastReadBuffer.Length - m_lastReadBufferOffset];
				Buffer.BlockCopy(this.m_lastReadBuffer, m_lastReadBufferOffset, newLastReadBuffer, 0, newLastReadBuffer.Length);
				stream = new CombinedStream(newLastReadBuffer, m_innerStream);
			}
			else
			{
				stream = m_innerStream;
			}
			return stream;
		}

		internal ushort ReadUInt16()
		{
			// Little-endian: bytes 0x34, 0x12 give 0x1234.
			Read(m_readerBuffer, 0, 2);
			return (ushort) (m_readerBuffer[0] + (m_readerBuffer[1] << 8));
		}

		internal uint ReadUInt32()
		{
			Read(m_readerBuffer, 0, 4);
			return m_readerBuffer[0] + ((uint) m_readerBuffer[1] << 8) + ((uint) m_readerBuffer[2] << 16) + ((uint) m_readerBuffer[3] << 24);
		}

		internal ulong ReadUInt64()
		{
			Read(m_readerBuffer, 0, 8);
			// The low 32 bits come first, then the high 32 bits.
			uint lowOrder = m_readerBuffer[0] + ((uint) m_readerBuffer[1] << 8) + ((uint) m_readerBuffer[2] << 16) + ((uint) m_readerBuffer[3] << 24);
			uint highOrder = m_readerBuffer[4] + ((uint) m_readerBuffer[5] << 8) + ((uint) m_readerBuffer[6] << 16) + ((uint) m_readerBuffer[7] << 24);
			return (((ulong) highOrder) << 32) + lowOrder;
		}

		internal byte[] ReadBytes(int byteCount)
		{
			// If the read returns fewer bytes, the rest of the array stays zero and its length
			// still equals byteCount.
			byte[] buffer = new byte[byteCount];
			Read(buffer, 0, byteCount);
			return buffer;
		}
		#endregion
	}
}
