using System;
using System.Collections;
using System.Reflection;
using System.IO;
using WelmeVio.Data.FileSystem;
using WelmeVio.Data.Utils.Streams;


namespace WelmeVio.Data.Utils.Storage
{
	// A storage keeps a number of items in a host that supports streaming.
	// The type of storage, the header, footer and data are specified by
	// derived classes.
	abstract internal class Storage : IBatchUpdateable
	{
		// Creates a new empty storage.
		public Storage(StorageHandler handler, AbstractFile storageFile)
		{
			if (handler == null)
				throw new ArgumentNullException("handler");
			if (storageFile == null)
				throw new ArgumentNullException("storageFile");
			m_handler = handler;
			m_storageFile = storageFile;

			try
				{
				// The BatchUpdateable property is non-public, so it is read through reflection.
				// Any failure, including a missing property that leaves batchProp null, falls back
				// to the root folder.
				PropertyInfo batchProp = storageFile.GetType().GetProperty("BatchUpdateable", BindingFlags.Instance | BindingFlags.NonPublic);
				m_storageBatch = batchProp.GetGetMethod(true).Invoke(storageFile, null) as IBatchUpdateable;
				}
			catch
				{
				m_storageBatch = storageFile.RootFolder as IBatchUpdateable;
				}
			}

		/// <summary>
		/// A storage is available only while no writer holds it and no read streams are open.
		/// FindSlaveStorage reuses a slave only when this is true.
		/// </summary>
		public bool Available => m_busyWriteStream == null && m_busyReadStreams == 0;

		public bool CanUpdateInPlace => m_canUpdateInPlace;

		/// <summary>
		/// Items are sorted by location. This returns the first item at offset 0 that holds bytes,
		/// or the first empty one there when none does. It returns null when no item starts at
		/// offset 0.
		/// </summary>
		public StorageItem FirstItem
			{
			get
				{
				StorageItem firstUsedItem = null;
				foreach (StorageItem item in m_items.Values)
					{
					if (item.Location.Offset > 0)
						break;

					if (item.Location.TotalSize > 0)
						return item;

					if (firstUsedItem == null)
						firstUsedItem = item;
					}
				return firstUsedItem;
				}
			}

		public StorageHandler Handler => m_handler;

		public virtual void ReadItems(Stream source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// Read all items from the storage and put them in the
			// storage list.
			bool endOfStorage = false;
			while (!endOfStorage)
				{
				StorageItem item = ReadItem(source, ref endOfStorage);
				if (item != null)
					{
					// Skip the data and footer and store their sizes.
					if (!endOfStorage)
						{
						// Items read before the end marker get their data and footer sizes
						// measured here. The stream must end up after the footer so the next
						// ReadItem starts at the next header.
						item.Location.DataSize = item.SkipData(source);
						item.Location.FooterSize = item.ReadFooter(source); // Can be adjusted later by the item.
						}

					// Add the item.
					item.Location.Storage = this;
					// m_items is keyed by Location, so a second item with an equal key makes
					// SortedList.Add throw.
					m_items.Add(item.Location, item);
					Handler.AddItem(item);
					}
				}
			}

