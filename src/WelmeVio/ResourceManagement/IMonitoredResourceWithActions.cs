using System;

namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// A registered resource with the actions that check and clean it up, as the monitor keeps
	/// it whatever the resource's type.
	/// </summary>
	public interface IMonitoredResourceWithActions
	{
		IMonitoredResource MonitoredResource { get; }

		Guid MonitoredResourceId { get; }

		ResourceMonitoringActionResult RunMonitoring();

		void RunCleanup();
	}

	/// <summary>
	/// The same, typed by the resource.
	/// </summary>
	public interface IMonitoredResourceWithActions<T> : IMonitoredResourceWithActions where T : IMonitoredResource
	{
		new T MonitoredResource { get; }

		IResourceMonitoringAction<T> MonitoringAction { get; }

		IResourceCleanupAction<T> CleanupAction { get; }
	}
}
