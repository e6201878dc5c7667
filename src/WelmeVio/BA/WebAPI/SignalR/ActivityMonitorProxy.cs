/*
 * Keeps SignalR clients in step with the live activity tree. The singleton listens for top-level
 * activity additions and removals from ActivityService and RecoveryController, then walks each
 * activity's children. It hooks every tracked activity's detail, progress, status and tree events
 * and maps each change to a Models.Activity before pushing it to clients. A shared concurrent
 * dictionary keyed by Guid records which activities are hooked, so a handler is attached once per
 * activity and removed on detach.
 */
using System;
using System.Collections.Concurrent;

using WelmeVio.Activities;
using WelmeVio.BA.Core;
using WelmeVio.BA.Poller;
using WelmeVio.BA.WebAPI.Controllers;
using WelmeVio.BA.WebAPI.Models;
using WelmeVio.Config;
using WelmeVio.Logging;
using System.Runtime.CompilerServices;
using Activity = WelmeVio.Activities.Activity;


namespace WelmeVio.BA.WebAPI.SignalR
{
    internal class ActivityMonitorProxy : NotificationsProxy, INotificationSource
    {
        /// <summary>
        /// Built eagerly in the static constructor, so Instance is never null.
        /// </summary>
        static ActivityMonitorProxy()
        {
            _instance = new ActivityMonitorProxy();
        }

        public static ActivityMonitorProxy Instance
        {
            get { return _instance; }
        }

        private ActivityMonitorProxy()
        {
            // Verbose logging is on unless the setting turns it off.
            _logEnabled = ConfigHelper.GetPropertyAsBool(string.Empty, "ActivityMonitorProxyLogEnabled", true);
        }

        /// <summary>
        /// Subscribe and Unsubscribe pass the same fixed client id and handler, so the service can
        /// match the unsubscribe to the earlier subscribe.
        /// </summary>
        protected override void Subscribe()
        {
            ActivityService.GetInstance().SubscribeToList(_activityServiceClientId, OnActivitiesChanged);
            RecoveryController.ActivityAdded += OnActivitiesChanged;
        }

        protected override void Unsubscribe()
        {
            ActivityService.GetInstance().UnsubscribeFromList(_activityServiceClientId, OnActivitiesChanged);
            RecoveryController.ActivityAdded -= OnActivitiesChanged;
        }


        string INotificationSource.Name
        {
            get { return @"ActivityNotificationsSource"; }
        }


        /// <summary>
        /// List-level changes concern top-level activities, so they are attached or detached with
        /// no parent.
        /// </summary>
        private void OnActivitiesChanged(object sender, ActivitiesChangedEventArgs e)
        {
            if (e.ActivityAdded)
            {
                AddActivity(e.ChangedActivity, null);
            }
            else
            {
                RemoveActivity(e.ChangedActivity, null);
            }
        }

        /// <summary>
        /// Detail and progress changes are mapped to the web model and pushed unchanged.
        /// </summary>
        private void OnActivityDetailChanged(object sender, ActivityEventArgs args)
        {
            Activity safeActivity = args.SafeActivity;
            Models.Activity modelActivity = MapperHelper.Instance.Map<Models.Activity>(safeActivity);
            LogDebug($"ActivityDetailChanged: {modelActivity}");
            NotifyClients(ActivityNotificationTypes.DetailChanged, modelActivity);
        }

        private void OnActivityProgressChanged(object sender, ActivityEventArgs args)
        {
            Activity safeActivity = args.SafeActivity;
            Models.Activity modelActivity = MapperHelper.Instance.Map<Models.Activity>(safeActivity);
            LogDebug($"ActivityProgressChanged: {modelActivity}");
            NotifyClients(ActivityNotificationTypes.ProgressChanged, modelActivity);
        }

        private void OnActivityStatusChanged(object sender, ActivityEventArgs args)
        {
            Activity safeActivity = args.SafeActivity;
            var modelActivity = MapperHelper.Instance.Map<Models.Activity>(safeActivity);
            LogDebug($"ActivityStatusChanged: {modelActivity}");
            // A status at or beyond Completed first refreshes the history cache and waits, so
            // clients told of completion can then read an up-to-date history.
            if (modelActivity.Status >= OperationStatus.Completed)
            {
                HistoryCache.Instance.RefreshMe( RefreshOptions.WaitForRefreshToComplete);
            }
            NotifyClients(ActivityNotificationTypes.StatusChanged, modelActivity);
        }

