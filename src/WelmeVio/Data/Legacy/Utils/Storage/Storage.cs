/*
 * Keeps items in one backing file, each laid out as header, data and footer, and indexes them by
 * location in a sorted list. ReadItems fills that list from an existing file. OpenRead gives out
 * windowed views over a read stream that is cached again when the view closes. OpenWrite appends
 * an item after the last one through one write stream at a time, or sends it to a slave storage
 * made by the handler when in-place writing is not possible. Update then either patches the file
 * in place or copies every live item, slave items included, into a commit file. Handler references
 * bracket each public operation, and handler lock tokens guard the cached stream fields.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using StorageItemState = WelmeVio.Data.Utils.Storage.StorageItemState;
using ForwardSeekableStream = WelmeVio.Data.Utils.Streams.ForwardSeekableStream;
using PositionedStream = WelmeVio.Data.Utils.Streams.PositionedStream;
using TransientStream = WelmeVio.Data.Utils.Streams.TransientStream;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	internal abstract class Storage: IBatchUpdateable
	{
		private StorageHandler m_handler;
		private AbstractFile m_storageFile;
		/// <summary>
		/// Target of the IBatchUpdateable members; when null, those calls do nothing.
		/// </summary>
		private IBatchUpdateable m_storageBatch = null;

		/// <summary>
		/// Read stream kept after a read view closes, so the next OpenRead can reuse it from its
		/// current position.
		/// </summary>
		private Stream m_cachedReadStream = null;
		/// <summary>
		/// Number of read views handed out and not yet closed; together with m_busyWriteStream it
		/// decides Available.
		/// </summary>
		private int m_busyReadStreams = 0;
		/// <summary>
		/// Write stream kept open after an item's write closes, so later appends or Update can
		/// carry on with it; CloseCachedStreams finishes and drops it.
		/// </summary>
		private Stream m_cachedWriteStream = null;
		/// <summary>
		/// Raw stream owned by the write that is open now; a second OpenWrite while it is set goes
		/// to a slave storage.
		/// </summary>
		private Stream m_busyWriteStream = null;
		private bool m_requiresUpdate = false;

		/// <summary>
		/// FirstItem and NextOffset treat the order of this list as file order.
		/// </summary>
		private SortedList m_items = new SortedList(mg_keyComparer);
		/// <summary>
		/// Cleared when removing an item frees existing bytes, or when a header changes size; while
		/// false, writes go to a slave and Update rebuilds through a commit file. Update sets it
		/// back to true.
		/// </summary>
		private bool m_canUpdateInPlace = true;
		/// <summary>
		/// Extra storages that take items this file could not take; their items are merged after
		/// this storage's own items on Update.
		/// </summary>
		private Queue m_slaveStorages = new Queue();

		public Storage(StorageHandler handler, AbstractFile storageFile)
		{
			if (handler == null) { throw new ArgumentNullException("handler"); }
			if (storageFile == null) { throw new ArgumentNullException("storageFile"); }

			m_handler = handler;
			m_storageFile = storageFile;

			// When the file type has no such property, GetProperty returns null and the chained
			// call throws, so the root folder is used. A property of the wrong type yields null
			// without that fallback.
			try
			{
				PropertyInfo batchUpdateableProperty = storageFile.GetType().GetProperty("BatchUpdateable",
					BindingFlags.NonPublic | BindingFlags.Instance);
				m_storageBatch = batchUpdateableProperty.GetGetMethod(true).Invoke(storageFile, null) as IBatchUpdateable;
			}
			catch
			{
				m_storageBatch = storageFile.RootFolder as IBatchUpdateable;
			}
		}

		public bool Available
		{
			get { return ((m_busyWriteStream == null) && (m_busyReadStreams == 0)); }
		}

		public bool CanUpdateInPlace
		{
			get { return m_canUpdateInPlace; }
		}

		/// <summary>
		/// Walks the items at offset 0 in order and returns the first one that has bytes, else the
		/// first empty one, else null. Example: entries at 0 (size 0), 0 (size 40) and 40 return
		/// the 40-byte item.
		/// </summary>
		public StorageItem FirstItem
		{
			get
			{
				StorageItem storageItem = null;

				foreach (StorageItem item in m_items.Values)
				{
					if (item.Location.Offset > 0) { break; }
					if (item.Location.TotalSize > 0) { return item; }
					if (storageItem == null) { storageItem = item; }
				}

				return storageItem;
			}
		}

		public StorageHandler Handler
		{
			get { return m_handler; }
		}

		/// <summary>
		/// Parses items one after another until ReadItem reports the end. The data is skipped and
		/// the footer read so that the stream reaches the next header. A duplicate location makes
		/// SortedList.Add throw.
		/// </summary>
		public virtual void ReadItems(Stream source)
		{
			if (source == null) { throw new ArgumentNullException("source"); }

			bool isEos = false;
			while (!isEos)
			{
				StorageItem item = ReadItem(source, ref isEos);
				if (item != null)
				{
					if (!isEos)
					{
						item.Location.DataSize = item.SkipData(source);
						item.Location.FooterSize = item.ReadFooter(source);
					}

					item.Location.Storage = this;
					m_items.Add(item.Location, item);
					Handler.AddItem(item);
				}
			}
		}

		/// <summary>
		/// Takes a handler reference that is released when the returned view closes, or right away
		/// on failure.
		/// </summary>
		public Stream OpenRead(StorageItem item)
		{
			if (!m_items.Contains(item.Location))
				throw new FileSystemInternalException("Item not found.");

			Handler.AddReference();
			// Any cached write stream is finished and closed before the file is opened for
			// reading.
			CloseCachedStreams(true);

			try
			{
				// Example: an item at offset 100 with a 20-byte header has its data start at 120.
				long startOffset = item.Location.Offset + item.Location.HeaderSize;
				long length = item.Location.DataSize;
				Stream innerStream = null;

				using (Handler.AcquireLockToken())
				{
					m_busyReadStreams++;

					if (m_cachedReadStream != null)
					{
						innerStream = m_cachedReadStream;
						m_cachedReadStream = null;

						// A forward-only stream cannot move back, so one already past the target
						// is dropped and a fresh stream is opened.
						if ((innerStream is ForwardSeekableStream) && (startOffset < innerStream.Position))
						{
							innerStream.Close();
							innerStream = null;
						}
					}
				}

				if (innerStream == null)
				{
					// Falls back to stricter sharing modes when the file system does not support
					// the looser ones.
					try
					{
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

				try
				{
					// Non-seekable streams are wrapped so that forward seeks still work.
					if (!innerStream.CanSeek && !(innerStream is ForwardSeekableStream))
					{ innerStream = new ForwardSeekableStream(innerStream); }

					if (innerStream.Position != startOffset)
					{
						// A forward-only stream can still reach a later offset; only a position
						// beyond the target fails.
						if (innerStream.CanSeek || (innerStream.Position < startOffset))
						{
							innerStream.Seek(startOffset, SeekOrigin.Begin);
						}
						else
						{
							throw new FileSystemInternalException(
								"A non-seekable stream was open on a file, with a position already behind the target offset.");
						}
					}

					// The raw stream is passed as user data so that the close handler can cache
					// it.
					NotifyStream readStream = new NotifyStream(new WindowStream(innerStream, startOffset, length), innerStream);
					readStream.Transient = true;
					readStream.ClosingStream += NotifyStream_ClosingReadStream;
					return readStream;
				}
				catch
				{
					innerStream.Close();
					throw;
				}
			}
			catch
			{
				// Undoes the busy count and the reference taken above, because no view reached the
				// caller.
				using (Handler.AcquireLockToken())
				{ m_busyReadStreams--; }

				Handler.ReleaseReference();
				throw;
			}
		}

		/// <summary>
		/// A NeedUpdate item that belongs to no storage is appended at NextOffset. A discarded item
		/// keeps in-place updating possible only if it took no bytes.
		/// </summary>
		public void RequiresUpdate(StorageItem item)
		{
			Handler.AddReference();

			try
			{
				m_requiresUpdate = true;

				switch (item.State)
				{
					case StorageItemState.NeedUpdate:
						if (item.Location.Storage == null) { AddItem(item); }
						// Example: a header stored as 32 bytes that now needs 36 cannot be patched
						// where it lies.
						m_canUpdateInPlace &=
							((item.Location.HeaderSize == 0) || (item.Location.HeaderSize == item.CurrentHeaderSize));
						break;
					case StorageItemState.Discarded:
						m_canUpdateInPlace &= (item.Location.TotalSize == 0);
						RemoveItem(item);
						break;
				}

				Handler.RequiresUpdate();
			}
			finally
			{ Handler.ReleaseReference(); }
		}

		/// <summary>
		/// Writes the item at the end of this file, or hands it to a slave storage and returns that
		/// storage's stream.
		/// </summary>
		public virtual Stream OpenWrite(StorageItem item)
		{
			if (item.Location.Storage != this)
				throw new FileSystemInternalException("Opening invalid storage for writing.");

			Handler.AddReference();

			try
			{
				Stream innerStream = null;
				// Removing an item that already took bytes leaves a discarded placeholder and
				// clears m_canUpdateInPlace, so rewriting such an item takes the slave branch.
				RemoveItem(item);

				if (m_canUpdateInPlace)
				{
					if (m_busyWriteStream == null)
					{
						try
						{
							if (m_cachedWriteStream != null)
							{
								innerStream = m_cachedWriteStream;
								m_cachedWriteStream = null;
							}
							else if (m_storageFile.Exists && (m_storageFile.Size != 0))
							{
								innerStream = m_storageFile.OpenWrite(false, FileShare.Read);
								// With an ending header, a stream that cannot seek is not used;
								// the item then goes to a slave storage.
								if (HasEndingHeader && !innerStream.CanSeek)
								{
									innerStream.Close();
									innerStream = null;
								}
							}
							else
							{
								// A new file is set up inside a batch update. If no stream could
								// be opened, the file is deleted again.
								using (new AutoBatchUpdate(m_storageBatch))
								{
									if (!m_storageFile.Exists) { m_storageFile.Create(); }
									FileShare share = ((m_storageFile.HostFile != null) ? FileShare.None : FileShare.Read);

									try
									{
										innerStream = m_storageFile.OpenWrite(true, share);
									}
									catch
									{
										// Exclusive access is tried only after the shared open has
										// failed.
										if (share == FileShare.None) { throw; }
										innerStream = m_storageFile.OpenWrite(true, FileShare.None);
									}
									finally
									{
										if (innerStream == null)
										{
											try { m_storageFile.Delete(); }
											catch {}
										}
									}
								}
							}
						}
						catch
						{ innerStream = null; }
					}

					if (innerStream == null)
					{
						Storage slaveStorage = FindSlaveStorage();
						item.Location.Clear();
						item.State = StorageItemState.NeedUpdate;
						slaveStorage.RequiresUpdate(item);
						return slaveStorage.OpenWrite(item);
					}

					long offset = NextOffset;

					if (innerStream.CanSeek)
					{
						innerStream.Seek(offset, SeekOrigin.Begin);
					}
					else if (innerStream is PositionedStream)
					{
						if (offset != innerStream.Position)
							throw new FileSystemInternalException(
								"Invalid position while writing item to a non-seekable stream.");
					}
					else
					{
						// Wrapped so that positions count from the append offset.
						innerStream = new PositionedStream(innerStream, offset);
					}

					m_busyWriteStream = innerStream;
					innerStream = new TransientStream(innerStream);

					// Pending zero-size items are written ahead of the new item; UpdateEmptyItems
					// returns the offset after them.
					ArrayList emptyItems = new ArrayList();

					foreach (StorageItem discItem in m_items.Values)
					{
						if ((discItem.State == StorageItemState.NeedUpdate) &&
							(discItem.Location.TotalSize == 0)) { emptyItems.Add(discItem); }
					}

					offset = UpdateEmptyItems(emptyItems, innerStream, offset);
					item.Location.Clear();
					item.Location.Offset = offset;
					// Data and footer sizes are filled in by NotifyStream_ClosingWriteStream.
					item.Location.HeaderSize = item.WriteHeader(innerStream);
				}
				else
				{
					Storage slaveStorage = FindSlaveStorage();
					item.Location.Clear();
					item.State = StorageItemState.NeedUpdate;
					slaveStorage.RequiresUpdate(item);
					return slaveStorage.OpenWrite(item);
				}

				innerStream = OnPreparingWriteStream(innerStream);
				NotifyStream writeStream = new NotifyStream(innerStream, item);
				writeStream.Transient = true;
				writeStream.WritingToStream += NotifyStream_WritingToStream;
				writeStream.ClosingStream += NotifyStream_ClosingWriteStream;
				// Released by the close handler of the write stream; the finally releases only the
				// reference taken at the start.
				Handler.AddReference();
				return writeStream;
			}
			finally
			{ Handler.ReleaseReference(); }
		}

		public void Update()
		{
			CommitFile commitFile = null;
			Stream destStream = null;

			try
			{
				if (m_canUpdateInPlace)
				{
					// Slave storages by themselves force an update, because their items must be
					// merged.
					bool updateItems = (m_slaveStorages.Count != 0);
					bool rewriteFile = false;

					foreach (StorageItem item in m_items.Values)
					{
						if (item.State == StorageItemState.NeedUpdate)
						{
							updateItems = true;
							// An item that already has bytes needs its header patched where it
							// lies, which needs seeking.
							if (item.Location.TotalSize > 0)
							{
								rewriteFile = true;
								break;
							}
						}
					}

					// Nothing changed, so only the cached write stream is finished.
					if (!updateItems)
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
						long fileSize = 0;

						if (m_storageFile.Exists)
						{
							fileSize = m_storageFile.Size;

							try
							{ destStream = m_storageFile.OpenWrite(false); }
							catch
							{ destStream = null; }
						}
						else
						{
							destStream = m_storageFile.CreateWrite();
						}

						if ((destStream != null) && !destStream.CanSeek)
						{
							// A size of -1, or existing content with an ending header, cannot be
							// appended through a non-seekable stream. Otherwise appending starts
							// at the file size; for example, a 500-byte file gets a stream
							// positioned at 500.
							if ((fileSize == -1) || ((fileSize > 0) && HasEndingHeader))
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

					if ((destStream != null) && !destStream.CanSeek)
					{
						if (rewriteFile) { destStream.Close(); destStream = null; }
					}
				}

				// Rebuild: every kept item of this storage and of its slaves is copied into a
				// commit file.
				if (destStream == null)
				{
					CloseCachedStreams(true);

					commitFile = new CommitFile(m_storageFile, Handler.TempFolder);
					destStream = commitFile.OpenWrite(true);

					if (!destStream.CanSeek) { destStream = new PositionedStream(destStream); }
					MoveItems(destStream, this);
				}
				else
				{
					if (!destStream.CanSeek && !(destStream is PositionedStream))
					{ destStream = new PositionedStream(destStream); }

					UpdateItems(destStream);
				}

				Complete(destStream);
			}
			finally
			{
				// State is reset whether the update succeeded or not.
				if (destStream != null) { destStream.Close(); }
				m_requiresUpdate = false;
				m_canUpdateInPlace = true;
			}
		}

		/// <summary>
		/// Closes cached read streams here and in each slave; cached write streams are left as they
		/// are.
		/// </summary>
		public void FinalRelease()
		{
			if (m_cachedReadStream != null)
			{
				m_cachedReadStream.Close();
				m_cachedReadStream = null;
			}

			foreach (Storage slaveStorage in m_slaveStorages)
			{ slaveStorage.FinalRelease(); }
		}

		/// <summary>
		/// Empties the slave queue depth first. Each slave's cached write stream is closed without
		/// Complete, then its file is deleted.
		/// </summary>
		public void CleanUpSlaveStorages()
		{
			while (m_slaveStorages.Count > 0)
			{
				Storage slaveStorage = m_slaveStorages.Dequeue() as Storage;
				slaveStorage.CleanUpSlaveStorages();
				slaveStorage.CloseCachedStreams(false);
				slaveStorage.m_storageFile.Delete();
			}
		}

		//
		// IBatchUpdateable
		//

		public void BeginUpdate(FileSystemEvents events, object userData)
		{
			if (m_storageBatch != null) { m_storageBatch.BeginUpdate(events, userData); }
		}

		public void BeginUpdate()
		{
			if (m_storageBatch != null) { m_storageBatch.BeginUpdate(); }
		}

		public void EndUpdate(FileSystemEvents events, object userData)
		{
			if (m_storageBatch != null) { m_storageBatch.EndUpdate(events, userData); }
		}

		public void EndUpdate()
		{
			if (m_storageBatch != null) { m_storageBatch.EndUpdate(); }
		}

		//
		// Protected members
		//

		protected virtual bool HasEndingHeader
		{
			get { return false; }
		}

		/// <summary>
		/// Places the item after the last one with cleared sizes; it takes no bytes until it is
		/// written.
		/// </summary>
		protected virtual void AddItem(StorageItem item)
		{
			Handler.AddReference();

			try
			{
				item.Location.Clear();
				item.Location.Offset = NextOffset;
				item.Location.Storage = this;
				m_items.Add(item.Location, item);
			}
			finally
			{ Handler.ReleaseReference(); }
		}

		/// <summary>
		/// If the item took bytes, a discarded placeholder keeps its range in the list and in-place
		/// updating is turned off. The item itself becomes Unassigned and detached.
		/// </summary>
		protected virtual void RemoveItem(StorageItem item)
		{
			Handler.AddReference();

			try
			{
				m_items.Remove(item.Location);

				if (item.Location.TotalSize > 0)
				{
					DiscardedStorageItem discItem = new DiscardedStorageItem(item);
					m_items.Add(discItem.Location, discItem);
					m_canUpdateInPlace = false;
				}

				item.State = StorageItemState.Unassigned;
				item.Location.Storage = null;
			}
			finally
			{ Handler.ReleaseReference(); }
		}

		protected virtual StorageItem ReadItem(Stream source, ref bool endOfStorage)
		{
			StorageItem item = CreateItem();
			item.Location.Offset = source.Position;
			item.Location.HeaderSize = item.ReadHeader(source);

			// A zero header size marks the end of the stored items.
			if (item.Location.HeaderSize == 0)
			{
				endOfStorage = true;
				return null;
			}

			return item;
		}

		protected abstract StorageItem CreateItem();

		/// <summary>
		/// Pass false to skip Complete, as done before a slave's contents are moved or its file is
		/// deleted.
		/// </summary>
		protected virtual void CloseCachedStreams(bool complete)
		{
			using (Handler.AcquireLockToken())
			{
				if (m_cachedWriteStream != null)
				{
					if (complete) { Complete(m_cachedWriteStream); }
					m_cachedWriteStream.Close();
					m_cachedWriteStream = null;
				}
			}
		}

		protected virtual void Complete(Stream stream)
		{
		}

		/// <summary>
		/// Writes each NeedUpdate item in turn from offset and reinserts it under its new location;
		/// discarded entries are just dropped. Example: from 300, a 20-byte header, no data and a
		/// 4-byte footer leave 324.
		/// </summary>
		protected virtual long UpdateEmptyItems(ArrayList emptyItems, Stream destStream, long offset)
		{
			foreach (StorageItem item in emptyItems)
			{
				m_items.Remove(item.Location);

				if (item.State == StorageItemState.NeedUpdate)
				{
					item.Location.Offset = offset;
					item.Location.HeaderSize = item.WriteHeader(destStream);
					item.Location.DataSize = item.WriteEmptyData(destStream);
					item.Location.FooterSize = item.WriteFooter(destStream);
					offset += item.Location.TotalSize;
					m_items.Add(item.Location, item);
				}
				else if (item.State != StorageItemState.Discarded)
				{ throw new FileSystemInternalException("Unexpected item state."); }
			}

			return offset;
		}

		/// <summary>
		/// Rewrites the headers and footers of changed items at their stored places with their
		/// stored sizes. It then appends empty items after the last item that has bytes, and then
		/// the slave items.
		/// </summary>
		protected void UpdateItems(Stream destStream)
		{
			ArrayList emptyItems = new ArrayList();
			long offset = 0;

			foreach (StorageItem item in m_items.Values)
			{
				if (item.State == StorageItemState.NeedUpdate)
				{
					if (item.Location.TotalSize == 0) { emptyItems.Add(item); }
					else
					{
						destStream.Seek(item.Location.Offset, SeekOrigin.Begin);
						item.WriteHeader(destStream, item.Location.HeaderSize);

						if (item.Location.FooterSize > 0)
						{
							// Skips from the end of the header over the data to the footer.
							destStream.Seek(item.Location.DataSize, SeekOrigin.Current);
							item.WriteFooter(destStream, item.Location.FooterSize);
						}
					}
				}
				else if (item.State == StorageItemState.Discarded) { emptyItems.Add(item); }

				// Example: an item at 200 with 50 bytes moves the append point to 250.
				if (item.Location.TotalSize > 0) { offset = (item.Location.Offset + item.Location.TotalSize); }
			}

			if (offset > 0)
			{
				if (destStream.CanSeek) destStream.Seek(offset, SeekOrigin.Begin);
				else if (destStream.Position != offset) throw new FileSystemInternalException(
						 "A non-seekable stream was used to update an archive in-place.");
			}

			offset = UpdateEmptyItems(emptyItems, destStream, offset);

			MoveSlaveStorages(destStream, this);
		}

		/// <summary>
		/// Copies items into destStream in list order, with new offsets. Neighbouring unchanged
		/// items are copied as one block, changed items get a new header around their old data, and
		/// discarded ones are left out.
		/// </summary>
		protected void MoveItems(Stream destStream, Storage destStorage)
		{
			Stream innerStream = m_storageFile.OpenRead(FileShare.Read);

			try
			{
				if (!innerStream.CanSeek) { innerStream = new ForwardSeekableStream(innerStream); }

				SortedList items = m_items.Clone() as SortedList;
				m_items.Clear();

				long srcOffset = 0;
				long destOffset = 0;
				long copySize = 0;

				foreach (StorageItem item in items.Values)
				{
					switch (item.State)
					{
						case StorageItemState.Unassigned:
						case StorageItemState.UpToDate:
							// Example: unchanged items at 0 (30 bytes) and 30 (20 bytes) become a
							// single 50-byte copy, and the second one gets destOffset+30.
							if (copySize == 0)
							{
								srcOffset = item.Location.Offset;
								destOffset = destStream.Position;
							}

							item.Location.Offset = (destOffset + copySize);
							item.Location.Storage = destStorage;
							destStorage.m_items.Add(item.Location, item);

							copySize += item.Location.TotalSize;
							break;
						default:
							if (copySize != 0)
							{
								// No seek is done for offset 0, relying on the newly opened stream
								// being at its start.
								if (srcOffset != 0) { innerStream.Seek(srcOffset, SeekOrigin.Begin); }
								StreamCopy.Copy(innerStream, destStream, copySize);
								copySize = 0;
							}

							if (item.State == StorageItemState.NeedUpdate)
							{
								// Items that have data copy it from after their old header; the
								// others get empty data written.
								if (item.Location.DataSize > 0)
								{ innerStream.Seek(item.Location.Offset + item.Location.HeaderSize, SeekOrigin.Begin); }

								item.Location.Offset = destStream.Position;
								item.Location.HeaderSize = item.WriteHeader(destStream);

								if (item.Location.DataSize > 0)
								{ StreamCopy.Copy(innerStream, destStream, item.Location.DataSize); }
								else
								{ item.Location.DataSize = item.WriteEmptyData(destStream); }

								item.Location.FooterSize = item.WriteFooter(destStream);
								item.Location.Storage = destStorage;
								destStorage.m_items.Add(item.Location, item);
							}
							break;
					}
				}

				if (copySize != 0)
				{
					if (srcOffset != 0) { innerStream.Seek(srcOffset, SeekOrigin.Begin); }
					StreamCopy.Copy(innerStream, destStream, copySize);
				}
			}
			finally { innerStream.Close(); }

			MoveSlaveStorages(destStream, destStorage);
		}

		/// <summary>
		/// Reuses the first idle slave that can still append; otherwise it creates one through the
		/// handler and queues it.
		/// </summary>
		protected virtual Storage FindSlaveStorage()
		{
			foreach (Storage slaveStorage in m_slaveStorages)
			{
				if (slaveStorage.Available && slaveStorage.CanUpdateInPlace)
				{ return slaveStorage; }
			}

			Storage newStorage = Handler.CreateNewStorage();
			m_slaveStorages.Enqueue(newStorage);

			return newStorage;
		}

		protected virtual void MoveSlaveStorages(Stream destStream, Storage destStorage)
		{
			foreach (Storage slaveStorage in m_slaveStorages)
			{
				slaveStorage.CloseCachedStreams(false);
				slaveStorage.MoveItems(destStream, destStorage);
			}
		}

		protected virtual Stream OnPreparingWriteStream(Stream stream) { return stream; }

		protected virtual void OnWritingToStream(NotifyStream stream, DataNotifyStreamArgs args) {}
		protected virtual void OnClosingWriteStream(Stream stream) {}

		//
		// Private members
		//

		private static StorageKeyComparer mg_keyComparer = new StorageKeyComparer();

		/// <summary>
		/// End of the last item in list order, or 0 when the list is empty.
		/// </summary>
		private long NextOffset
		{
			get
			{
				if (m_items.Count == 0) { return 0; }
				StorageItem lastItem = m_items.GetByIndex(m_items.Count - 1) as StorageItem;
				return (lastItem.Location.Offset + lastItem.Location.TotalSize);
			}
		}

		/// <summary>
		/// Keeps the raw stream if the cache slot is empty and closes it otherwise, then releases
		/// the reference taken by OpenRead.
		/// </summary>
		private void NotifyStream_ClosingReadStream(object sender, NotifyStreamArgs args)
		{
			Stream innerStream = args.UserData as Stream;

			try
			{
				using (Handler.AcquireLockToken())
				{
					if (m_cachedReadStream == null)
					{
						m_cachedReadStream = innerStream;
						innerStream = null;
					}
					else
					{ innerStream.Close(); }

					m_busyReadStreams--;
				}
			}
			finally
			{ Handler.ReleaseReference(); }
		}

		private void NotifyStream_WritingToStream(object sender, DataNotifyStreamArgs args)
		{
		}

		private void NotifyStream_ClosingWriteStream(object sender, NotifyStreamArgs args)
		{
			try
			{
				NotifyStream writeStream = sender as NotifyStream;
				Stream innerStream = writeStream.InnerStream;

				try
				{
					StorageItem item = args.UserData as StorageItem;
					// Example: offset 100, header 20 and final position 370 give 250 bytes of
					// data.
					item.Location.DataSize = (innerStream.Position - (item.Location.Offset + item.Location.HeaderSize));
					item.Location.FooterSize = item.WriteFooter(innerStream);
					item.Location.Storage = this;
					m_items.Add(item.Location, item);
				}
				finally
				{
					innerStream.Close();
					// The raw stream moves from busy to cached, so the next OpenWrite can append
					// where this write ended.
					m_cachedWriteStream = m_busyWriteStream;
					m_busyWriteStream = null;
				}
			}
			finally
			{ Handler.ReleaseReference(); }
		}
	}
}
