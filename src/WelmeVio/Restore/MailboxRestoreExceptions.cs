using System;

namespace WelmeVio.Restore
{
	/// <summary>
	/// A mailbox import's log counted no items processed: nothing in the backup matched.
	/// </summary>
	[Serializable]
	public class NoItemsProcessedException : Exception
	{
		public NoItemsProcessedException() : base("No items were processed.") { }
	}

	/// <summary>
	/// A mailbox import's log counted items that could not be restored.
	/// </summary>
	[Serializable]
	public class ItemsFailedToRestoreException : Exception
	{
		public ItemsFailedToRestoreException() : base("Some items failed to restore.") { }
	}

	/// <summary>
	/// The log a mailbox import writes beside its settings file is not there.
	/// </summary>
	[Serializable]
	public class ExbackupRestoreLogNotFoundException : Exception
	{
		public ExbackupRestoreLogNotFoundException(string logFilePath)
			: base(string.Format("The restore log {0} was not found.", logFilePath))
		{
			LogFilePath = logFilePath;
		}

		public string LogFilePath { get; private set; }
	}
}
