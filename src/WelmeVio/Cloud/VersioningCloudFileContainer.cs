/*
 * Holds a container's object versioning status in one int that is read and written atomically,
 * starting as Uninitialized.
 */
using System.Threading;
using WelmeVio.Traverser;

namespace WelmeVio.Cloud
{
	internal abstract class VersioningCloudFileContainer : CloudFileContainerBase
    {
		#region ObjectVersioningStatus
		int _objectVersioningStatus;

		public VersioningCloudFileContainer()
		{
			SetVersioningStatus(ObjectVersioningStatus.Uninitialized);
		}

		protected ObjectVersioningStatus GetVersioningStatus()
		{
			// Using -2 as both value and comparand leaves the field unchanged, so the call acts as
			// an atomic read.
			return (ObjectVersioningStatus)Interlocked.CompareExchange(ref _objectVersioningStatus, -2, -2);
		}

		protected void SetVersioningStatus(ObjectVersioningStatus status)
		{
			Interlocked.Exchange(ref _objectVersioningStatus, (int)status);
		}

		protected void SetVersioningEnabled()
		{
			// Moves the status to Enabled only from Uninitialized; any status already set is kept.
			Interlocked.CompareExchange(ref _objectVersioningStatus, (int)ObjectVersioningStatus.Enabled, (int)ObjectVersioningStatus.Uninitialized);
		}
		#endregion
	}
}
