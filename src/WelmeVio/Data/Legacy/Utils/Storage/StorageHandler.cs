using System;
using System.IO;
using System.Collections;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using WelmeVio.Data.Utils.Storage;
using WelmeVio.Data.Utils.Streams;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	/// <stereotype>Utility</stereotype>
	/// <module name="Storage"></module>
	/// <entity name="Archive"></entity>
	abstract class StorageHandler
	{
		// -- CONSTANTS  ---------------------------------------------------------

		/// <summary>
		/// Default Temp Folder.
		/// </summary>
		static AbstractFolder mg_defaultTempFolder = new DiskFolder(Path.GetTempPath());

		// -- FIELDS  ------------------------------------------------------------

		/// <summary>
		/// Main file (where this storage is based on).
		/// </summary>
		private AbstractFile m_mainFile;

		/// <summary>
		/// Main storage instance.
		/// </summary>
		private Storage m_mainStorage;


		/// <summary>
		/// Handlers keyed by full name, compared case-insensitively, so names differing only in
		/// case map to the same handler.
		/// </summary>
		private Hashtable m_itemHandlers = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

        private Object m_lock = new Object();

		/// <summary>
		/// Time when file was last refreshed/loaded.
		/// </summary>
        private DateTime m_refreshedLastWriteDateTime = DateTime.MaxValue;

		/// <summary>
		/// Count of open users of the storage; it reaching zero triggers the final release and a
		/// rebuild if modified.
		/// </summary>
		private long m_references;

		/// <summary>
		/// Size when file was last refreshed/loaded.
		/// </summary>
		private long m_refreshedSize = -1;
		
		/// <summary>
		/// Folder where temporary files are created.
		/// </summary>
		private AbstractFolder m_tempFolder = mg_defaultTempFolder;

		/// <summary>
		/// The archive has been modified.
		/// </summary>
		private bool m_modified;

		/// <summary>
		/// The archive is being rebuilded.
		/// </summary>
		private bool m_rebuilding;


		// -- ABSTRACT METHODS  --------------------------------------------------

		protected abstract Storage CreateStorage(AbstractFile file);
		protected abstract StorageItemHandler CreateItemHandler(StorageItem item);
		protected abstract StorageItemHandler CreateItemHandler(String fullName, bool exists);
		protected abstract StorageItemHandler CreateRootItemHandler();


		// -- CONSTRUCTORS  ------------------------------------------------------

		/// <summary>
		/// Creates a new storage handler based on a main file.
		/// </summary>
		/// <param name="mainFile">main file of this storage handler</param>
		/// <exception cref="ArgumentNullException">if <i>mainFile</i> is null</exception>
		protected StorageHandler(AbstractFile mainFile)
		{
			if (mainFile == null)
			{
				throw new ArgumentNullException("mainFile");
			}
			m_mainFile = mainFile;
		}


		// -- PROPERTIES  --------------------------------------------------------

		/// <summary>
		/// Gets or sets the application default temporary folder.
		/// </summary>
		/// <value>
		/// If value is null, uses the system standard temp foler.
		/// </value>
		/// <returns>the current default temporary folder</returns>
		public static AbstractFolder DefaultTempFolder
		{
			get
			{
				return mg_defaultTempFolder;
			}
			set
			{
				if (value == null)
				{
					mg_defaultTempFolder = new DiskFolder(Path.GetTempPath());
				}
				else
				{
					mg_defaultTempFolder = value;
				}
			}
		}

		/// <summary>
		/// Gets the main file (where this storage is based on).
		/// </summary>
		/// <value>
		/// this property is never null
		/// </value>
		/// <returns>the main file</returns>
		public AbstractFile MainFile
		{
			get
			{
				return m_mainFile;
			}
		}

		/// <summary>
		/// Gets the main storage instance.
		/// </summary>
		/// <returns>the main storage instance</returns>
		public Storage MainStorage
		{
			get
			{
				return m_mainStorage;
			}
		}

		/// <summary>
		/// Gets or sets the folder used to save temporary files.
		/// </summary>
		/// <value>
		/// set this property to null to use the default temp folder (<see cref="DefaultTempFolder">DefaultTempFolder</see>).
		/// </value>
		/// <returns>the current temporary folder</returns>
		public AbstractFolder TempFolder
		{
			get
			{
				return m_tempFolder;
			}
			set
			{
				if (value == null)
				{
					m_tempFolder = mg_defaultTempFolder;
				}
				else
				{
					m_tempFolder = value;
				}
			}
		}

		// -- METHODS  -----------------------------------------------------------

		/// <summary>
		/// Adds an item to the storage.
		/// </summary>
		/// <param name="item">the item to add</param>
		public virtual void AddItem(StorageItem item)
		{
			StorageItemHandler itemHandler = CreateItemHandler(item);
			String fullName = itemHandler.FullName;

			if (m_itemHandlers.Contains(fullName))
			{
				if (! itemHandler.Persistent)
				{
					return;
				}

				StorageItemHandler containedHandler = m_itemHandlers[fullName]
						as StorageItemHandler;

				// Allow transient handlers to be replaced without warning.
				if (containedHandler.Persistent)
				{
					// Only a clash between two persistent handlers asks for a decision; a
					// transient one already present is replaced silently.
					switch (OnDuplicateItem(containedHandler, itemHandler))
					{
						case DuplicateItemAction.Replace:
							break;
						case DuplicateItemAction.Skip:
							return;
						case DuplicateItemAction.Rename:
							// Rename has already changed the new handler's full name, so the
							// recursive call retries under the new name and may clash again.
							AddItem(item);
							return;
						default:
							throw new FileSystemInternalException(
									"Unknown DuplicateItemAction value.");
					}
				}

				m_itemHandlers.Remove(fullName);
				// The replacement inherits the old handler's children so items already listed
				// under a replaced folder stay reachable.
				itemHandler.ReplaceChildren(containedHandler);
			}

			m_itemHandlers.Add(fullName, itemHandler);
			// Creates missing parent handlers on demand, recursing up to the root, which
			// ResetContents always registers.
			StorageItemHandler parentHandler = GetItem(
					itemHandler.ParentFullName, true);
			parentHandler.AddChild(itemHandler);
		}


		/// <summary>
		/// Retrieves a handler for an item in the archive.
		/// </summary>
		/// <param name="fullName">name of item's full path</param>
		/// <param name="exists">false to ignore the item's persistent data
		/// (for new items)</param>
		/// <returns>an item handler</returns>
		/// <exception cref="ArgumentNullException">if <i>fullName</i> is null</exception>
		/// <exception cref="ArgumentException">if <i>fullName</i> is empty</exception>
		public virtual StorageItemHandler GetItem(String fullName, bool exists)
		{
			if (fullName == null)
			{
				throw new ArgumentNullException("fullName");
			}
			if (fullName == "")
			{
				throw new ArgumentException("The fullName cannot be empty.",
						"fullName");
			}

			// Holding a reference stops Refresh from swapping the storage while handlers are
			// looked up or created.
			AddReference();
			try
			{
				if (m_itemHandlers.Contains(fullName))
				{
					return m_itemHandlers[fullName] as StorageItemHandler;
				}

				StorageItemHandler itemHandler = CreateItemHandler(
						fullName, exists);
				// Registered before the parent lookup so the recursive call sees this entry and
				// does not create it twice.
				m_itemHandlers.Add(fullName, itemHandler);
				StorageItemHandler parentHandler = GetItem(itemHandler.ParentFullName,
						exists);
				parentHandler.AddChild(itemHandler);
				return itemHandler;
			}
			finally
			{
				ReleaseReference();
			}
		}

		public StorageItemHandler GetFirstItem()
		{
			StorageItem firstItem = m_mainStorage.FirstItem;
			if (firstItem == null)
			{
				return null;
			}

			return GetItem(firstItem.FullName, false);
		}


		/// <summary>
		/// Renames an item.
		/// </summary>
		/// <param name="itemHandler">item to rename</param>
		/// <param name="currentFullName">current path and name of the item</param>
		/// <param name="newFullName">new path and name of the item</param>
		public virtual void RenameItem(StorageItemHandler itemHandler,
				String currentFullName, String newFullName)
		{
			if (m_itemHandlers.Contains(newFullName))
			{
				StorageItemHandler existingItem = m_itemHandlers[newFullName]
						as StorageItemHandler;

				// A name held only by a non-existing placeholder may be taken over; a real item
				// with that name blocks the rename.
				if (existingItem.Exists)
				{
					throw new ItemAlreadyExistsException(
							"The new filename already exists.", null);
				}

				m_itemHandlers.Remove(newFullName);
			}

			m_itemHandlers.Remove(currentFullName);
			m_itemHandlers.Add(newFullName, itemHandler);
		}


		// -- STORAGE METHODS  ---------------------------------------------------

		/// <summary>
		/// Adds a reference to the handler, as storage within the handler can and
		/// will be open. References are used to maintain how many streams have been
		/// opened within the storage hanlder.
		/// </summary>
		/// <exception cref="FileSystemException">if an error occurs</exception>
		public virtual void AddReference()
		{
			lock (m_lock)
			{
				CheckRebuilding();

				++m_references;
			}
		}

		public virtual void RequiresUpdate()
		{
			lock (m_lock)
			{
				m_modified = true;
			}
		}

		/// <summary>
		/// Releases a reference to this handler.
		/// </summary>
		/// <exception cref="FileSystemException">if an error occurs</exception>
		public virtual void ReleaseReference()
		{
			lock (m_lock)
			{
				// The final release happens only when the count drops to exactly zero; the rebuild
				// flag is set under the lock so AddReference fails from here on.
				if (--m_references == 0)
				{
					m_mainStorage.FinalRelease();

					if (m_modified)
					{
						m_rebuilding = true;
					}
				}
			}

			// Read outside the lock so Rebuild runs without holding it; other callers are kept out
			// by CheckRebuilding instead.
			if (m_rebuilding)
			{
				bool fail = false;
				try
				{
					Rebuild();
				}
				catch
				{
					fail = true;
					throw;
				}
				finally
				{
					lock (m_lock)
					{
						m_rebuilding = false;
						m_modified = false;
					}

					if (fail)
					{
						// After a failed rebuild the in-memory state no longer matches the file,
						// so contents are reloaded from disk regardless of timestamps.
						Refresh(null, true);
					}
				}
			}
		}

		public virtual Storage CreateNewStorage()
		{
			AbstractFile tempFile = TempFolder.CreateTempFile();
			return CreateStorage(tempFile);
		}

		public void Refresh(FileSystemEventsSession session)
		{
			Refresh(session, false);
		}

		public virtual void Refresh(FileSystemEventsSession session, bool forceRefresh)
		{
			// Can only refresh if there is no reference.
			lock (m_lock)
			{
				// Reloading replaces all handlers, so it is skipped while any stream or operation
				// still holds a reference.
				if (m_references > 0)
				{
					return;
				}
			}

			// Do not update contents if the real file has not been modified.
			bool contentsModified = (m_refreshedSize != 0) || forceRefresh;

			try
			{
				if (m_mainFile.Exists)
				{
					m_mainFile.Refresh();

					if (! forceRefresh)
					{
						if (m_mainFile.HasLastWriteDateTime)
						{
                            // Compares ticks and size against the values saved by the last load;
                            // either differing counts as a change.
                            contentsModified = m_refreshedLastWriteDateTime.Ticks != m_mainFile.LastWriteDateTime.Ticks ||
                                m_refreshedSize != m_mainFile.Size;
						}
						else
						{
							contentsModified = m_refreshedSize != m_mainFile.Size;
						}
					}
				}
			}
			catch
			{
				// Just use the last update.
			}

			try
			{
				if (contentsModified)
				{
					ResetContents();

                    m_mainStorage = CreateStorage(m_mainFile);

					// Create read stream.
					Stream file = null;
					if (m_mainFile.Exists && m_mainFile.Size != 0)
					{
						try
						{
							// Falls back to an exclusive open only when shared reading is not
							// supported; any failure there leaves the file unread.
							file = m_mainFile.OpenRead(FileShare.Read);
						}
						catch (FileSystemNotSupportedException)
						{
							try
							{
								file = m_mainFile.OpenRead(FileShare.None);
							}
							catch
							{
								// Ignore and use last updated version.
							}
						}
					}

					if (file == null)
					{
						// An empty, missing or unreadable file is recorded as size 0, so the next
						// Refresh compares against that.
						m_refreshedSize = 0;

						if (m_mainFile.HasLastWriteDateTime)
						{
							m_refreshedLastWriteDateTime = m_mainFile.LastWriteDateTime;
						}
					}
					else
					{
						if (! file.CanSeek)
						{
							// Item reading needs seeking, so non-seekable sources are wrapped.
							file = new ForwardSeekableStream(file);
						}
						try
						{
							m_mainStorage.ReadItems(file);

							m_refreshedSize = m_mainFile.Size;

							if (m_mainFile.HasLastWriteDateTime)
							{
								m_refreshedLastWriteDateTime = m_mainFile.LastWriteDateTime;
							}
						}
						finally
						{
							file.Close();
						}
					}
				}
			}
			catch (IOException exception)
			{
				throw new FileSystemIOException(m_mainFile, exception);
			}
		}

		public System.IDisposable AcquireLockToken()
		{
			return new LockToken(m_lock);
		}

		public void BeginUpdate(FileSystemEventsSession session)
		{
			bool lastReference;
			lock (m_lock)
			{
				// Refresh runs only when nobody holds a reference, then the update takes its own
				// reference until EndUpdate.
				lastReference = (m_references == 0);
			}

			if (lastReference)
			{
				Refresh(session);
			}

			AddReference();
		}

		public void EndUpdate(FileSystemEventsSession session)
		{
			ReleaseReference();
		}


		protected virtual void ResetContents()
		{
			m_mainStorage = null;

			m_itemHandlers.Clear();
			StorageItemHandler itemHandler = CreateRootItemHandler();
			m_itemHandlers.Add(itemHandler.FullName, itemHandler);
		}

		// -- PROTECTED METHODS  -------------------------------------------------

		protected virtual void Rebuild()
		{
			try
			{
				m_mainStorage.Update();
			}
			finally
			{
				// Slave storages are cleaned up even when the update throws.
				m_mainStorage.CleanUpSlaveStorages();
			}
		}

		protected void CheckRebuilding()
		{
			lock (m_lock)
			{
				if (m_rebuilding)
				{
					throw new FileSystemInternalException(
							"Cannot read archive while it's being updated.",
							m_mainFile);
				}
			}
		}

		protected virtual DuplicateItemAction OnDuplicateItem(
				StorageItemHandler existingItemHandler, StorageItemHandler newItemHandler)
		{
			if (existingItemHandler.IsFolder)
			{
				return DuplicateItemAction.Replace;
			}

			// Non-folders are renamed to a unique name; folders are replaced so their contents
			// merge.
			newItemHandler.ForceFullName(existingItemHandler.GetNextUniqueFullName());
			return DuplicateItemAction.Rename;
		}

		// -- INTERNAL CLASSES  --------------------------------------------------

		/// <summary>
		/// An exclusive locking mechanism.
		/// </summary>
		class LockToken : IDisposable
		{
			private Object m_lock;

			/// <summary>
			/// Creates a new lock token.
			/// </summary>
			/// <param name="locked">object to lock</param>
			/// <exception cref="ArgumentNullException">if <i>locked</i> is null</exception>
			public LockToken(Object locked)
			{
				if (locked == null)
				{
					throw new ArgumentNullException("locked");
				}

				m_lock = locked;
				// The monitor stays held until Dispose, which must run on the same thread to
				// release it.
				System.Threading.Monitor.Enter(locked);
			}

			#region IDisposable Members

			void System.IDisposable.Dispose()
			{
				System.Threading.Monitor.Exit(m_lock);
			}

			#endregion
		}
	}
}