		public Stream OpenRead(StorageItem item)
		{
			if (!m_items.Contains(item.Location))
				throw new FileSystemInternalException("Item not found.");

			Handler.AddReference();
			// Any cached write stream is completed and closed first, so the reader sees the bytes
			// already written.
			CloseCachedStreams(true);
			try
				{
				// Open a window stream on the item's data and position it at the beginning
				// of the data. A cached read stream is reused when possible.
				long dataOffset = item.Location.Offset + item.Location.HeaderSize;
				long dataSize = item.Location.DataSize;

				Stream innerStream = null;

				using (Handler.AcquireLockToken())
					{
					m_busyReadStreams++;

					if (m_cachedReadStream != null)
						{
						innerStream = m_cachedReadStream;
						m_cachedReadStream = null;

						// A forward-seekable stream cannot move back. If it is already past this
						// item's data, a new stream is opened instead.
						if (innerStream is ForwardSeekableStream && dataOffset < innerStream.Position)
							{
							innerStream.Close();
							innerStream = null;
							}
						}
					}

				if (innerStream == null)
					{
					try
						{
						// Sharing is tried from most to least permissive, because some files do
						// not support every share mode.
						innerStream = m_storageFile.OpenRead(FileShare.ReadWrite);
						}
					catch (FileSystemNotSupportedException)
						{
						try
							{
							innerStream = m_storageFile.OpenRead(FileShare.Read);
							}
						catch (FileSystemNotSupportedException)
							{
							innerStream = m_storageFile.OpenRead(FileShare.None);
							}
						}
					}

				// Seek to the initial position.
				try
					{
					// Replace a non-seekable stream with a forward-seekable stream
					// that can be opened for other items.
					if (!innerStream.CanSeek && !(innerStream is ForwardSeekableStream))
						innerStream = new ForwardSeekableStream(innerStream);

					// Position the inner stream at the item.
					if (innerStream.Position != dataOffset)
						{
						// A stream that cannot seek can only move forward to the data offset.
						// Being past it is an error.
						if (innerStream.CanSeek || innerStream.Position < dataOffset)
							innerStream.Seek(dataOffset, SeekOrigin.Begin);
						else
							throw new FileSystemInternalException("A non-seekable stream was open on a file, with a position already behind the target offset.");
						}

					// Return a window stream on the item's data.
					// Must be clipped by NotifyStream in order to release our reference,
					// otherwise archive will not be released in specific situations .
					WindowStream windowStream = new WindowStream(innerStream, dataOffset, dataSize);
					// The inner stream is passed as user data. NotifyStream_ClosingReadStream gets
					// it back and caches it for the next reader.
					NotifyStream retVal = new NotifyStream(windowStream, innerStream);
					retVal.Transient = true;
					retVal.ClosingStream += NotifyStream_ClosingReadStream;
					return retVal;
					}
				catch
					{
					// Close the inner stream before throwing the exception, because
					// the stream will not be given to callers.
					innerStream.Close();
					throw;
					}
				}
			catch
				{
				using (Handler.AcquireLockToken())
					{
					// This undoes the busy count and the reference taken above, because no stream
					// reached the caller.
					m_busyReadStreams--;
					}
				Handler.ReleaseReference();
				throw;
				}
			}

		public void RequiresUpdate(StorageItem item)
		{
			// Signal that the item wants to be updated. Update is delayed until
			// file is closed.
			Handler.AddReference();
			try
				{
				m_requiresUpdate = true;

				StorageItemState state = item.State;
				switch (state)
					{
					case StorageItemState.NeedUpdate:
						if (item.Location.Storage == null)
							AddItem(item);
						// In-place update is kept only for a new item or one whose header keeps
						// the same size. Otherwise the data after the header would be overwritten.
						m_canUpdateInPlace &= item.Location.HeaderSize == 0 || item.Location.HeaderSize == item.CurrentHeaderSize;
						break;

					case StorageItemState.Discarded:
						// Discarding an item that occupies bytes leaves a hole, so the file must
						// be rewritten.
						m_canUpdateInPlace &= item.Location.TotalSize == 0;
						RemoveItem(item);
						break;
					}

				Handler.RequiresUpdate();
				}
			finally
				{
				Handler.ReleaseReference();
				}
			}

