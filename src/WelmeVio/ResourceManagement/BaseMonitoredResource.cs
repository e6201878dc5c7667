/*
 * Base for resources that can be registered with the resource monitor, holding the identifier that
 * the monitor uses as its registry key; the field is marked as a setting so it is persisted.
 */
using System;
using System.Runtime.Serialization;

using WelmeVio.Settings;

namespace WelmeVio.ResourceManagement
{
    [Serializable]
    [ClassSetting(ClassSectionType.NoSection)]
    public abstract class BaseMonitoredResource : SettingsBase, IMonitoredResource
    {
        [Setting]
        private Guid _monitoredResourceId;

        private BaseMonitoredResource()
        {
        }

        protected BaseMonitoredResource(Guid resourceId)
        {
            // An empty Guid is rejected so a resource built this way always has a usable key; the
            // monitor also refuses empty IDs.
            if (Guid.Empty == resourceId)
                throw new ArgumentException("The resourceId is invalid", "resourceId");

            _monitoredResourceId = resourceId;
        }
        /// <summary>
        /// The deserialization path skips the empty-ID check.
        /// </summary>
        public BaseMonitoredResource(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public Guid MonitoredResourceId
        {
            get { return _monitoredResourceId; }
        }
    }
}
