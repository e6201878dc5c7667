using System;
using System.Collections;
using System.IO;

using WelmeVio.Data.Legacy.FileSystem;
using WelmeVio.Data.Legacy.Utils.Streams;
using StorageItemState = WelmeVio.Data.Utils.Storage.StorageItemState;
using TransientStream = WelmeVio.Data.Utils.Streams.TransientStream;

namespace WelmeVio.Data.Legacy.Utils.Storage
{
	/// <stereotype>Utility</stereotype>
	/// <module name="Storage"></module>
	/// <entity name="StorageItem"></entity>
	abstract class StorageItemHandler
	{
		private StorageHandler m_handler;

		/// <summary>
		/// False for placeholders of items not present on the storage, such as new items before
		/// Create or deleted ones.
		/// </summary>
		private bool m_exists;

		/// <summary>
		/// A container of child handlers.
		/// </summary>
		private SortedList m_children = new SortedList(
				System.Collections.CaseInsensitiveComparer.DefaultInvariant);

		private String m_duplicatePath;
		private String m_duplicateName;
		private String m_duplicateExtension;
		/// <summary>
		/// 0 means the duplicate name parts are not yet computed; afterwards it is the next number
		/// to try, starting at 2.
		/// </summary>
		private int m_duplicateIndex;

		/// <summary>
		/// Controls data written to the item.
		/// </summary>
		private bool m_openForWriting;

		// -- FIELDS  ------------------------------------------------------------

		/// <summary>
		/// Actual item.
		/// </summary>
		protected StorageItem m_item;

		// -- CONSTRUCTORS  ------------------------------------------------------

		protected StorageItemHandler(StorageHandler handler, StorageItem item)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			m_handler = handler;
			m_item = item;
			m_exists = true;
		}

		protected StorageItemHandler(StorageHandler handler, bool exists)
		{
			if (handler == null)
			{
				throw new ArgumentNullException("handler");
			}
			m_handler = handler;
			m_exists = exists;
		}


		// -- PROPERTIES  --------------------------------------------------------

		/// <summary>
		/// Whether this item indicates an entry on the storage.
		/// </summary>
		public bool Exists
		{
			get
			{
				return m_exists;
			}
		}

		/// <summary>
		/// Gets the item's full name.
		/// </summary>
		/// <returns>the full name of this item</returns>
		public String FullName
		{
			get
			{
				return m_item.FullName;
			}
		}

		/// <summary>
		/// Gets the handler of this item.
		/// </summary>
		/// <returns>the item's handler</returns>
		public StorageHandler Handler
		{
			get
			{
				return m_handler;
			}
		}

		/// <summary>
		/// Gets the storage item this handler is proecessing.
		/// </summary>
		public StorageItem Item
		{
			get
			{
				return m_item;
			}
		}

		/// <summary>
		/// Gets the name of this item.
		/// </summary>
		/// <returns>the name of the item</returns>
		public String Name
		{
			get
			{
				return Path.GetFileName(FullName.TrimEnd(Path.DirectorySeparatorChar));
			}
		}

		/// <summary>
		/// Gets the full name of this item's parent.
		/// </summary>
		/// <returns>the parent item's full name</returns>
		public virtual String ParentFullName
		{
			get
			{
				return GetParentFullName(FullName);
			}
		}

		/// <summary>
		/// Acquires whether the storage handler item is persistent.
		/// </summary>
		/// <value>
		/// true if the item is persistent, false otherwise
		/// </value>
		public bool Persistent
		{
			get
			{
				return Item.Location.Storage != null;
			}
		}

		/// <summary>
		/// Gets the item's storage offset or 0 for empty items.
		/// </summary>
		/// <value>the item's storage offset</value>
		public long StorageOffset
		{
			get
			{
				return m_item.Location.Offset;
			}
		}


		// -- ABSTRACT MEMBERS  --------------------------------------------------

		/// <summary>
		/// Gets whether the item is a folder or not.
		/// </summary>
		public abstract bool IsFolder
		{
			get;
		}

		/// <summary>
		/// Gets whether the item is the root folder or not.
		/// </summary>
		public abstract bool IsRootFolder
		{
			get;
		}

		/// <summary>
		/// Gets whether a name inside a path exceeds the storage's limits.
		/// </summary>
		/// <param name="path">path of the item</param>
		/// <param name="name">name of the item</param>
		/// <returns>true if the full name is too long</returns>
		protected abstract bool FullNameTooLong(String path, String name);

		// -- METHODS  -----------------------------------------------------------

