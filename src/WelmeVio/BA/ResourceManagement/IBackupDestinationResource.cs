/*
 * A dependent monitored resource tied to a backup destination, with a process id and that
 * process's start time.
 */
using WelmeVio.BA.BackupDestinations;
using WelmeVio.ResourceManagement;
using System;

namespace WelmeVio.BA.ResourceManagement {
	public interface IBackupDestinationResource : IDependentMonitoredResource {
		BackupDestination BackupDestination { get; }
		int ProcessId { get; }
		DateTime ProcessStartTime { get; }
	}
}
