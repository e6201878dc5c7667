/*
 * A lazily created singleton that mirrors the daemon's activity list into the local
 * ActivityService and passes per-activity subscriptions on to that service. Creating it registers
 * ActivityListChanged with the daemon under a fresh Guid, and Dispose removes that registration
 * with the same Guid. Before SubscribeToActivity subscribes, it makes sure the local service holds
 * the activity, copying it from the daemon if needed.
 */
using System;

using WelmeVio.Activities;

using WelmeVio.BA.Daemons.Core;

namespace WelmeVio.BA.Activities
{
	[Serializable]
	public class ActivityServiceSubscriptionProxy : IDisposable
	{
		private static ActivityServiceSubscriptionProxy instance;
		public static ActivityServiceSubscriptionProxy Instance
		{
			get 
			{
				// The first read of Instance runs the constructor, which subscribes to the
				// daemon's activity list as a side effect.
				if (instance == null) instance = new ActivityServiceSubscriptionProxy();
				return instance;
			}
		}

		private ActivityService activityService;
		/// <summary>
		/// Identifies this proxy's activity-list subscription. Dispose must pass the same Guid to
		/// unsubscribe.
		/// </summary>
		private Guid myGuid;
		
		protected ActivityServiceSubscriptionProxy()
		{
			myGuid = Guid.NewGuid();
			activityService = ActivityService.GetInstance();

			FlexibleBADaemonProxy.Instance.ActivitySubscriptions.SubscribeToActivitylist(myGuid, new ActivitiesChangedEventHandler(ActivityListChanged));
		}

		public void ActivityListChanged(object sender, ActivitiesChangedEventArgs args)
		{
			var activity = args.ChangedActivity;
			// Any change that is not an addition is treated as a removal. Exceptions from the
			// service are swallowed so they never reach whoever raised the event.
			if (args.ActivityAdded)
			{
				try
				{
					activityService.AddActivity(activity);
				}
				catch
				{
				}
			}
			else
			{
				try
				{
					activityService.RemoveActivity(activity);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Looks the activity up locally by Guid, or by key when the Guid is Guid.Empty. A lookup
		/// that throws counts as not found. Only when the activity is missing locally is it fetched
		/// from the daemon the same way.
		/// </summary>
		private void EnsureTrackingThisActivity(Guid activityGuid, string key)
		{
			Activity localActivity = null;

			try
			{
				localActivity = (activityGuid != Guid.Empty)
					? activityService.FetchActivityByGuid(activityGuid)
					: activityService.FetchActivityByKey(key);
			}
			catch
			{
			}

			if (localActivity != null) return;

			Activity remoteActivity = null;

			try
			{
				remoteActivity = (activityGuid != Guid.Empty)
					? FlexibleBADaemonProxy.Instance.Activities.FetchActivityByGuid(activityGuid)
					: FlexibleBADaemonProxy.Instance.Activities.FetchActivityByKey(key);
			}
			catch
			{
			}

			if (remoteActivity == null) return;
			// Unlike the lookups, this call is not guarded, so a failure here surfaces to the
			// SubscribeToActivity caller.
			activityService.AddActivity(remoteActivity);
		}

		public bool SubscribeToActivity
			(
				Guid activityGuid,
				string key,
				Guid clientId, 
				ActivityChangedEventHandler statusChangedEventHandler,
				ActivityChangedEventHandler progressChangedEventHandler,
				ActivityChangedEventHandler detailChangedEventHandler,
				ActivityTreeChangedEventHandler treeChangedEventHandler
			)
		{
			// This has to run first, so that the local service knows the activity before handlers
			// are attached to it.
			EnsureTrackingThisActivity(activityGuid, key);

			return activityService.SubscribeToActivity
			(
				activityGuid,
				key,
				clientId,
				statusChangedEventHandler,
				progressChangedEventHandler,
				detailChangedEventHandler,
				treeChangedEventHandler
			);
		}

		public bool UnsubscribeFromActivity
		(
				Guid activityGuid,
				string key,
				Guid clientId,
				ActivityChangedEventHandler statusChangedEventHandler,
				ActivityChangedEventHandler progressChangedEventHandler,
				ActivityChangedEventHandler detailChangedEventHandler,
				ActivityTreeChangedEventHandler treeChangedEventHandler
		)
		{
			// This only forwards the request; it does not remove the activity from local tracking.
			return activityService.UnsubscribeFromActivity(activityGuid, key, clientId, statusChangedEventHandler, progressChangedEventHandler, detailChangedEventHandler, treeChangedEventHandler);
		}


		public void Dispose()
		{
			// A new delegate built on the same method and target compares equal to the one
			// registered in the constructor, so it matches that registration.
			FlexibleBADaemonProxy.Instance.ActivitySubscriptions.UnsubscribeFromActivityList(myGuid, new ActivitiesChangedEventHandler(ActivityListChanged));
		}
	}
}
