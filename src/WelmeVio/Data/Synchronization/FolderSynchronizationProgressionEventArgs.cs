/*
 * Gives a folder synchronization progression handler access to the run's shared session state: the
 * cancel flag, current file, master item index, metadata item and items are read from and written
 * to session fields. Abort, IrrelevantItemIndexes and Filters are kept on this object instead.
 * SetFolderProgressionArgs on the session fills both kinds through the one instance the session
 * creates, so those three values are not visible to any other args object.
 */
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for FolderSynchronizationProgressionEventArgs.
	/// </summary>
	public class FolderSynchronizationProgressionEventArgs : SynchronizationEventArgs
	{
		public FolderSynchronizationProgressionEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		
		public bool Cancel
		{
			get
			{
				return SessionInternal.Cancel;
			}
			set
			{
				SessionInternal.Cancel = value;
			}
		}
		/// <summary>
		/// Backed by its own field rather than the session, so only this args instance carries the
		/// abort request.
		/// </summary>
		public bool Abort
		{
			get
			{
				return m_abort;
			}
			set
			{
				m_abort = value;
			}
		}
		public AbstractFile CurrentFile
		{
			get
			{
				return SessionInternal.File;
			}
		}
		public int MasterItemIndex
		{
			get
			{
				return SessionInternal.MasterIndex;
			}
			set
			{
				SessionInternal.MasterIndex = value;
			}
		}
		public FileSystemItem MetaDataItem
		{
			get
			{
				return SessionInternal.MetaDataItem;
			}
			set
			{
				SessionInternal.MetaDataItem = value;
			}
		}
		public FileSystemItem[] Items
		{
			get
			{
				return SessionInternal.Items;
			}
			set
			{
				SessionInternal.Items = value;
			}
		}
		public int[] IrrelevantItemIndexes
		{
			get
			{
				return m_irrelevantItemIndexes;
			}
			set
			{
				m_irrelevantItemIndexes = value;
			}
		}
		public Filter[] Filters
		{
			get
			{
				return m_filters;
			}
			set
			{
				m_filters = value;
			}
		}
		
		private bool m_abort;
		private int[] m_irrelevantItemIndexes;
		/// <summary>
		/// Filters
		/// </summary>
		private Filter[] m_filters;
	}
}
