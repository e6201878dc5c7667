/*
 * Pairs one monitored resource with the type names of its monitoring and cleanup actions, so the
 * pairing can be persisted as settings. Only the resource and the two names are stored. The action
 * objects are marked NonSetting and are built lazily from the names with Type.GetType and
 * Activator.CreateInstance on first use, so after a reload they are rebuilt from the stored names.
 * RunMonitoring and RunCleanup pass the typed resource to those actions.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

namespace WelmeVio.ResourceManagement
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    internal class MonitoredResourceWithActions<T> : SettingsBase, IMonitoredResourceWithActions<T>
        where T: IMonitoredResource
    {
        /// <summary>
        /// The field is held as the interface and cast back to T by MonitoredResource.
        /// </summary>
        [Setting]
        private IMonitoredResource _monitoredResource;
        [Setting]
        private string _monitoringActionType;
        [NonSetting]
        private IResourceMonitoringAction<T> _monitoringAction;
        [Setting]
        private string _cleanupActionType;
        [NonSetting]
        private IResourceCleanupAction<T> _cleanupAction;

        /// <summary>
        /// Empty type names are rejected along with null ones, though both cases throw
        /// ArgumentNullException.
        /// </summary>
        public MonitoredResourceWithActions(T monitoredResource, string monitoringActionType, string cleanupActionType)
        {
            if (monitoredResource == null)
                throw new ArgumentNullException("monitoredResource");

            if (String.IsNullOrEmpty(monitoringActionType))
                throw new ArgumentNullException("monitoringActionType");

            if (String.IsNullOrEmpty(cleanupActionType))
                throw new ArgumentNullException("cleanupActionType");

            _monitoredResource = monitoredResource;
            _monitoringActionType = monitoringActionType;
            _cleanupActionType = cleanupActionType;
        }

        public MonitoredResourceWithActions(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public T MonitoredResource
        {
            // If the stored object is not a T, the cast throws InvalidCastException.
            get { return (T)_monitoredResource; }
        }

        public Guid MonitoredResourceId
        {
            get { return _monitoredResource.MonitoredResourceId; }
        }

        public IResourceMonitoringAction<T> MonitoringAction
        {
            get
            {
                if (_monitoringAction != null)
                    return _monitoringAction;

                // ResourceMonitor stores assembly-qualified names so that Type.GetType can find
                // them outside this assembly. An unresolved name gives null, which makes
                // CreateInstance throw.
                var monitoringActionType = Type.GetType(_monitoringActionType);
                // The type needs a parameterless constructor, which the new() constraints on
                // registration enforce.
                _monitoringAction = (IResourceMonitoringAction<T>) Activator.CreateInstance(monitoringActionType);

                return _monitoringAction;
            }
        }

        public IResourceCleanupAction<T> CleanupAction
        {
            get
            {
                if (_cleanupAction != null)
                    return _cleanupAction;

                var cleanupActionType = Type.GetType(_cleanupActionType);
                _cleanupAction = (IResourceCleanupAction<T>) Activator.CreateInstance(cleanupActionType);

                return _cleanupAction;
            }
        }

        /// <summary>
        /// The untyped interface view returns the field without the cast to T.
        /// </summary>
        IMonitoredResource IMonitoredResourceWithActions.MonitoredResource
        {
            get { return _monitoredResource; }
        }

        public ResourceMonitoringActionResult RunMonitoring()
        {
            return MonitoringAction.RunMonitoring(MonitoredResource);
        }

        public void RunCleanup()
        {
            CleanupAction.RunCleanup(MonitoredResource);
        }

        /// <summary>
        /// Used in ResourceMonitor's log messages to identify the resource.
        /// </summary>
        public override string ToString()
        {
            return MonitoredResource.ToString();
        }
    }
}
