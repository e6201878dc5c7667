/*
 * Passes the result of analysing one set of files to an analysis handler. Files, actions and
 * conflict reasons come from the session as SetAnalysisArgs left them, and the handler may change
 * the master file or set Cancel. OnAnalysis on the session returns Cancel after the handler runs,
 * so setting it stops the operation.
 */
using System;
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationAnalysisEventArgs.
	/// </summary>
	public class SynchronizationAnalysisEventArgs : SynchronizationEventArgs
	{
		public SynchronizationAnalysisEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		public AbstractFile[] Files
		{
			get
			{
				return SessionInternal.Files;
			}
		}
		public int MasterFileIndex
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
		public AbstractFile MasterFile
		{
			get
			{
				int i = MasterFileIndex;
				if (i < 0)
				{
					return null;
				}
				return Files[i];
			}
			set
			{
				// Uses the last match, so with Files {a, b, a} setting a gives index 2; a file not
				// in Files gives -1, after which MasterFile reads null.
				int i = Array.LastIndexOf(Files, value);
				MasterFileIndex = i;
			}
		}
		public bool PerformsActions
		{
			get
			{
				SynchronizationAction[] actions = Actions;
				for (int i = 0, length = actions.Length; i < length; i ++)
				{
					// Only positive action values count here, while
					// PerformsActionsOrSuspendedActions below counts any nonzero value, negative
					// ones included; an empty array gives false in both.
					if (actions[i] > 0)
					{
						return true;
					}
				}
				return false;
			}
		}
		public bool PerformsActionsOrSuspendedActions
		{
			get
			{
				SynchronizationAction[] actions = Actions;
				for (int i = 0, length = actions.Length; i < length; i ++)
				{
					if (actions[i] != 0)
					{
						return true;
					}
				}
				return false;
			}
		}
		public SynchronizationAction[] Actions
		{
			get
			{
				return SessionInternal.Actions;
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
