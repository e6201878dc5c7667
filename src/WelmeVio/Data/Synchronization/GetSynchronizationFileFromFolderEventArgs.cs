/*
 * Lets a handler choose the synchronization file for a folder. It reads the items, master index,
 * folder and last date from the session and writes its choice back into the session's File field,
 * which the folder progression args expose as CurrentFile. SetGetFileFromFolderArgs fills those
 * fields before the event fires.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for GetSynchronizationFileFromFolderEventArgs.
	/// </summary>
	public class GetSynchronizationFileFromFolderEventArgs : SynchronizationEventArgs
	{
		public GetSynchronizationFileFromFolderEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}

		public FileSystemItem[] Items
		{
			get
			{
				return SessionInternal.Items;
			}
		}
		public int MasterItemIndex
		{
			get
			{
				return SessionInternal.MasterIndex;
			}
		}
		public FileSystemItem MasterItem
		{
			get
			{
				int i = MasterItemIndex;
				// A MasterIndex of -1, the session's starting value, means no master item, so null
				// is returned instead of indexing Items.
				if (i < 0)
				{
					return null;
				}
				return Items[i];
			}
		}
		public AbstractFolder Folder
		{
			get
			{
				return SessionInternal.Folder;
			}
		}
		public AbstractFile SynchronizationFile
		{
			get
			{
				return SessionInternal.File;
			}
			set
			{
				SessionInternal.File = value;
			}
		}
		
		public DateTime LastSynchronizationDate
		{
			get
			{
				return SessionInternal.LastSynchronizationDate;
			}
		}
		
		public string SynchronizationName
		{
			get
			{
				return SessionInternal.Name;
			}
			set
			{
				SessionInternal.Name = value;
			}
		}
	}
}
