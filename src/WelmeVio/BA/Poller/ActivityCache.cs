using System;
using System.Collections.Concurrent;
using WelmeVio.Activities;
using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Poller
{
	/// <summary>
	/// The client's copy of the BA daemon's activities, by key. An activity that has ended no longer
	/// changes, so it is kept; one still running is fetched from the daemon each time.
	/// </summary>
	public class ActivityCache
	{
		private static readonly Lazy<ActivityCache> instance = new Lazy<ActivityCache>(() => new ActivityCache());

		private readonly ConcurrentDictionary<string, Activity> ended = new ConcurrentDictionary<string, Activity>();

		public static ActivityCache Instance
		{
			get { return instance.Value; }
		}

		/// <summary>
		/// The activity of that key, running or ended; null when the daemon has none.
		/// </summary>
		public Activity GetAnyActivityByKey(string key)
		{
			if (key == null)
			{
				return null;
			}
			Activity activity;
			if (ended.TryGetValue(key, out activity))
			{
				return activity;
			}
			activity = FlexibleBADaemonProxy.Instance.Activities.FetchActivityByKeyIncludeEnded(key);
			if (activity != null && activity.HasEnded)
			{
				ended[key] = activity;
			}
			return activity;
		}
	}
}