		public virtual Stream OpenWrite(StorageItem item)
		{
			if (item.Location.Storage != this)
				throw new FileSystemInternalException("Opening invalid storage for writing.");

			Handler.AddReference();
			try
				{
				Stream stream = null;

				// If we are updating an item with an equal (or smaller) size or a new file
				// is going to be created, open it now.
				RemoveItem(item);
				if (m_canUpdateInPlace && m_busyWriteStream == null)
					{
					try
						{
						if (m_cachedWriteStream != null)
							{
							stream = m_cachedWriteStream;
							m_cachedWriteStream = null;
							}
						else if (m_storageFile.Exists && m_storageFile.Size != 0)
							{
							stream = m_storageFile.OpenWrite(false, FileShare.Read);

							// Close the stream if it cannot be seeked and we have previously
							// an ending header. We can still seek the item header though...
							if (HasEndingHeader && !stream.CanSeek)
								{
								stream.Close();
								stream = null;
								}
							}
						else
							{
							// Create stream.
							using (new AutoBatchUpdate(m_storageBatch))
								{
								// Ensure the file exists.
								if (!m_storageFile.Exists)
									m_storageFile.Create();

								// A file inside a host file is opened exclusively. Otherwise
								// readers may share it.
								FileShare share = (m_storageFile.HostFile != null) ? FileShare.None : FileShare.Read;
								try
									{
									// Open the file for writing.
									try
										{
										stream = m_storageFile.OpenWrite(true, share);
										}
									catch
										{
										// If we couldn't open a stream shared for reading, open it exclusively.
										if (share == FileShare.None)
											throw;

										stream = m_storageFile.OpenWrite(true, FileShare.None);
										}
									}
								finally
									{
									// Delete the file on error.
									if (stream == null)
										{
										try
											{
											m_storageFile.Delete();
											}
										catch
											{
											}
										}
									}
								}
							}
						}
					catch
						{
						// Any failure to open a stream is not reported here. The item is sent to a
						// slave storage below.
						stream = null;
						}
					}

				// Check if the item cannot be updated in place.
				if (stream == null)
					{
					// Request update for an unavailable storage to the handler,
					// so it will find a suitable storage for the item.
					Storage newStorage = FindSlaveStorage();

					// Re-add the item and call OpenWrite in the new storage, which
					// will put the item in its slave file.
					item.Location.Clear();
					// The item is reset to a new, unassigned item so the slave appends it at its
					// own end.
					item.State = StorageItemState.NeedUpdate;
					newStorage.RequiresUpdate(item);

					// The caller receives the slave's write stream. This storage keeps no record
					// of the item.
					return newStorage.OpenWrite(item);
					}

				// Position the stream at the end of the storage.
				long dataOffset = NextOffset;
				if (stream.CanSeek)
					stream.Seek(dataOffset, SeekOrigin.Begin);
				else if (stream is PositionedStream)
					{
					// A positioned stream reports a logical offset. That offset must already equal
					// the end of the storage, because it cannot seek.
					if (dataOffset != stream.Position)
						throw new FileSystemInternalException("Invalid position while writing item to a non-seekable stream.");
					}
				else
					stream = new PositionedStream(stream, dataOffset);

				// The raw stream is kept so it can be cached when the writer closes. The caller
				// only sees the transient wrapper.
				m_busyWriteStream = stream;
				stream = new TransientStream(stream);

				// Must create a temporary list first because writing the header
				// might cause other items to become empty.
				ArrayList emptyItems = new ArrayList();
				foreach (StorageItem emptyItem in m_items.Values)
					{
					if (emptyItem.State == StorageItemState.NeedUpdate && emptyItem.Location.TotalSize == 0)
						{
						emptyItems.Add(emptyItem);
						}
					}

				// Write the empty items here because we don't want to re-open the
				// item that we're opening for writing. UpdateEmptyItems will remove
				// the items from m_items, so we don't need to re-update them later.
				dataOffset = UpdateEmptyItems(emptyItems, stream, dataOffset);

				// Write the item header. Mark it as unassigned to prevent the
				// header from being updated later during Update.
				item.Location.Clear();
				// The offset is set after Clear, so the item starts with zero sizes. Its data and
				// footer sizes are filled in when its stream closes.
				item.Location.Offset = dataOffset;
				item.Location.HeaderSize = item.WriteHeader(stream);

				// Prepare a new stream to compress data or encrypt, etc.
				stream = OnPreparingWriteStream(stream);

				// Return a notify stream that closes the item and the underlying stream.
				NotifyStream notifier = new NotifyStream(stream, item);
				notifier.Transient = true;
				notifier.WritingToStream += NotifyStream_WritingToStream;
				notifier.ClosingStream += NotifyStream_ClosingWriteStream;
				// This extra reference belongs to the returned stream and is released in
				// NotifyStream_ClosingWriteStream. The finally block releases only the reference
				// taken at the top.
				Handler.AddReference();
				return notifier;
				}
			finally
				{
				Handler.ReleaseReference();
				}
		}

