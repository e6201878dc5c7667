using System;
using System.Collections;

using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.FileSystem
{
	/// <summary>
	/// Routes the events of the file system operations (progression, folder scanning and
	/// item exceptions) to the event receivers.
	/// </summary>
	public class FileSystemEvents
	{
		/// <summary>
		/// Occurs while the bytes of a file are processed.
		/// </summary>
		public event ByteProgressionEventHandler ByteProgression;

		/// <summary>
		/// Occurs when an item is about to be processed.
		/// </summary>
		public event ItemProgressionEventHandler ItemProgression;

		/// <summary>
		/// Occurs when a folder is about to be scanned for its items.
		/// </summary>
		public event ScanningFolderEventHandler ScanningFolder;

		/// <summary>
		/// Occurs when an exception is raised while an item is processed.
		/// </summary>
		public event ItemExceptionEventHandler ItemException;

		/// <summary>
		/// The events of an operation nobody listens to.
		/// </summary>
		public static readonly FileSystemEvents Empty = new EmptyFileSystemEvents();

		private int m_subOperations;

		/// <summary>
		/// Creates the session that carries the sender and user data through one operation.
		/// </summary>
		public virtual FileSystemEventsSession CreateSession(object sender, object userData)
		{
			return new FileSystemEventsSession(this, sender, userData);
		}

		/// <summary>
		/// Marks the start of an operation made of several high-level calls.
		/// </summary>
		public virtual void BeginSubOperation()
		{
			m_subOperations++;
		}

		/// <summary>
		/// Marks the end of an operation started by BeginSubOperation.
		/// </summary>
		public virtual void EndSubOperation()
		{
			if (m_subOperations == 0)
				throw new InvalidOperationException("EndSubOperation was called without BeginSubOperation.");

			m_subOperations--;
		}

		/// <summary>
		/// Gets whether an operation started by BeginSubOperation is running.
		/// </summary>
		public bool InSubOperation
		{
			get { return m_subOperations > 0; }
		}

		protected internal virtual bool WantsByteProgression
		{
			get { return ByteProgression != null; }
		}

		protected internal virtual bool WantsItemProgression
		{
			get { return ItemProgression != null; }
		}

		protected internal virtual bool WantsScanningFolder
		{
			get { return ScanningFolder != null; }
		}

		protected internal virtual bool WantsItemException
		{
			get { return ItemException != null; }
		}

		protected internal virtual void OnByteProgression(object sender, ByteProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (ByteProgression != null) ByteProgression(sender, e);
		}

		protected internal virtual void OnItemProgression(object sender, ItemProgressionEventArgs e)
		{
			ValidateParams(sender, e);
			if (ItemProgression != null) ItemProgression(sender, e);
		}

		protected internal virtual void OnScanningFolder(object sender, ScanningFolderEventArgs e)
		{
			ValidateParams(sender, e);
			if (ScanningFolder != null) ScanningFolder(sender, e);
		}

		protected internal virtual void OnItemException(object sender, ItemExceptionEventArgs e)
		{
			ValidateParams(sender, e);
			if (ItemException != null) ItemException(sender, e);
		}

		/// <summary>
		/// Checks the arguments handed to the event raising methods.
		/// </summary>
		protected void ValidateParams(object sender, EventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
		}
	}

	/// <summary>
	/// One high-level operation of a FileSystemEvents: it keeps the sender, the user data and
	/// the progression counters, and raises the events with them.
	/// </summary>
	public class FileSystemEventsSession : IDisposable
	{
		protected FileSystemEvents m_events;
		protected object m_sender;
		protected object m_userData;
		protected FileSystemItem m_currentItem;
		protected FileSystemItem m_targetItem;

		protected ProgressionInfo m_currentFileBytes = new ProgressionInfo();
		protected ProgressionInfo m_allFilesBytes = new ProgressionInfo();
		protected ProgressionInfo m_allItems = new ProgressionInfo();

		public FileSystemEventsSession(FileSystemEvents events, object sender)
			: this(events, sender, null)
		{
		}

		protected internal FileSystemEventsSession(FileSystemEvents events, object sender, object userData)
		{
			m_events = events ?? new EmptyFileSystemEvents();
			m_sender = sender;
			m_userData = userData;
		}

		public FileSystemEvents Events
		{
			get { return m_events; }
		}

		public object Sender
		{
			get { return m_sender; }
		}

		public object UserData
		{
			get { return m_userData; }
			set { m_userData = value; }
		}

		/// <summary>
		/// The item the operation is working on, reported with its events.
		/// </summary>
		public FileSystemItem CurrentItem
		{
			get { return m_currentItem; }
			set { m_currentItem = value; }
		}

		public FileSystemItem TargetItem
		{
			get { return m_targetItem; }
			set { m_targetItem = value; }
		}

		public ProgressionInfo CurrentFileBytes
		{
			get { return m_currentFileBytes; }
		}

		public ProgressionInfo AllFilesBytes
		{
			get { return m_allFilesBytes; }
		}

		public ProgressionInfo AllItems
		{
			get { return m_allItems; }
		}

		public void InitializeProgression(long totalItems, long totalBytes)
		{
			m_allItems.Processed = 0;
			m_allItems.Total = totalItems;
			m_allFilesBytes.Processed = 0;
			m_allFilesBytes.Total = totalBytes;
		}

		/// <summary>
		/// Raises ItemProgression for the item about to be processed, then counts it.
		/// </summary>
		public void OnItemProgression(FileSystemItem currentItem, FileSystemItem targetItem)
		{
			if (m_events.WantsItemProgression)
			{
				ItemProgressionEventArgs args = new ItemProgressionEventArgs(m_allItems);
				args.CurrentItem = currentItem;
				args.TargetItem = targetItem;
				args.UserData = m_userData;
				m_events.OnItemProgression(m_sender, args);
				m_userData = args.UserData;
			}

			m_allItems.Processed++;
		}

		/// <summary>
		/// Reports a problem met on the current item: it is thrown unless an ItemException
		/// receiver chooses to ignore it.
		/// </summary>
		public void OnException(Exception exception)
		{
			if (OnItemException(exception, m_currentItem, m_targetItem) == ItemExceptionAction.Abort)
				throw exception;
		}

		/// <summary>
		/// Starts the byte count of a new file.
		/// </summary>
		public void BeginFile(long totalBytes)
		{
			m_currentFileBytes.Processed = 0;
			m_currentFileBytes.Total = totalBytes;
		}

		/// <summary>
		/// Counts bytes of the current file and raises ByteProgression.
		/// </summary>
		public void OnByteProgression(FileSystemItem currentItem, FileSystemItem targetItem, long increment)
		{
			m_currentFileBytes.Processed += increment;
			m_allFilesBytes.Processed += increment;

			if (m_events.WantsByteProgression)
			{
				ByteProgressionEventArgs args = new ByteProgressionEventArgs(m_currentFileBytes, m_allFilesBytes);
				args.CurrentItem = currentItem;
				args.TargetItem = targetItem;
				args.UserData = m_userData;
				m_events.OnByteProgression(m_sender, args);
				m_userData = args.UserData;
			}
		}

		public void OnScanningFolder(AbstractFolder folder)
		{
			if (m_events.WantsScanningFolder)
			{
				ScanningFolderEventArgs args = new ScanningFolderEventArgs(folder);
				args.UserData = m_userData;
				m_events.OnScanningFolder(m_sender, args);
				m_userData = args.UserData;
			}
		}

		/// <summary>
		/// Raises ItemException and returns what the receiver chose; with no receiver the
		/// operation aborts.
		/// </summary>
		public ItemExceptionAction OnItemException(Exception exception, FileSystemItem currentItem, FileSystemItem targetItem)
		{
			if (!m_events.WantsItemException)
				return ItemExceptionAction.Abort;

			ItemExceptionEventArgs args = new ItemExceptionEventArgs(exception, currentItem, targetItem);
			args.UserData = m_userData;
			m_events.OnItemException(m_sender, args);
			m_userData = args.UserData;
			return args.Action;
		}

		private ArrayList m_list = new ArrayList();
		private IComparer m_comparer;

		/// <summary>
		/// Sets the order in which the copy list is processed (a file system that reads faster in
		/// its own order assigns it).
		/// </summary>
		public void AssignComparer(IComparer comparer)
		{
			m_comparer = comparer;
		}

		/// <summary>
		/// Set while a copy applies the properties before writing the data.
		/// </summary>
		internal bool ApplyingBeforeData { get; set; }

		/// <summary>
		/// Asked between items and blocks of a copy; true stops it.
		/// </summary>
		internal Func<bool> AbortRequested { get; set; }

		internal void CheckAbort()
		{
			if (AbortRequested != null && AbortRequested())
				throw new FileSystemException("The operation was aborted.");
		}

		internal void AddToList(ItemPair pair)
		{
			m_list.Add(pair);
		}

		internal ArrayList GetSortedList()
		{
			ArrayList pairs = new ArrayList(m_list);
			if (m_comparer != null)
				pairs.Sort(m_comparer);

			return pairs;
		}

		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// Base of the event arguments of the file system events.
	/// </summary>
	public class FileSystemEventArgs : EventArgs
	{
		private object m_userData;

		public FileSystemItem CurrentItem { get; set; }

		public FileSystemItem TargetItem { get; set; }

		public object UserData
		{
			get { return m_userData; }
			set { m_userData = value; }
		}
	}

	/// <summary>
	/// A processed and a total count, in items or bytes.
	/// </summary>
	public class ProgressionInfo
	{
		private long m_processed;
		private long m_total;

		public long Processed
		{
			get { return m_processed; }
			set { m_processed = value; }
		}

		public long Total
		{
			get { return m_total; }
			set { m_total = value; }
		}

		public long Remaining
		{
			get { return Math.Max(0, m_total - m_processed); }
		}

		public byte Percent
		{
			get
			{
				if (m_total <= 0)
					return 0;

				return (byte)Math.Min(100, m_processed * 100 / m_total);
			}
		}
	}

	public class ItemProgressionEventArgs : FileSystemEventArgs
	{
		private ProgressionInfo m_allItems;

		public ItemProgressionEventArgs(ProgressionInfo allItems)
		{
			m_allItems = allItems;
		}

		public ProgressionInfo AllItems
		{
			get { return m_allItems; }
		}
	}

	public class ByteProgressionEventArgs : FileSystemEventArgs
	{
		private ProgressionInfo m_currentFileBytes;
		private ProgressionInfo m_allFilesBytes;

		public ByteProgressionEventArgs(ProgressionInfo currentFileBytes, ProgressionInfo allFilesBytes)
		{
			m_currentFileBytes = currentFileBytes;
			m_allFilesBytes = allFilesBytes;
		}

		public ProgressionInfo CurrentFileBytes
		{
			get { return m_currentFileBytes; }
		}

		public ProgressionInfo AllFilesBytes
		{
			get { return m_allFilesBytes; }
		}
	}

	public class ScanningFolderEventArgs : FileSystemEventArgs
	{
		private AbstractFolder m_folder;

		public ScanningFolderEventArgs(AbstractFolder folder)
		{
			m_folder = folder;
		}

		public AbstractFolder Folder
		{
			get { return m_folder; }
		}
	}

	public class ItemExceptionEventArgs : FileSystemEventArgs
	{
		private Exception m_exception;
		private ItemExceptionAction m_action = ItemExceptionAction.Abort;

		public ItemExceptionEventArgs(Exception exception, FileSystemItem currentItem, FileSystemItem targetItem)
		{
			m_exception = exception;
			CurrentItem = currentItem;
			TargetItem = targetItem;
		}

		public Exception Exception
		{
			get { return m_exception; }
		}

		public ItemExceptionAction Action
		{
			get { return m_action; }
			set
			{
				if (!Enum.IsDefined(typeof(ItemExceptionAction), value))
					throw new ArgumentException("Unknown action.", "value");

				m_action = value;
			}
		}
	}

	public enum ItemExceptionAction
	{
		Abort = 0,
		Retry = 1,
		Ignore = 2
	}

	public delegate void ByteProgressionEventHandler(object sender, ByteProgressionEventArgs e);

	public delegate void ItemProgressionEventHandler(object sender, ItemProgressionEventArgs e);

	public delegate void ScanningFolderEventHandler(object sender, ScanningFolderEventArgs e);

	public delegate void ItemExceptionEventHandler(object sender, ItemExceptionEventArgs e);
}