        /// <summary>
        /// Tree changes on a tracked activity attach or detach the child under its parent. The log
        /// line below reads the parent's and the child's properties, so both must be non-null.
        /// </summary>
        private void OnActivityTreeChanged(object sender, ActivityTreeChangedEventArgs e)
        {
            if (e.ChildAdded)
            {
                AddActivity(e.ChildActivity, e.ParentActivity);
            }
            else
            {
                RemoveActivity(e.ChildActivity, e.ParentActivity);
            }

            LogDebug($"ActivityTreeChanged: ChildAdded={e.ChildAdded}, " +
                $"Parent: '{e.ParentActivity.Key} , '{e.ParentActivity.Description}' , {e.ParentActivity.Status} " +
                $"Child: '{e.ChildActivity.Key} , '{e.ChildActivity.Description}' , {e.ChildActivity.Status}");
        }



        /// <summary>
        /// Registers an activity and, recursively, its children. ContainsKey is a cheap pre-check,
        /// and TryAdd decides any race, so only the thread that wins hooks the events and sends the
        /// added notification. The recursion runs even for an activity that is already tracked, so
        /// new children of a known collection still get registered. Example: adding collection A
        /// with children B and C sends A with no parent, then B and C with parent A.
        /// </summary>
        private void AddActivity(Activity activity, Activity parentActivity)
        {
            if (!_activities.ContainsKey(activity.Guid))
            {
                if (_activities.TryAdd(activity.Guid, activity))
                {
                    activity.ActivityDetailChanged += OnActivityDetailChanged;
                    activity.ActivityProgressChanged += OnActivityProgressChanged;
                    activity.ActivityStatusChanged += OnActivityStatusChanged;
                    activity.ActivityTreeChanged += OnActivityTreeChanged;

                    NotifyTreeChange(activity, parentActivity, true);
                    LogDebug($"Activity added: {activity.Guid} , {activity.Key} , '{activity.Description}' , {activity.Status}");
                }
            }

            ActivityCollection activityCollection = activity as ActivityCollection;
            if (activity.HasSubActivities && activityCollection != null)
            {
                foreach (Activity subActivity in activityCollection)
                {
                    AddActivity(subActivity, activity);
                }
            }
        }

        /// <summary>
        /// Unhooks events before checking tracking. Removing a handler that was never added does
        /// nothing, so this is harmless. Children are removed first, so clients receive their
        /// removals before the parent's. The removed notification is sent only if the Guid was
        /// tracked, but the log line is written either way.
        /// </summary>
        private void RemoveActivity(Activity activity, Activity parentActivity)
        {
            ActivityCollection activityCollection = activity as ActivityCollection;

            activity.ActivityDetailChanged -= OnActivityDetailChanged;
            activity.ActivityProgressChanged -= OnActivityProgressChanged;
            activity.ActivityStatusChanged -= OnActivityStatusChanged;
            activity.ActivityTreeChanged -= OnActivityTreeChanged;

            if (activity.HasSubActivities && activityCollection != null)
            {
                foreach (Activity subActivity in activityCollection)
                {
                    RemoveActivity(subActivity, activity);
                }
            }

            Activity result = null;
            if (_activities.ContainsKey(activity.Guid))
            {
                _activities.TryRemove(activity.Guid, out result);

                NotifyTreeChange(activity, parentActivity, false);
            }

            LogDebug($"Activity removed {activity.Guid} , {activity.Key}, {activity.Description}");

        }

        /// <summary>
        /// Wraps the mapped activity, its parent's id and the add or remove flag into one
        /// tree-change message.
        /// </summary>
        private void NotifyTreeChange(Activity activity, Activity parentActivity, bool activityAdded)
        {
            Models.Activity treeActivity = MapperHelper.Instance.Map<Models.Activity>(activity);
            treeActivity.ParentActivityId = ActivityHelper.Id(parentActivity);
            Models.ActivityTreeChangeInfo activityTreeChangeInfo = new Models.ActivityTreeChangeInfo()
            {
                Activity = treeActivity,
                ActivityAdded = activityAdded
            };

            NotifyClients(ActivityNotificationTypes.TreeChanged, activityTreeChangeInfo);
        }

        /// <summary>
        /// The message string is already built by the caller, so turning logging off skips only the
        /// write, not the formatting.
        /// </summary>
        private void LogDebug(string message)
        {
            if (_logEnabled)
            {
                LoggingHelper.LogVerbose(this, () => message);
            }

        }

        // Members

        private Guid _activityServiceClientId = new Guid(@"5F2B27CA-1D15-432E-9A35-A619DAA84E3A");
        /// <summary>
        /// Activities whose events are currently hooked, keyed by Guid. Shared by event handlers
        /// that may run on different threads.
        /// </summary>
        private ConcurrentDictionary<Guid, Activity> _activities = new ConcurrentDictionary<Guid, Activity>();
        static private ActivityMonitorProxy _instance;
        private bool _logEnabled;
    }
}