		public void Update()
		{
			CommitFile commitFile = null;
			Stream destStream = null;

			try
				{
				// If the storage can be updated in-place, open a write stream.
				if (m_canUpdateInPlace)
					{
					// Check whether changes to this storage (such as moved item's) will
					// require a write operation.
					bool update = m_slaveStorages.Count > 0;
					bool willWriteData = false;
					foreach (StorageItem item in m_items.Values)
						{
						if (item.State == StorageItemState.NeedUpdate)
							{
							update = true;

							if (item.Location.TotalSize > 0)
								{
								willWriteData = true;
								// One changed item that already holds bytes is enough to decide.
								// The loop stops there.
								break;
								}
							}
						}

					// Check whether changes must be flushed i.e. open the stream.
					if (!update)
						{
						CloseCachedStreams(true);
						return;
						}

					if (m_cachedWriteStream != null)
						{
						destStream = m_cachedWriteStream;
						m_cachedWriteStream = null;
						}
					else
						{
						// The file might not exist or might be empty. This
						// allows the file to be created without needing to unlock
						// shared read streams. Or might not exist.
						long fileSize = 0;
						if (m_storageFile.Exists)
							{
							fileSize = m_storageFile.Size;
							try
								{
								destStream = m_storageFile.OpenWrite(false);
								}
							catch
								{
								destStream = null;
								}
							}
						else
							destStream = m_storageFile.CreateWrite();

						if (destStream != null && !destStream.CanSeek)
							{
							// Cannot write in-place with non-seekable streams if an item exceeds the
							// size of another or this storage stores its items at the end of its data
							// (e.g. 7-Zip).
							if (fileSize == -1 || (fileSize > 0 && HasEndingHeader))
								{
								destStream.Close();
								destStream = null;
								}
							else
								{
								destStream = new PositionedStream(destStream, fileSize);
								}
							}
						}

					// If a non-seekable stream is used to modify the storage and destination
					// file, check whether we can begin at the end of the file. Write to a
					// temporary file in all other situations.
					if (destStream != null && !destStream.CanSeek)
						{
						// Changed items that already hold bytes need seeks back to their headers.
						// A forward-only stream cannot do that, so a commit file is used.
						if (willWriteData)
							{
							destStream.Close();
							destStream = null;
							}
						}
					}

				// If an alternative stream couldn't be opened, update into a new file
				// (extract/re-insert).
				if (destStream == null)
					{
					CloseCachedStreams(true);

					// The whole content is rebuilt into a commit file. Discarded items are not
					// copied.
					commitFile = new CommitFile(m_storageFile, Handler.TempFolder);
					destStream = commitFile.OpenWrite(true);

					if (!destStream.CanSeek)
						destStream = new PositionedStream(destStream);

					MoveItems(destStream, this);
					}

				// Update an existing file.
				else
					{
					// Use a positioned stream to avoid overwriting the existing file.
					// It can also be used with non-seekable streams if only in-place has
					// been determined to avoid additional reads.
					if (!destStream.CanSeek && !(destStream is PositionedStream))
						destStream = new PositionedStream(destStream);

					// Headers and footers are rewritten over their old bytes. Then empty items and
					// slave items are appended.
					UpdateItems(destStream);
					}

				Complete(destStream);
				}
			finally
				{
				if (destStream != null)
					{
					destStream.Close();
					}

				// These flags are reset even if the update failed, so the next cycle starts from
				// in-place mode.
				m_requiresUpdate = false;
				m_canUpdateInPlace = true;
				}
			}

		public void FinalRelease()
		{
			if (m_cachedReadStream != null)
				{
				m_cachedReadStream.Close();
				m_cachedReadStream = null;
				}

			foreach (Storage storage in m_slaveStorages)
				storage.FinalRelease();
			}

		public void CleanUpSlaveStorages()
		{
			while (m_slaveStorages.Count > 0)
				{
				// Slaves are cleaned up depth first, then their files are deleted, because their
				// items were already moved in.
				Storage storage = m_slaveStorages.Dequeue() as Storage;
				storage.CleanUpSlaveStorages();

				// Close the slave file stream if it's held after Dispose by the
				// application. If items are still being written internally, m_busyWriteStream
				// is going to be set so the stream will not be closed.
				storage.CloseCachedStreams(false);

				// The slave file was used to write items that couldn't be stored
				// in place in this storage. It's no longer needed at this time.
				storage.m_storageFile.Delete();
				}
			}

