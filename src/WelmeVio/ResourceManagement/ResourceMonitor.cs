/*
 * Keeps a persisted dictionary from resource ID to resource-with-actions and runs a background
 * thread that, about every five seconds, checks each registered ID with its monitoring action. A
 * result of AlreadyCleanedUp unregisters the resource. A result of Orphaned marks the ID in an
 * in-memory cleaning set and starts cleanup on a task, which unregisters on success or clears the
 * mark on failure so the next pass can try again. A dependent resource is checked only after its
 * children, and it waits while any child is not cleaned up. The dictionary and the cleaning set
 * are shared by callers, the worker and cleanup tasks under ResourceSyncRoot, and every change to
 * the registry is saved to file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using WelmeVio.Collections;
using WelmeVio.Functional;
using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.ResourceManagement
{
   [Serializable]
   [ClassSetting(ClassSectionType.SingleOnly)]
    public class ResourceMonitor : SettingsBase
    {
        [NonSetting]
        private static ResourceMonitor _instance;
        [NonSetting]
        private static readonly object ResourceSyncRoot = new object();
        /// <summary>
        /// Used as a set of IDs whose cleanup task is running; Unit is only a placeholder value. It
        /// is not persisted, so after a restart an interrupted cleanup is rediscovered by
        /// monitoring.
        /// </summary>
        [NonSetting]
        private IDictionary<Guid, Unit> _cleanedNowResourceObjects = new Dictionary<Guid, Unit>();
        /// <summary>
        /// Cleanup cancels this source, which ends Work.
        /// </summary>
        [NonSetting]
        private CancellationTokenSource _cancellationTokenSource;
        [NonSetting]
        private Thread _workerThread;

        /// <summary>
        /// Keys equal each entry's MonitoredResourceId; this is the only state saved to file.
        /// </summary>
        [Setting]
        private SerializableDictionary<Guid, IMonitoredResourceWithActions> _resourceObjectList;

        public static ResourceMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResourceMonitor();
                }

                return _instance;
            }
        }

        /// <summary>
        /// If loading fails, the stored settings are deleted and loaded again, which discards
        /// persisted registrations. A second failure is only logged, and Initialize still runs so
        /// the list is never null.
        /// </summary>
        private ResourceMonitor()
        {
            try
            {
                LoadSettings();
            }
            catch (Exception ex)
            {

                EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "", 
                    "Unexpected error while loading settings", ex);

                try
                {
                    DeleteSettings();
                    LoadSettings();
                }
                catch (Exception retryEx)
                {
                    EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "",
                        "Unexpected error while loading settings second time", retryEx);
                }
            }

            Initialize(false);
        }

        public ResourceMonitor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // Deserialization bypasses the private constructor, so the list and worker thread are
            // set up here instead.
            Initialize(true);
        }

        private void Initialize(bool deserializing)
        {
            if (_resourceObjectList == null)
                _resourceObjectList = new SerializableDictionary<Guid, IMonitoredResourceWithActions>();

            // The worker is started once per instance.
            if (_workerThread == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                // A background thread does not keep the process alive at exit.
                _workerThread = new Thread(Work) {IsBackground = true};
                _workerThread.Start(_cancellationTokenSource.Token);
            }
        }

        protected override void Cleanup()
        {
            try
            {
                // Only a disposing cleanup cancels. Cancel signals the token's wait handle so that
                // Work leaves its loop.
                if (Disposing)
                    if (_cancellationTokenSource != null)
                    {
                        _cancellationTokenSource.Cancel();
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = null;
                    }
            }
            finally
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// T is the monitoring action, U the cleanup action and R the resource. An empty ID returns
        /// false without throwing. A duplicate ID replaces the existing entry, so re-registering
        /// can change the actions.
        /// </summary>
        public bool RegisterForMonitoring<T, U, R>(R monitoredResource)
            where T : IResourceMonitoringAction<R>, new()
            where U : IResourceCleanupAction<R>, new()
            where R: IMonitoredResource
        {

            if (monitoredResource == null)
                throw new ArgumentNullException("monitoredResource");

            if (Guid.Empty.Equals(monitoredResource.MonitoredResourceId))
            {
                EventLog.LogDebug(GetType().Name, "The ID is empty. Object is not registered for monitoring.");
                return false;
            }

            var retVal = true;
            lock (ResourceSyncRoot)
            {
                if (_resourceObjectList.ContainsKey(monitoredResource.MonitoredResourceId))
                {
                    EventLog.LogDebug(GetType().Name, string.Format("Object was added already? The ID is {0}", monitoredResource.MonitoredResourceId));
                    _resourceObjectList.Remove(monitoredResource.MonitoredResourceId);
                }

                var addingResource = new MonitoredResourceWithActions<R>(monitoredResource, typeof (T).AssemblyQualifiedName, typeof (U).AssemblyQualifiedName);
                _resourceObjectList.Add(monitoredResource.MonitoredResourceId, addingResource);

                // Saving while still holding the lock writes the changes to file in the order they
                // were made.
                SaveMe();
            }

            return retVal;
        }

        public bool UnregisterFromMonitoring(Guid resourceId)
        {
            lock (ResourceSyncRoot)
            {
                // An unknown ID returns false and skips the save.
                if (!RemoveFromObjectList(resourceId))
                    return false;
                SaveMe();
            }
            return true;
        }

        private bool IsObjectListEmpty()
        {
            lock (ResourceSyncRoot)
                return _resourceObjectList.Count == 0;
        }

        private ICollection<Guid> GetObjectListIds()
        {
            // PerformMonitoring copies these keys with ToList and loops over the copy. An ID
            // removed during the pass then yields AlreadyCleanedUp from CheckResource.
            lock (ResourceSyncRoot)
                return _resourceObjectList.Keys;
        }

        private bool TryGetResourceById(Guid id, out IMonitoredResourceWithActions resource)
        {
            resource = null;

            lock (ResourceSyncRoot)
            {
                // A resource being cleaned up is reported as not found.
                if (_cleanedNowResourceObjects.ContainsKey(id))
                    return false;

                if (!_resourceObjectList.ContainsKey(id))
                    return false;

                resource = _resourceObjectList[id];
            }

            return true;
        }

        private void RemoveFromCleanedNowList(Guid resourceId)
        {
            lock (ResourceSyncRoot)
            {
                // The removal happens only if the ID is present, and a failed removal is only
                // logged.
                if (_cleanedNowResourceObjects.ContainsKey(resourceId))
                if (!_cleanedNowResourceObjects.Remove(resourceId))
                {
                    EventLog.LogDebug(GetType().Name, string.Format("Unable to remove the resource from _cleanedNowResourceObjects. The ID is {0}", resourceId));
                }
            }
        }

        private bool RemoveFromObjectList(Guid resourceId)
        {
            // The caller already holds ResourceSyncRoot, and Monitor locks are reentrant, so
            // taking it again here does not block. Clearing the mark lets a later registration
            // with the same ID be monitored normally.
            RemoveFromCleanedNowList(resourceId);

            if (!_resourceObjectList.ContainsKey(resourceId))
            {
                EventLog.LogDebug(GetType().Name, string.Format("Object not found. Already removed? The ID is {0}", resourceId));
                return false;
            }

            if (! _resourceObjectList.Remove(resourceId))
            {
                EventLog.LogDebug(GetType().Name, string.Format("Unable to unregister the resource from monitoring. The ID is {0}", resourceId));
                return false;
            }

            return true;
        }

        private void SaveMe()
        {
            try
            {
                // Exceptions are logged and swallowed. Register and unregister still report
                // success for the in-memory change even if writing the file fails.
                SaveSettingsDirectToFile(null);
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "",
                    "Unexpected error saving settings directly", ex);
            }
        }

        private void Work(object obj)
        {
            // The token arrives boxed through Thread.Start.
            var cancellationToken = (CancellationToken)obj;

            while (true)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Waits up to five seconds and returns true early if cancellation is
                    // signalled, which makes this the polling interval.
                    var cancel = cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(5));
                    if (cancel)
                        break;

                    PerformMonitoring();
                }
                catch (Exception ex)
                {
                    // An exception during a pass is logged and the loop continues with the next
                    // pass.
                    EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "Work", "Exception from worker", ex);
                }
            }
        }

        private void PerformMonitoring()
        {
            if (IsObjectListEmpty())
                return;

            var resourceIds = GetObjectListIds().ToList();
            foreach (var resourceId in resourceIds)
            {
                CheckResource(resourceId);
            }
        }

        /// <summary>
        /// A resource that is not dependent, or has no child IDs, yields AlreadyCleanedUp and is
        /// not held back. For a dependent resource, each child goes through CheckResource, which
        /// can also start the child's cleanup, and the loop stops at the first child that is not
        /// cleaned up. For example, with children A (unregistered) and B (StillInUse), A gives
        /// AlreadyCleanedUp, B gives StillInUse, and the parent waits this pass.
        /// </summary>
        private ResourceMonitoringActionResult CheckChildResources(IMonitoredResource monitoredResource)
        {
            var retVal = ResourceMonitoringActionResult.AlreadyCleanedUp;
            var dependentMonitoredResource = monitoredResource as IDependentMonitoredResource;
            if (dependentMonitoredResource != null)
            {
                foreach (var childResourceId in dependentMonitoredResource.ChildResourceIds)
                {
                    retVal = CheckResource(childResourceId);
                    if (retVal != ResourceMonitoringActionResult.AlreadyCleanedUp)
                        break;
                }
            }

            return retVal;
        }

        private ResourceMonitoringActionResult CheckResource(Guid monitoredResourceId)
        {
            // Pull the resource and its cleanup out of the dictionary so we don't have to lock it later
            IMonitoredResourceWithActions resource;
            lock (ResourceSyncRoot)
            {
                // A child with cleanup in progress counts as still in use, so its parent keeps
                // waiting.
                if (_cleanedNowResourceObjects.ContainsKey(monitoredResourceId))
                    return ResourceMonitoringActionResult.StillInUse;

                // An ID that is not registered counts as cleaned up, so children that were already
                // removed do not block the parent.
                if (!_resourceObjectList.ContainsKey(monitoredResourceId))
                    return ResourceMonitoringActionResult.AlreadyCleanedUp;

                resource = _resourceObjectList[monitoredResourceId];
            }

            // The parent's own monitoring runs only after all its children are gone.
            if (CheckChildResources(resource.MonitoredResource) != ResourceMonitoringActionResult.AlreadyCleanedUp)
                return ResourceMonitoringActionResult.StillInUse;

            var resourceId = resource.MonitoredResourceId;
            // The default of StillInUse means that if the monitoring action throws, the resource
            // stays registered and is checked again next pass.
            var monitoringResult = ResourceMonitoringActionResult.StillInUse;

            try
            {
                monitoringResult = resource.RunMonitoring();
            }
            catch (Exception ex)
            {
                EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "", 
                    String.Format("Monitoring action failed for {0}", resource.ToString()), ex);
            }

            if (monitoringResult == ResourceMonitoringActionResult.AlreadyCleanedUp)
                UnregisterFromMonitoring(resource.MonitoredResourceId);

            // The caller receives Orphaned while cleanup runs, so a parent checking this child
            // keeps waiting.
            if (monitoringResult == ResourceMonitoringActionResult.Orphaned)
            {
                // Mark it as removed so we don't try to re-enter teardown next iteration
                lock (ResourceSyncRoot)
                    _cleanedNowResourceObjects.Add(resourceId, Unit.Instance);

                // Then teardown the resource which will unregister after it completes cleanup
                Task.Run(() =>
                {
                    try
                    {
                        resource.RunCleanup();
                        monitoringResult = ResourceMonitoringActionResult.AlreadyCleanedUp;
                        UnregisterFromMonitoring(resource.MonitoredResourceId);
                    }
                    catch (Exception ex)
                    {
                        // Nested aggregate exceptions are flattened so the log shows the inner
                        // failures.
                        var agg = ex as AggregateException;
                        if (agg != null)
                        {
                            ex = agg.Flatten();
                        }

                        EventLog.LogError(ErrorLevel.Error, "ResourceMonitor", "", "Cleanup Action failed!", ex);

                        // Clearing the mark lets the next pass run monitoring again and, if the
                        // result is still Orphaned, retry cleanup.
                        RemoveFromCleanedNowList(resourceId);
                    }
                });
            }

            return monitoringResult;
        }
    }
}