		public static string GetParentFullName(string fullName)
		{
			// Trailing separators are trimmed first so a folder's parent is found, and the result
			// always ends in a separator. Example: "a\b\" gives "a\".
			return Path.GetDirectoryName(fullName.TrimEnd(Path.DirectorySeparatorChar)).
					TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Adds a child item.
		/// </summary>
		/// <param name="child">child item</param>
		public void AddChild(StorageItemHandler child)
		{
			String fullName = child.FullName;
			if (m_children.Contains(fullName))
			{
				StorageItemHandler containedChild = m_children[fullName]
						as StorageItemHandler;
				// A persistent child that is displaced is marked discarded so the rebuild drops it
				// from the storage.
				if (containedChild.Persistent)
				{
					containedChild.Item.State = StorageItemState.Discarded;
				}
				m_children.Remove(fullName);
			}
			m_children.Add(fullName, child);
		}

		/// <summary>
		/// Gets a list of child items.
		/// </summary>
		/// <param name="childItems">container where items are added to</param>
		/// <param name="onlyExisting">whether to exclude items logically removed</param>
		public void GetChildItems(ArrayList childItems, bool onlyExisting)
		{
			IEnumerator enumerator = m_children.Values.GetEnumerator();
			while (enumerator.MoveNext())
			{
				StorageItemHandler item = enumerator.Current as StorageItemHandler;
				if ((! onlyExisting) || item.Exists)
				{
					childItems.Add(item);
				}
			}
		}


		/// <summary>
		/// Creates this item.
		/// </summary>
		/// <exception cref="FileSystemInternalException">if the item already exists</exception>
		/// <exception cref="FileSystemException">if an error occurs while creating the item</exception>
		public void Create()
		{
			if (Exists)
			{
				throw new FileSystemInternalException(
						"Trying to create an already existing item.");
			}

			Handler.AddReference();
			try
			{
				// Set before OnCreated and RequiresUpdate because both depend on Exists; restored
				// if either throws.
				m_exists = true;
				OnCreated();
				RequiresUpdate();
			}
			catch
			{
				m_exists = false;
				throw;
			}
			finally
			{
				Handler.ReleaseReference();
			}
		}

		/// <summary>
		/// Deletes this item.
		/// </summary>
		/// <exception cref="FileSystemException">if the item does not exist
		/// or if an error occurs while deleting the item</exception>
		public void Delete()
		{
			if (! Exists)
			{
				throw new FileSystemInternalException("Trying to delete a non-existing item.");
			}

			Handler.AddReference();
			try
			{
				m_exists = false;
				OnDeleted();
				RequiresUpdate();
			}
			finally
			{
				Handler.ReleaseReference();
			}
		}

		public void ForceFullName(String fullName)
		{
			Item.FullName = fullName;
		}

		public String GetNextUniqueFullName()
		{
			if (m_duplicateIndex == 0)
			{
				int lastSeparator = FullName.TrimEnd(Path.DirectorySeparatorChar).
						LastIndexOf(Path.DirectorySeparatorChar);

				m_duplicatePath = FullName.Substring(0, lastSeparator + 1);
				m_duplicateName = Path.GetFileNameWithoutExtension(Name);

				// Braces are doubled so String.Format leaves a literal index token. Example:
				// "file.txt" yields "file{2}.txt", then "file{3}.txt".
				m_duplicateExtension = "{{{0}}}" + Path.GetExtension(Name);
				m_duplicateIndex = 2;
			}

			String duplicate = String.Format(m_duplicateExtension, m_duplicateIndex++);

			while (true)
			{
				String duplicateFullName = m_duplicateName + duplicate;
				if (! FullNameTooLong(m_duplicatePath, duplicateFullName))
				{
					return m_duplicatePath + duplicateFullName +
							(IsFolder ? Path.DirectorySeparatorChar.ToString() : String.Empty);
				}

				// The base name is shortened one character at a time until the full name fits;
				// with nothing left to cut, no unique name is possible.
				if (m_duplicateName.Length == 0)
				{
					throw new FileSystemNotSupportedException(
							"Duplicate filename too long.", null);
				}

				// Remove one character and try again with the truncated filename.
				m_duplicateName = m_duplicateName.Substring(0, m_duplicateName.Length - 1);
			}
		}

		/// <summary>
		/// Opens a stream to read this item's contents.
		/// </summary>
		/// <returns>stream to read the contents of the item</returns>
		/// <exception cref="FileSystemInternalException">if the item does not exist</exception>
		/// <exception cref="FileSystemException">if an error occurs while opening the stream</exception>
		public virtual Stream OpenRead(FileSystemEventsSession session, FileShare share)
		{
			if (! Exists)
			{
				throw new FileSystemInternalException(
						"Trying to open a non-existing item.");
			}

			// Empty items need no storage stream or reference.
			if (Item.Location.DataSize == 0)
			{
				return Stream.Null;
			}

			Handler.AddReference();
			try
			{
				Stream stream = Item.Location.Storage.OpenRead(Item);
				try
				{
					return OnPreparingReadStream(stream);
				}
				catch
				{
					stream.Close();
					throw;
				}
			}
			finally
			{
				Handler.ReleaseReference();
			}
		}

		/// <summary>
		/// Opens a stream to write this item's contents.
		/// </summary>
		/// <returns>stream to write the contents to</returns>
		/// <exception cref="FileSystemInternalException">if the item does not exist</exception>
		/// <exception cref="FileSystemException">if an error occurs while opening the stream</exception>
		public virtual Stream OpenWrite(FileSystemEventsSession session)
		{
			if (! Exists)
			{
				throw new FileSystemInternalException(
						"Trying to open a non-existing item.");
			}

			if (m_openForWriting)
			{
				throw new FileSystemNotSupportedException(
						"Cannot open this file for writing more than once.", null);
			}

			Handler.AddReference();
			// Marked for update before opening, so the rebuild includes this item even if the
			// write stream fails to open.
			RequiresUpdate();

			try
			{
				Stream operationStream = Item.Location.Storage.OpenWrite(Item);

				// Set only once the storage stream is open; cleared again on failure or when the
				// returned stream closes.
				m_openForWriting = true;

				try
				{
					Stream stream = new TransientStream(operationStream);

					stream = OnPreparingWriteStream(stream);

					// The write notification serves for the transient (temp) stream.
					NotifyStream notifyStream = new NotifyStream(stream, operationStream);
					notifyStream.WritingToStream +=
						new WritingToStreamEventHandler(NotifyStream_WritingToStream);
					notifyStream.ClosingStream +=
						new ClosingStreamEventHandler(NotifyStream_ClosingWriteStream);
					return notifyStream;
				}
				catch
				{
					operationStream.Close();
					m_openForWriting = false;
					throw;
				}
			}
			finally
			{
				Handler.ReleaseReference();
			}
		}

		/// <summary>
		/// Renames this item.
		/// </summary>
		/// <param name="fullName">new full name of the item</param>
		/// <exception cref="FileSystemException">if an error occurs while renaming the item</exception>
		public void RenameTo(String fullName)
		{
			if (FullName != fullName)
			{
				Handler.AddReference();
				try
				{
					StorageItemHandler parent = Handler.GetItem(ParentFullName, false);
					RenameTo(parent, fullName);
				}
				finally
				{
					Handler.ReleaseReference();
				}
			}
		}

		public void ReplaceChildren(StorageItemHandler replaced)
		{
			// A clone, so later changes to either handler's children do not affect the other.
			m_children = replaced.m_children.Clone() as SortedList;
		}

		// -- PROTECTED METHODS  -------------------------------------------------

		protected void RenameTo(StorageItemHandler parent, String fullName)
		{
			String currentFullName = Item.FullName;
			try
			{
				Item.FullName = fullName;

				Handler.RenameItem(this, currentFullName, fullName);
				parent.RenameChild(this, currentFullName, fullName);

				// Iterates a copy because each child's rename changes this handler's child list.
				SortedList children = m_children.Clone() as SortedList;
				IEnumerator enumerator = children.Values.GetEnumerator();
				while (enumerator.MoveNext())
				{
					StorageItemHandler child = enumerator.Current as StorageItemHandler;

					// Children are renamed recursively under the new path; folders keep their
					// trailing separator.
					String childFullName = fullName + child.Name;

					if (child.IsFolder)
					{
						childFullName += Path.DirectorySeparatorChar;
					}

					child.RenameTo(this, childFullName);
				}

				RequiresUpdate();
			}
			catch
			{
				// Only this item's name is restored; map entries already moved by RenameItem and
				// RenameChild stay moved.
				Item.FullName = currentFullName;
				throw;
			}
		}

		protected void RenameChild(StorageItemHandler child,
				String currentFullName, String newFullName)
		{
			m_children.Remove(currentFullName);
			m_children.Add(newFullName, child);
		}

		// -- EVENTS  ------------------------------------------------------------


		/// <summary>
		/// Called when the item has just been created (not logically deleted in this case).
		/// </summary>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual void OnCreated()
		{
		}

		/// <summary>
		/// Called when the item has just been deleted (logically).
		/// </summary>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual void OnDeleted()
		{
		}

		/// <summary>
		/// Called when a stream to read from the item is about to be returned.
		/// </summary>
		/// <param name="stream">original item's stream</param>
		/// <returns>a stream to return (by default received stream)</returns>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual Stream OnPreparingReadStream(Stream stream)
		{
			return stream;
		}

		/// <summary>
		/// Called when a stream to write to the item is about to be returned.
		/// </summary>
		/// <param name="stream">original item's stream</param>
		/// <returns>a stream to return (by default received stream)</returns>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual Stream OnPreparingWriteStream(Stream stream)
		{
			return stream;
		}

		/// <summary>
		/// Called on a write operation on the stream.
		/// </summary>
		/// <param name="stream">the stream where the notification originated</param>
		/// <param name="args">information about the notification</param>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual void OnWritingToStream(NotifyStream stream,
				DataNotifyStreamArgs args)
		{
		}

