/*
 * A monitored resource exposing a mountable drive and the mounting process's id and start time.
 */
using WelmeVio.ResourceManagement;
using MountToolLib;
using System;

namespace WelmeVio.BA.ResourceManagement {
	public interface IMountableMonitoredResource : IMonitoredResource {
		int MountedPID { get; }
		DateTime MountedProcessStartTime { get; }
		IMountableDrive Mountable { get; }
	}
}
