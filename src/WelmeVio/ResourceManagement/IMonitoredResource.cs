using System;

namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// Something the resource monitor watches, such as a mounted drive a process uses, so that
	/// it is cleaned up once its user is gone. The id is the key it is registered under.
	/// </summary>
	public interface IMonitoredResource
	{
		Guid MonitoredResourceId { get; }
	}
}