		/// <summary>
		/// Called just before closing the access to the item stream opened
		/// via the <see cref="OpenWrite(FileSystemEventsSession)">OpenWrite</see>
		/// method.
		/// </summary>
		/// <seealso cref="OpenWrite(FileSystemEventsSession)">OpenWrite</seealso>
		/// <param name="stream">the item stream which originated the notification</param>
		/// <param name="storageStream">the underlying item stream passed to the open method</param>
		/// <exception cref="FileSystemException">if an error occurs while executing event</exception>
		protected virtual void OnClosingWriteStream(NotifyStream stream,
				Stream storageStream)
		{
		}

		// -- INTERNAL MEMBERS  --------------------------------------------------

		protected virtual void RequiresUpdate()
		{
			Storage storage = Item.Location.Storage;

			if (Exists)
			{
				Item.State = StorageItemState.NeedUpdate;
				// New items without a storage of their own are recorded on the main storage.
				if (storage == null)
				{
					storage = Handler.MainStorage;
				}
				storage.RequiresUpdate(Item);
			}
			else if (storage != null)
			{
				Item.State = StorageItemState.Discarded;
				storage.RequiresUpdate(Item);
			}
		}

		// -- EVENT HANDLERS  ----------------------------------------------------

		private void NotifyStream_WritingToStream(object sender,
				DataNotifyStreamArgs args)
		{
			OnWritingToStream(sender as NotifyStream, args);
		}

