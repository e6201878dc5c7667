using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using IDesign.Helpers;

namespace WelmeVio.Activities
{
	/// <summary>
	/// The process's list of activities: the ones running and the ones that have ended (most
	/// recent first), looked up by guid, key or description. Clients subscribe to the list as a
	/// whole or to the events of one activity; a client id ties each subscription to the client,
	/// so it can be taken off again even when the handlers it passes are fresh proxies.
	/// The BA daemon serves its members to other processes by name.
	/// </summary>
	public class ActivityService : MarshalByRefObject
	{
		private static ActivityService instance;
		private static readonly object instanceLock = new object();

		private readonly object syncRoot = new object();
		private readonly List<Activity> activeActivities = new List<Activity>();
		private readonly List<Activity> endedActivities = new List<Activity>();
		private readonly Dictionary<Guid, ActivitiesChangedEventHandler> listSubscribers = new Dictionary<Guid, ActivitiesChangedEventHandler>();
		private readonly Dictionary<string, Delegate[]> activitySubscribers = new Dictionary<string, Delegate[]>();

		private DateTime listLastUpdatedTime = DateTime.MinValue;
		private DateTime lastCompletedTime = DateTime.MinValue;
		private DateTime lastStatusChangedTime = DateTime.MinValue;

		public static ActivityService GetInstance()
		{
			lock (instanceLock)
			{
				if (instance == null) instance = new ActivityService();
				return instance;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region The list
		public void AddActivity(Activity activity)
		{
			lock (syncRoot)
			{
				if (activeActivities.Any(a => a.Guid == activity.Guid)) return;
				activeActivities.Add(activity);
				activity.ActivityStatusChanged += Activity_StatusChanged;
				listLastUpdatedTime = DateTimeEx.Now;
			}
			FireListChanged(true, activity);
		}

		public bool RemoveActivity(Activity activity)
		{
			Activity removed;
			lock (syncRoot)
			{
				removed = activeActivities.FirstOrDefault(a => a.Guid == activity.Guid);
				if (removed == null) return false;
				activeActivities.Remove(removed);
				removed.ActivityStatusChanged -= Activity_StatusChanged;
				listLastUpdatedTime = DateTimeEx.Now;
			}
			FireListChanged(false, removed);
			return true;
		}

		/// <summary>
		/// A new collection the service holds for a job run in this process; it is in the list
		/// before the caller fills it.
		/// </summary>
		public SponsorableActivityCollection CreateServerSideActivity(string key, string description)
		{
			SponsorableActivityCollection activities = new SponsorableActivityCollection(key, description);
			AddActivity(activities);
			return activities;
		}

		public Activity[] ListActiveActivities()
		{
			lock (syncRoot) return activeActivities.ToArray();
		}

		public Activity[] ListEndedActivities(int numberToRetrieve)
		{
			lock (syncRoot) return endedActivities.Take(numberToRetrieve).ToArray();
		}

		public Activity FetchActivityByGuid(Guid activityGuid)
		{
			lock (syncRoot)
				return activeActivities.FirstOrDefault(a => a.Guid == activityGuid)
					?? endedActivities.FirstOrDefault(a => a.Guid == activityGuid);
		}

		public Activity FetchActivityByKey(string key)
		{
			lock (syncRoot) return activeActivities.FirstOrDefault(a => a.Key == key);
		}

		public Activity FetchActivityByKeyIncludeEnded(string key)
		{
			lock (syncRoot)
				return activeActivities.FirstOrDefault(a => a.Key == key)
					?? endedActivities.FirstOrDefault(a => a.Key == key);
		}

		public Activity FetchActivityByDescription(string description)
		{
			lock (syncRoot) return activeActivities.FirstOrDefault(a => a.Description == description);
		}

		public DateTime GetListLastUpdatedTime()
		{
			return listLastUpdatedTime;
		}

		public DateTime GetLastCompletedTime()
		{
			return lastCompletedTime;
		}

		public DateTime GetLastStatusChangedTime()
		{
			return lastStatusChangedTime;
		}

		/// <summary>
		/// One line per running activity: its key and the state and time left of its remoting lease.
		/// </summary>
		public string GetLeaseInfoForActivities()
		{
			StringBuilder info = new StringBuilder();
			foreach (Activity activity in ListActiveActivities())
			{
				ILease lease = RemotingServices.GetLifetimeService(activity) as ILease;
				info.AppendLine(lease == null
					? String.Format("{0}: no lease", activity.Key)
					: String.Format("{0}: {1}, {2} left", activity.Key, lease.CurrentState, lease.CurrentLeaseTime));
			}
			return info.ToString();
		}

		/// <summary>
		/// An activity that ends leaves the running list for the head of the ended list.
		/// </summary>
		private void Activity_StatusChanged(object sender, ActivityEventArgs args)
		{
			Activity activity = sender as Activity;
			if (activity == null) return;
			bool ended;
			lock (syncRoot)
			{
				lastStatusChangedTime = DateTimeEx.Now;
				ended = IsEnded(activity.Status) && activeActivities.Remove(activity);
				if (ended)
				{
					activity.ActivityStatusChanged -= Activity_StatusChanged;
					endedActivities.Insert(0, activity);
					lastCompletedTime = lastStatusChangedTime;
					listLastUpdatedTime = lastStatusChangedTime;
				}
			}
			if (ended) FireListChanged(false, activity);
		}

		private static bool IsEnded(ActivityStatus status)
		{
			return status != ActivityStatus.Unknown && status != ActivityStatus.NotStarted && status != ActivityStatus.Executing;
		}
		#endregion

		#region Subscriptions
		public bool SubscribeToList(Guid clientId, ActivitiesChangedEventHandler activitiesChangedEventHandler)
		{
			lock (syncRoot)
			{
				if (listSubscribers.ContainsKey(clientId)) return false;
				listSubscribers[clientId] = activitiesChangedEventHandler;
				return true;
			}
		}

		public bool UnsubscribeFromList(Guid clientId, ActivitiesChangedEventHandler activitiesChangedEventHandler)
		{
			lock (syncRoot) return listSubscribers.Remove(clientId);
		}

		/// <summary>
		/// Each subscriber hears of the change; one that fails (a client gone away) is dropped.
		/// </summary>
		private void FireListChanged(bool added, Activity activity)
		{
			KeyValuePair<Guid, ActivitiesChangedEventHandler>[] subscribers;
			lock (syncRoot) subscribers = listSubscribers.ToArray();
			ActivitiesChangedEventArgs args = new ActivitiesChangedEventArgs(ListActiveActivities(), added, activity);
			foreach (KeyValuePair<Guid, ActivitiesChangedEventHandler> subscriber in subscribers)
			{
				if (EventsHelper.UnsafeFire(subscriber.Value, this, args).Length > 0)
					lock (syncRoot) listSubscribers.Remove(subscriber.Key);
			}
		}

		public bool SubscribeToActivity(Guid activityGuid, string key, Guid clientId,
			ActivityChangedEventHandler statusChangedEventHandler,
			ActivityChangedEventHandler progressChangedEventHandler,
			ActivityChangedEventHandler detailChangedEventHandler,
			ActivityTreeChangedEventHandler treeChangedEventHandler)
		{
			Activity activity = activityGuid != Guid.Empty ? FetchActivityByGuid(activityGuid) : FetchActivityByKey(key);
			if (activity == null) return false;
			string subscription = SubscriptionKey(activity, clientId);
			lock (syncRoot)
			{
				if (activitySubscribers.ContainsKey(subscription)) return false;
				activitySubscribers[subscription] = new Delegate[] { statusChangedEventHandler, progressChangedEventHandler, detailChangedEventHandler, treeChangedEventHandler };
			}
			if (statusChangedEventHandler != null) activity.ActivityStatusChanged += statusChangedEventHandler;
			if (progressChangedEventHandler != null) activity.ActivityProgressChanged += progressChangedEventHandler;
			if (detailChangedEventHandler != null) activity.ActivityDetailChanged += detailChangedEventHandler;
			if (treeChangedEventHandler != null) activity.ActivityTreeChanged += treeChangedEventHandler;
			return true;
		}

		/// <summary>
		/// Takes off the handlers this client subscribed with, whichever copies it passes now.
		/// </summary>
		public bool UnsubscribeFromActivity(Guid activityGuid, string key, Guid clientId,
			ActivityChangedEventHandler statusChangedEventHandler,
			ActivityChangedEventHandler progressChangedEventHandler,
			ActivityChangedEventHandler detailChangedEventHandler,
			ActivityTreeChangedEventHandler treeChangedEventHandler)
		{
			Activity activity = activityGuid != Guid.Empty ? FetchActivityByGuid(activityGuid) : FetchActivityByKeyIncludeEnded(key);
			if (activity == null) return false;
			Delegate[] handlers;
			lock (syncRoot)
			{
				string subscription = SubscriptionKey(activity, clientId);
				if (!activitySubscribers.TryGetValue(subscription, out handlers)) return false;
				activitySubscribers.Remove(subscription);
			}
			if (handlers[0] != null) activity.ActivityStatusChanged -= (ActivityChangedEventHandler)handlers[0];
			if (handlers[1] != null) activity.ActivityProgressChanged -= (ActivityChangedEventHandler)handlers[1];
			if (handlers[2] != null) activity.ActivityDetailChanged -= (ActivityChangedEventHandler)handlers[2];
			if (handlers[3] != null) activity.ActivityTreeChanged -= (ActivityTreeChangedEventHandler)handlers[3];
			return true;
		}

		private static string SubscriptionKey(Activity activity, Guid clientId)
		{
			return activity.Guid + "/" + clientId;
		}
		#endregion
	}
}
