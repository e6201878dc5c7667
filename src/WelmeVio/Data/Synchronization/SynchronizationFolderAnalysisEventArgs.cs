/*
 * Shows a folder analysis handler the folders, master folder and actions that
 * SetFolderOperationAnalysisArgs stored in the session; the properties added here are read-only.
 */
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationFolderAnalysisEventArgs.
	/// </summary>
	public class SynchronizationFolderAnalysisEventArgs : SynchronizationEventArgs
	{
		public SynchronizationFolderAnalysisEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		public AbstractFolder[] Folders
		{
			get
			{
				return SessionInternal.Folders;
			}
		}
		public int MasterFolderIndex
		{
			get
			{
				return SessionInternal.MasterIndex;
			}
		}
		public AbstractFolder MasterFolder
		{
			get
			{
				int i = MasterFolderIndex;
				// A negative MasterIndex means no master folder and gives null; otherwise it must
				// be a valid index into Folders.
				if (i < 0)
				{
					return null;
				}
				return Folders[i];
			}
		}
		public SynchronizationAction[] Actions
		{
			get
			{
				return SessionInternal.Actions;
			}
		}
		
		public string SynchronizationName
		{
			get
			{
				return SessionInternal.Name;
			}
		}
	}
}
