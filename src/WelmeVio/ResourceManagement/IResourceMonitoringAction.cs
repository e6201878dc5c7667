namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// Checks whether a resource of type T is still in use. The monitor creates it from its type
	/// name, so it needs a constructor without parameters.
	/// </summary>
	public interface IResourceMonitoringAction<T> where T : IMonitoredResource
	{
		ResourceMonitoringActionResult RunMonitoring(T monitoredResource);
	}
}
