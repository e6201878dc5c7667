namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// Cleans up an orphaned resource of type T. The monitor creates it from its type name, so
	/// it needs a constructor without parameters.
	/// </summary>
	public interface IResourceCleanupAction<T> where T : IMonitoredResource
	{
		void RunCleanup(T monitoredResource);
	}
}
