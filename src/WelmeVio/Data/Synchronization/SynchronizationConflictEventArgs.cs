/*
 * Lets a conflict handler choose the master file. The original master index is read-only, while
 * the chosen one, preset by SetConflictArgs to the suggested index, is written back to the
 * session's MasterIndex. OnConflict on the session then resets a chosen index at or beyond
 * Files.Length to -1 and returns it, so -1 stands for no choice.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationConflictEventArgs.
	/// </summary>
	public class SynchronizationConflictEventArgs : SynchronizationEventArgs
	{
		public SynchronizationConflictEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		public AbstractFile[] Files
		{
			get
			{
				return SessionInternal.Files;
			}
		}
		public bool HasConflicts
		{
			get
			{
				SynchronizationConflictReason[] conflicts = ConflictReasons;
				
				for (int i = 0, length = conflicts.Length; i < length; i ++)
				{
					if (conflicts[i] != 0)
					{
						return true;
					}
				}
				return false;
			}
		}
		public SynchronizationConflictReason[] ConflictReasons
		{
			get
			{
				return SessionInternal.ConflictReasons;
			}
		}
		public SynchronizationAction[] Actions
		{
			get
			{
				return SessionInternal.Actions;
			}
		}
		public int OriginalMasterFileIndex
		{
			get
			{
				return SessionInternal.OriginalMasterIndex;
			}
		}
		public AbstractFile OriginalMasterFile
		{
			get
			{
				int i = OriginalMasterFileIndex;
				// OriginalMasterIndex can be -1, which gives null rather than an index into Files.
				if (i < 0)
				{
					return null;
				}
				return Files[i];
			}
		}
		public int ChosenMasterFileIndex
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
		public AbstractFile ChosenMasterFile
		{
			get
			{
				int i = ChosenMasterFileIndex;
				if (i < 0)
				{
					return null;
				}
				return Files[i];
			}
			set
			{
				// LastIndexOf picks the last occurrence of a repeated file and yields -1 for a
				// file not in Files, which ChosenMasterFile then reads as null.
				int i = Array.LastIndexOf(Files, value);
				ChosenMasterFileIndex = i;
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
	}
}