		public void BeginUpdate(FileSystemEvents events, object userData)
		{
			if (m_storageBatch != null)
				m_storageBatch.BeginUpdate(events, userData);
			}

		public void BeginUpdate()
		{
			if (m_storageBatch != null)
				m_storageBatch.BeginUpdate();
			}

		public void EndUpdate(FileSystemEvents events, object userData)
		{
			if (m_storageBatch != null)
				m_storageBatch.EndUpdate(events, userData);
			}

		public void EndUpdate()
		{
			if (m_storageBatch != null)
				m_storageBatch.EndUpdate();
			}

		abstract protected StorageItem CreateItem();

		protected virtual bool HasEndingHeader => false;

		protected virtual void AddItem(StorageItem item)
		{
			// Append the item at the end of this storage.
			Handler.AddReference();
			try
				{
				// Clear drops any old sizes, so the new item takes no space until it is written.
				item.Location.Clear();
				item.Location.Offset = NextOffset;
				item.Location.Storage = this;
				m_items.Add(item.Location, item);
				}
			finally
				{
				Handler.ReleaseReference();
				}
			}

		protected virtual void RemoveItem(StorageItem item)
		{
			Handler.AddReference();
			try
				{
				m_items.Remove(item.Location);
				if (item.Location.TotalSize > 0)
					{
					// Mark the item's location as discarded so that the file will be
					// updated and the item will be really removed.
					DiscardedStorageItem discardedItem = new DiscardedStorageItem(item);
					// The discarded entry keeps the old byte range in the list, so Update sees the
					// hole. It also disables in-place update.
					m_items.Add(discardedItem.Location, discardedItem);
					m_canUpdateInPlace = false;
					}

				// The old item will report an unassigned use, so the handler will
				// remove its reference to it.
				item.State = StorageItemState.Unassigned;
				item.Location.Storage = null;
				}
			finally
				{
				Handler.ReleaseReference();
				}
			}

		protected virtual StorageItem ReadItem(Stream source, ref bool endOfStorage)
		{
			// Create an uninitialized item.
			StorageItem item = CreateItem();

			// Get the item's offset.
			item.Location.Offset = source.Position;

			// Read the header and make the item initialize itself. We got
			// an uninitialized item here. Update will determine whether an item
			// should be removed.
			item.Location.HeaderSize = item.ReadHeader(source);

			// An empty header means end of storage.
			if (item.Location.HeaderSize == 0)
				{
				endOfStorage = true;
				return null;
				}

			return item;
		}

		protected virtual void CloseCachedStreams(bool complete)
		{
			using (Handler.AcquireLockToken())
				{
				if (m_cachedWriteStream != null)
					{
					if (complete)
						Complete(m_cachedWriteStream);

					m_cachedWriteStream.Close();
					m_cachedWriteStream = null;
					}
				}
			}

		protected virtual void Complete(Stream stream)
		{
			}

		protected virtual long UpdateEmptyItems(ArrayList emptyItems, Stream destStream, long offset)
		{
			foreach (StorageItem item in emptyItems)
				{
				// Automatic items that don't exceed a minimum size are initialized
				// during Update. Their memory storage must be persisted now, and
				// must be removed before updating them just in case the header size
				// changes.
				m_items.Remove(item.Location);

				// Write the item again if it needs an update.
				if (item.State == StorageItemState.NeedUpdate)
					{
					item.Location.Offset = offset;
					item.Location.HeaderSize = item.WriteHeader(destStream);
					item.Location.DataSize = item.WriteEmptyData(destStream);
					item.Location.FooterSize = item.WriteFooter(destStream);
					offset += item.Location.TotalSize;
					m_items.Add(item.Location, item);
					}

				// It's possible that items marked as deleted have become empty,
				// but they haven't been added again.
				else if (item.State != StorageItemState.Discarded)
					{
					throw new FileSystemInternalException("Unexpected item state.");
					}
				}
			return offset;
			}

