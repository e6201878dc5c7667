/*
 * Rebuilds an activity's JobKey by parsing its Key as an ExecutionKey. JobKey is cleared first, so
 * a failed parse leaves it empty and returns false.
 */
using WelmeVio.Activities;

namespace WelmeVio.BA.Activities
{
	public static class ActivityExtensions
	{
		public static bool TryUpdateJobKey(this Activity activity)
		{
			if (activity == null) return false;
			
			try
			{
				activity.JobKey = string.Empty;

				var executionKey = new BA.BackupJobs.ExecutionKey(activity.Key);
				activity.JobKey = executionKey.JobKey;

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
