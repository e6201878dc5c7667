/*
 * Gives the progression handler the byte counters that OnProgression checks against its threshold,
 * FilesBytes rather than AllFilesBytes, plus the synchronization name.
 */
using WelmeVio.Data.FileSystem;

namespace WelmeVio.Data.Synchronization
{
	/// <summary>
	/// Summary description for SynchronizationProgressionEventArgs.
	/// </summary>
	public class SynchronizationProgressionEventArgs : SynchronizationEventArgs
	{
		public SynchronizationProgressionEventArgs(SynchronizationEventsSession session) : base(session)
		{
		}
		
		public ProgressionInfo ByteProgression
		{
			get
			{
				return SessionInternal.FilesBytes;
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