		protected void UpdateItems(Stream destStream)
		{
			ArrayList emptyItems = new ArrayList();
			long endOffset = 0;
			foreach (StorageItem item in m_items.Values)
				{
				// Check if the item has changed.
				if (item.State == StorageItemState.NeedUpdate)
					{
					// Update the header if the item has some data, otherwise update
					// it completely later.
					if (item.Location.TotalSize == 0)
						{
						emptyItems.Add(item);
						}
					else
						{
						destStream.Seek(item.Location.Offset, SeekOrigin.Begin);
						// The header is written with its old size as the limit, so the data after
						// it stays in place.
						item.WriteHeader(destStream, item.Location.HeaderSize);
						if (item.Location.FooterSize > 0)
							{
							// This seek is relative to the end of the header, past the unchanged
							// data, to reach the footer.
							destStream.Seek(item.Location.DataSize, SeekOrigin.Current);
							item.WriteFooter(destStream, item.Location.FooterSize);
							}
						}
					}
				else if (item.State == StorageItemState.Discarded)
					{
					// Static items discarded after a relocation can remain as discarded
					// if they are empty.
					emptyItems.Add(item);
					}

				// Keep the end of the last item that holds data.
				if (item.Location.TotalSize > 0)
					endOffset = item.Location.Offset + item.Location.TotalSize;
				}

			if (endOffset > 0)
				{
				if (destStream.CanSeek)
					destStream.Seek(endOffset, SeekOrigin.Begin);
				else if (destStream.Position != endOffset)
					throw new FileSystemInternalException("A non-seekable stream was used to update an archive in-place.");
				}

			endOffset = UpdateEmptyItems(emptyItems, destStream, endOffset);

			MoveSlaveStorages(destStream, this);
			}

		protected void MoveItems(Stream destStream, Storage destStorage)
		{
			// Open the storage stream for reading. Don't try to use an existing cached
			// stream for writing because it can be truncated due to the way this function
			// updates those kind of files.
			Stream srcStream = m_storageFile.OpenRead(FileShare.Read);
			try
				{
				// Will need some seek operations.
				if (!srcStream.CanSeek)
					srcStream = new ForwardSeekableStream(srcStream);

				// Move all items to the new stream.
				SortedList oldItems = m_items.Clone() as SortedList;
				m_items.Clear();

				long destOffset = 0;
				long srcOffset = 0;
				long copySize = 0;
				foreach (StorageItem item in oldItems.Values)
					{
					// An unassigned or up-to-date item is unchanged. Unchanged neighbours are merged
					// into one copy. For example, items at 0 (size 10) and 10 (size 20) become a
					// single 30-byte copy from offset 0.
					if (item.State == default(StorageItemState) || item.State == StorageItemState.UpToDate)
						{
						// Start copying from the old item.
						if (copySize == 0)
							{
							srcOffset = item.Location.Offset;
							destOffset = destStream.Position;
							}

						// Update the location of the old item.
						item.Location.Offset = destOffset + copySize;
						item.Location.Storage = destStorage;
						destStorage.m_items.Add(item.Location, item);

						// Update the number of bytes to copy.
						copySize += item.Location.TotalSize;
						}
					else
						{
						// Copy all old unmodified items before this item.
						if (copySize > 0)
							{
							// A fresh read stream already starts at 0, so no seek is needed. This
							// also avoids a seek on a forward-only stream.
							if (srcOffset != 0)
								srcStream.Seek(srcOffset, SeekOrigin.Begin);
							StreamCopy.Copy(srcStream, destStream, copySize);
							copySize = 0;
							}

						if (item.State == StorageItemState.NeedUpdate)
							{
							// Copy header and data
							if (item.Location.DataSize > 0)
								srcStream.Seek(item.Location.Offset + item.Location.HeaderSize, SeekOrigin.Begin);

							item.Location.Offset = destStream.Position;
							item.Location.HeaderSize = item.WriteHeader(destStream);
							if (item.Location.DataSize > 0)
								{
								StreamCopy.Copy(srcStream, destStream, item.Location.DataSize);
								}
							else
								{
								// An item without stored data gets its empty data written here.
								item.Location.DataSize = item.WriteEmptyData(destStream);
								}
							item.Location.FooterSize = item.WriteFooter(destStream);
							item.Location.Storage = destStorage;
							destStorage.m_items.Add(item.Location, item);
							}
						}
					}

				// Copy remaining items.
				if (copySize > 0)
					{
					if (srcOffset != 0)
						srcStream.Seek(srcOffset, SeekOrigin.Begin);
					StreamCopy.Copy(srcStream, destStream, copySize);
					}
				}
			finally
				{
				srcStream.Close();
				}

			// Move slave storages now.
			MoveSlaveStorages(destStream, destStorage);
			}

