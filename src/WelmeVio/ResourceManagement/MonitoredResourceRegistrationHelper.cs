/*
 * Lets callers register or unregister a monitored resource by way of CommandDaemonProxy rather
 * than calling ResourceMonitor directly. Each static method makes a throwaway instance, stores its
 * argument in a temporary field, and passes the matching private method as a delegate to
 * Execute<bool>, whose result is returned unchanged.
 */
using System;

using WelmeVio.Commands.Remoting;

namespace WelmeVio.ResourceManagement
{
    [Serializable]
    public class MonitoredResourceRegistrationHelper<T, M, C>
        where T: IMonitoredResource
        where M: IResourceMonitoringAction<T>, new()
        where C: IResourceCleanupAction<T>, new()
    {
        /// <summary>
        /// Each throwaway instance sets only one of these two fields, the one its delegate reads.
        /// </summary>
        private T _tmpMonitoredResource;
        private Guid _tmpResourceId;

        public MonitoredResourceRegistrationHelper()
        {
        }

        private bool Register()
        {
            // The generic order differs here: M is the monitoring action, C the cleanup action and
            // T the resource, matching RegisterForMonitoring<T, U, R>.
            return ResourceMonitor.Instance.RegisterForMonitoring<M, C, T>(_tmpMonitoredResource);
        }

        private bool Unregister()
        {
            return ResourceMonitor.Instance.UnregisterFromMonitoring(_tmpResourceId);
        }

        public static bool Register(T monitoredResource)
        {
            var rr = new MonitoredResourceRegistrationHelper<T, M, C>();
            rr._tmpMonitoredResource = monitoredResource;
            return CommandDaemonProxy.Instance.Execute<bool>(rr.Register);
        }

        public static bool Unregister(Guid resourceId)
        {
            var rr = new MonitoredResourceRegistrationHelper<T, M, C>();
            rr._tmpResourceId = resourceId;
            return CommandDaemonProxy.Instance.Execute<bool>(rr.Unregister);
        }
    }
}
