/*
 * Adds Cancel to the metadata args for the loading events; it writes the session's Cancel field,
 * which the other args' Cancel properties also read.
 */
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationMetaDataLoadEventArgs.
	/// </summary>
	public class SynchronizationMetaDataLoadEventArgs : SynchronizationMetaDataEventArgs
	{
		public SynchronizationMetaDataLoadEventArgs(SynchronizationEventsSession session) : base(session)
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
	}
}
