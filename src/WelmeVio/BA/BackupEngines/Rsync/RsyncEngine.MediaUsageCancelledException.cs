/*
 * Signals that a media usage scan was cancelled, so that step ends as cancelled.
 */
using System;

namespace WelmeVio.BA.BackupEngines.Rsync
{
	public partial class RsyncEngine
	{
		[Serializable]
		private class MediaUsageCancelledException : Exception
		{
			public MediaUsageCancelledException()
			{
			}
		}
	}
}