		protected virtual Storage FindSlaveStorage()
		{
			// See whether an existing slave storage can be resized in-place at this time.
			foreach (Storage storage in m_slaveStorages)
				{
				if (storage.Available && storage.CanUpdateInPlace)
					return storage;
				}

			// Otherwise create a new slave storage.
			Storage newStorage = Handler.CreateNewStorage();
			m_slaveStorages.Enqueue(newStorage);
			return newStorage;
			}

		protected virtual void MoveSlaveStorages(Stream destStream, Storage destStorage)
		{
			// Close all slave storages and move their items to this storage.
			foreach (Storage storage in m_slaveStorages)
				{
				storage.CloseCachedStreams(false);
				storage.MoveItems(destStream, destStorage);
				}
			}

		protected virtual Stream OnPreparingWriteStream(Stream stream)
		{
			return stream; // No modifications required when writing item streams.
			}

		protected virtual void OnWritingToStream(NotifyStream stream, DataNotifyStreamArgs args)
		{
			}

		protected virtual void OnClosingWriteStream(Stream stream)
		{
			}

		private long NextOffset
			{
			get
				{
				// Offset is the last item's last valid offset.
				if (m_items.Count == 0)
					return 0;

				// The list is sorted by location, so the last entry marks the end. For example,
				// offset 100 and total 40 give 140.
				StorageItem lastItem = m_items.GetByIndex(m_items.Count - 1) as StorageItem;
				return lastItem.Location.Offset + lastItem.Location.TotalSize;
				}
			}

		private void NotifyStream_ClosingReadStream(object sender, NotifyStreamArgs args)
		{
			// Close data stream.
			Stream innerStream = args.UserData as Stream;
			try
				{
				using (Handler.AcquireLockToken())
					{
					// If there's space for a read stream, let another read stream reuse this
					// stream. Otherwise close the read stream.
					if (m_cachedReadStream == null)
						{
						// Only one read stream is cached. Any other read stream is closed.
						m_cachedReadStream = innerStream;
						innerStream = null;
						}
					else
						{
						innerStream.Close();
						}

					m_busyReadStreams--;
					}
				}
			finally
				{
				Handler.ReleaseReference();
				}
			}

		private void NotifyStream_WritingToStream(object sender, DataNotifyStreamArgs args)
		{
			}

		private void NotifyStream_ClosingWriteStream(object sender, NotifyStreamArgs args)
		{
			try
				{
				NotifyStream notifyStream = sender as NotifyStream;
				Stream stream = notifyStream.InnerStream;
				try
					{
					// Write footer adding it the item.
					StorageItem item = args.UserData as StorageItem;

					// The data size comes from how far the writer moved. For example, position
					// 150, offset 100 and header 20 give 30 bytes.
					item.Location.DataSize = stream.Position - item.Location.Offset - item.Location.HeaderSize;
					item.Location.FooterSize = item.WriteFooter(stream);
					item.Location.Storage = this;
					m_items.Add(item.Location, item);
					}
				finally
					{
					// Close the stream and keep the underlying stream for another writer.
					stream.Close();
					// The raw stream is cached for the next OpenWrite or Update, which clears the
					// busy flag and makes the storage available.
					m_cachedWriteStream = m_busyWriteStream;
					m_busyWriteStream = null;
					}
				}
			finally
				{
				Handler.ReleaseReference();
				}
			}

		private static StorageKeyComparer mg_keyComparer = new StorageKeyComparer();

		/// <summary>
		/// Keys are item locations, kept in file order by StorageKeyComparer.
		/// </summary>
		private SortedList m_items = new SortedList(mg_keyComparer);
		private StorageHandler m_handler;
		private AbstractFile m_storageFile;
		private IBatchUpdateable m_storageBatch;
		private bool m_canUpdateInPlace = true;
		private Queue m_slaveStorages = new Queue();

		private Stream m_cachedReadStream;
		private int m_busyReadStreams;
		private Stream m_cachedWriteStream;
		private Stream m_busyWriteStream;

		private bool m_requiresUpdate;
		}
	}