		private void NotifyStream_ClosingWriteStream(object sender,
				NotifyStreamArgs args)
		{
			// Add reference while closing the passed on stream.
			Handler.AddReference();

			try
			{
				using (Stream stream = args.UserData as Stream)
				{
					OnClosingWriteStream(sender as NotifyStream, stream);
				}
			}
			finally
			{
				m_openForWriting = false;
				Handler.ReleaseReference();
			}
		}
	}

	/// <summary>
	/// A synchronizing class that must be used to make operations on the item this
	/// token has been created for.
	/// </summary>
	/// <module name="Storage"></module>
	/// <entity name="StorageItemHandler"></entity>
	class StorageItemHandlerToken : IDisposable
	{
		// -- FIELDS  ------------------------------------------------------------

		/// <summary>
		/// The item handler being guarded by this token.
		/// </summary>
		private StorageItemHandler m_itemHandler;

		private bool m_disposed;


		// -- CONSTRUCTORS  ------------------------------------------------------

		/// <summary>
		/// Creates a new storage item handler token for a particular item.
		/// </summary>
		/// <param name="itemHandler">where references are made on</param>
		/// <exception cref="ArgumentNullException">if <i>itemHandler</i> is null</exception>
		public StorageItemHandlerToken(StorageItemHandler itemHandler)
		{
			if (itemHandler == null)
			{
				throw new ArgumentNullException("itemHandler");
			}

			m_itemHandler = itemHandler;
			m_itemHandler.Handler.AddReference();
		}


		// -- PROPERTIES  --------------------------------------------------------

		/// <summary>
		/// Gets the item handler being synchronized by this token.
		/// </summary>
		/// <exception cref="ObjectDisposedException">if token has been disposed</exception>
		public StorageItemHandler ItemHandler
		{
			get
			{
				// Locks on the handler object, so tokens for the same handler serialize against
				// each other.
				lock (m_itemHandler)
				{
					if (m_disposed)
					{
						throw new ObjectDisposedException("StorageItemHandlerToken");
					}
					return m_itemHandler;
				}
			}
		}


		#region IDisposable Members

		void IDisposable.Dispose()
		{
			lock (m_itemHandler)
			{
				// Guarded so a second Dispose does not release the reference twice.
				if (! m_disposed)
				{
					m_disposed = true;
					m_itemHandler.Handler.ReleaseReference();
				}
			}
		}

		#endregion
	}
}
