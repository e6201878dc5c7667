using System;
using System.Collections.Generic;

namespace WelmeVio.ResourceManagement
{
	/// <summary>
	/// A monitored resource that rests on others: the monitor checks it only once every child
	/// resource has been cleaned up.
	/// </summary>
	public interface IDependentMonitoredResource : IMonitoredResource
	{
		IEnumerable<Guid> ChildResourceIds { get; }
	}
}
